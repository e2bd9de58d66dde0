/*
 * Shows a developer payment confirmation panel and, on confirm, posts a recharge notice to a game
 * server before reporting the result to the SDK manager object. Each setter stores its order
 * fields, picks the form layout through sdkType and schedules LoadUI, which instantiates the panel
 * and wires its confirm and cancel buttons. Both buttons go through doResult. Confirming also
 * starts the postPayCallback coroutine. Both paths schedule doPayResultCallback, which sends
 * Dev_PayResult with "1" or "0" and destroys this component. SDKSender_Dev adds a new component
 * for every order.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DevSDK_PaymentUI: MonoBehaviour
{
	private const string CALLBACK_GAMEOBJECT_NAME = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

	private const float DEBUG_DELAY = 0.1f;

	private GameObject layoutInstance;

	private bool payConfirmed;

	private string HJOrderId;

	private string HJUniqueId;

	private string HJAppId;

	private string HJUserId;

	private string HJRoleId;

	private string HJServerId;

	private string HJOrderTime;

	private string HJChannel;

	private string HJAmount;

	private string HJCurrency;

	private string HJItemId;

	private string HJItemName;

	private string HJPayExt;

	private string HJVersion;

	private string HJSign;

	/// <summary>
	/// Only "WELTEVEL_SDK" selects the signed form in postPayCallback. The empty default and any
	/// other value use the HJ field layout.
	/// </summary>
	private string sdkType = string.Empty;

	private string appId;

	private string serverId;

	private string uid;

	private string amount;

	private string orderId;

	private string item;

	private string actual_amount;

	private string payext;

	private string currency;

	private string signature;

	/// <summary>
	/// Host part of the callback URL, handed in by SDKSender_Dev. If it is empty, the URL has no
	/// host.
	/// </summary>
	private string payCallbackAddress;

	private void sendSdkMessage(string funcName, string param)
	{
		GameObject gameObject = GameObjectHelper.Find("_ROOT/GLOBAL_MANAGER/_SDK_MANAGER");
		if (null != gameObject)
		{
			gameObject.SendMessage(funcName, param);
		}
	}

	private T GetComponentByName<T>(string name) where T : Component
	{
		GameObject gameObject = GameObjectHelper.FindChildByName(this.layoutInstance, name);
		if (gameObject)
		{
			return gameObject.GetComponent<T>();
		}
		// Returns null when the child is missing, so LoadUI's AddListener calls need confirmBtn
		// and cancelBtn in the prefab.
		return (T)((object)null);
	}

	private bool LoadUI()
	{
		object @object = ResourceMgr.Load("UILayout/Internal/DevSDK/PanelDevSDKPayment");
		GameObject go = @object as GameObject;
		GameObject parent = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
		this.layoutInstance = UnityEngine.Object.Instantiate<GameObject>(go, parent.transform, false);
		// Both handlers receive the panel object but do not use it, because doResult destroys the
		// panel itself.
		this.GetComponentByName<Button>("confirmBtn").onClick.AddListener(delegate { this.OnConfirmClick(this.layoutInstance); });
		this.GetComponentByName<Button>("cancelBtn").onClick.AddListener(delegate { this.OnCancelClick(this.layoutInstance); });
		return true;
	}

	private IEnumerator postPayCallback()
	{
		string url = string.Empty;
		WWWForm form = new WWWForm();
		if (this.sdkType == "WELTEVEL_SDK")
		{
			url = string.Format("http://{0}:24865/proxy_gaeapay_recharge", this.payCallbackAddress);
			form.AddField("appid", this.appId);
			form.AddField("serverid", this.serverId);
			form.AddField("uid", this.uid);
			form.AddField("amount", this.amount);
			form.AddField("orderid", this.orderId);
			form.AddField("item", this.item);
			form.AddField("actual_amount", this.actual_amount);
			form.AddField("payext", this.payext);
			form.AddField("currency", this.currency);
			// The signature is the MD5 of the nine field values, concatenated in form order and
			// followed by a fixed key. Reordering or adding a field changes the hash the server
			// has to match.
			string key = this.appId + this.serverId + this.uid + this.amount + this.orderId + this.item + this.actual_amount + this.payext + this.currency + "PAY_SIGN_KEY_PLACEHOLDER";
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			// Encoding.ASCII replaces every non-ASCII character with '?' before hashing, so such
			// values are signed as if they held question marks.
			byte[] array = mD5CryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(key));
			StringBuilder stringBuilder = new StringBuilder();
			// Each byte becomes two lowercase hex digits, so 0x0a gives "0a" and the result is 32
			// characters long. It replaces the signature passed to SetWELTEVELPaymentInfo.
			for (int i = 0; i < array.Length; i++)
			{
				stringBuilder.AppendFormat("{0:x2}", array[i]);
			}
			this.signature = stringBuilder.ToString();
			form.AddField("signature", this.signature);
		}
		else
		{
			// The HJ form sends the fifteen stored fields as they are, with HJSign holding
			// whatever SetPaymentInfo stored and no hash computed here.
			url = string.Format("http://{0}:24865/test_proxy_v2_recharge", this.payCallbackAddress);
			form.AddField("HJOrderId", this.HJOrderId);
			form.AddField("HJUniqueId", this.HJUniqueId);
			form.AddField("HJAppId", this.HJAppId);
			form.AddField("HJUserId", this.HJUserId);
			form.AddField("HJRoleId", this.HJRoleId);
			form.AddField("HJServerId", this.HJServerId);
			form.AddField("HJOrderTime", this.HJOrderTime);
			form.AddField("HJChannel", this.HJChannel);
			form.AddField("HJAmount", this.HJAmount);
			form.AddField("HJCurrency", this.HJCurrency);
			form.AddField("HJItemId", this.HJItemId);
			form.AddField("HJItemName", this.HJItemName);
			form.AddField("HJPayExt", this.HJPayExt);
			form.AddField("HJVersion", this.HJVersion);
			form.AddField("HJSign", this.HJSign);
		}
		// The response body is only logged. The result sent to the SDK manager does not depend on
		// it.
		WWW www = new WWW(url, form);
		yield return www;
		Debug.LogWarning(string.Format("PayCallback:{0}", www.text));
		yield break;
	}

	private void doPayResultCallback()
	{
		// SendMessage carries a single argument, so the result goes as text, and
		// SDKReceiver_Dev.Dev_PayResult parses it back to an int.
		this.sendSdkMessage("Dev_PayResult", (!this.payConfirmed) ? "0" : "1");
		UnityEngine.Object.Destroy(this);
	}

	private void doResult(bool confirm)
	{
		this.payConfirmed = confirm;
		if (this.payConfirmed)
		{
			base.StartCoroutine(this.postPayCallback());
		}
		// The result is reported 0.2 s later whether or not the POST has answered. The panel is
		// removed right away.
		base.Invoke("doPayResultCallback", 0.2f);
		if (null != this.layoutInstance)
		{
			UnityEngine.Object.Destroy(this.layoutInstance);
		}
	}

	private void OnConfirmClick(GameObject obj)
	{
		this.doResult(true);
	}

	private void OnCancelClick(GameObject obj)
	{
		this.doResult(false);
	}

	/// <summary>
	/// Fills the HJ field set. The ids, order time, channel, version and sign get fixed literals,
	/// while role, server, amount, item id, item name and extension come from the caller.
	/// </summary>
	public void SetPaymentInfo(string payCallbackAddress, string moneyAmount, string productName, string productId, string appName, string appUserName, string appUserId, string cpInfo, string appUserLevel, string serverId, string appExt1)
	{
		this.sdkType = "HJ_SDK";
		this.payCallbackAddress = payCallbackAddress;
		this.HJOrderId = "0";
		this.HJUniqueId = "0";
		this.HJAppId = "0";
		this.HJUserId = "0";
		this.HJRoleId = appUserId;
		this.HJServerId = serverId;
		this.HJOrderTime = "0";
		this.HJChannel = "0";
		this.HJAmount = moneyAmount;
		this.HJCurrency = "rmb";
		this.HJItemId = productId;
		this.HJItemName = productName;
		this.HJPayExt = appExt1;
		this.HJVersion = "0";
		this.HJSign = "0";
		// LoadUI is scheduled last, so every field is set before either button can be clicked.
		base.Invoke("LoadUI", 0.1f);
	}

	/// <summary>
	/// Stores the WELTEVEL field set unchanged. postPayCallback later recomputes the signature from
	/// these values.
	/// </summary>
	public void SetWELTEVELPaymentInfo(string payCallbackAddress, string appId, string serverId, string uid, string amount, string orderId, string item, string actual_amount, string payext, string currency, string signature)
	{
		this.sdkType = "WELTEVEL_SDK";
		this.payCallbackAddress = payCallbackAddress;
		this.appId = appId;
		this.serverId = serverId;
		this.uid = uid;
		this.amount = amount;
		this.orderId = orderId;
		this.item = item;
		this.actual_amount = actual_amount;
		this.payext = payext;
		this.currency = currency;
		this.signature = signature;
		base.Invoke("LoadUI", 0.1f);
	}
}
