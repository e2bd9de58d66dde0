/*
 * Tests that drive the game's platform layer from end to end: the Android SDK bridge for login,
 * logout, payment and exit, the editor's dev SDK panels for payment and login, the bug report log
 * and its upload, analytics, screen capture and image resizing, and system input and utilities.
 * What reaches the phone is read back as logged Java calls through Calls, and what reaches Lua is
 * read through LuaLog events, checked with Events. HTTP endpoints are served by TestServer or
 * PortServer, with GlobeVar URLs or the server address pointed at them. The tests share static
 * state (World, LuaLog, PlayerPrefs, GlobeVar), so each one resets or boots the world before
 * acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Xunit.Assert;
using static Plat;
using static Eventer;
using static SystemUtils;
using static UnityAnalytics;

public class PlatformTests
{
    /// <summary>
    /// Scene path of the SDK manager object. The phone receives it in init(...), and the phone's
    /// callbacks are sent to the object found at this path.
    /// </summary>
    const string SdkPath = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

    static GameObject UiRoot { get { return GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT"); } }

    /// <summary>
    /// First child of the UI root. Tests read it only after waiting for childCount &gt; 0.
    /// </summary>
    static GameObject Panel { get { return UiRoot.transform.GetChild(0).gameObject; } }

    static void Click(string name)
    {
        // Invokes the button's pointer handler directly with a PointerEventData that has no event
        // system, so onClick fires without any raycast or real input.
        GameObjectHelper.FindChildByName(Panel, name).GetComponent<Button>().OnPointerClick(new PointerEventData(null));
    }

    // Boots as in the editor, where SDKConfig plugs in the dev SDK; the SDK's init state is cleared first.
    static TestServer DevBoot()
    {
        SDKReceiver.OnSDKInitialized(SDKReceiver.SDK_INIT_FAILED);
        // isEditor is true only while Boot runs; the finally block restores false even if Boot
        // throws, so later code runs as on a device.
        Application.isEditor = true;
        try { return Boot(); } finally { Application.isEditor = false; }
    }

    [Fact]
    public void J53_PlatformSdkLoginLogoutPayAndExit()
    {
        // World.Boot is called inside Calls below rather than through Boot(), so that the first
        // two Java calls of startup can be captured.
        World.Reset();
        var bodies = new List<string>();
        // Captured by the handler, so later lines can switch the login server's reply to 500.
        int status = 200;
        using var server = new TestServer().Map("/hjlogin", (req, rsp) =>
        {
            lock (bodies) bodies.Add(new StreamReader(req.InputStream).ReadToEnd());
            rsp.StatusCode = status;
            rsp.OutputStream.Write(Encoding.UTF8.GetBytes("{\"session\":\"s1\"}"));
        });
        TestServer boot = null;
        Equal(new[] { "sendEventPoint(GAME_INIT_ST)", "init(" + SdkPath + ")" }, Calls(() => boot = World.Boot()).Take(2));
        using var _ = boot;
        Equal("Android_HJ", SDKSender.GetSDKType());
        // The uid and token go to the login server over HTTPS; here to its path on this test's plain HTTP server.
        StartsWith("https://", GlobeVar.sdkLoginUrl);
        // Keeps the login URL's path and replaces its scheme and host. The server maps only
        // /hjlogin and bodies[0] is filled, so the path must be /hjlogin, giving server.Url +
        // "/hjlogin".
        GlobeVar.sdkLoginUrl = server.Url + new Uri(GlobeVar.sdkLoginUrl).AbsolutePath;
        var sdk = GameObject.Find(SdkPath);
        // Cleared so that events fired during boot do not count toward the Events checks.
        LuaLog.Clear();

        // The phone's callbacks, sent as UnitySendMessage sends them.
        Equal(new[] { "sendEventPoint(GAME_INIT_FIN)", "login()", "showUserCenter()", "showExitGameView(bye)", "isSupportUserCenter()" }, Calls(() =>
        {
            sdk.SendMessage("InitResult", "success");
            SDKSender.ShowLogin(true);
            SDKSender.ShowUserCenter();
            SDKSender.SendSDKCommand("ShowExitGameView", "bye");
            // The null from GetSDKParam("supportUserCenter") is coalesced to "", so both null and
            // empty pass. The lookup itself appears as the isSupportUserCenter() call.
            Equal(new[] { GlobeVar.v2GameId, "" }, new[] { SDKSender.GetSDKParam("GAMEID"), SDKSender.GetSDKParam("supportUserCenter") ?? "" });
        }));
        True(SDKReceiver.IsSDKReady());
        Contains("sendEventPoint(GAME_LOGIN_OK)", Calls(() => sdk.SendMessage("LoginResultSuccess", "1|||x|||hjch|||y|||uid42|||tok99")));
        Events("SDKUserLogin", "LoginToServerSuccess|{\"session\":\"s1\"}");
        Contains("\"HJUid\":\"uid42\",\"HJToken\":\"tok99\"", bodies[0]);
        Contains("\"HJChannel\":\"hjch\",\"Version\":\"" + GlobeVar.binaryVersion + "\"", bodies[0]);
        // With false, GetLoginToken returns the raw callback string unchanged.
        Equal("1|||x|||hjch|||y|||uid42|||tok99", SDKReceiver.GetLoginToken(false));
        True(SDKSender.IsSessionVaild());
        // While the session is valid, ShowLogin(true) does not ask the phone to log in again.
        DoesNotContain("login()", Calls(() => SDKSender.ShowLogin(true)));

        LuaLog.Clear();
        Contains("logout()", Calls(() =>
        {
            sdk.SendMessage("LogoutResult", "");
            sdk.SendMessage("PaySuccess", "order1");
            sdk.SendMessage("PayFail", "order2");
            sdk.SendMessage("ExitApp", "now");
            SDKSender.Logout();
        }));
        // PaySuccess is reported to Lua as RechargePending rather than as a finished recharge.
        // Each pay message carries its order id after the bar.
        Events("SDKUserLogout", "SDKGameLogout", "RechargePending|order1", "RechargeFailed|order2", "ApplicationExit|now");
        False(SDKSender.IsSessionVaild());

        // The login server refuses: Lua hears of the failure.
        LuaLog.Clear();
        status = 500;
        sdk.SendMessage("LoginResultSuccess", "1|||x|||hjch|||y|||uid7|||tok7");
        // Waiting for NetworkConnectFail shows the 500 reply is treated as a failure; the count of
        // 2 shows the request was still sent.
        Events("SDKUserLogin", "NetworkConnectFail");
        lock (bodies) Equal(2, bodies.Count);
    }

    [Fact]
    public void J54_PaymentThroughSdkAndDevPanel()
    {
        // The device-mode boot is disposed at the end of this block, before DevBoot starts the
        // editor-mode world.
        using (var phone = Boot())
        {
            // Pay through the SDK: the ten strings reach the phone; nothing answers paid.
            Equal(new[] { "pay(6, Gems, p1, Game, Ann, u1, cp, 9, s1, ord7)" }, Calls(() =>
            {
                // The ten arguments reach the phone in order, joined by commas.
                SDKSender.ShowPay("6", "Gems", "p1", "Game", "Ann", "u1", "cp", "9", "s1", "ord7");
                // The check above expects exactly one call, so the GAEA payment sends nothing to
                // the phone outside the editor.
                SDKSender.ShowGAEAPay("app", "s1", "u1", "6", "ord8", "gem", "6", "ext", "USD", "sig");
            }));
            World.Run(5);
            // Five frames pass with no event, so nothing reports the payment as paid.
            Empty(LuaLog.Events());
        }

        // In the editor, the dev SDK's panel posts the recharge to the game server address it was given.
        using var pay = new PortServer(24865) { Answer = "unpaid" };
        using var boot = DevBoot();
        // Supplies the host the dev panel posts to; the port is the one the server above listens
        // on.
        SDKSender.SendSDKCommand("SetGameServerAddress", "127.0.0.1");
        SDKSender.ShowGAEAPay("app1", "s3", "u1", "6", "ord8", "gem", "6", "ext", "USD", "ignored");
        True(World.RunUntil(() => UiRoot.transform.childCount > 0));
        Equal("PanelDevSDKPayment(Clone)", Panel.name);
        Click("confirmBtn");
        // The Lua event and the HTTP post arrive independently, so the loop waits for both.
        True(World.RunUntil(() => LuaLog.Events().Count > 0 && pay.Count > 0, 300, 5));
        Equal(new[] { "RechargePending|1" }, LuaLog.Events());
        Equal(0, UiRoot.transform.childCount);
        // Lowercase hex MD5 over appid, serverid, uid, amount, orderid, item, actual_amount,
        // payext and currency joined without separators, then a fixed key. Here that prefix is
        // "app1s3u16ord8gem6extUSD".
        var md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes("app1s3u16ord8gem6extUSDPAY_SIGN_KEY_PLACEHOLDER")));
        // PortServer records "path body", so this is the request path followed by the form-encoded
        // post.
        Equal("/proxy_gaeapay_recharge appid=app1&serverid=s3&uid=u1&amount=6&orderid=ord8&item=gem&actual_amount=6&payext=ext&currency=USD&signature=" + md5, pay.Bodies[0]);

        // Cancelled: nothing posted, the SDK reports a failed recharge.
        LuaLog.Clear();
        // In the editor, ShowPay opens the same payment panel.
        SDKSender.ShowPay("6", "Gems", "p1", "Game", "Ann", "u1", "cp", "9", "s1", "ord7");
        True(World.RunUntil(() => UiRoot.transform.childCount > 0));
        Click("cancelBtn");
        Events("RechargeFailed|0");
        // After cancelling, the count stays at 1, so nothing new was posted.
        Equal(1, pay.Count);
    }

    [Fact]
    public void J55_DevLoginPanel()
    {
        using var login = new PortServer(18080) { Answer = "{\"token\":\"dev\"}" };
        using var boot = DevBoot();
        var sdk = GameObject.Find(SdkPath);
        True(SDKReceiver.IsSDKReady());
        SDKReceiver.GetLoginToken(true);
        // The last server IP chosen is saved here and used to preselect the dropdown.
        PlayerPrefs.SetString("LastLoginUserIp", "127.0.0.1");
        Func<DevSDK_LoginUI> show = () =>
        {
            // Opening the login asks Lua for the server list; the next DoString answers the
            // request the way Lua would.
            LuaManager.Ins.DoString("luanet.import_type('SDKSender').ShowLogin(true)");
            Equal("SetDEVSDKLoginServerList", LuaLog.Events().Last());
            LuaManager.Ins.DoString("luanet.import_type('UGUIHelper').SetDEVSDKLoginServerList('10.0.0.9,Other:127.0.0.1,Local')");
            True(World.RunUntil(() => UiRoot.transform.childCount > 0));
            return sdk.GetComponent<DevSDK_LoginUI>();
        };
        var panel = show();
        var drop = Panel.GetComponentInChildren<Dropdown>();
        Equal(new[] { "Other", "Local" }, drop.options.Select(o => o.text));
        Equal(1, drop.value);
        GameObjectHelper.FindChildByName(Panel, "accuntInput").GetComponent<InputField>().text = "tester";
        LuaLog.Clear();
        Click("submitBtn");
        Events("SDKUserLogin", "StartDoSDKLogin", "LoginToServerSuccess|{\"token\":\"dev\"}");
        // The account field's text is posted to /debuglogin as DeviceID.
        Equal("/debuglogin {\"DeviceID\":\"tester\"}", login.Bodies.Single());
        Equal(new[] { "tester", "127.0.0.1", "17800" }, new[] { "Name", "Ip", "Port" }.Select(k => PlayerPrefs.GetString("LastLoginUser" + k)));
        // Unity's == treats a destroyed component as null, so submitting destroyed the panel and
        // its UI.
        True(panel == null && UiRoot.transform.childCount == 0);

        // Shown again: the account and server are remembered.
        SDKReceiver.GetLoginToken(true);
        show();
        Equal("tester", Panel.GetComponentInChildren<InputField>().text);
        Equal(1, Panel.GetComponentInChildren<Dropdown>().value);
        // Holding PageDown for a single frame closes the panel without submitting.
        Input.SetKey(KeyCode.PageDown, true);
        World.Run(1);
        Input.SetKey(KeyCode.PageDown, false);
        True(UiRoot.transform.childCount == 0 && sdk.GetComponent<DevSDK_LoginUI>() == null);
        SDKReceiver.GetLoginToken(true);

        // An empty server list: refused, without a throw.
        SDKSender.ShowLogin(true);
        True(World.RunUntil(() => UiRoot.transform.childCount > 0));
        Empty(Panel.GetComponentInChildren<Dropdown>().options);
        LuaLog.Clear();
        Click("submitBtn");
        Events("SDKUserLogin", "StartDoSDKLogin", "NetworkConnectFail");
        Single(login.Bodies);
        // A refused login clears the saved IP.
        True(string.IsNullOrEmpty(PlayerPrefs.GetString("LastLoginUserIp")));
    }

    [Fact]
    public void J56_BugReportWritesSessionLogAndUploadsItAtNextStart()
    {
        World.Reset();
        // Saved here and restored at the end, since GlobeVar values outlive this test.
        string bugUrl = GlobeVar.BugReportUrl;
        int bugMax = GlobeVar.bugMaxLen;
        var forms = new List<Dictionary<string, string>>();
        using var server = new TestServer().Map("/bug", (req, rsp) =>
        {
            // Each form value is URL-decoded twice, matching how the uploader encodes it. The
            // query string is kept under the key "?".
            var form = new StreamReader(req.InputStream).ReadToEnd().Split('&').ToDictionary(kv => kv.Split('=')[0], kv => WebUtility.UrlDecode(WebUtility.UrlDecode(kv.Split('=')[1])));
            form["?"] = req.Url.Query;
            lock (forms) forms.Add(form);
        });
        GlobeVar.BugReportUrl = server.Url + "/bug";
        // A 200 KB limit keeps the first upload from being truncated.
        GlobeVar.bugMaxLen = 200 * 1024;
        GlobeVar.SetParam("server_id", "s9");
        DirDefine.InitDirDefine();
        var logFile = Path.Combine(DirDefine.DOCUMENT_DIR, "_card_log.log");
        File.Delete(logFile);
        Action start = () =>
        {
            new GameObject("GameManager").AddComponent<BugReport>();
            World.Run(1);
            // The upload of a previous log waits for this event after BugReport's first frame.
            Fire("BinaryPackageParamInitized");
        };

        start();
        Debug.Log("plain line");
        Debug.LogWarning("warn one");
        Debug.LogError("error two");
        Debug.LogException(new InvalidOperationException("boom"));
        Debug.LogWarning("Animator has not been initialized");
        // These values come back in the upload as svr, login_id, actor_id and actor_name.
        Fire("BUGREPORT_CONNECT", "10.1.1.1:15751");
        Fire("BUGREPORT_LOGIN", "L77");
        Fire("BUGREPORT_ENTER_SCENE", "A5", "Ann");
        World.Run(1);
        var text = File.ReadAllText(logFile);
        // The log header is the Time, Bin and Local fields followed by backtick-delimited device
        // info whose params end with server_id. The upload splits the same text into version,
        // deviceinfo and content.
        Matches(@"^Time\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\]Bin\[[^\]]*\]Local\[[^\]]*\]`dev=[^;]*;uid=" + SystemInfo.deviceUniqueIdentifier + ";os=[^;]*;mem=\\d+;server_id=s9;`", text);
        True(text.Contains("\t(W)warn one") && text.Contains("\t(E)error two") && text.Contains("boom"));
        False(text.Contains("plain line") || text.Contains("Animator has not"));
        Empty(forms);

        // Next start: the previous session's log is posted and deleted.
        FrameLoop.Reset();
        start();
        // The file is deleted at start, before the upload has been received.
        False(File.Exists(logFile));
        True(World.RunUntil(() => { lock (forms) return forms.Count == 1; }, 300, 5));
        var f = forms[0];
        True(f["version"].StartsWith("Time[") && f["deviceinfo"].StartsWith("dev=") && f["content"].Contains("\t(E)error two"));
        Equal(new[] { "?platform=1", "10.1.1.1:15751", "L77", "A5", "Ann" }, new[] { f["?"], f["svr"], f["login_id"], f["actor_id"], f["actor_name"] });

        // On mobile data only bugMaxLen bytes of the log go; at shutdown it is sent too.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        GlobeVar.bugMaxLen = 300;
        for (int i = 0; i < 20; i++) Debug.LogError("long error line number " + i);
        World.Run(1);
        True(new FileInfo(logFile).Length > 600);
        Fire("GameShutdown");
        False(File.Exists(logFile));
        True(World.RunUntil(() => { lock (forms) return forms.Count == 2; }, 300, 5));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        f = forms[1];
        // The 3 bytes of the file's UTF-8 BOM count in bugMaxLen.
        Equal(297, Encoding.UTF8.GetByteCount(f["version"] + "`" + f["deviceinfo"] + "`" + f["content"]));
        // Restores the values changed above.
        GlobeVar.SetParam("server_id", "");
        GlobeVar.BugReportUrl = bugUrl;
        GlobeVar.bugMaxLen = bugMax;
    }

    [Fact]
    public void J57_AnalyticsEventsReachTheService()
    {
        World.Reset();
        // Clears the recorded analytics lists, which persist across tests.
        Analytics.transactions.Clear();
        Analytics.customEvents.Clear();
        SetAnalyticsEnabled(true);
        SetUserId("u42");
        Transaction("gem_pack", 4.99f, "USD");
        BeginCustomEvent();
        CustomEventAddInt("level", 7);
        CustomEventAddFloat("time", 1.5f);
        CustomEventAddString("map", "forest");
        SendCustomEvent("level_done");
        SendCustomEvent("bare");
        SetAnalyticsEnabled(false);
        SendCustomEvent("off");
        SetAnalyticsEnabled(true);
        var t = Analytics.transactions.Single();
        // The amount is rounded to two places and compared as the decimal 4.99.
        Equal(new object[] { "u42", "gem_pack", 4.99m }, new object[] { Analytics.userId, t.productId, Math.Round(t.amount, 2) });
        Equal(new[] { "level_done", "bare" }, Analytics.customEvents.Select(e => e.name));
        Equal(new object[] { 7, 1.5f, "forest" }, new[] { "level", "time", "map" }.Select(k => Analytics.customEvents[0].data[k]));
        Null(Analytics.customEvents[1].data);
    }

    [Fact]
    public void J58_CaptureKeptAndImagesResized()
    {
        using var boot = Boot();
        var native = GameObject.Find("_ROOT/GLOBAL_MANAGER/NativeManager").GetComponent<NativeManager>();
        // The last four arguments are rectangle fractions x, y, width, height: 0.5 × 1 gives
        // Screen.width/2 by Screen.height. The texture only appears after the next frame.
        native.UploadCaptureScreen("shot/", true, true, false, 0f, 0f, 0.5f, 1f);
        Null(native.PickedTexture);
        World.Run(1);
        var first = native.PickedTexture;
        Equal(new[] { Screen.width / 2, Screen.height }, new[] { first.width, first.height });
        Equal("shot/", native.GetUploadPreFix());
        native.UploadCaptureScreen("shot2/", true, true, false, 0.25f, 0.5f, 0.25f, 0.5f);
        World.Run(2);
        // A new capture destroys the previous texture.
        True(first == null);
        Equal(new[] { Screen.width / 4, Screen.height / 2 }, new[] { native.PickedTexture.width, native.PickedTexture.height });

        var src = new Texture2D(1600, 1200);
        var scaled = native.ProcessImageSizeToGivenSize(src, 400, 300, 0, 0, false, false);
        // Cropped to 256×256 from the offset 100, 50 with both flags set; the first call scales
        // 1600×1200 down to 400×300.
        var cut = native.ProcessImageSizeToGivenSize(src, 256, 256, 100, 50, true, true);
        Equal(new[] { 400, 300, 256, 256 }, new[] { scaled.width, scaled.height, cut.width, cut.height });
        World.Run(1);
        // The source texture is destroyed one frame after processing.
        True(src == null);
        native.DisposeNativePickedImage();
        Null(native.PickedTexture);

        // Both image events set the upload prefix at once, without waiting a frame.
        Fire("GetImageFromGallery", "avatar/", 1.0, true);
        Equal("avatar/", native.GetUploadPreFix());
        Fire("GetImageFromCamera", "cam/", 0.0, false);
        Equal("cam/", native.GetUploadPreFix());
    }

    [Fact]
    public void J59_SystemInputAndUtilities()
    {
        using var boot = Boot();
        var input = GameObject.Find("_ROOT/GLOBAL_MANAGER/SystemInput");
        Action send = () =>
        {
            // Pressing Escape for one frame reports the Android back key. Of the four messages
            // that follow, focus false fires nothing, which is why four events come from five
            // inputs.
            Input.SetKey(KeyCode.Escape, true);
            World.Run(1);
            Input.SetKey(KeyCode.Escape, false);
            input.SendMessage("OnApplicationPause", true);
            input.SendMessage("OnApplicationFocus", false);
            input.SendMessage("OnApplicationPause", false);
            input.SendMessage("OnApplicationFocus", true);
        };
        send();
        Equal(new[] { "SystemInput|androidBackKey", "AppPause", "AppResume", "AppFocus" }, LuaLog.Events());
        // A new VM, not yet started (as at a reload): only the focus gets through.
        LuaManager.Ins.Init();
        LuaManager.Ins.DoString("EventLog = {} function CSharpFireEvent(...) EventLog[#EventLog+1] = table.pack(...) end");
        LuaFunSet.Init();
        send();
        Equal(new[] { "AppFocus" }, LuaLog.Events());

        // The boot set never sleep: off first.
        SetNeverSleep(false);
        Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        SetNeverSleep(true);
        Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Func<NetworkReachability, bool[]> net = r => { Application.internetReachability = r; return new[] { IsNetworkEnable(), IsWifiEnable() }; };
        // Carrier data counts as network but not as Wi-Fi.
        Equal(new[] { true, false }, net(NetworkReachability.ReachableViaCarrierDataNetwork));
        False(net(NetworkReachability.NotReachable)[0]);
        True(net(NetworkReachability.ReachableViaLocalAreaNetwork)[1]);
        // Low memory means under 750 MB of system memory.
        Equal(SystemInfo.systemMemorySize < 750, IsLowMemory());
        Equal(string.Format("os[{0}] name[{1}] uid[{2}]", SystemInfo.operatingSystem, SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier), GetFullDeviceInfo());
        string clip = "x";
        const string Utils = "AndroidJava CallStatic com.obvivo.android.Utils.";
        // The two activity calls appear with their prefix stripped by Calls; the clipboard calls
        // are static, so the full prefix is kept.
        Equal(new[] { "quitApp()", "restartApp()", Utils + "setClipboardString(hello)", Utils + "getClipboardString()" }, Calls(() =>
        {
            QuitApp();
            RestartApp();
            SetClipBoardString("hello");
            clip = GetClipBoardString();
        }));
        // The clipboard read gives null here, replacing the "x" set above.
        Null(clip);
    }
}
