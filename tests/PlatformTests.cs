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

public class PlatformTests
{
    const string SdkPath = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

    static void Click(GameObject root, string name)
    {
        GameObjectHelper.FindChildByName(root, name).GetComponent<Button>().OnPointerClick(new PointerEventData(null));
    }

    // Steps frames (HTTP may be on the way) until Lua has as many events as wanted, then checks them.
    static void Events(params string[] want)
    {
        Assert.True(World.RunUntil(() => LuaLog.Events().Count >= want.Length, 300, 5));
        Assert.Equal(want, LuaLog.Events());
    }

    [Fact]
    public void J53_PlatformSdkLoginLogoutPayAndExit()
    {
        World.Reset();
        // The shipped Config's sdkLoginUrl is on 127.0.0.1:18080.
        using var server = new PortServer(18080) { Answer = "{\"session\":\"s1\"}" };
        TestServer boot = null;
        Assert.Equal(new[] { "sendEventPoint(GAME_INIT_ST)", "init(" + SdkPath + ")" }, Plat.Calls(() => boot = World.Boot()).Take(2));
        using var _ = boot;
        Assert.Equal("Android_HJ", SDKSender.GetSDKType());
        GameObject sdk = GameObject.Find(SdkPath);
        LuaLog.Clear();

        // The phone's callbacks, sent as UnitySendMessage sends them.
        Assert.Equal(new[] { "sendEventPoint(GAME_INIT_FIN)", "login()", "showUserCenter()", "showExitGameView(bye)", "isSupportUserCenter()" }, Plat.Calls(() =>
        {
            sdk.SendMessage("InitResult", "success");
            SDKSender.ShowLogin(true);
            SDKSender.ShowUserCenter();
            SDKSender.SendSDKCommand("ShowExitGameView", "bye");
            Assert.Equal(GlobeVar.v2GameId, SDKSender.GetSDKParam("GAMEID"));
            Assert.True(string.IsNullOrEmpty(SDKSender.GetSDKParam("supportUserCenter")));
        }));
        Assert.True(SDKReceiver.IsSDKReady());
        Assert.Contains("sendEventPoint(GAME_LOGIN_OK)", Plat.Calls(() => sdk.SendMessage("LoginResultSuccess", "1|||x|||hjch|||y|||uid42|||tok99")));
        Events("SDKUserLogin", "LoginToServerSuccess|{\"session\":\"s1\"}");
        Assert.Contains("\"HJUid\":\"uid42\",\"HJToken\":\"tok99\"", server.Bodies[0]);
        Assert.Contains("\"HJChannel\":\"hjch\",\"Version\":\"" + GlobeVar.binaryVersion + "\"", server.Bodies[0]);
        Assert.Equal("1|||x|||hjch|||y|||uid42|||tok99", SDKReceiver.GetLoginToken(false));
        Assert.True(SDKSender.IsSessionVaild());
        Assert.DoesNotContain("login()", Plat.Calls(() => SDKSender.ShowLogin(true)));

        LuaLog.Clear();
        Assert.Contains("logout()", Plat.Calls(() =>
        {
            sdk.SendMessage("LogoutResult", "");
            sdk.SendMessage("PaySuccess", "order1");
            sdk.SendMessage("PayFail", "order2");
            sdk.SendMessage("ExitApp", "now");
            SDKSender.Logout();
        }));
        Events("SDKUserLogout", "SDKGameLogout", "RechargePending|order1", "RechargeFailed|order2", "ApplicationExit|now");
        Assert.False(SDKSender.IsSessionVaild());

        // The login server refuses: Lua hears of the failure.
        LuaLog.Clear();
        server.Status = 500;
        sdk.SendMessage("LoginResultSuccess", "1|||x|||hjch|||y|||uid7|||tok7");
        Events("SDKUserLogin", "NetworkConnectFail");
        Assert.Equal(2, server.Count);
    }

