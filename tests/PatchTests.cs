/*
 * Drives the version check, patch download and install, VFS reads, bundle routing and scene
 * loading through World.Boot, with a local server for the patch CDN and the boot object serving
 * version.xml. The helpers build each patch as nested zips: a desc entry serialized as JSON, a
 * dependency manifest, a VFS archive holding a Boot.lua made from the shipped one plus marker Lua,
 * and the listed bundles. Tests fire GameReload through Eventer and wait with World.RunUntil. They
 * then check the events recorded by Track, the requests the server logged, the files under
 * persistentDataPath and globals read back from Lua. Files under the test's Assets copy must be
 * written before World.Boot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Hot patch, VFS, bundles, scene change and downloads (J4-J11), on test-built patch data served from 127.0.0.1.</summary>
public class PatchTests
{
    static byte[] U(string s) { return Encoding.UTF8.GetBytes(s); }
    /// <summary>
    /// Resolves a path under persistentDataPath, the document folder where the game writes version
    /// records, patches and released archives.
    /// </summary>
    static string Doc(string rel) { return Path.Combine(Application.persistentDataPath, rel); }

    // A stand-in bundle: a zip whose entry names are the asset names.
    internal static byte[] Zip(params (string name, byte[] data)[] entries)
    {
        var ms = new MemoryStream();
        // leaveOpen is true so the MemoryStream survives disposing the archive, which is when the
        // zip's central directory is written; that is why ToArray runs after the using block.
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (n, d) in entries) using (var s = z.CreateEntry(n).Open()) s.Write(d, 0, d.Length);
        return ms.ToArray();
    }

    // The shipped Boot.lua (read from the shipped LuaScript archive) with extra Lua after it.
    static byte[] BootLua(string extra)
    {
        var pkg = new VFSPackage();
        // The shipped LuaScript archive is opened straight from the repository's Resources folder,
        // and Load must succeed for the test to go on.
        Assert.True(pkg.Load(World.Root + "/Assets/Resources/BinaryData/Stream/LuaScript.bytes", true, false));
        return U(pkg.ReadText("Boot.lua") + "\n" + extra + "\n");
    }

    static int[] V(string v) { return v.Split('.').Select(int.Parse).ToArray(); }

    static byte[] Desc(string src, string dst, int code, string[] bundles)
    {
        // The desc is JSON with the type tag PatchDesc and fields for the source, destination,
        // build code and bundle list, stored as desc.asset inside its own zip.
        var desc = new { type = "PatchDesc", fields = new { sourceVersion = V(src), destVersion = V(dst), destBuildCode = code, bundleList = bundles } };
        return Zip(("desc.asset", JsonSerializer.SerializeToUtf8Bytes(desc)));
    }

    static byte[] Manifest(params string[] bundles)
    {
        // Each bundle maps to an empty dependency array, so no bundle depends on another.
        return Zip(("AssetBundleManifest.json", JsonSerializer.SerializeToUtf8Bytes(new { bundles = bundles.ToDictionary(b => b, b => new string[0]) })));
    }

    // One patch step: desc, the Lua archive for this build, the dep manifest and the listed bundles.
    static byte[] Patch(string src, string dst, int code, string lua, params (string name, byte[] data)[] bundles)
    {
        string[] names = bundles.Select(b => b.name).ToArray();
        // The dependency manifest is placed by build code: code 10 puts it at
        // assets/_p/p_10/dep.bytes, which J4 expects to find installed as Patch/p_10/dep.
        var list = new List<(string, byte[])> { ("assets/_p/desc.bytes", Desc(src, dst, code, names)), ("assets/_p/p_" + code + "/dep.bytes", Manifest(names)) };
        // The Lua archive goes into its own zip at the luascript32 path, which J4 expects released
        // as BinaryData/Stream/LuaScript32.bytes.
        list.Add(("assets/_p/vfs.bytes", Zip(("assets/resources/binarydata/stream/luascript32.bytes", Vfs.Build(false, null, ("Boot.lua", BootLua(lua)))))));
        list.AddRange(bundles.Select(b => ("assets/_p/" + b.name + ".bytes", b.data)));
        return Zip(list.ToArray());
    }

    internal static void Serve(TestServer s, string path, byte[] body)
    {
        // The content length is set before the body is written, so clients get the size in the
        // response header.
        s.Map(path, (q, r) => { r.ContentLength64 = body.Length; r.OutputStream.Write(body, 0, body.Length); });
    }

    // The C# events (Eventer) as "name|arg|...", heard while owner lives.
    static List<string> Track(GameObject owner, params string[] names)
    {
        var log = new List<string>();
        var scope = new Eventer.Scope(owner);
        // Null args count as none, so an event fired with just a url logs name|url, and one fired
        // with no args logs only its name.
        foreach (string n in names) scope.Listen(n, a => log.Add(string.Join("|", new object[] { n }.Concat(a ?? new object[0]))));
        return log;
    }

    // A file under the test's copy of Assets, written before World.Boot copies the shipped Assets around it.
    static void Asset(string rel, byte[] data)
    {
        // The test's Assets copy sits in the parent folder of persistentDataPath.
        string path = Path.GetDirectoryName(Application.persistentDataPath) + "/Assets/" + rel;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    static object Lua(string chunk) { return LuaManager.Ins.DoString(chunk)[0]; }

    /// <summary>
    /// Looks up a patch UI element by name anywhere under the UI root.
    /// </summary>
    static GameObject PatchUI(string child) { return GameObjectHelper.FindChildByName(GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT"), child); }

    [Fact]
    public void J4_HotPatchOnMobileDataInstallsChainAndBootsPatchedLua()
    {
        World.Reset();
        using (var cdn = new TestServer())
        using (var boot = World.Boot())
        {
            // Track hooks GameManager's object before the reload, so every download event of the
            // update is recorded.
            var ev = Track(GameManager.Ins.gameObject, "StartDownloadingFile", "DownloadingFileDone", "VersionUpdateFinished", "CdnPatchFileInvalid");
            var shown = new List<string>();
            // On each finished download this records the file name shown by the progress label,
            // which is expected below as p1 then p2.
            new Eventer.Scope(GameManager.Ins.gameObject).Listen("DownloadingFileDone", a => shown.Add(PatchUI("FileProgressName").GetComponent<Text>().text));
            byte[] p1 = Patch("1.0.0.0", "1.0.1.0", 10, "PatchedTo = '1.0.1.0'"), p2 = Patch("1.0.1.0", "1.0.1.1", 11, "PatchedTo = '1.0.1.1'");
            Serve(cdn, "/p1", p1);
            Serve(cdn, "/p2", p2);
            // The major step 1.0.1.0 goes first, though a direct jump to 1.0.1.1 is listed; the first mirror of step 1 is down.
            cdn.Map("/list.xml", string.Format("<list><p prev='1.0.0.0' next='1.0.1.1' url1='{0}/jump'/><p prev='1.0.0.0' next='1.0.1.0' url1='{0}/gone' url2='{0}/p1'/>"
                + "<p prev='1.0.1.0' next='1.0.1.1' size='{1}' url1='{0}/p2'/></list>", cdn.Url, p2.Length));
            boot.Map("/version.xml", "<version current='1.0.1.1' android='" + cdn.Url + "/list.xml'/>");
            var before = LuaManager.Ins.GetLuaState();
            // On a carrier data network the update waits for the player to confirm; the finally
            // restores the LAN setting for other tests.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            try
            {
                Eventer.Fire("GameReload");
                Assert.True(World.RunUntil(() => PatchUI("UpdateQuaryDialog") != null && PatchUI("UpdateQuaryDialog").activeSelf, 300, 5));
                World.Run(30);
                // No patch file is fetched until the confirm button is pressed.
                Assert.DoesNotContain(cdn.Requests, r => r.Contains("/p"));
                // The dialog shows p2's listed size in KB with two decimals, so 2048 bytes would
                // show as 2.00 KB.
                Assert.Contains(string.Format("{0:N2} KB", p2.Length / 1024f), PatchUI("ContentText").GetComponent<Text>().text);
                PatchUI("ConfirmUpdateBtn").GetComponent<Button>().onClick.Invoke();
                // The wait ends only on a new Lua state that has started and sees PatchedTo from
                // the second step's Boot.lua.
                Assert.True(World.RunUntil(() => LuaManager.Ins.GetLuaState() != before && LuaManager.Ins.IsLuaStarted() && "1.0.1.1".Equals(Lua("return PatchedTo")), 1500, 5));
            }
            finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
            // The dead mirror /gone starts with size 0 and never finishes; p1 follows from its
            // second url, then p2, and two VersionUpdateFinished events close the run.
            Assert.Equal(new[] { "StartDownloadingFile|" + cdn.Url + "/gone|0", "StartDownloadingFile|" + cdn.Url + "/p1|" + p1.Length, "DownloadingFileDone|" + cdn.Url + "/p1",
                "StartDownloadingFile|" + cdn.Url + "/p2|" + p2.Length, "DownloadingFileDone|" + cdn.Url + "/p2", "VersionUpdateFinished|2", "VersionUpdateFinished|0" }, ev);
            // The size probes may reach the server in either order: the order is the events'.
            Assert.True(World.RunUntil(() => cdn.Requests.Count >= 5, 300, 5));
            // Sorted ordinally, /p1 is fetched twice and /p2 once, while /jump, the direct entry,
            // is never requested.
            Assert.Equal(new[] { "GET /gone", "GET /list.xml", "GET /p1", "GET /p1", "GET /p2" }, cdn.Requests.OrderBy(r => r, StringComparer.Ordinal));
            Assert.Equal(new[] { "p1", "p2" }, shown);
            Assert.Equal("1.0.1.1", File.ReadAllText(Doc("BinaryData/Config/Version.bytes")));
            // Each desc is stored under its source version and each manifest under its build code,
            // and the Lua archive is released into BinaryData/Stream.
            foreach (string f in new[] { "Patch/1.0.0.0", "Patch/1.0.1.0", "Patch/p_10/dep", "Patch/p_11/dep", "BinaryData/Stream/LuaScript32.bytes" }) Assert.True(File.Exists(Doc(f)), f);
            Assert.False(File.Exists(Doc("BinaryData/_RELEASE.bytes")));
        }
    }

    [Fact]
    public void J4_BadPatchDataOnWifiStopsTheUpdate()
    {
        World.Reset();
        // The probe object exists before boot, so events fired during World.Boot are caught as
        // well.
        var ev = Track(new GameObject("probe"), "CdnPatchFileInvalid", "StartVersionPatchTask", "DownloadFileWriteError", "GameLaunchFailed", "VersionUpdateFinished");
        using (var cdn = new TestServer())
        {
            // A chain that stops short of current: nothing is downloaded (on Wi-Fi the update starts without asking).
            cdn.Map("/list.xml", "<list><p prev='1.0.0.0' next='1.0.1.0' url1='" + cdn.Url + "/p1'/></list>");
            using (var boot = World.Boot("<version current='1.0.1.1' android='" + cdn.Url + "/list.xml'/>", 300, () => ev.Count > 0))
            {
                World.Run(5);
                Assert.Equal(new[] { "CdnPatchFileInvalid" }, ev);
                Assert.Equal(new[] { "GET /list.xml" }, cdn.Requests);
                Assert.Contains("[1.0.0.0] 即将上线版本[1.0.1.1]", PatchUI("Hint").GetComponent<Text>().text);
                Assert.False(File.Exists(Doc("BinaryData/_RELEASE.bytes")));
                // A patch whose desc bundle holds no PatchDesc is refused as a write error.
                byte[] bad = Zip(("assets/_p/desc.bytes", Zip(("readme.bytes", U("no desc")))));
                // p1 now serves a patch whose desc zip holds only readme.bytes and no desc.asset.
                Serve(cdn, "/p1", bad);
                boot.Map("/version.xml", "<version current='1.0.1.0' android='" + cdn.Url + "/list.xml'/>");
                Eventer.Fire("GameReload");
                Assert.True(World.RunUntil(() => ev.Count > 3, 400, 5));
                Assert.Equal(new[] { "CdnPatchFileInvalid", "StartVersionPatchTask|1", "DownloadFileWriteError|1.0.1.0", "GameLaunchFailed|2" }, ev);
                Assert.True(GameManager.Ins.LaunchFailed);
                // The failed install leaves the version record at the shipped 1.0.0.0.
                Assert.Equal("1.0.0.0", File.ReadAllText(Doc("BinaryData/Config/Version.bytes")));
            }
        }
    }

    [Fact]
    public void J5_QaRedirectAndInstallNewBinaryPrompt()
    {
        World.Reset();
        // The qa redirect rewrites both globals, so the finally puts them back for later tests.
        string listUrl = GlobeVar.serverListUrl, port = GlobeVar.serverPort;
        try
        {
        using (var boot = World.Boot("<version current='0.9.0.0'><qa><x bin='0.9.0.0' serverListUrl='http://127.0.0.1:1/no' serverPort='1'/>"
            + "<x bin='1.0.0.0' serverListUrl='http://127.0.0.1:1/qa' serverPort='4242'/></qa></version>"))
        {
            Assert.Equal("http://127.0.0.1:1/qa", GlobeVar.serverListUrl);
            Assert.Equal("4242", GlobeVar.serverPort);
            var ev = Track(GameManager.Ins.gameObject, "VersionNeedInstallNewBinary", "VersionUpdateFinished", "ServerVersionFileInvalid");
            boot.Map("/version.xml", "<version current='1.1.0.0'><install android='http://127.0.0.1:1/new.apk' ios='http://127.0.0.1:1/ios'/></version>");
            Eventer.Fire("GameReload");
            Assert.True(World.RunUntil(() => ev.Count > 0, 300, 5));
            World.Run(10);
            Assert.Equal(new[] { "VersionNeedInstallNewBinary|http://127.0.0.1:1/new.apk" }, ev);
            Assert.True(PatchUI("OpenInstallURL").activeSelf);
            PatchUI("OpenInstallURL").GetComponent<Button>().onClick.Invoke();
            // The install button opens exactly that URL.
            Assert.Equal("http://127.0.0.1:1/new.apk", Application.lastOpenedURL);
            // A binary newer than the server without its <qa> entry is refused.
            boot.Map("/version.xml", "<version current='0.9.0.0'><qa><x bin='0.9.0.0' serverListUrl='x' serverPort='1'/></qa></version>");
            Eventer.Fire("GameReload");
            Assert.True(World.RunUntil(() => ev.Count > 1, 300, 5));
            Assert.Equal("ServerVersionFileInvalid", ev[1]);
        }
        }
        finally { GlobeVar.serverListUrl = listUrl; GlobeVar.serverPort = port; }
    }

    // Installed patches on disk before the start: 1.0.0.0 -> 1.0.0.1 (a replaced exclusive bundle, a diff bundle, a scene
    // bundle) while the record says 1.0.0.2, whose step is missing.
    [Fact]
    public void J6_InstalledChainFallsBackToReachableVersionAndRoutesPatchedBundles()
    {
        World.Reset();
        Directory.CreateDirectory(Doc("BinaryData/Config"));
        Directory.CreateDirectory(Doc("BinaryData/Stream"));
        Directory.CreateDirectory(Doc("Patch/p_7"));
        Directory.CreateDirectory(Doc("Patch/scene"));
        File.WriteAllText(Doc("BinaryData/Config/Version.bytes"), "1.0.0.2");
        // The shipped archives are copied in as if they had already been released.
        File.Copy(World.Root + "/Assets/Resources/BinaryData/Stream/TableData.bytes", Doc("BinaryData/Stream/TableData.bytes"));
        File.Copy(World.Root + "/Assets/Resources/BinaryData/Stream/LuaScript.bytes", Doc("BinaryData/Stream/LuaScript.bytes"));
        // The step lists three bundles: base, the build-code folder bundle p_7/icons and the scene
        // bundle scene/town.
        File.WriteAllBytes(Doc("Patch/1.0.0.0"), Desc("1.0.0.0", "1.0.0.1", 7, new[] { "base", "p_7/icons", "scene/town" }));
        File.WriteAllBytes(Doc("Patch/p_7/dep"), Manifest("base", "p_7/icons", "scene/town"));
        File.WriteAllBytes(Doc("Patch/base"), Zip(("assets/bundleresource/rtt/patched.bytes", U("base v1"))));
        File.WriteAllBytes(Doc("Patch/p_7/icons"), Zip(("assets/bundleresource/ui/icon.bytes", U("icon v1"))));
        File.WriteAllBytes(Doc("Patch/scene/town"), Zip(("assets/scenes/town.unity", U(""))));
        using (World.Boot())
        {
            Assert.Equal("1.0.0.1", File.ReadAllText(Doc("BinaryData/Config/Version.bytes")));
            Assert.Equal("base v1", ResourceMgr.Load<TextAsset>("rtt/patched").text);
            // UI/Icon resolves to the lower-case ui/icon entry in the p_7/icons bundle, so lookups
            // ignore case.
            Assert.Equal("icon v1", ResourceMgr.Load<TextAsset>("UI/Icon").text);
            // ChangeScene is called from Lua, and its completion shows up as LoadSceneFinish with
            // the tag.
            Lua("luanet.import_type('GameManager').Ins:ChangeScene('Town', 'town') return 0");
            Assert.True(World.RunUntil(() => LuaLog.Events().Contains("LoadSceneFinish|town"), 60));
            Assert.Contains(AssetBundle.GetAllLoadedAssetBundles(), b => b.name == "town" && b.GetAllScenePaths().Length == 1);
            // A usable chain keeps its patch files.
            Assert.True(File.Exists(Doc("Patch/1.0.0.0")));
        }
        // A chain broken at its first step: every patch and record is wiped and the shipped version boots.
        World.Reset();
        Directory.CreateDirectory(Doc("BinaryData/Config"));
        Directory.CreateDirectory(Doc("Patch/p_7"));
        File.WriteAllText(Doc("BinaryData/Config/Version.bytes"), "1.0.0.2");
        // Only the desc and the manifest exist; the base bundle that the step lists is missing, so
        // the chain breaks at its first step.
        File.WriteAllBytes(Doc("Patch/1.0.0.0"), Desc("1.0.0.0", "1.0.0.1", 7, new[] { "base" }));
        File.WriteAllBytes(Doc("Patch/p_7/dep"), Manifest("base"));
        using (World.Boot())
        {
            Assert.Equal("1.0.0.0", File.ReadAllText(Doc("BinaryData/Config/Version.bytes")));
            // Every file under Patch is gone, and the patched assets no longer resolve.
            Assert.Empty(Directory.GetFiles(Doc("Patch"), "*", SearchOption.AllDirectories));
            Assert.Null(ResourceMgr.Load<TextAsset>("rtt/patched"));
        }
    }

    [Fact]
    public void J7_LaunchFailureScreenRepairsAndRestarts()
    {
        World.Reset();
        using (World.Boot())
        {
            var ev = Track(GameManager.Ins.gameObject, "GameLaunchFailed", "GameReload");
            // Broken storage: the version record's folder is a file, so the unpack cannot write the record.
            Directory.Delete(Doc("BinaryData/Config"), true);
            // A file now sits where the folder was, so writing Version.bytes under it fails during
            // the reload.
            File.WriteAllText(Doc("BinaryData/Config"), "junk");
            var before = LuaManager.Ins.GetLuaState();
            Eventer.Fire("GameReload");
            Assert.True(World.RunUntil(() => GameManager.Ins.LaunchFailed, 200, 5));
            World.Run(10);
            // The failed launch does not start Lua on a new state.
            Assert.False(LuaManager.Ins.IsLuaStarted() && LuaManager.Ins.GetLuaState() != before);
            // Clicks the repair button on the failure screen, which is found by its label.
            GUILayout.Click("尝试修复并重启");
            // UpdateCount above 2 shows that the restarted Lua is receiving updates.
            Assert.True(World.RunUntil(() => LuaManager.Ins.GetLuaState() != before && LuaManager.Ins.IsLuaStarted() && Convert.ToInt64(Lua("return UpdateCount")) > 2, 400, 5));
            // The second GameReload comes from the repair button.
            Assert.Equal(new[] { "GameReload", "GameLaunchFailed|1", "GameReload" }, ev);
            Assert.Equal("1.0.0.0", File.ReadAllText(Doc("BinaryData/Config/Version.bytes")));
            Assert.False(GameManager.Ins.LaunchFailed);
        }
    }

    [Fact]
    public void J8_GameReloadUnloadsEverythingAndBootsAgain()
    {
        World.Reset();
        using (World.Boot())
        {
            var ev = Track(GameManager.Ins.gameObject, "GameShutdown", "StartGameLogic");
            // A panel under the UI root, a startup font bundle and an additive scene are set up so
            // the reload's teardown can be checked.
            var ui = new GameObject("Panel");
            ui.transform.SetParent(GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT").transform, false);
            var font = AssetBundle.GetAllLoadedAssetBundles().Single(b => b.name == "font.mp4");
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Extra", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            World.Run(2);
            // Packages are mounted again so the check below can show that the reload unmounts
            // them.
            VFSManager.Ins.LoadAllPackage();
            Assert.NotNull(VFSManager.Ins.ReadBytes("TableData/list.bytes"));
            var before = LuaManager.Ins.GetLuaState();
            Eventer.Fire("GameReload");
            // One frame after GameReload, the packages, the panel and the font bundle are already
            // gone.
            World.Run(1);
            Assert.Null(VFSManager.Ins.ReadBytes("TableData/list.bytes"));
            // Unity's == treats a destroyed object as null, so this checks that the panel was
            // destroyed.
            Assert.True(ui == null);
            Assert.DoesNotContain(font, AssetBundle.GetAllLoadedAssetBundles());
            Assert.True(World.RunUntil(() => LuaManager.Ins.GetLuaState() != before && LuaManager.Ins.IsLuaStarted() && Convert.ToInt64(Lua("return UpdateCount")) > 2, 400, 5));
            Assert.Equal(new[] { "GameShutdown", "StartGameLogic" }, ev);
            // Only one scene stays loaded, so the additive Extra scene was unloaded.
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            Assert.True(BundleMgr.Ins.IsStartupBundleReady);
        }
    }

    [Fact]
    public void J9_ChangeSceneLoadsSceneBundleAndTellsLua()
    {
        World.Reset();
        // The bundle for Town is placed as scene/town.mp4 under StreamingAssets/Android and holds
        // one scene path.
        Asset("StreamingAssets/Android/scene/town.mp4/assets/scenes/town.unity", U(""));
        using (World.Boot())
        {
            var ev = Track(GameManager.Ins.gameObject, "NetworkDisconnect", "WillChangeScene");
            // The second argument is a tag that comes back to Lua in LoadSceneFinish.
            Lua("luanet.import_type('GameManager').Ins:ChangeScene('Town', 'tag1') return 0");
            Assert.True(World.RunUntil(() => LuaLog.Events().Contains("LoadSceneFinish|tag1"), 30));
            Assert.Equal("Town", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains(AssetBundle.GetAllLoadedAssetBundles(), b => b.name == "town.mp4");
            // No bundle for the scene: the connection is dropped for a relogin and Lua hears nothing.
            Lua("luanet.import_type('GameManager').Ins:ChangeScene('Nowhere', 'tag2') return 0");
            World.Run(10);
            // With no bundle for Nowhere, NetworkDisconnect fires carrying LSB_Nowhere.
            Assert.Equal(new[] { "NetworkDisconnect|LSB_Nowhere" }, ev);
            Assert.DoesNotContain("LoadSceneFinish|tag2", LuaLog.Events());
            // The failed change also unloads the Town bundle.
            Assert.DoesNotContain(AssetBundle.GetAllLoadedAssetBundles(), b => b.name == "town.mp4");
            // WillChangeScene: effects and looping sounds are cleared on the next frame.
            Assert.True(AudioManager.Ins.StartEventLoopSFX("ButtonClick", 1f, false));
            var loop = AudioManager.Ins.GetComponentsInChildren<AudioSource>().Single(s => s.loop && s.clip != null && s.clip.name == "ButtonClick");
            // WillChangeScene tells Lua at once, and the looping source is destroyed within the
            // two frames that follow.
            GameManager.Ins.WillChangeScene(3);
            Assert.Contains("WillChangeScene", LuaLog.Events());
            World.Run(2);
            Assert.True(loop == null);
            Assert.Equal("WillChangeScene", ev[1]);
        }
    }

    [Fact]
    public void J10_AssetsLoadRoutedByPathWithResourcesFallback()
    {
        World.Reset();
        // Without a boot there are no bundles, so Card/Card still loads from Resources.
        new GameObject("BundleMgr").AddComponent<BundleMgr>();
        Assert.NotNull(ResourceMgr.Load<GameObject>("Card/Card"));
        World.Reset();
        // Asset paths map to bundle entries under assets/bundleresource with the path lower-cased
        // and an extension added, so Sound/Hit becomes sound/hit.wav in res/sfx.mp4.
        Asset("StreamingAssets/Android/res/sfx.mp4/assets/bundleresource/sound/hit.wav", new byte[0]);
        Asset("StreamingAssets/Android/res/other.mp4/assets/bundleresource/ui/bg.png", new byte[0]);
        Asset("StreamingAssets/Android/res/other.mp4/assets/bundleresource/mat/glow.mat", new byte[0]);
        Asset("StreamingAssets/Android/res/other.mp4/assets/bundleresource/uiatlas/common.spriteatlas", U("btn_ok\nbtn_no"));
        Asset("StreamingAssets/Android/base.mp4/assets/bundleresource/rtt/note.bytes", U("in base"));
        Asset("StreamingAssets/Android/base.mp4/assets/bundleresource/rtt/minimap.renderTexture", new byte[0]);
        using (World.Boot())
        {
            Assert.True(ResourceMgr.SetCameraTargetTexture(new GameObject("Cam", typeof(Camera)), "rtt/minimap"));
            Assert.Equal("hit", ResourceMgr.Load<AudioClip>("Sound/Hit").name);
            Assert.Equal("in base", ((TextAsset)ResourceMgr.Load("rtt/note")).text);
            // Neither Font/Content nor Card/Card is among the files written here, yet both load.
            Assert.NotNull(ResourceMgr.Load<Font>("Font/Content"));
            Assert.NotNull(ResourceMgr.Load<GameObject>("Card/Card"));
            Assert.Null(ResourceMgr.Load<AudioClip>("Sound/None"));
            Texture2D got = null;
            ResourceMgr.AsyncLoadWithCallback<Texture2D>("UI/Bg", t => got = t);
            // The async callback has not run yet; it fires within the two frames run next.
            Assert.Null(got);
            World.Run(2);
            Assert.Equal("bg", got.name);
            Texture2D sync = null;
            // LoadWithCallback with false gives the very same texture that the async load
            // returned.
            ResourceMgr.LoadWithCallback<Texture2D>(false, "UI/Bg", t => sync = t);
            Assert.Same(got, sync);
            var go = new GameObject("m", typeof(MeshRenderer), typeof(RawImage));
            Assert.True(ResourceMgr.SetMaterial(go, "Mat/Glow"));
            Assert.Equal("glow", go.GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.True(ResourceMgr.SetMeshTex2D(go, "UI/Bg", null));
            Assert.True(ResourceMgr.SetRawImage(go, "UI/Bg"));
            Assert.Equal("bg", go.GetComponent<RawImage>().texture.name);
            // A missing texture makes SetRawImage report false.
            Assert.False(ResourceMgr.SetRawImage(go, "UI/None"));
            UnityEngine.U2D.SpriteAtlas atlas = null;
            // Common maps to uiatlas/common.spriteatlas, whose two listed names give two sprites,
            // and Lua is told AtlasRequested|Common.
            Assert.True(UnityEngine.U2D.SpriteAtlasManager.RequestAtlas("Common", a => atlas = a));
            Assert.Equal(2, atlas.spriteCount);
            Assert.Contains("AtlasRequested|Common", LuaLog.Events());
        }
    }

    [Fact]
    public void J10_CallbackStartingAnotherLoadAndPreloadWithSpriteSubAssets()
    {
        World.Reset();
        Asset("StreamingAssets/Android/res/other.mp4/assets/bundleresource/ui/bg.png", new byte[0]);
        Asset("StreamingAssets/Android/res/other.mp4/assets/bundleresource/mat/glow.mat", new byte[0]);
        // The preload bundle is a folder beside the Assets copy; it is loaded by hand and then put
        // into BundleMgr by reflection.
        string prefab = Path.GetDirectoryName(Application.persistentDataPath) + "/prefab.mp4/assets/bundleresource/ui/";
        Directory.CreateDirectory(prefab);
        File.WriteAllBytes(prefab + "icon.png", new byte[0]);
        File.WriteAllText(prefab + "panel.prefab", "{\"name\": \"panel\"}");
        using (World.Boot())
        {
            // A completion callback that starts another load: each callback runs once.
            int bgCalls = 0, glowCalls = 0;
            Material glow = null;
            // The Bg callback starts a Glow load from inside itself, yet each callback must still
            // run exactly once.
            ResourceMgr.AsyncLoadWithCallback<Texture2D>("UI/Bg", t => { bgCalls++; ResourceMgr.AsyncLoadWithCallback<Material>("Mat/Glow", m => { glow = m; glowCalls++; }); });
            Assert.True(World.RunUntil(() => glow != null, 10));
            Assert.Equal("glow", glow.name);
            Assert.Equal(1, bgCalls);
            Assert.Equal(1, glowCalls);
            // The preload bundle's texture also brings its sprite: each path still maps to its own asset.
            var bundle = AssetBundle.LoadFromFile(Path.GetDirectoryName(Application.persistentDataPath) + "/prefab.mp4");
            // preloadBundle is private, so reflection sets it before PreloadHotAssets runs.
            typeof(BundleMgr).GetField("preloadBundle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(BundleMgr.Ins, bundle);
            Assert.True(BundleMgr.Ins.PreloadHotAssets());
            Assert.True(World.RunUntil(() => BundleMgr.Ins.IsPreloadDone, 10));
            // icon.png yields both a texture and its sprite, yet UI/Icon still maps to the
            // texture, and UI/Panel maps to the prefab's GameObject.
            Assert.Equal("icon", BundleMgr.Ins.LoadAsset<Texture2D>("UI/Icon").name);
            Assert.Equal("panel", BundleMgr.Ins.LoadAsset<GameObject>("UI/Panel")?.name);
            bundle.Unload(true);
        }
    }

    [Fact]
    public void J11_VfsReadsXorArchiveMadeFromOtherBitnessWithBCTrans()
    {
        World.Reset();
        // The shipped Lua only for 64 bits, XOR-encoded, and a BCTrans that rewrites it for this 32-bit process.
        byte[] md5a = Enumerable.Repeat((byte)0xA1, 16).ToArray(), md5b = Enumerable.Repeat((byte)0xB2, 16).ToArray();
        // XOR-encoded and carrying md5a as its hash; the 32-bit copy released from it must carry
        // md5b instead.
        byte[] lua64 = Vfs.Build(true, md5a, ("Boot.lua", BootLua("Bits = 64")), ("sub/Extra.lua", U("return 'x'")));
        var bc = new MemoryStream();
        // BCTrans starts with the hash of the archive it applies to, followed by the hash that the
        // result must carry.
        bc.Write(md5a); bc.Write(md5b);
        // In the text Bits = 64 the 6 is at offset 7 and the 4 at offset 8, so these values point
        // at the two encoded digits inside the archive.
        int six = FindXor(lua64, "Bits = 64") + 7, four = six + 1;
        // After a leading byte 2, each record holds a replacement byte XOR-encoded with 0x7F, the
        // int 1, a three-byte offset and a zero byte; this record turns the 6 into 3.
        bc.Write(new byte[] { 2, (byte)('3' ^ 0x7F) }); bc.Write(BitConverter.GetBytes(1)); bc.Write(BitConverter.GetBytes(six), 0, 3); bc.WriteByte(0);
        // The second record turns the 4 into 2, so Lua reads Bits = 32.
        bc.Write(new byte[] { (byte)('2' ^ 0x7F) }); bc.Write(BitConverter.GetBytes(1)); bc.Write(BitConverter.GetBytes(four), 0, 3); bc.WriteByte(0);
        Asset("Resources/BinaryData/Stream/LuaScript64.bytes", lua64);
        Asset("Resources/BinaryData/Stream/BCTrans.bytes", bc.ToArray());
        using (World.Boot())
        {
            // Bits is 32, so both rewrites were applied before Boot.lua ran.
            Assert.Equal(32L, Convert.ToInt64(Lua("return Bits")));
            VFSManager.Ins.LoadAllPackage();
            byte[] released = File.ReadAllBytes(Doc("BinaryData/Stream/LuaScript32.bytes"));
            // Bytes 24 to 39 of the released archive hold md5b, the hash that BCTrans names for
            // the result.
            Assert.Equal(md5b, released.Skip(24).Take(16).ToArray());
            // Paths resolve regardless of case: LuaScript/SUB/extra.lua reads the file stored as
            // sub/Extra.lua.
            Assert.Equal("return 'x'", VFSManager.Ins.ReadText("LuaScript/SUB/extra.lua"));
            Assert.Equal(26, VFSManager.Ins.ReadBytes("TableData/LIST.bytes").Length);
            Assert.True(VFSManager.Ins.UnloadPackage("LuaScript"));
            Assert.Equal("", VFSManager.Ins.ReadText("LuaScript/Boot.lua"));
            // A second unload reports false because the package is no longer mounted, and reads
            // from it give an empty string.
            Assert.False(VFSManager.Ins.UnloadPackage("LuaScript"));
            Assert.Equal("1.0.0.0", VFSRuntimeMap.ReadLocalVersionData().ToString());
            Assert.True(VFSRuntimeMap.DeleteLocalVersionData());
            // With the record deleted, the version reads as 0.0.0.0.
            Assert.Equal("0.0.0.0", VFSRuntimeMap.ReadLocalVersionData().ToString());
            Assert.True(VFSRuntimeMap.WriteLocalVersionData(new VersionData(new[] { 1, 0, 3, 4 })));
            Assert.Equal("1.0.3.4", VFSRuntimeMap.ReadLocalVersionData().ToString());
        }
        // A BCTrans made for another archive is refused, and the unpack fails.
        bc.Position = 0;
        // Overwriting the first hash with md5b makes BCTrans name a source archive other than
        // lua64.
        bc.Write(md5b);
        World.Reset();
        var failed = Track(new GameObject("probe"), "GameLaunchFailed");
        Asset("Resources/BinaryData/Stream/LuaScript64.bytes", lua64);
        Asset("Resources/BinaryData/Stream/BCTrans.bytes", bc.ToArray());
        // Boot stops at the first GameLaunchFailed or after 200 steps, and that single event
        // carries 1.
        using (World.Boot((string)null, 200, () => failed.Count > 0)) Assert.Equal(new[] { "GameLaunchFailed|1" }, failed);
    }

    static int FindXor(byte[] hay, string needle)
    {
        // The needle is UTF-8 encoded and XORed byte by byte with 0x7F, matching how the archive
        // stores its text, so the search finds plain text inside the encoded archive.
        byte[] n = U(needle).Select(c => (byte)(c ^ 0x7F)).ToArray();
        // A plain scan returns the first matching offset, or -1 when the needle is absent.
        for (int i = 0; i + n.Length <= hay.Length; i++) if (hay.Skip(i).Take(n.Length).SequenceEqual(n)) return i;
        return -1;
    }
}
