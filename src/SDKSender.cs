/*
 * Static facade over whichever SDK implementation SetSenderImpl installs. Each call forwards to
 * that implementation. While none is set, most calls fall back instead: an empty type or
 * parameter, a failed init, login state -1, a valid session, a pending payment reported to
 * SDKReceiver, or a logout event fired straight to Lua. Login and session checks also consult
 * SDKReceiver's state.
 */
using System;
using UnityEngine;

/// <summary>
/// SDK消息发送
/// </summary>
public static class SDKSender 
{		
	/// <summary>
	/// Null until SetSenderImpl runs; calling SetSenderImpl again replaces the implementation.
	/// </summary>
	private static SDKSenderImplInterface	senderImpl = null;
	
	/// <summary>
	/// 设置实现
	/// </summary>
	public static void SetSenderImpl(SDKSenderImplInterface impl)
	{
		senderImpl = impl;
	}

	/// <summary>
	/// 获取当前接入的sdk type
	/// </summary>
	public static string GetSDKType()
	{
		if (senderImpl == null)
		{
			return string.Empty;
		}
		
		return senderImpl.GetSDKType();
	}

	/// <summary>
	/// SDK初始化
	/// </summary>
	public static bool InitSDK()
	{
		if (senderImpl == null)
		{
			return false;
		}

		return senderImpl.InitSDK();
	}
	
	/// <summary>
	/// 显示登陆窗口
	/// </summary>
	public static void ShowLogin(bool keepLoginToken)
	{
		if (senderImpl == null)
		{
			Log.Error("SDK:ShowLogin, keepLoginToke={0}, senderImpl=null", keepLoginToken);
			return;
		}
		
		// The keep-token flag is recorded on SDKReceiver before PrepareRelogin runs. The login
		// window opens only if PrepareRelogin returns true; otherwise an error is logged.
		SDKReceiver.SetLoginTokenKeep(keepLoginToken);
		if (SDKReceiver.PrepareRelogin())
		{
			senderImpl.ShowLogin();
		}
		else
		{
			Log.Error("SDK:Not login");
		}
	}
	
	/// <summary>
	/// 显示用户中心界面
	/// </summary>
	public static void ShowUserCenter()
	{
		if (senderImpl == null)
		{
			return;
		}
		
		senderImpl.ShowUserCenter();
	}
	
	/// <summary>
	/// 请求支付
	/// </summary>
	public static void ShowPay(
		string			moneyAmount, 
		string			productName, 
		string 			productId, 
		string			appName, 
		string 			appUserName, 
		string			appUserId, 
		string			cpInfo, 
		string			appUserLevel, 
		string			serverId,
		string			appExt1)
	{
		UnityEngine.Debug.LogWarning("[HJ SDK] senderImpl: " + senderImpl);
        if (senderImpl == null)
		{
            // With no implementation, the payment is reported to SDKReceiver as pending with an
            // empty string, and no UI opens.
            SDKReceiver.OnPayPending(String.Empty);
			return;
		}

        // jsonParam is only written to the warning log; the implementation receives the separate
        // arguments. In that log, appExt1 appears under the key orderNum.
        String jsonParam = "{\"moneyAmount\":\"" + moneyAmount
				+ "\",\"productId\":\"" + productId
				+ "\",\"productName\":\"" + productName
				+ "\",\"appName\":\"" + appName
				+ "\",\"appUserName\":\"" + appUserName
				+ "\",\"appUserId\":\"" + appUserId
				+ "\",\"cpInfo\":\"" + cpInfo
				+ "\",\"appUserLevel\":\"" + appUserLevel
                + "\",\"orderNum\":\"" + appExt1
				+ "\",\"serverId\":\"" + serverId + "\"}";

		UnityEngine.Debug.LogWarning("[SDKSender ShowPay] jsonParam\n" + jsonParam);
		senderImpl.ShowPay(
			moneyAmount, 
			productName, 
			productId, 
			appName, 
			appUserName, 
			appUserId, 
			cpInfo, 
			appUserLevel, 
			serverId,
			appExt1);
	}

    public static void ShowGAEAPay(
		string			appId,
		string			serverId,
		string			uid,
		string			amount,
		string			orderId,
		string			item,
		string			actual_amount,
		string			payext,
		string			currency,
		string			signature)
    {
        UnityEngine.Debug.LogWarning("[GAEA SDK] senderImpl: " + senderImpl);
        if (senderImpl == null)
        {
            SDKReceiver.OnPayPending(String.Empty);
            return;
        }

        String jsonParam = "{\"appId\":\"" + appId
                + "\",\"serverId\":\"" + serverId
                + "\",\"uid\":\"" + uid
                + "\",\"amount\":\"" + amount
                + "\",\"orderId\":\"" + orderId
                + "\",\"item\":\"" + item
                + "\",\"actual_amount\":\"" + actual_amount
                + "\",\"payext\":\"" + payext
                + "\",\"currency\":\"" + currency
                + "\",\"signature\":\"" + signature + "\"}";

        UnityEngine.Debug.LogWarning("[SDKSender ShowPay] jsonParam\n" + jsonParam);
        senderImpl.ShowGAEAPay(
            appId,
			serverId,
			uid,
			amount,
			orderId,
			item,
			actual_amount,
			payext,
			currency,
			signature);
    }

	/// <summary>
	/// 注销
	/// </summary>
	public static void Logout()
	{
		if (senderImpl == null)
		{
			// Without an SDK, the Lua logout event is fired here, so the logout flow still runs.
			LuaFunSet.FireEvent("SDKUserLogout", null);
			return;
		}
		
		senderImpl.Logout();
	}
	
	/// <summary>
	/// 获取SDK登陆信息
	/// </summary>
	public static int GetLoginState()
	{
		if (senderImpl == null)
		{
			return -1;
		}
		
		return senderImpl.GetLoginState();
	}
	
	/// <summary>
	/// With no SDK, the session always counts as valid. Otherwise a session marked invalid on
	/// SDKReceiver fails at once. A positive lifetime is compared with the real time elapsed since
	/// SDKReceiver's session tick, which ignores time scale. Example: with a life of 21600 s, a
	/// tick of 100 and realtimeSinceStartup at 21800, 21700 s have passed, so the session is
	/// invalid. A lifetime of 0 or less never expires.
	/// </summary>
	public static bool IsSessionVaild()
	{
		if (senderImpl == null)
		{
			return true;
		}

		if(SDKReceiver.IsSessionInvaildMarked())
		{
			return false;
		}
		
		float		lifeSeconds = senderImpl.GetSessionLife();
		if (lifeSeconds > 0)
		{
			float sessionTotalTimeSeconds = UnityEngine.Time.realtimeSinceStartup - SDKReceiver.GetSessionTick();
			if (sessionTotalTimeSeconds > lifeSeconds)
			{
				return false;
			}
			
			return true;
		}
		
		return true;
	}
	
	public static string GetSDKParam(string paramType)
	{
		if (senderImpl == null)
		{
			return string.Empty;
		}
		
		return senderImpl.GetSDKParam(paramType);
	}

    public static void SendSDKCommand(string command, string param)
    {
        if (senderImpl == null)
        {
            return;
        }

        senderImpl.SendSDKCommand(command, param);
    }
}
