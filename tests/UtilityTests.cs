using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Script.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void J60_MarqueeRollingNumberAndAccordion()
    {
        World.Reset();
        using var boot = World.Boot();
        LuaLog.Clear();
        // Marquee: 100 units at 100/s, one frame is 1/30 s.
        var lamp = new GameObject("lamp").AddComponent<HorseLampLabel>();
        var start = LuaManager.Ins.NewLuaTable();
        start.SetNumber("x", 300);
        start.SetNumber("y", 20);
        lamp.MoveLabel(start, 100, 7, 100);
        World.Run(15);
        Assert.Equal(250f, lamp.transform.localPosition.x, 2);
        lamp.PauseMoveLabel(1);
        World.Run(30);
        Assert.Equal(250f, lamp.transform.localPosition.x, 2);
        Assert.Empty(LuaLog.Events());
        lamp.PauseMoveLabel(0);
        World.Run(20);
        Assert.Equal(new[] { "LuaCallback0|7" }, LuaLog.Events());
        Assert.True(lamp.transform.localPosition.x >= 200f && lamp.transform.localPosition.x < 204f);

        // Rolling number: two changes play one after the other.
        var go = new GameObject("num");
        var text = go.AddComponent<Text>();
        var roll = go.AddComponent<RollLabelNum>();
        World.Run(1);
        LuaLog.Clear();
        roll.PlayerNumChange("Gold ", 0, 100, 1f, " g", "RollDone");
        roll.PlayerNumChange("Gold ", 100, 40, 1f, " g", "RollDone2");
        World.Run(16);
        int mid = int.Parse(text.text.Split(' ')[1]);
        Assert.InRange(mid, 50, 95);
        Assert.True(World.RunUntil(() => LuaLog.Events().Count > 0, 17));
        Assert.Equal(new[] { "RollDone" }, LuaLog.Events());
        Assert.InRange(int.Parse(text.text.Split(' ')[1]), 90, 100);
        World.Run(32);
        Assert.Equal("Gold 40 g", text.text);
        Assert.Equal(new[] { "RollDone", "RollDone2" }, LuaLog.Events());

        // Accordion: rows of 100 with Space 10 and Top 20; a child adds 50.
        var menuGo = new GameObject("menu");
        menuGo.SetActive(false);
        var content = new GameObject("content").AddComponent<RectTransform>();
        content.transform.SetParent(menuGo.transform, false);
        var rows = new List<ParentMenu>();
        for (int i = 0; i < 3; i++)
        {
            var row = new GameObject("row" + i).AddComponent<RectTransform>();
            row.transform.SetParent(content.transform, false);
            row.localPosition = new Vector3(0, -110 * i, 0);
            var pm = row.gameObject.AddComponent<ParentMenu>();
            pm.child = new GameObject("child");
            pm.child.transform.SetParent(row.transform, false);
            pm.child.SetActive(false);
            rows.Add(pm);
        }
        var menu = menuGo.AddComponent<FoldableMenu>();
        menu.content = content;
        menu.parentHeight = 100;
        menu.childHeight = 50;
        menu.Space = 10;
        menu.Top = 20;
        menuGo.SetActive(true);
        Assert.Equal(340f, content.rect.height);
        Eventer.Fire("ClickButtonByLua", 0);
        Assert.Equal(390f, content.rect.height);
        Assert.True(rows[0].isOpening && rows[0].child.activeSelf);
        Assert.Equal(new[] { 0f, -160f, -270f }, rows.Select(r => r.transform.localPosition.y));
        Eventer.Fire("ClickButtonByLua", "1");
        Assert.Equal(440f, content.rect.height);
        Assert.Equal(-320f, rows[2].transform.localPosition.y);
        Eventer.Fire("ClickButtonByLua", 0);
        Eventer.Fire("ClickButtonByLua", "x");
        Assert.Equal(390f, content.rect.height);
        Assert.False(rows[0].isOpening || rows[0].child.activeSelf);
        Assert.Equal(new[] { 0f, -110f, -270f }, rows.Select(r => r.transform.localPosition.y));
    }

    static AudioManager MakeAudio()
    {
        var go = new GameObject("Audio");
        var am = go.AddComponent<AudioManager>();
        am.audioSourceBGM = go.AddComponent<AudioSource>();
        am.audioSourceCV = go.AddComponent<AudioSource>();
        am.audioSourceEvent = go.AddComponent<AudioSource>();
        am.mainMixer = new AudioMixer();
        am.eventSFXMixer = new AudioMixerGroup { audioMixer = new AudioMixer() };
        return am;
    }

    [Fact]
    public void J61_SettingsPersistAcrossRestartAndReachAudio()
    {
        string tmp = World.Reset();
        var am = MakeAudio();
        World.Run(1);
        SetupHelper.Init();
        Assert.False(am.audioSourceBGM.mute || am.audioSourceEvent.mute || am.audioSourceCV.mute);
        SetupHelper.MusicMute = true;
        SetupHelper.SoundMute = true;
        SetupHelper.AudioListenerToggle = true;
        SetupHelper.ScreenNeverSleep = true;
        SetupHelper.SetTimeScale(0.5f);
        Assert.True(am.audioSourceBGM.mute && am.audioSourceEvent.mute);
        Assert.False(am.audioSourceCV.mute);
        float v;
        Assert.True(am.eventSFXMixer.audioMixer.GetFloat("SFXVolume", out v) && v == -80f);
        Assert.True(am.mainMixer.GetFloat("SceneSFXVolume", out v) && v == -80f);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Assert.Equal(0.5f, Time.timeScale);

        // Restart: a new world reads the saved prefs file and applies it to a new AudioManager.
        string prefs = Application.persistentDataPath + "/PlayerPrefs.json";
        FrameLoop.Reset();
        Application.persistentDataPath = tmp + "/restart";
        Directory.CreateDirectory(Application.persistentDataPath);
        File.Copy(prefs, Application.persistentDataPath + "/PlayerPrefs.json");
        am = MakeAudio();
        World.Run(1);
        SetupHelper.Init();
        Assert.True(SetupHelper.MusicMute && SetupHelper.SoundMute && SetupHelper.AudioListenerToggle && !SetupHelper.DialogueMute);
        PlayerPrefsHelper.SetInt("gold", 12);
        PlayerPrefsHelper.SetString("", "x");
        Assert.True(PlayerPrefsHelper.HasKey("gold") && !PlayerPrefsHelper.HasKey(""));
        Assert.Equal(new[] { "", "12" }, new[] { PlayerPrefsHelper.GetString(null), PlayerPrefsHelper.GetInt("gold").ToString() });
        PlayerPrefsHelper.DeleteKey("gold");
        Assert.False(PlayerPrefsHelper.HasKey("gold"));
        Assert.True(am.audioSourceBGM.mute && am.audioSourceEvent.mute);
        Assert.False(am.audioSourceCV.mute);

    }

    const string StageXml = @"<Map ID='7' numX='5' numY='4' level='2'>
  <Node nodeId='1' nodeType='1' sort='1' floor='1' param1='boss' param2='3' connect='2'/>
  <Node nodeId='2' nodeType='2' sort='1' floor='2'/>
  <Node nodeId='3' nodeType='2' sort='2' floor='2'/>
  <Node nodeId='4' nodeType='3' sort='2' floor='3'/>
  <Node nodeId='5' nodeType='3' sort='3' floor='3'/>
  <Node nodeId='0' nodeType='1' sort='4' floor='3'/>
  <Node nodeId='6' nodeType='x' sort='4' floor='3'/>
  <Node nodeId='7' nodeType='0' sort='4' floor='3'/>
  <Node nodeId='8' nodeType='1' sort='0' floor='3'/>
  <Node nodeId='9' nodeType='1' sort='4' floor='-1'/>
