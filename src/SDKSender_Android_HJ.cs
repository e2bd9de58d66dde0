/*
 * Implements the SDK sender interface on Android by calling Java methods on the current Unity
 * activity. Each call looks up com.unity3d.player.UnityPlayer, takes its static currentActivity
 * and invokes a Java method by name. Both handles sit in using blocks, so they are disposed when
 * the call returns. Init, login, logout, pay and user center each go through a private static
 * helper. GetSDKParam and SendSDKCommand choose the Java method from a string key.
 */
using System;
using UnityEngine;

public class SDKSender_Android_HJ: SDKSenderImplInterface
{
	private const string SDK_TYPE_NAME = "Android_HJ";

	private const string CALLBACK_GAMEOBJECT_NAME = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

	private const string JAVA_SDK_MGR_NAME = "com.unity3d.player.UnityPlayer";

	private static void JNI_initSDK()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// Hands the activity the path of the SDK manager object, the same path the other
				// SDK classes message.
				activity.Call("init", CALLBACK_GAMEOBJECT_NAME);
			}
		}
	}

	private static void JNI_showLoginView()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("login");
			}
		}
	}

	private static void JNI_logout()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("logout");
			}
		}
	}

	/// <summary>
	/// Unknown keys return an empty string. The three boolean queries return "true" or an empty
	/// string, never "false", so callers must test for "true".
	/// </summary>
	public override string GetSDKParam(string paramType)
	{
		string result = string.Empty;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				if (paramType.Equals("CPSID"))
				{
					result = activity.Call<string>("getCPSID");
				}
				else if (paramType.Equals("GAMEID"))
				{
					// GAMEID comes from GlobeVar without a Java call, although the activity handle
					// is still opened.
					result = GlobeVar.v2GameId;
				}
				else if (paramType.Equals("CAPS"))
				{
					result = activity.Call<string>("getSDKCaps");
				}
				else if (paramType.Equals("HJChannel"))
				{
					result = activity.Call<string>("getHJChannel");
				}
				else if (paramType.Equals("supportUserCenter"))
				{
					if (activity.Call<bool>("isSupportUserCenter"))
					{
						result = "true";
					}
				}
				else if (paramType.Equals("sdkExitGame"))
				{
					if (activity.Call<bool>("isSDKExitGame"))
					{
						result = "true";
					}
				}
				else if (paramType.Equals("isOPPOScreen"))
				{
					if (activity.Call<bool>("isOPPOScreen"))
					{
						result = "true";
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Only EventPoint, ShowExitGameView and DoExit reach Java, each passing param unchanged. A
	/// null or any other command opens the activity handle and does nothing else.
	/// </summary>
	public override void SendSDKCommand(string command, string param)
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				if (command != null)
				{
					if (command == "EventPoint")
					{
						activity.Call("sendEventPoint", param);
						return;
					}
					if (command == "ShowExitGameView")
					{
						activity.Call("showExitGameView", param);
						return;
					}
					if (command == "DoExit")
					{
						activity.Call("exit", param);
						return;
					}
				}
			}
		}
	}

	private static void JNI_showUserCenter()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("showUserCenter");
			}
		}
	}

	private static void JNI_exchangeGoods(string moneyAmount, string productName, string productId, string appName, string appUserName, string appUserId, string cpInfo, string appUserLevel, string serverId, string appExt1)
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
		{
			using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// The ten strings go positionally in one object array, so their order must match
				// the parameter list of the Java pay method.
				activity.Call("pay", new object[]
				{
					moneyAmount,
					productName,
					productId,
					appName,
					appUserName,
					appUserId,
					cpInfo,
					appUserLevel,
					serverId,
					appExt1
				});
			}
		}
	}

	public override string GetSDKType()
	{
		return SDK_TYPE_NAME;
	}

	/// <summary>
	/// Returns true without waiting for any result from the Java init call.
	/// </summary>
	public override bool InitSDK()
	{
		SDKSender_Android_HJ.JNI_initSDK();
		return true;
	}

	public override void ShowLogin()
	{
		SDKSender_Android_HJ.JNI_showLoginView();
	}

	public override void Logout()
	{
		SDKSender_Android_HJ.JNI_logout();
	}

	public override void ShowPay(string moneyAmount, string productName, string productId, string appName, string appUserName, string appUserId, string cpInfo, string appUserLevel, string serverId, string appExt1)
	{
		SDKSender_Android_HJ.JNI_exchangeGoods(moneyAmount, productName, productId, appName, appUserName, appUserId, cpInfo, appUserLevel, serverId, appExt1);
	}

	public override void ShowGAEAPay(string appId, string serverId, string uid, string amount, string orderId, string item, string actual_amount, string payext, string currency, string signature)
	{
	}

	public override void ShowUserCenter()
	{
		SDKSender_Android_HJ.JNI_showUserCenter();
	}
}
