/*
 * Receives the developer SDK's SendMessage calls by method name and forwards each one to the
 * matching SDKReceiver handler. A successful Dev_Login also starts SDKSend. SDKSend posts the
 * device id as JSON to a debug login endpoint on the server chosen in DevSDK_LoginUI, then raises
 * a Lua event that carries the outcome.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class SDKReceiver_Dev: MonoBehaviour
{
	/// <summary>
	/// JsonUtility serializes only the public field, giving {"DeviceID":"..."}.
	/// </summary>
	[Serializable]
	private class SDKMessageJson
	{
		public string DeviceID;
	}

	private void Dev_Login(string param)
	{
		SDKReceiver.OnLogin(param);
		this.StartSendMsgToServer(param);
	}

	private void Dev_Login_Failed()
	{
		SDKReceiver.OnLogin(string.Empty);
	}

	private void Dev_Logoff()
	{
		SDKReceiver.OnLogout(string.Empty, true);
	}

	private void Dev_PayResult(string param)
	{
		// Expects "1" or "0" from DevSDK_PaymentUI. Any positive value counts as pending.
		// int.Parse throws on text that is not a number.
		int num = int.Parse(param);
		if (num > 0)
		{
			SDKReceiver.OnPayPending(param);
		}
		else
		{
			SDKReceiver.OnPayFailed(param);
		}
	}

	private void Dev_SDKInit(string param)
	{
		SDKReceiver.OnSDKInitialized(param);
	}

	private void Dev_ExitApp(string param)
	{
		SDKReceiver.OnExitApp(param);
	}

	private void Update()
	{
	}

	private void StartSendMsgToServer(string param)
	{
		base.StartCoroutine(this.SDKSend(param));
	}

	private IEnumerator SDKSend(string param)
	{
		// The text before the first "|||" is the device id. Without a separator the whole string
		// is used, as with the plain account name DevSDK_LoginUI sends.
		string[] sArray = Regex.Split(param, "\\|\\|\\|", RegexOptions.IgnoreCase);
		string deviceId = sArray[0];
		string serverIp = string.Empty;
		string CALLBACK_GAMEOBJECT_NAME = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";
		// This runs synchronously inside the Dev_Login SendMessage. That is before the deferred
		// Destroy of DevSDK_LoginUI takes effect, so its serverIp can still be read here.
		GameObject target = GameObjectHelper.Find(CALLBACK_GAMEOBJECT_NAME);
		if (null != target)
		{
			DevSDK_LoginUI component = target.GetComponent<DevSDK_LoginUI>();
			if (component)
			{
				serverIp = component.serverIp;
			}
		}
		// An empty ip is logged, but the request is still sent to a URL with no host.
		if (serverIp == string.Empty)
		{
			Debug.LogError("DEV LOGIN  服务器ID为空！！请检查！");
		}
		string webRequestRul = string.Format("http://{0}:18080/debuglogin", serverIp);
		UnityWebRequest webRequest = new UnityWebRequest(webRequestRul, "POST");
		SDKReceiver_Dev.SDKMessageJson sdkJson = new SDKReceiver_Dev.SDKMessageJson
		{
			DeviceID = deviceId
		};
		string jsonData = JsonUtility.ToJson(sdkJson);
		byte[] postBytes = System.Text.Encoding.Default.GetBytes(jsonData);
		webRequest.uploadHandler = new UploadHandlerRaw(postBytes);
		webRequest.downloadHandler = new DownloadHandlerBuffer();
		webRequest.SetRequestHeader("Content-Type", "application/json");
		yield return webRequest.SendWebRequest();
		Debug.LogWarning("DEV  LOGIN Status Code: " + webRequest.responseCode);
		// A network error or any status other than 200 raises NetworkConnectFail. Otherwise the
		// response body goes to LoginToServerSuccess.
		if (webRequest.isNetworkError || webRequest.responseCode != 200)
		{
			Debug.LogErrorFormat("DEV SDK login fail! url{0}, info{1}, HTTP{2}", webRequestRul, webRequest.error, webRequest.responseCode);
			LuaFunSet.FireEvent("NetworkConnectFail", null);
		}
		else
		{
			LuaFunSet.FireEvent("LoginToServerSuccess", webRequest.downloadHandler.text);
		}
		webRequest.Dispose();
	}
}
