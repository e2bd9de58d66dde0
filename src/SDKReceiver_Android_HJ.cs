/*
 * Handles single-string SDK result callbacks for init, login, logout, payment and exit by logging
 * each one and forwarding it to the matching SDKReceiver static handler. A successful login also
 * starts a coroutine that splits the login string, posts the uid, token, channel and binary
 * version as JSON to the configured login URL, and fires a Lua event carrying either the response
 * body or a connection failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class SDKReceiver_Android_HJ : MonoBehaviourX
{
    void Start()
    {
        Debug.Log("SDK:SDKReceiver_Android_HJ");
    }

    /// <summary>
    /// SDK 初始化完成.
    /// </summary>
    void InitResult(string param)
    {
        Debug.LogWarning("[HJ SDK] Init: " + param);
        SDKReceiver.OnSDKInitialized(param);
    }

    /// <summary>
    /// SDK 登录成功.
    /// </summary>
    void LoginResultSuccess(string loginJson)
    {
        Debug.LogWarning("[HJ SDK] Login Success");
        SDKReceiver.OnLogin(loginJson);
        // The login is reported to SDKReceiver first; the server request then runs as a coroutine,
        // so this method returns before it completes.
        StartSendMsgToServer(loginJson);

    }

    /// <summary>
    /// SDK 登录失败.
    /// </summary>
    void LoginResultFail(string msg)
    {
        Debug.LogWarning("[HJ SDK] Login Fail: " + msg);
        // A failed login is forwarded as an empty login string rather than the failure message.
        SDKReceiver.OnLogin(string.Empty);
    }


    /// <summary>
    /// SDK 登出.
    /// </summary>
    /// <param name="param">登出暂时未参数返回</param>
    void LogoutResult(string param)
    {
        Debug.LogWarning("[HJ SDK] SDK Logout");
        // The incoming parameter is ignored, and an empty string is forwarded with the flag set to
        // true.
        SDKReceiver.OnLogout(string.Empty, true);
    }

    /// <summary>
    /// SDK 充值(订单创建)成功.
    /// </summary>
    void PaySuccess(string param)
    {
        Debug.LogWarning("[HJ SDK] PaySuccess");
        // A successful order creation is forwarded as a pending payment, not a completed one.
        SDKReceiver.OnPayPending(param);
    }


    /// <summary>
    /// SDK 充值(订单创建)失败.
    /// </summary>
    void PayFail(string param)
    {
        Debug.LogWarning("[HJ SDK] PayFail");
        SDKReceiver.OnPayFailed(param);
    }


    /// <summary>
    /// SDK 退出游戏.
    /// </summary>
    void ExitApp(string param)
    {
        Debug.LogWarning("[HJ SDK] ExitApp");
        SDKReceiver.OnExitApp(param);
    }

    void StartSendMsgToServer(string param)
    {
        StartCoroutine(SDKSend(param));
    }

    IEnumerator SDKSend(string param)
    {
        // Fields are separated by the literal "|||", so "a|||b|||c|||d|||e|||f" gives channel c,
        // uid e and token f; fewer than six fields throws before any request is sent.
        string[] sArray = Regex.Split(param, @"\|\|\|", RegexOptions.IgnoreCase);
        string channel = sArray[2];
        string uid = sArray[4];
        string token = sArray[5];
        string ext = string.Empty;

        string version = GlobeVar.binaryVersion.ToString();
        string webRequestRul = GlobeVar.sdkLoginUrl;
        UnityWebRequest webRequest = new UnityWebRequest(webRequestRul, "POST");
        var sdkJson = new SDKMessageJson();
        sdkJson.HJUid = uid;
        sdkJson.HJToken = token;
        sdkJson.HJChannel = channel;
        sdkJson.Version = version;
        if (ext != string.Empty)
        {
            sdkJson.HJExt = ext;
        }
        string jsonData = JsonUtility.ToJson(sdkJson);
        byte[] postBytes = System.Text.Encoding.Default.GetBytes(jsonData);
        webRequest.uploadHandler = new UploadHandlerRaw(postBytes);
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        webRequest.SetRequestHeader("Content-Type", "application/json");

        yield return webRequest.SendWebRequest();
        Debug.LogError("Status Code: " + webRequest.responseCode);
        // Any status other than 200, including other 2xx codes, counts as failure and fires the
        // event with no payload.
        if (webRequest.isNetworkError || webRequest.responseCode != 200)
        {
            Debug.LogErrorFormat(" HJSDK login fail! url{0}, info{1}, HTTP{2}", webRequestRul, webRequest.error, webRequest.responseCode);
            LuaFunSet.FireEvent("NetworkConnectFail", null);
        }
        else
        {
            // The raw response body is passed to Lua without parsing.
            LuaFunSet.FireEvent("LoginToServerSuccess", webRequest.downloadHandler.text);
        }
        webRequest.Dispose();
    }

    /// <summary>
    /// JsonUtility writes these public fields under exactly these names, so renaming one changes
    /// the posted JSON.
    /// </summary>
    class SDKMessageJson
    {
        public string HJUid;
        public string HJToken;
        public string HJExt;
        public string HJChannel;
        public string Version;
    }
}