    [Fact]
    public void J54_PaymentThroughSdkAndDevPanel()
    {
        World.Reset();
        using var boot = World.Boot();
        GameObject sdk = GameObject.Find(SdkPath), uiRoot = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
        LuaLog.Clear();
        // Pay through the SDK: the ten strings reach the phone; nothing answers paid.
        Assert.Equal(new[] { "pay(6, Gems, p1, Game, Ann, u1, cp, 9, s1, ord7)" }, Plat.Calls(() =>
        {
            SDKSender.ShowPay("6", "Gems", "p1", "Game", "Ann", "u1", "cp", "9", "s1", "ord7");
            SDKSender.ShowGAEAPay("app", "s1", "u1", "6", "ord8", "gem", "6", "ext", "USD", "sig");
        }));
        World.Run(5);
        Assert.Empty(LuaLog.Events());

        // The dev SDK: its panel posts the recharge to the game server address it was given.
        using var pay = new PortServer(24865) { Answer = "unpaid" };
        SDKSender.SetSenderImpl(new SDKSender_Dev());
        sdk.AddComponent<SDKReceiver_Dev>();
        SDKSender.SendSDKCommand("SetGameServerAddress", "127.0.0.1");
        SDKSender.ShowGAEAPay("app1", "s3", "u1", "6", "ord8", "gem", "6", "ext", "USD", "ignored");
        World.Run(4);
        Assert.Equal("PanelDevSDKPayment(Clone)", uiRoot.transform.GetChild(0).name);
        var logs = Plat.Logs(() =>
        {
            Click(uiRoot, "confirmBtn");
            Assert.True(World.RunUntil(() => LuaLog.Events().Count > 0 && pay.Count > 0, 300, 5));
            World.RunUntil(() => false, 10, 5);
        });
        Assert.Equal(new[] { "RechargePending|1" }, LuaLog.Events());
        Assert.Equal(0, uiRoot.transform.childCount);
        string md5 = string.Concat(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes("app1s3u16ord8gem6extUSDPAY_SIGN_KEY_PLACEHOLDER")).Select(b => b.ToString("x2")));
        Assert.Equal("/proxy_gaeapay_recharge appid=app1&serverid=s3&uid=u1&amount=6&orderid=ord8&item=gem&actual_amount=6&payext=ext&currency=USD&signature=" + md5, pay.Bodies[0]);
        Assert.Contains("PayCallback:unpaid", logs);

