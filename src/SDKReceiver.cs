/*
 * Holds the SDK login and init state in static fields and turns SDK callbacks into Lua events.
 * OnLogin stores a token with a timestamp, PrepareRelogin decides from its age whether the SDK
 * must log in again, and GetLoginToken hands the token out and can spend it. The session flag and
 * tick are kept apart from the token, so spending the token leaves the session marked valid.
 */
using UnityEngine;


public static class SDKReceiver
{
    public static string SDK_INIT_SUCCESS = "success";
    public static string SDK_INIT_FAILED = "failed";
    private static string initParam = string.Empty;

    private const string OFFLINE_LOGIN_PARAM = "OFFLINE";
    /// <summary>
    /// The tick uses float.MinValue to mean "no valid token". Time.realtimeSinceStartup is not
    /// negative, so PrepareRelogin's &lt;= 0 test catches it.
    /// </summary>
    private static string loginToken = OFFLINE_LOGIN_PARAM;//登陆Param
    private static bool keepLoginToken = true; //是否保持loginToken
    private static float loginTokenTick = float.MinValue;    //登陆时间
    private const float LOGIN_PARAM_LIFE = 20.0f;//登陆参数保存时长
    private static float sdkSessionTick = float.MinValue;//sdk游戏服务器验证时间
    private static bool sdkSessionInvaild = true;//渠道标记会话过期

    private static bool isSDKReady = false;

    public static void OnLogin(string param)
    {
        if (param.Length > 0)
        {
            loginToken = param;
            // With keepLoginToken false, the token is stored but is already expired for
            // PrepareRelogin. The flag is then set back to true, so SetLoginTokenKeep(false)
            // affects only the next login.
            if (keepLoginToken)
            {
                loginTokenTick = Time.realtimeSinceStartup;
            }
            else
            {
                loginTokenTick = float.MinValue;
            }
            keepLoginToken = true;

            sdkSessionTick = Time.realtimeSinceStartup;
            sdkSessionInvaild = false;
            LuaFunSet.FireEvent("SDKUserLogin");
            SDKSender.SendSDKCommand("EventPoint", "GAME_LOGIN_OK");
        }
        else
        {
            // An empty login clears everything, then leaves the token as an empty string rather
            // than the offline marker.
            clearLoginParam();
            loginToken = string.Empty;
        }
    }

    private static void clearLoginParam()
    {
        loginToken = OFFLINE_LOGIN_PARAM;
        loginTokenTick = float.MinValue;
        sdkSessionInvaild = true;
        sdkSessionTick = float.MinValue;
    }

    public static void SetLoginTokenKeep(bool value)
    {
        keepLoginToken = value;
    }

    ///为登陆游戏准备一个状态
    ///返回 true 需要sdk重新登陆
    ///     false 直接拿loginToken进行验证
    public static bool PrepareRelogin()
    {
        // Example: a login at 100 s gives false at 115 s and true at 121 s, which also clears the
        // token and marks the session invalid.
        if (loginTokenTick <= 0 || Time.realtimeSinceStartup - loginTokenTick > LOGIN_PARAM_LIFE)
        {
            clearLoginParam();
            return true;
        }
        return false;
    }

    public static void MarkSessionInvaild()
    {
        sdkSessionInvaild = true;
    }

    public static bool IsSessionInvaildMarked()
    {
        return sdkSessionInvaild;
    }

    public static float GetSessionTick()
    {
        return sdkSessionTick;
    }

    public static string GetLoginToken(bool clearLoginToken)
    {
        string result = loginToken;
        // Spending the token resets it to the offline marker and expires it, so the next
        // PrepareRelogin returns true. The session flag and tick are left as they were.
        if (clearLoginToken)
        {
            loginToken = OFFLINE_LOGIN_PARAM;
            loginTokenTick = float.MinValue;
        }

        return result;
    }

    public static void OnLogout(string param, bool gameLogout = true)
    {
        clearLoginParam();
        // SDKGameLogout always fires; SDKUserLogout fires only when gameLogout is true.
        if (gameLogout)
        {
            LuaFunSet.FireEvent("SDKUserLogout");
        }
        LuaFunSet.FireEvent("SDKGameLogout");
    }

    public static void OnPayPending(string param)
    {
        LuaFunSet.FireEvent("RechargePending", param);
    }

    public static void OnPayFailed(string param)
    {
        LuaFunSet.FireEvent("RechargeFailed", param);
    }

    public static void OnSDKInitialized(string param)
    {
        initParam = param;

        // Any parameter other than the exact failure string counts as ready, including an empty
        // one.
        if (initParam != SDK_INIT_FAILED)
        {
            isSDKReady = true;
            SDKSender.SendSDKCommand("EventPoint", "GAME_INIT_FIN");
        }
        else
        {
            isSDKReady = false;
        }
    }

    public static void OnExitApp(string param)
    {
        LuaFunSet.FireEvent("ApplicationExit", param);
    }

    public static bool IsSDKReady()
    {
        return isSDKReady;
    }

    public static string GetInitParam()
    {
        return initParam;
    }

    public static bool IsGuestMode()
    {
        return false;
    }

    public static string GetSdkAccountName()
    {
        return string.Empty;
    }
}
