/*
 * Implements the SDK sender interface for development builds. It drives the in-game DevSDK_LoginUI
 * and DevSDK_PaymentUI components and sends Dev_ messages to the SDK manager object. Login and pay
 * add their UI component to that object, and the components later report back through SendMessage.
 * The sender keeps two pieces of state. One is whether a logout just happened, handed to the next
 * login. The other is the game server address, set by command and passed to each payment UI.
 */
using System;
using UnityEngine;

public class SDKSender_Dev: SDKSenderImplInterface
{
	private const string SDK_TYPE_NAME = "DEV_MAYDAY";

	private const string CALLBACK_GAMEOBJECT_NAME = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

	private bool justLogout;

	private string payCallbackAddress = string.Empty;

	private void sendSdkMessage(string funcName, string param)
	{
		GameObject gameObject = GameObjectHelper.Find(CALLBACK_GAMEOBJECT_NAME);
		if (null != gameObject)
		{
			gameObject.SendMessage(funcName, param);
		}
	}

	public override string GetSDKType()
	{
		return SDK_TYPE_NAME;
	}

	public override bool InitSDK()
	{
		// Reports success at once through Dev_SDKInit.
		this.sendSdkMessage("Dev_SDKInit", "success");
		return true;
	}

	public override void ShowLogin()
	{
		GameObject gameObject = GameObjectHelper.Find(CALLBACK_GAMEOBJECT_NAME);
		if (null != gameObject)
		{
			DevSDK_LoginUI component = gameObject.GetComponent<DevSDK_LoginUI>();
			// If a login UI is already on the object, this call does nothing. DevSDK_LoginUI
			// destroys itself after reporting, which lets the next call add a new one.
			if (!component)
			{
				component = gameObject.AddComponent<DevSDK_LoginUI>();
				component.ShowLogin(this.justLogout);
				// The logout flag is cleared only when a login UI is actually created.
				this.justLogout = false;
			}
		}
	}

	public override void ShowPay(string moneyAmount, string productName, string productId, string appName, string appUserName, string appUserId, string cpInfo, string appUserLevel, string serverId, string appExt1)
	{
		// The JSON text is built only for the warning log. appExt1 appears in it under orderNum.
		string text = "{\"moneyAmount\":\"" + moneyAmount + "\",\"productId\":\"" + productId + "\",\"productName\":\"" + productName + "\",\"appName\":\"" + appName + "\",\"appUserName\":\"" + appUserName + "\",\"appUserId\":\"" + appUserId + "\",\"cpInfo\":\"" + cpInfo + "\",\"appUserLevel\":\"" + appUserLevel + "\",\"orderNum\":\"" + appExt1 + "\",\"serverId\":\"" + serverId + "\"}";
		Debug.LogWarning(text);
		GameObject gameObject = GameObjectHelper.Find("_ROOT/GLOBAL_MANAGER/_SDK_MANAGER");
		if (null != gameObject)
		{
			// Each call adds a new payment component, so orders in flight keep separate fields.
			DevSDK_PaymentUI devSDK_PaymentUI = gameObject.AddComponent<DevSDK_PaymentUI>();
			devSDK_PaymentUI.SetPaymentInfo(this.payCallbackAddress, moneyAmount, productName, productId, appName, appUserName, appUserId, cpInfo, appUserLevel, serverId, appExt1);
		}
	}

	public override void ShowGAEAPay(string appId, string serverId, string uid, string amount, string orderId, string item, string actual_amount, string payext, string currency, string signature)
	{
		string text = "{\"appId\":\"" + appId + "\",\"serverId\":\"" + serverId + "\",\"uid\":\"" + uid + "\",\"amount\":\"" + amount + "\",\"orderId\":\"" + orderId + "\",\"item\":\"" + item + "\",\"actual_amount\":\"" + actual_amount + "\",\"payext\":\"" + payext + "\",\"currency\":\"" + currency + "\",\"signature\":\"" + signature + "\"}";
		Debug.LogWarning(text);
		GameObject gameObject = GameObjectHelper.Find("_ROOT/GLOBAL_MANAGER/_SDK_MANAGER");
		if (null != gameObject)
		{
			DevSDK_PaymentUI devSDK_PaymentUI = gameObject.AddComponent<DevSDK_PaymentUI>();
			devSDK_PaymentUI.SetWELTEVELPaymentInfo(this.payCallbackAddress, appId, serverId, uid, amount, orderId, item, actual_amount, payext, currency, signature);
		}
	}

	public override void Logout()
	{
		// The flag is set before Dev_Logoff goes out, so it is ready for the next ShowLogin.
		this.justLogout = true;
		this.sendSdkMessage("Dev_Logoff", string.Empty);
	}

	public override int GetSessionLife()
	{
		return 21600;
	}

	public override void SendSDKCommand(string command, string param)
	{
		// SetGameServerAddress must arrive before ShowPay or ShowGAEAPay, or the payment UI posts
		// to an empty host. DoExit and ShowExitGameView are only logged.
		if ("SetGameServerAddress" == command)
		{
			this.payCallbackAddress = param;
		}
		else if (command == "DoExit")
		{
			Log.Error("DoExit:{0}", param);
		}
		else if (command == "ShowExitGameView")
		{
			Log.Error("Show Exit Game View:{0}", param);
		}
	}

	public override string GetSDKParam(string paramType)
	{
		string result = string.Empty;
		// Only CPSID and GAMEID give non-empty values. CAPS, sdkExitGame and unknown keys return
		// an empty string.
		if (paramType.Equals("CPSID"))
		{
			result = "0";
		}
		else if (paramType.Equals("GAMEID"))
		{
			result = GlobeVar.v2GameId;
		}
		else if (paramType.Equals("CAPS"))
		{
			result = string.Empty;
		}
		else if (paramType.Equals("sdkExitGame"))
		{
			bool isSDKExitGame = false;
			if (isSDKExitGame)
			{
				result = "true";
			}
		}
		return result;
	}
}