        // Cancelled: nothing posted, the SDK reports a failed recharge.
        LuaLog.Clear();
        SDKSender.ShowPay("6", "Gems", "p1", "Game", "Ann", "u1", "cp", "9", "s1", "ord7");
        World.Run(4);
        Click(uiRoot, "cancelBtn");
        World.Run(8);
        Assert.Equal(new[] { "RechargeFailed|0" }, LuaLog.Events());
        Assert.Equal(1, pay.Count);
    }

    [Fact]
    public void J55_DevLoginPanel()
    {
        World.Reset();
        using var boot = World.Boot();
        GameObject sdk = GameObject.Find(SdkPath), uiRoot = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
        using var login = new PortServer(18080) { Answer = "{\"token\":\"dev\"}" };
        SDKSender.SetSenderImpl(new SDKSender_Dev());
        sdk.AddComponent<SDKReceiver_Dev>();
        SDKSender.InitSDK();
        Assert.True(SDKReceiver.IsSDKReady());
        World.Run(1);
        SDKReceiver.GetLoginToken(true);
        PlayerPrefs.SetString("LastLoginUserIp", "127.0.0.1");
        Func<DevSDK_LoginUI> show = () =>
        {
            SDKSender.ShowLogin(true);
            var ui = sdk.GetComponent<DevSDK_LoginUI>();
            Assert.Equal("SetDEVSDKLoginServerList", LuaLog.Events().Last());
            ui.serverListStr = "10.0.0.9,Other:127.0.0.1,Local";
            World.Run(4);
            return ui;
        };
        var panel = show();
        GameObject layout = uiRoot.transform.GetChild(0).gameObject;
        var drop = layout.GetComponentInChildren<Dropdown>();
        Assert.Equal(new[] { "Other", "Local" }, drop.options.Select(o => o.text));
        Assert.Equal(1, drop.value);
        GameObjectHelper.FindChildByName(layout, "accuntInput").GetComponent<InputField>().text = "tester";
        LuaLog.Clear();
        Click(layout, "submitBtn");
        Events("SDKUserLogin", "StartDoSDKLogin", "LoginToServerSuccess|{\"token\":\"dev\"}");
        Assert.Equal("/debuglogin {\"DeviceID\":\"tester\"}", login.Bodies.Single());
        Assert.Equal(new[] { "tester", "127.0.0.1", "17800" }, new[] { "LastLoginUserName", "LastLoginUserIp", "LastLoginUserPort" }.Select(k => PlayerPrefs.GetString(k)));
        Assert.True(panel == null && uiRoot.transform.childCount == 0);

        // Shown again: the account and server are remembered.
        SDKReceiver.GetLoginToken(true);
        show();
        layout = uiRoot.transform.GetChild(0).gameObject;
        Assert.Equal("tester", layout.GetComponentInChildren<InputField>().text);
        Assert.Equal(1, layout.GetComponentInChildren<Dropdown>().value);
        Input.SetKey(KeyCode.PageDown, true);
        World.Run(1);
        Input.SetKey(KeyCode.PageDown, false);
        Assert.True(uiRoot.transform.childCount == 0 && sdk.GetComponent<DevSDK_LoginUI>() == null);
        SDKReceiver.GetLoginToken(true);

        // An empty server list: refused, without a throw.
        SDKSender.ShowLogin(true);
        World.Run(4);
        layout = uiRoot.transform.GetChild(0).gameObject;
        Assert.Empty(layout.GetComponentInChildren<Dropdown>().options);
        LuaLog.Clear();
        Click(layout, "submitBtn");
        Events("SDKUserLogin", "StartDoSDKLogin", "NetworkConnectFail");
        Assert.Single(login.Bodies);
        Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString("LastLoginUserIp")));
    }

    [Fact]
    public void J56_BugReportWritesSessionLogAndUploadsItAtNextStart()
    {
        World.Reset();
        var forms = new List<Dictionary<string, string>>();
        var queries = new List<string>();
        using var server = new TestServer().Map("/bug", (req, rsp) =>
        {
            var form = new StreamReader(req.InputStream).ReadToEnd().Split('&').ToDictionary(kv => kv.Split('=')[0], kv => WebUtility.UrlDecode(WebUtility.UrlDecode(kv.Split('=')[1])));
            lock (forms) { forms.Add(form); queries.Add(req.Url.Query); }
        });
        GlobeVar.BugReportUrl = server.Url + "/bug";
        GlobeVar.bugMaxLen = 200 * 1024;
        GlobeVar.SetParam("server_id", "s9");
        DirDefine.InitDirDefine();
        string logFile = Path.Combine(DirDefine.DOCUMENT_DIR, "_card_log.log");
        File.Delete(logFile);

        new GameObject("GameManager").AddComponent<BugReport>();
        World.Run(1);
        Eventer.Fire("BinaryPackageParamInitized");
        Debug.Log("plain line");
        Debug.LogWarning("warn one");
        Debug.LogError("error two");
        Debug.LogException(new InvalidOperationException("boom"));
        Debug.LogWarning("Animator has not been initialized");
        Eventer.Fire("BUGREPORT_CONNECT", "10.1.1.1:15751");
        Eventer.Fire("BUGREPORT_LOGIN", "L77");
        Eventer.Fire("BUGREPORT_ENTER_SCENE", "A5", "Ann");
        World.Run(1);
        string text = File.ReadAllText(logFile);
        Assert.Matches(@"^Time\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\]Bin\[[^\]]*\]Local\[[^\]]*\]`dev=[^;]*;uid=" + SystemInfo.deviceUniqueIdentifier + ";os=[^;]*;mem=\\d+;server_id=s9;`", text);
        Assert.True(text.Contains("\t(W)warn one") && text.Contains("\t(E)error two") && text.Contains("boom"));
        Assert.False(text.Contains("plain line") || text.Contains("Animator has not"));
        Assert.Empty(forms);

        // Next start: the previous session's log is posted and deleted.
        FrameLoop.Reset();
        new GameObject("GameManager").AddComponent<BugReport>();
        World.Run(1);
        Eventer.Fire("BinaryPackageParamInitized");
        Assert.False(File.Exists(logFile));
        Assert.True(World.RunUntil(() => { lock (forms) return forms.Count == 1; }, 300, 5));
        Assert.Equal("?platform=1", queries[0]);
        var f = forms[0];
        Assert.True(f["version"].StartsWith("Time[") && f["deviceinfo"].StartsWith("dev=") && f["content"].Contains("\t(E)error two"));
        Assert.Equal(new[] { "10.1.1.1:15751", "L77", "A5", "Ann" }, new[] { f["svr"], f["login_id"], f["actor_id"], f["actor_name"] });

        // On mobile data only bugMaxLen bytes of the log go; at shutdown it is sent too.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        GlobeVar.bugMaxLen = 300;
        for (int i = 0; i < 20; i++) Debug.LogError("long error line number " + i);
        World.Run(1);
        Assert.True(new FileInfo(logFile).Length > 600);
        Eventer.Fire("GameShutdown");
        Assert.True(World.RunUntil(() => { lock (forms) return forms.Count == 2; }, 300, 5));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(File.Exists(logFile));
        f = forms[1];
        // The 3 bytes of the file's UTF-8 BOM count in bugMaxLen.
        Assert.Equal(297, Encoding.UTF8.GetByteCount(f["version"] + "`" + f["deviceinfo"] + "`" + f["content"]));
        GlobeVar.SetParam("server_id", "");
    }

    [Fact]
    public void J57_AnalyticsEventsReachTheService()
    {
        World.Reset();
        Analytics.transactions.Clear();
        Analytics.customEvents.Clear();
        UnityAnalytics.SetAnalyticsEnabled(true);
        UnityAnalytics.SetUserId("u42");
        UnityAnalytics.Transaction("gem_pack", 4.99f, "USD");
        UnityAnalytics.BeginCustomEvent();
        UnityAnalytics.CustomEventAddInt("level", 7);
        UnityAnalytics.CustomEventAddFloat("time", 1.5f);
        UnityAnalytics.CustomEventAddString("map", "forest");
        UnityAnalytics.SendCustomEvent("level_done");
        UnityAnalytics.SendCustomEvent("bare");
        UnityAnalytics.SetAnalyticsEnabled(false);
        UnityAnalytics.SendCustomEvent("off");
        UnityAnalytics.SetAnalyticsEnabled(true);
        Assert.Equal("u42", Analytics.userId);
        Assert.Equal("gem_pack", Analytics.transactions.Single().productId);
        Assert.Equal(4.99m, Math.Round(Analytics.transactions.Single().amount, 2));
        Assert.Equal(new[] { "level_done", "bare" }, Analytics.customEvents.Select(e => e.name));
        var data = Analytics.customEvents[0].data;
        Assert.Equal(new object[] { 7, 1.5f, "forest" }, new[] { data["level"], data["time"], data["map"] });
        Assert.Null(Analytics.customEvents[1].data);
    }

    [Fact]
    public void J58_CaptureKeptAndImagesResized()
    {
        World.Reset();
        new GameObject("ActorCamera", typeof(Camera), typeof(SceneCaptureControl));
        var native = new GameObject("Native").AddComponent<NativeManager>();
        World.Run(1);
        native.UploadCaptureScreen("shot/", true, true, false, 0f, 0f, 0.5f, 1f);
        Assert.Null(native.PickedTexture);
        World.Run(1);
        Texture2D first = native.PickedTexture;
        Assert.Equal(new[] { Screen.width / 2, Screen.height }, new[] { first.width, first.height });
        Assert.Equal("shot/", native.GetUploadPreFix());
        native.UploadCaptureScreen("shot2/", true, true, false, 0.25f, 0.5f, 0.25f, 0.5f);
        World.Run(2);
        Assert.True(first == null);
        Assert.Equal(new[] { Screen.width / 4, Screen.height / 2 }, new[] { native.PickedTexture.width, native.PickedTexture.height });

        var src = new Texture2D(1600, 1200);
        Texture2D scaled = native.ProcessImageSizeToGivenSize(src, 400, 300, 0, 0, false, false);
        Texture2D cut = native.ProcessImageSizeToGivenSize(src, 256, 256, 100, 50, true, true);
        Assert.Equal(new[] { 400, 300, 256, 256 }, new[] { scaled.width, scaled.height, cut.width, cut.height });
        World.Run(1);
        Assert.True(src == null);
        native.DisposeNativePickedImage();
        Assert.Null(native.PickedTexture);

        Eventer.Fire("GetImageFromGallery", "avatar/", 1.0, true);
        Assert.Equal("avatar/", native.GetUploadPreFix());
        Eventer.Fire("GetImageFromCamera", "cam/", 0.0, false);
        Assert.Equal("cam/", native.GetUploadPreFix());
    }

    [Fact]
    public void J59_SystemInputAndUtilities()
    {
        World.Reset();
        using var boot = World.Boot();
        GameObject input = GameObject.Find("_ROOT/GLOBAL_MANAGER/SystemInput");
        Action send = () =>
        {
            Input.SetKey(KeyCode.Escape, true);
            World.Run(1);
            Input.SetKey(KeyCode.Escape, false);
            World.Run(1);
            input.SendMessage("OnApplicationPause", true);
            input.SendMessage("OnApplicationFocus", false);
            input.SendMessage("OnApplicationPause", false);
            input.SendMessage("OnApplicationFocus", true);
        };
        LuaLog.Clear();
        send();
        Assert.Equal(new[] { "SystemInput|androidBackKey", "AppPause", "AppResume", "AppFocus" }, LuaLog.Events());
        // A new VM not yet started (as GameManager makes at a reload): only the focus gets through.
        LuaManager.Ins.Init();
        LuaManager.Ins.DoString("EventLog = {} function CSharpFireEvent(...) EventLog[#EventLog+1] = table.pack(...) end");
        LuaFunSet.Init();
        send();
        Assert.Equal(new[] { "AppFocus" }, LuaLog.Events());

        SystemUtils.SetNeverSleep(true);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        SystemUtils.SetNeverSleep(false);
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        Func<NetworkReachability, bool[]> net = r => { Application.internetReachability = r; return new[] { SystemUtils.IsNetworkEnable(), SystemUtils.IsWifiEnable() }; };
        Assert.Equal(new[] { true, false }, net(NetworkReachability.ReachableViaCarrierDataNetwork));
        Assert.False(net(NetworkReachability.NotReachable)[0]);
        Assert.True(net(NetworkReachability.ReachableViaLocalAreaNetwork)[1]);
        Assert.Equal(SystemInfo.systemMemorySize < 750, SystemUtils.IsLowMemory());
        SystemUtils.SetQualityLevel(2);
        Assert.Equal(2, SystemUtils.GetCurrentQualityLevel());
        Assert.Equal(string.Format("os[{0}] name[{1}] uid[{2}]", SystemInfo.operatingSystem, SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier), SystemUtils.GetFullDeviceInfo());
        string clip = "x";
        Assert.Equal(new[] { "quitApp()", "restartApp()", "AndroidJava CallStatic com.obvivo.android.Utils.setClipboardString(hello)", "AndroidJava CallStatic com.obvivo.android.Utils.getClipboardString()" }, Plat.Calls(() =>
        {
            SystemUtils.QuitApp();
            SystemUtils.RestartApp();
            SystemUtils.SetClipBoardString("hello");
            clip = SystemUtils.GetClipBoardString();
        }));
        Assert.Null(clip);
    }
}