</Map>";

    [Fact]
    public void J62_ChatFilterLoadsListAndMasksWords()
    {
        World.Reset();
        // The boot loads the list (GameManager calls ChatDirtyWords.Init).
        using var boot = World.Boot();
        Assert.True(ChatDirtyWords.IsValidString("hello there, idio"));
        Assert.False(ChatDirtyWords.IsValidString("you are stupid"));
        Assert.False(ChatDirtyWords.IsValidString("笨蛋!"));
        Assert.Equal("you ** and a ** **", ChatDirtyWords.FilterString("you idiots and a fool fool"));
        Assert.Equal("** idio **", ChatDirtyWords.FilterString("idiot idio 笨蛋"));
        Assert.Equal("fine", ChatDirtyWords.FilterString("fine"));
    }

    [Fact]
    public void J63_StageMapParsedLookedUpAndConnected()
    {
        World.Reset();
        var map = StageNodeData.Parser(StageXml, false);
        Assert.Equal(new[] { "7", "5", "4", "2" }, new[] { map.Id, map.MaxNumX, map.MaxNumY, map.level });
        // Nodes with a bad id, type, sort or floor are left out.
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, map.mNodeList.Select(n => n.Id));
        var first = map.returnSelectNodeData(1, 1);
        Assert.Equal(new[] { "1", "boss", "3", "2" }, new[] { first.nodeType, first.param1, first.param2, first.connect });
        Assert.Equal("3", map.returnSelectNodeData(2, 2).Id);
        Assert.Null(map.returnSelectNodeData(3, 4));
        // Odd floor: sort s reaches s-1 and s above; even floor: s and s+1.
        Func<int, int, int, int, bool> link = (f1, s1, f2, s2) => map.returnSelectNodeData(f1, s1).CheckConnect(map.returnSelectNodeData(f2, s2));
        Assert.True(link(1, 1, 2, 1));
        Assert.False(link(1, 1, 2, 2));
        Assert.True(link(2, 1, 3, 2));
        Assert.False(link(2, 1, 3, 3));
        Assert.True(link(2, 2, 3, 2) && link(2, 2, 3, 3));
        Assert.False(link(2, 1, 1, 1) || link(2, 1, 2, 2) || first.CheckConnect(first) || first.CheckConnect(null));
        Assert.Null(StageNodeData.Parser("<Map ID='0'/>", false));
        Assert.Null(StageNodeData.Parser("<Map numX='3'/>", true));
    }

    [Fact]
    public void J64_MathsAndParsingHelpers()
    {
        World.Reset();
        var p = new Vector2(1.23f, -4.5f);
        uint packed = p.Pack();
        Assert.Equal((uint)(25061 << 16 | 24775), packed);
        Vector2 back = MathHelper.UnpackVector2(packed);
        Assert.Equal(1.22f, back.x, 3);
        Assert.Equal(-4.5f, back.y, 3);
        Assert.Equal(90f, new Vector2(0, 2).AtanDegreeAngle(), 3);
        Assert.Equal(-135f, new Vector2(-1, -1).AtanDegreeAngle(), 3);
        Assert.Equal(90f, MathHelper.DeltaAngle(new Vector2(1, 0), new Vector2(0, -1)), 3);
        Assert.True(new Vector2(0.3f, 0.05f).IsZero());
        Assert.False(new Vector3(0.3f, 0.2f, 0f).IsZero());

        var c = new MapGridCoord(3, -2);
        Assert.Equal(54154, c.GetHashCode());
        var cells = new Dictionary<MapGridCoord, string> { { c, "a" } };
        var moved = new MapGridCoord(1, 1) + new MapGridCoord(2, -3);
        Assert.True(moved == c && cells[moved] == "a");
        c.x = 4;
        Assert.False(cells.ContainsKey(c));
        Assert.Equal("(4,-2)", c.ToString());

        var tri = new NavMeshTriangle(new Vector3(0, 1, 0), new Vector3(0, 3, 10), new Vector3(10, 5, 0));
        float h;
        Assert.True(tri.GetShadowHeight(new Vector2(5, 2.5f), out h));
        Assert.Equal(1 + 0.5f * 4 + 0.25f * 2, h, 3);
        Assert.True(tri.GetShadowHeight(new Vector2(10, 0), out h) && Math.Abs(h - 5) < 1e-4);
        Assert.False(tri.GetShadowHeight(new Vector2(6, 6), out h));
        Assert.False(tri.GetShadowHeight(new Vector2(-1, 2), out h));

        var cam = new GameObject("cam").AddComponent<Camera>();
        cam.transform.position = new Vector3(2, 10, 3);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        Vector3 hit = Vector3.zero;
        Assert.True(MapHelper.PickMousePosition(cam, new Vector3(Screen.width / 2f, Screen.height / 2f, 0), new Vector3(0, 1, 0), ref hit));
        Assert.True(MathHelper.FastApproximately(hit, new Vector3(2, 1, 3), 1e-3f), hit.ToString());
        cam.transform.rotation = Quaternion.Euler(-90, 0, 0);
        Assert.False(MapHelper.PickMousePosition(cam, new Vector3(Screen.width / 2f, Screen.height / 2f, 0), new Vector3(0, 1, 0), ref hit));

        var csv = new CsvSplitLines();
        csv.Init(2, 3);
        csv.SetLine(0, new[] { "a", "b", "c" });
        csv.SetLine(1, new[] { "d" });
        Assert.Equal("c", csv.Get(0, 2));
        Assert.Null(csv.Get(1, 1));
        Assert.Equal("", csv.Get(2, 0));
        var notice = new NoticeFormatStr();
        Assert.False(notice.ParseStringInfo(new List<string>()));
        Assert.True(notice.ParseStringInfo(new List<string> { "KEY", "x", "y" }));
        Assert.Equal("KEY", notice.strKey);
        Assert.Equal("y", notice.GetArgAt(1));
        Assert.Equal("", notice.GetArgAt(2));

        Vector3[] path = BezierUtils.GetBeizerList(Vector3.zero, new Vector3(4, 8, 0), new Vector3(8, 0, 0), 4);
        Assert.Equal(4, path.Length);
        Assert.Equal(new Vector3(4, 4, 0), path[1]);
        Assert.Equal(new Vector3(8, 0, 0), path[3]);

        Assert.Equal("你好 A!", HttpHelper.ParseFromUTF8String("\\u4f60\\U597D \\u0041!"));
    }

    static byte[] Proto(uint id, string text)
    {
        var ms = new MemoryStream();
        ProtoBuf.Serializer.Serialize(ms, new TestChatMsg { id = id, text = text });
        return ms.ToArray();
    }

    [Fact]
    public void J65_ProtoDispatchThroughQueueWithStatistics()
    {
        World.Reset();
        var tcp = TcpManager.Ins;
        tcp.ClearCallBack();
        NetworkStatics total = tcp.GetTotalStatics(TcpSocketType.LOBBY);
        var before = new NetworkStatics();
        before.Set(total);
        var got = new List<string>();
        var handler = new NetCallbackWithUnpacker<TestChatMsg>(m => got.Add(m.id + ":" + m.text));
        var laterHandler = new NetCallbackWithUnpacker<TestChatMsg>((m, later) => got.Add(m.id + ":" + later));
        byte[] one = Proto(1, "hello"), two = Proto(2, "world");

        tcp.Receive(TcpSocketType.LOBBY, handler, one);
        tcp.Receive(TcpSocketType.LOBBY, laterHandler, two);
        Assert.Empty(got);
        tcp.IncomingProtosCallback();
        Assert.Equal(new[] { "1:hello", "2:False" }, got);

        // Held back once: the held messages come next time marked as later.
        got.Clear();
        tcp.DelayLaterProtoCallback();
        tcp.Receive(TcpSocketType.LOBBY, laterHandler, Proto(3, "x"));
        tcp.IncomingProtosCallback();
        Assert.Empty(got);
        tcp.Receive(TcpSocketType.LOBBY, handler, Proto(4, "y"));
        tcp.IncomingProtosCallback();
        Assert.Equal(new[] { "3:True", "4:y" }, got);

        // Dropped when cleared.
        got.Clear();
        tcp.Receive(TcpSocketType.LOBBY, handler, one);
        tcp.ClearCallBack();
        tcp.IncomingProtosCallback();
        Assert.Empty(got);

        ulong bytes = (ulong)(one.Length * 2 + two.Length + Proto(3, "x").Length + Proto(4, "y").Length);
        Assert.Equal(bytes, total.RecvBytes - before.RecvBytes);
        Assert.Equal(5UL, total.RecvPackets - before.RecvPackets);
        Assert.Equal(4UL, total.ProcessedProtos - before.ProcessedProtos);
        // Per-second deltas: nothing before a second has passed.
        var delta = new NetworkStatics();
        delta.Set(before);
        Assert.False(delta.Rec(total));
        World.Run(31);
        Assert.True(delta.Rec(total));
        Assert.Equal(bytes, delta.RecvBytes);
        Assert.Equal(4UL, delta.ProcessedProtos);
        Assert.Contains("包流量[收(5/4)", delta.ToString());

    }

    [Fact]
    public void J65_PingReplyBecomesPingServerInfo()
    {
        World.Reset();
        using var boot = World.Boot();
        GameObject ping = GameObject.Find("_ROOT/GLOBAL_MANAGER/PingComponent");
        LuaLog.Clear();
        // The loop records ids 2, 3, ... (the request that would carry them to the server is missing from the code).
        Eventer.Fire("ServerPingRsp", 2u);
        Eventer.Fire("SceneServerValid");
        Eventer.Fire("SceneServerValid");
        Assert.True(ping.GetComponent<OssReport>().enabled);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        System.Threading.Thread.Sleep(50);
        Eventer.Fire("ServerPingRsp", 3u);
        long wall = clock.ElapsedMilliseconds;
        string[] info = LuaLog.Events().Single().Split('|');
        Assert.Equal(new[] { "PingServerInfo", "2", "false" }, new[] { info[0], info[1], info[3] });
        Assert.InRange(int.Parse(info[2]), 50, wall);
        Assert.Equal(int.Parse(info[2]), PingComponent.PickPingValueAndClear);
        Assert.Equal(0, PingComponent.PickPingValueAndClear);
        // Answered, unknown and not yet sent ids are dropped; an older unanswered one still counts.
        Eventer.Fire("ServerPingRsp", 3u);
        Eventer.Fire("ServerPingRsp", 4u);
        Eventer.Fire("ShowGameManagerDebugInfo");
        Eventer.Fire("ServerPingRsp", 2u);
        Assert.Equal(2, LuaLog.Events().Count);
        Assert.EndsWith("|true", LuaLog.Events()[1]);
        // One loop, one id every 2 s.
        World.Run(61);
        Eventer.Fire("ServerPingRsp", 5u);
        Eventer.Fire("ServerPingRsp", 4u);
        Assert.Equal(3, LuaLog.Events().Count);
        // Each stop event ends the loop and disables the report.
        uint id = 4;
        foreach (string stop in new[] { "SceneServerInvalid", "NetworkDisconnect", "NetworkNeedRelogin" })
        {
            Eventer.Fire("SceneServerValid");
            Assert.True(ping.GetComponent<OssReport>().enabled);
            Eventer.Fire(stop);
            Assert.False(ping.GetComponent<OssReport>().enabled);
            World.Run(61);
            Eventer.Fire("ServerPingRsp", ++id + 1);
        }
        Assert.Equal(3, LuaLog.Events().Count);
    }

    [Fact]
    public void J66_PriorityQueueDrainsInOrder()
    {
        var q = new PriorityQueue<int>((IComparer<int>)null);
        foreach (int n in new[] { 5, 3, 9, 1, 7, 3, 8, 2 }) q.Add(n);
        Assert.Equal(1, q.Top());
        Assert.True(q.Contains(7) && !q.Contains(4));
        Assert.True(q.Remove(3));
        Assert.False(q.Remove(42));
        var copy = new int[q.Count + 1];
        q.CopyTo(copy, 1);
        Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, copy.Skip(1).OrderBy(x => x));
        Assert.Equal(copy.Skip(1), q.ToArray());
        var drained = new List<int>();
        while (!q.IsEmpty) drained.Add(q.Dequeue());
        Assert.Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, drained);
        Assert.Throws<ArgumentOutOfRangeException>(() => q.Top());
        Assert.Throws<ArgumentOutOfRangeException>(() => q.Dequeue());

        var desc = new PriorityQueue<int>(new[] { 4, 10, 6, 1 }, Comparer<int>.Create((a, b) => b.CompareTo(a)));
        Assert.Equal(10, desc.Top());
        desc.Enqueue(12);
        desc.Remove(10);
        var order = new List<int>();
        while (desc.Count > 0) order.Add(desc.Dequeue());
        Assert.Equal(new[] { 12, 6, 4, 1 }, order);
    }
}
