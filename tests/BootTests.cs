/*
 * Drives the game's start-up through World.Boot against a test server and checks what the boot
 * leaves behind. It covers the Lua state and its tables, the per-frame UpdateLua call, the
 * progress and release UI, the debug overlay and key events, and the version request with its
 * retries. It also covers the archives and version record released into persistent storage. Each
 * test starts with World.Reset so files and frame counts from earlier tests do not carry over.
 * Some tests first prepare the persistent folder to steer the release step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The start (issue 3): GameManager boots on the shipped data into the game state.</summary>
public class BootTests
{
    /// <summary>
    /// Evaluates a Lua expression by prefixing it with return and taking the first result. The
    /// value comes back as an object, so callers use Convert for numbers rather than a cast.
    /// </summary>
    static object Lua(string expr) { return LuaManager.Ins.DoString("return " + expr)[0]; }

    /// <summary>
    /// Paths are relative to Unity's persistent data folder, where the boot releases its archives
    /// and version record.
    /// </summary>
    static string Persistent(string rel) { return Path.Combine(Application.persistentDataPath, rel); }

    /// <summary>
    /// Reads the packaged copy from the project's Resources folder; released copies must match it
    /// byte for byte.
    /// </summary>
    static byte[] Shipped(string rel) { return File.ReadAllBytes(World.Root + "/Assets/Resources/BinaryData/" + rel); }

    [Fact]
    public void J1_BootReachesGameStateAndCallsUpdateLuaEachFrame()
    {
        World.Reset();
        using (var server = World.Boot())
        {
            // The version file was requested from the server before the game state was reached.
            Assert.Contains("GET /version.xml", server.Requests);
            // Boot.lua ran its init: the data tables came through DataTableManager, strings reach C#.
            Assert.Equal(true, Lua("InitDone and TablesLoaded"));
            Assert.Equal("Strike", Lua("Tables.CardTable[101].Name"));
            Assert.Equal(false, Lua("Tables.CardTable[102].Playable"));
            Assert.Equal("Card Battle", LuaFunSet.GetTableString("GAME_TITLE"));

            // UpdateLua(tick, delta): once per frame, delta = the frame time, tick = time since StartLua.
            long count = Convert.ToInt64(Lua("UpdateCount"));
            // Baselines are taken now so the next three frames can be measured against them.
            double tick = Convert.ToDouble(Lua("LastTick"));
            // Three frames must add exactly three calls, and the tick must grow by three frame
            // times. At 1/30 s frames, a tick of 1.0 becomes 1.1, checked to three decimals.
            World.Run(3);
            Assert.Equal(count + 3, Convert.ToInt64(Lua("UpdateCount")));
            Assert.Equal(Time.deltaTime, Convert.ToDouble(Lua("LastDelta")), 4);
            Assert.Equal(tick + 3 * Time.deltaTime, Convert.ToDouble(Lua("LastTick")), 3);
            // A positive tick shows the clock was already running before these checks.
            Assert.True(tick > 0);

            // The packaged archives were released to persistent storage with the version record.
            Assert.Equal(Shipped("Stream/TableData.bytes"), File.ReadAllBytes(Persistent("BinaryData/Stream/TableData.bytes")));
            Assert.Equal(Shipped("Stream/LuaScript.bytes"), File.ReadAllBytes(Persistent("BinaryData/Stream/LuaScript.bytes")));
            // The version record holds the plain version text, equal to the local version GlobeVar
            // reports.
            Assert.Equal("1.0.0.0", File.ReadAllText(Persistent("BinaryData/Config/Version.bytes")));
            Assert.Equal("1.0.0.0", GlobeVar.localVersion.ToString());
        }
    }

    [Fact]
    public void J2_ProgressBarShowsVersionsFollowsProgressAndIsCleared()
    {
        World.Reset();
        var fills = new List<float>();
        var labels = new List<string>();
        bool shown = false, cleared = false;
        // The predicate is polled while booting and records each distinct fill and label while the
        // bar exists. Once the bar is gone after having been seen, the boot ends only when Lua has
        // started.
        using (var server = World.Boot(until: () =>
        {
            var bar = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT/ProgressBarUI");
            // Returns true only when the bar was seen earlier and Lua is running; that return
            // value ends the boot loop.
            if (bar == null) return cleared = shown && LuaManager.Ins.IsLuaStarted();
            shown = true;
            float fill = bar.transform.Find("ProgressBg/ProgressBar").GetComponent<Image>().fillAmount;
            string label = bar.transform.Find("VersionLabel").GetComponent<Text>().text;
            // A fill is kept only when it changes, so a value held for several frames counts once.
            if (fills.Count == 0 || fills[fills.Count - 1] != fill) fills.Add(fill);
            if (!labels.Contains(label)) labels.Add(label);
            // The release UI must exist for as long as the progress bar does.
            Assert.NotNull(GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT/ReleaseFileUI"));
            return false;
        }))
        {
            Assert.True(cleared);
            // As seen at frame ends (0.1 comes before the bar's Start resets it to 0; 1.0 and 0.6 fall in one frame).
            Assert.Equal(new[] { 0.2f, 0.4f, 0.75f, 0.8f }, fills);
            // Binary and local version; the local one follows the release of the archives.
            Assert.Equal(new[] { "动力核心版本: 1.0.0.0\r\n控制引擎版本: 0.0.0.0", "动力核心版本: 1.0.0.0\r\n控制引擎版本: 1.0.0.0" }, labels);
            // One more frame lets the release UI and the progress bar root be destroyed.
            World.Run(1);
            Assert.Null(GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT/ReleaseFileUI"));
            Assert.Null(GameObject.Find("__GameStartProgressBar__"));
        }
    }

    [Fact]
    public void J3_DebugOverlayShowsFpsAndF8F9ReachLua()
    {
        World.Reset();
        using (World.Boot())
        {
            var canvas = GameManager.Ins.transform.Find("_DEV_INFO_CANVAS").gameObject;
            var fps = canvas.transform.Find("TextFPS").GetComponent<Text>();
            Assert.False(canvas.activeSelf);

            // The overlay is toggled through the same Eventer event Lua fires. Forty frames at
            // 1/30 s is over a second, enough for a reading of 29 or 30 that must equal
            // CurrentFps.
            LuaManager.Ins.DoString("luanet.import_type('Eventer').Fire('ShowGameManagerDebugInfo', nil)");
            World.Run(40);
            Assert.True(canvas.activeSelf && fps.gameObject.activeSelf);
            Assert.InRange(int.Parse(fps.text), 29, 30);
            Assert.Equal((uint)int.Parse(fps.text), GameManager.Ins.CurrentFps);

            LuaManager.Ins.DoString("luanet.import_type('Eventer').Fire('HideGameManagerDebugInfo', nil)");
            World.Run(1);
            Assert.False(canvas.activeSelf);

            // A key press reaches Lua once, on the frame it goes down.
            LuaLog.Clear();
            // F8 is held for two frames yet must be reported once. F9 goes down only after F8 is
            // released.
            Input.SetKey(KeyCode.F8, true);
            World.Run(2);
            Input.SetKey(KeyCode.F8, false);
            Input.SetKey(KeyCode.F9, true);
            World.Run(1);
            Input.SetKey(KeyCode.F9, false);
            World.Run(1);
            Assert.Equal(new[] { "GetKeyDown|F8", "GetKeyDown|F9" }, LuaLog.Events().Where(e => e.StartsWith("GetKeyDown")));
        }
    }

    [Fact]
    public void J1_VersionCheckRetriesEveryFiveSecondsUntilTheCdnAnswers()
    {
        World.Reset();
        var asked = new List<int>();
        var failed = new List<int>();
        var started = new List<int>();
        // The probe stores the frame of each start and failure event so the gaps can be measured
        // in frames.
        var probe = new Eventer.Scope(new GameObject("probe"));
        probe.Listen("ServerVersionFileDownloadFail", args => failed.Add(Time.frameCount));
        probe.Listen("ServerVersionFileDownloadStart", args => started.Add(Time.frameCount));
        using (var server = World.Boot((req, rsp) =>
        {
            lock (asked) asked.Add(Time.frameCount);
            // The first two requests get 503. The third answers with a version element carrying
            // the binary version, which lets the boot go on.
            if (asked.Count < 3) { rsp.StatusCode = 503; return; }
            byte[] body = System.Text.Encoding.UTF8.GetBytes("<version current=\"" + GlobeVar.binaryVersion + "\"/>");
            rsp.OutputStream.Write(body, 0, body.Length);
        }, 1000))
        {
            Assert.Equal(3, asked.Count);
            // The next try starts 5 s (150 frames of 1/30 s) after each failure.
            Assert.Equal(2, failed.Count);
            Assert.Equal(3, started.Count);
            // A range of 150 to 151 frames allows one frame of slack around the five-second wait.
            Assert.InRange(started[1] - failed[0], 150, 151);
            Assert.InRange(started[2] - failed[1], 150, 151);
            Assert.True(LuaManager.Ins.IsLuaStarted());
        }
    }

    [Fact]
    public void J1_SecondBootOnSamePersistentFolderBootsAgainAndRepairsArchives()
    {
        World.Reset();
        using (var server = World.Boot())
        {
            // A damaged archive (other length) is released again; the version record is kept.
            File.WriteAllBytes(Persistent("BinaryData/Stream/TableData.bytes"), new byte[7]);
            // Resetting the frame loop and rebuilding the boot scene starts a second boot in the
            // same process. The server and the persistent folder are kept.
            FrameLoop.Reset();
            var first = LuaManager.Ins.GetLuaState();
            BootScene.Build();
            // Waits for a Lua state other than the first one that has started and called UpdateLua
            // at least once.
            Assert.True(World.RunUntil(() => LuaManager.Ins.GetLuaState() != first && LuaManager.Ins.IsLuaStarted()
                && Convert.ToInt64(Lua("UpdateCount")) > 0, 600, 5));
            // Two version requests in total: one per boot.
            Assert.Equal(2, server.Requests.Count(r => r == "GET /version.xml"));
            Assert.Equal(Shipped("Stream/TableData.bytes"), File.ReadAllBytes(Persistent("BinaryData/Stream/TableData.bytes")));
            Assert.Equal("Strike", Lua("Tables.CardTable[101].Name"));
            Assert.Equal("1.0.0.0", File.ReadAllText(Persistent("BinaryData/Config/Version.bytes")));
        }
    }

    [Fact]
    public void J1_NewerBinaryOverwritesAnOlderReleaseOfTheSameLength()
    {
        World.Reset();
        // An older install left a same-length archive: the newer binary forces the release and rewrites the record.
        Directory.CreateDirectory(Persistent("BinaryData/Stream"));
        Directory.CreateDirectory(Persistent("BinaryData/Config"));
        File.WriteAllBytes(Persistent("BinaryData/Stream/TableData.bytes"), new byte[Shipped("Stream/TableData.bytes").Length]);
        File.WriteAllText(Persistent("BinaryData/Config/Version.bytes"), "0.9.0.0");
        using (World.Boot())
        {
            Assert.Equal(Shipped("Stream/TableData.bytes"), File.ReadAllBytes(Persistent("BinaryData/Stream/TableData.bytes")));
            Assert.Equal("1.0.0.0", File.ReadAllText(Persistent("BinaryData/Config/Version.bytes")));
            Assert.Equal("Card Battle", LuaFunSet.GetTableString("GAME_TITLE"));
        }
    }

    [Fact]
    public void J1_FailedReleaseStopsTheBootBeforeTheVersionCheck()
    {
        World.Reset();
        // The archive's place is taken by a folder: the release fails, GameLaunchFailed(1) stops the boot.
        Directory.CreateDirectory(Persistent("BinaryData/Stream/TableData.bytes"));
        // The state from before the boot is kept to show that the failed launch leaves it in
        // place.
        var lua = LuaManager.Ins.GetLuaState();
        // The boot runs until frame 60 rather than to the game state, because the launch is
        // expected to stop.
        using (var server = World.Boot(until: () => Time.frameCount >= 60))
        {
            Assert.True(GameManager.Ins.LaunchFailed);
            Assert.DoesNotContain("GET /version.xml", server.Requests);
            // No version record is written when the release fails.
            Assert.False(File.Exists(Persistent("BinaryData/Config/Version.bytes")));
            Assert.Same(lua, LuaManager.Ins.GetLuaState());
        }
    }
}
