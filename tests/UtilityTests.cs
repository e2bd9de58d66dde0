/*
 * Runs xUnit tests against a booted or reset game world, driving frames with World.Run and
 * checking behaviour through Lua events in LuaLog. J60 checks the UI marquee, the rolling number
 * label and the accordion menu. J61 checks that settings reach audio and survive a restart. J62
 * checks the chat word filter, J63 the stage map parser, J64 the maths and parsing helpers, J65
 * TCP proto dispatch and the ping loop, and J66 the priority queue. Most tests start from
 * World.Reset or Boot, so no state carries over between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Script.Utils;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Xunit.Assert;
using static Plat;
using static Eventer;
using static ChatDirtyWords;

public class UtilityTests
{
    [Fact]
    public void J60_MarqueeRollingNumberAndAccordion()
    {
        using var boot = Boot();
        // Marquee: 100 units at 100/s, one frame is 1/30 s.
        var lamp = new GameObject("lamp").AddComponent<HorseLampLabel>();
        // With x starting at 300, 15 frames (0.5 s) cover 50 units, leaving x at 250. The 7 passed
        // here is the value the finish callback later reports.
        lamp.MoveLabel((LuaTable)LuaManager.Ins.DoString("return {x = 300, y = 20}")[0], 100, 7, 100);
        World.Run(15);
        Equal(250f, lamp.transform.localPosition.x, 2);
        lamp.PauseMoveLabel(1);
        // The pause holds x at 250 for 30 frames, and no callback fires during the pause.
        World.Run(30);
        Equal(250f, lamp.transform.localPosition.x, 2);
        Empty(LuaLog.Events());
        lamp.PauseMoveLabel(0);
        // The remaining 50 units take about 15 frames, so 20 frames are enough to finish. The
        // label then sits at about x = 200, and the finish event carries the 7 passed earlier.
        World.Run(20);
        Equal(new[] { "LuaCallback0|7" }, LuaLog.Events());
        InRange(lamp.transform.localPosition.x, 200f, 203.99f);

        // Rolling number: two changes play one after the other.
        var text = new GameObject("num").AddComponent<Text>();
        var roll = text.gameObject.AddComponent<RollLabelNum>();
        // One frame lets Start run before the queue tests. Clear then drops any events booting
        // produced.
        World.Run(1);
        LuaLog.Clear();
        roll.PlayerNumChange("Gold ", 0, 100, 1f, " g", "RollDone");
        roll.PlayerNumChange("Gold ", 100, 40, 1f, " g", "RollDone2");
        World.Run(16);
        // The text is prefix + number + suffix, so Split(' ')[1] is the number. About 0.53 s into
        // a 1 s roll from 0 to 100, it falls between 50 and 95.
        InRange(int.Parse(text.text.Split(' ')[1]), 50, 95);
        True(World.RunUntil(() => LuaLog.Events().Count > 0, 17));
        Equal(new[] { "RollDone" }, LuaLog.Events());
        // The first roll has finished and the second (100 to 40) has just begun, so the value is
        // still near 100.
        InRange(int.Parse(text.text.Split(' ')[1]), 90, 100);
        World.Run(32);
        // After 32 more frames the second roll has also ended exactly on its target.
        Equal("Gold 40 g", text.text);
        Equal(new[] { "RollDone", "RollDone2" }, LuaLog.Events());
        // Changes asked for once those have played queue the same way.
        roll.PlayerNumChange("Gold ", 40, 0, 1f, " g", "RollDone3");
        roll.PlayerNumChange("Gold ", 0, 10, 1f, " g", "RollDone4");
        // The first roll (40 to 0) must report before the second (0 to 10) can finish.
        True(World.RunUntil(() => LuaLog.Events().Count > 2, 40));
        Equal("RollDone3", LuaLog.Events().Last());
        True(World.RunUntil(() => LuaLog.Events().Count > 3, 40));
        Equal("Gold 10 g", text.text);
        // One asked for before Start still has the next wait for it, and a large number ends exact.
        var text2 = new GameObject("num2").AddComponent<Text>();
        var roll2 = text2.gameObject.AddComponent<RollLabelNum>();
        roll2.PlayerNumChange("Gold ", 0, 5, 1f, " g", "RollSmall");
        World.Run(1);
        // This roll covers 5 to 123456789 in 0.2 s; it must not start until RollSmall has
        // reported.
        roll2.PlayerNumChange("Gold ", 5, 123456789, 0.2f, " g", "RollBig");
        True(World.RunUntil(() => LuaLog.Events().Contains("RollSmall"), 40));
        DoesNotContain("RollBig", LuaLog.Events());
        True(World.RunUntil(() => LuaLog.Events().Contains("RollBig"), 40));
        Equal("Gold 123456789 g", text2.text);

        // Accordion: rows of 100 with Space 10 and Top 20; a child adds 50.
        var menuGo = new GameObject("menu");
        // The object is inactive while the menu component is added, so its fields can be set
        // before the component runs; activating it at the end triggers the first layout.
        menuGo.SetActive(false);
        var content = new GameObject("content").AddComponent<RectTransform>();
        content.SetParent(menuGo.transform, false);
        var rows = Enumerable.Range(0, 3).Select(i =>
        {
            var row = new GameObject("row" + i, typeof(RectTransform)).AddComponent<ParentMenu>();
            row.transform.SetParent(content, false);
            row.transform.localPosition = new Vector3(0, -110 * i, 0);
            row.child = new GameObject("child");
            row.child.transform.SetParent(row.transform, false);
            row.child.SetActive(false);
            return row;
        }).ToList();
        var menu = menuGo.AddComponent<FoldableMenu>();
        (menu.content, menu.parentHeight, menu.childHeight, menu.Space, menu.Top) = (content, 100, 50, 10, 20);
        menuGo.SetActive(true);
        // Three closed rows: Top 20 + 3 × 100 + 2 gaps × 10 = 340.
        Equal(340f, content.rect.height);
        // Row 0 opens and adds its 50-unit child. Height becomes 390, and rows 1 and 2 shift down
        // by 50 to -160 and -270.
        Fire("ClickButtonByLua", 0);
        Equal(390f, content.rect.height);
        True(rows[0].isOpening && rows[0].child.activeSelf);
        Equal(new[] { 0f, -160f, -270f }, rows.Select(r => r.transform.localPosition.y));
        // The index may arrive as a string. Opening row 1 adds another 50 (440) and pushes row 2
        // to -320.
        Fire("ClickButtonByLua", "1");
        Equal(new[] { 440f, -320f }, new[] { content.rect.height, rows[2].transform.localPosition.y });
        Fire("ClickButtonByLua", 0);
        // Clicking row 0 again closes it. "x" does not parse as a row index and changes nothing,
        // so 390 (row 1 still open) remains.
        Fire("ClickButtonByLua", "x");
        Equal(390f, content.rect.height);
        False(rows[0].isOpening || rows[0].child.activeSelf);
        // With only row 1 open, row 1 returns to -110 while row 2 stays 50 below its closed spot,
        // at -270.
        Equal(new[] { 0f, -110f, -270f }, rows.Select(r => r.transform.localPosition.y));
    }

    [Fact]
    public void J61_SettingsPersistAcrossRestartAndReachAudio()
    {
        using (Boot())
        {
            var am = AudioManager.Ins;
            False(am.audioSourceBGM.mute || am.audioSourceEvent.mute || am.audioSourceCV.mute);
            SetupHelper.MusicMute = true;
            SetupHelper.SoundMute = true;
            SetupHelper.AudioListenerToggle = true;
            // The boot set never sleep.
            SetupHelper.ScreenNeverSleep = false;
            SetupHelper.SetTimeScale(0.5f);
            // Music mute silences the BGM source and sound mute silences the event source. The CV
            // source answers to DialogueMute, which stays false.
            True(am.audioSourceBGM.mute && am.audioSourceEvent.mute && !am.audioSourceCV.mute);
            // Muting also drives the SFX and scene SFX mixer parameters to -80.
            True(am.eventSFXMixer.audioMixer.GetFloat("SFXVolume", out float v) && am.mainMixer.GetFloat("SceneSFXVolume", out float w) && v == -80f && w == -80f);
            // Turning never-sleep off gives back the system sleep timeout, and SetTimeScale writes
            // straight to Time.timeScale.
            Equal(new[] { (float)SleepTimeout.SystemSetting, 0.5f }, new[] { Screen.sleepTimeout, Time.timeScale });
        }

        // Restart: a new boot on the saved prefs applies them to its AudioManager.
        var prefs = File.ReadAllText(Application.persistentDataPath + "/PlayerPrefs.json");
        // Reset wipes the world, so the saved prefs file is copied into the fresh persistent
        // folder before the second boot reads it.
        Application.persistentDataPath = World.Reset() + "/restart/persistent";
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(Application.persistentDataPath + "/PlayerPrefs.json", prefs);
        using var boot = World.Boot();
        var am2 = AudioManager.Ins;
        True(SetupHelper.MusicMute && SetupHelper.SoundMute && SetupHelper.AudioListenerToggle && !SetupHelper.DialogueMute);
        True(am2.audioSourceBGM.mute && am2.audioSourceEvent.mute && !am2.audioSourceCV.mute);
        // An empty key is never written.
        PlayerPrefsHelper.SetString("", "x");
        False(PlayerPrefs.HasKey(""));
        // A null key reads back as an empty string rather than failing.
        Equal("", PlayerPrefsHelper.GetString(null));
    }

    [Fact]
    public void J62_ChatFilterLoadsListAndMasksWords()
    {
        // The boot loads the list (GameManager calls ChatDirtyWords.Init).
        using var boot = Boot();
        True(IsValidString("hello there, idio"));
        False(IsValidString("you are stupid") || IsValidString("笨蛋!"));
        // Every match becomes exactly two asterisks whatever its length: "idiots" (6 letters),
        // "fool" (4) and "笨蛋" (2 characters) all become "**". Repeated words are each masked.
        Equal("you ** and a ** **", FilterString("you idiots and a fool fool"));
        // "idio" is only part of a listed word, so it stays, as in the IsValidString check above.
        Equal("** idio **", FilterString("idiot idio 笨蛋"));
        Equal("fine", FilterString("fine"));
    }

    [Fact]
    public void J63_StageMapParsedLookedUpAndConnected()
    {
        World.Reset();
        // Nodes: id type sort floor; the last five (a bad id, type, sort or floor) are left out.
        var nodes = string.Concat("2 2 1 2,3 2 2 2,4 3 2 3,5 3 3 3,0 1 4 3,6 x 4 3,7 0 4 3,8 1 0 3,9 1 4 -1".Split(',').Select(n => n.Split(' '))
            .Select(n => $"<Node nodeId='{n[0]}' nodeType='{n[1]}' sort='{n[2]}' floor='{n[3]}'/>"));
        // The inline node 1 carries param1, param2 and connect, which a lookup must return
        // unchanged.
        var map = StageNodeData.Parser("<Map ID='7' numX='5' numY='4' level='2'><Node nodeId='1' nodeType='1' sort='1' floor='1' param1='boss' param2='3' connect='2'/>" + nodes + "</Map>", false);
        Equal(new[] { "7", "5", "4", "2" }, new[] { map.Id, map.MaxNumX, map.MaxNumY, map.level });
        // Ids 6 to 9 and the id-0 node are dropped; only 1 to 5 survive, in document order.
        Equal(new[] { "1", "2", "3", "4", "5" }, map.mNodeList.Select(n => n.Id));
        // Lookup arguments are (floor, sort): (1,1) is node 1 and (2,2) is node 3.
        var first = map.returnSelectNodeData(1, 1);
        Equal(new[] { "1", "boss", "3", "2" }, new[] { first.nodeType, first.param1, first.param2, first.connect });
        Equal("3", map.returnSelectNodeData(2, 2).Id);
        // Floor 3, sort 4 belonged to the node with id 0, which was dropped.
        Null(map.returnSelectNodeData(3, 4));
        // Odd floor: sort s reaches s-1 and s above; even floor: s and s+1.
        Func<int, int, int, int, bool> link = (f1, s1, f2, s2) => map.returnSelectNodeData(f1, s1).CheckConnect(map.returnSelectNodeData(f2, s2));
        // For example, floor 2 is even, so its sort 1 reaches sorts 1 and 2 on floor 3 but not
        // sort 3.
        True(link(1, 1, 2, 1) && link(2, 1, 3, 2) && link(2, 2, 3, 2) && link(2, 2, 3, 3));
        False(link(1, 1, 2, 2) || link(2, 1, 3, 3));
        // Links only go one floor upward, so downward, same-floor, self and null targets all fail.
        False(link(2, 1, 1, 1) || link(2, 1, 2, 2) || first.CheckConnect(first) || first.CheckConnect(null));
        Null(StageNodeData.Parser("<Map ID='0'/>", false));
        // A map is rejected both when its ID is 0 and when it has no ID, whichever flag is passed.
        Null(StageNodeData.Parser("<Map numX='3'/>", true));
    }

    [Fact]
    public void J64_MathsAndParsingHelpers()
    {
        World.Reset();
        uint packed = new Vector2(1.23f, -4.5f).Pack();
        // x is packed into the high 16 bits and y into the low 16. The round trip is lossy: 1.23
        // comes back as about 1.22, while -4.5 survives.
        Equal((uint)(25061 << 16 | 24775), packed);
        True(MathHelper.FastApproximately(MathHelper.UnpackVector2(packed), new Vector2(1.22f, -4.5f), 1e-3f));
        Equal(90f, new Vector2(0, 2).AtanDegreeAngle(), 3);
        // Angles come from atan2 in degrees, so (-1,-1) gives -135, not 225.
        Equal(-135f, new Vector2(-1, -1).AtanDegreeAngle(), 3);
        Equal(90f, MathHelper.DeltaAngle(new Vector2(1, 0), new Vector2(0, -1)), 3);
        // IsZero uses a tolerance loose enough that (0.3, 0.05) counts as zero but (0.3, 0.2, 0)
        // does not.
        True(new Vector2(0.3f, 0.05f).IsZero() && !new Vector3(0.3f, 0.2f, 0f).IsZero());

        var c = new MapGridCoord(3, -2);
        Equal(54154, c.GetHashCode());
        var cells = new Dictionary<MapGridCoord, string> { { c, "a" } };
        var moved = new MapGridCoord(1, 1) + new MapGridCoord(2, -3);
        // Adding (1,1) and (2,-3) gives a new value that equals (3,-2) and finds the stored entry,
        // so keys match by value.
        True(moved == c && cells[moved] == "a");
        c.x = 4;
        // After x changes to 4, the key no longer matches the entry stored under (3,-2).
        False(cells.ContainsKey(c));
        Equal("(4,-2)", c.ToString());

        var tri = new NavMeshTriangle(new Vector3(0, 1, 0), new Vector3(0, 3, 10), new Vector3(10, 5, 0));
        float h, h2 = 0;
        True(tri.GetShadowHeight(new Vector2(5, 2.5f), out h) && tri.GetShadowHeight(new Vector2(10, 0), out h2));
        // The Vector2 is (x, z) on the triangle's plane y = 1 + 0.4x + 0.2z. At (5, 2.5) that is 1
        // + 2 + 0.5 = 3.5.
        Equal(1 + 0.5f * 4 + 0.25f * 2, h, 3);
        // (10, 0) is a vertex, and it counts as inside with its own height 5.
        Equal(5f, h2, 4);
        // (6,6) has x + z = 12 > 10 and (-1,2) has x < 0, so both lie outside the triangle.
        False(tri.GetShadowHeight(new Vector2(6, 6), out h) || tri.GetShadowHeight(new Vector2(-1, 2), out h));

        var cam = new GameObject("cam").AddComponent<Camera>();
        cam.transform.SetPositionAndRotation(new Vector3(2, 10, 3), Quaternion.Euler(90, 0, 0));
        Vector3 hit = Vector3.zero, mid = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        // Looking straight down from (2,10,3), the screen-centre ray lands at height 1, directly
        // below the camera.
        True(MapHelper.PickMousePosition(cam, mid, Vector3.up, ref hit));
        True(MathHelper.FastApproximately(hit, new Vector3(2, 1, 3), 1e-3f), hit.ToString());
        cam.transform.rotation = Quaternion.Euler(-90, 0, 0);
        // Pointing the camera straight up means the ray never meets the plane, so the pick fails.
        False(MapHelper.PickMousePosition(cam, mid, Vector3.up, ref hit));

        var csv = new CsvSplitLines();
        csv.Init(2, 3);
        csv.SetLine(0, new[] { "a", "b", "c" });
        csv.SetLine(1, new[] { "d" });
        Equal(new[] { "c", null, "" }, new[] { csv.Get(0, 2), csv.Get(1, 1), csv.Get(2, 0) });
        var notice = new NoticeFormatStr();
        True(!notice.ParseStringInfo(new List<string>()) && notice.ParseStringInfo(new List<string> { "KEY", "x", "y" }));
        // The first entry is the key, and argument indexes start after it: x is 0, y is 1, and
        // index 2 is past the end, giving "".
        Equal(new[] { "KEY", "y", "" }, new[] { notice.strKey, notice.GetArgAt(1), notice.GetArgAt(2) });

        var path = BezierUtils.GetBeizerList(Vector3.zero, new Vector3(4, 8, 0), new Vector3(8, 0, 0), 4);
        // (4,4,0) = 0.5·(4,8,0) + 0.25·(8,0,0) is the quadratic curve's point at t = 0.5, and the
        // last entry is the end control point.
        True(path.Length == 4 && path[1] == new Vector3(4, 4, 0) && path[3] == new Vector3(8, 0, 0));
        Equal("你好 A!", HttpHelper.ParseFromUTF8String("\\u4f60\\U597D \\u0041!"));
        // A backslash before a word that is not four hex digits stays as it is.
        Equal("C:\\Users\\user A", HttpHelper.ParseFromUTF8String("C:\\Users\\user \\u0041"));
    }

    /// <summary>
    /// Serialises a chat message with protobuf-net to give raw bytes, as they would arrive from the
    /// socket.
    /// </summary>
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
        const TcpSocketType Lobby = TcpSocketType.LOBBY;
        tcp.ClearCallBack();
        // total is the live counter object, so before.Set copies a snapshot to subtract from
        // later.
        NetworkStatics total = tcp.GetTotalStatics(Lobby), before = new NetworkStatics(), delta = new NetworkStatics();
        before.Set(total);
        var got = new List<string>();
        var handler = new NetCallbackWithUnpacker<TestChatMsg>(m => got.Add(m.id + ":" + m.text));
        var laterHandler = new NetCallbackWithUnpacker<TestChatMsg>((m, later) => got.Add(m.id + ":" + later));
        byte[] one = Proto(1, "hello"), two = Proto(2, "world"), three = Proto(3, "x"), four = Proto(4, "y");

        // Receive only queues, so nothing runs until IncomingProtosCallback drains the queue in
        // arrival order.
        tcp.Receive(Lobby, handler, one);
        tcp.Receive(Lobby, laterHandler, two);
        Empty(got);
        tcp.IncomingProtosCallback();
        Equal(new[] { "1:hello", "2:False" }, got);

        // Held back once: the held messages come next time marked as later.
        got.Clear();
        // The delay applies to the next drain only: message 3 is held, then delivered first with
        // later = true on the following drain, ahead of message 4.
        tcp.DelayLaterProtoCallback();
        tcp.Receive(Lobby, laterHandler, three);
        tcp.IncomingProtosCallback();
        Empty(got);
        tcp.Receive(Lobby, handler, four);
        tcp.IncomingProtosCallback();
        Equal(new[] { "3:True", "4:y" }, got);

        // Dropped when cleared.
        tcp.Receive(Lobby, handler, one);
        // Clearing callbacks also discards the queued copy of message one, so got keeps its two
        // entries.
        tcp.ClearCallBack();
        tcp.IncomingProtosCallback();
        Equal(2, got.Count);

        // The dropped message still counts toward received bytes and packets (one counted twice,
        // five packets) but not toward processed protos (four).
        ulong bytes = (ulong)(one.Length * 2 + two.Length + three.Length + four.Length);
        Equal(new[] { bytes, 5UL, 4UL }, new[] { total.RecvBytes - before.RecvBytes, total.RecvPackets - before.RecvPackets, total.ProcessedProtos - before.ProcessedProtos });
        // Per-second deltas: nothing before a second has passed.
        delta.Set(before);
        False(delta.Rec(total));
        // 31 frames at 1/30 s pass a full second, so Rec now fills delta with the change since
        // before.
        World.Run(31);
        True(delta.Rec(total));
        Equal(new[] { bytes, 4UL }, new[] { delta.RecvBytes, delta.ProcessedProtos });
        Contains("包流量[收(5/4)", delta.ToString());
    }

    [Fact]
    public void J65_PingReplyBecomesPingServerInfo()
    {
        using var boot = Boot();
        Func<bool> oss = () => GameObject.Find("_ROOT/GLOBAL_MANAGER/PingComponent").GetComponent<OssReport>().enabled;
        Action<uint> rsp = id => Fire("ServerPingRsp", id);
        // The loop records ids 2, 3, ... (the code that would send them is missing).
        rsp(2);
        // The clock starts before the send, so the ping (its own wall clock) cannot exceed it.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // The second SceneServerValid must not start a second loop, as the single-id check later
        // shows.
        Fire("SceneServerValid");
        Fire("SceneServerValid");
        True(oss());
        // The sleep sets a floor of 50 ms on the measured ping.
        System.Threading.Thread.Sleep(50);
        rsp(3);
        var wall = clock.ElapsedMilliseconds;
        var info = LuaLog.Events().Single().Split('|');
        Equal(new[] { "PingServerInfo", "2", "false" }, new[] { info[0], info[1], info[3] });
        InRange(int.Parse(info[2]), 50, wall);
        // Picking returns the last ping once; a second pick gets 0.
        Equal(new[] { int.Parse(info[2]), 0 }, new[] { PingComponent.PickPingValueAndClear, PingComponent.PickPingValueAndClear });
        // Answered, unknown and unsent ids are dropped; an older unanswered one counts.
        rsp(3);
        rsp(4);
        // After this event, the next ping record ends in "true" instead of "false".
        Fire("ShowGameManagerDebugInfo");
        rsp(2);
        Equal(2, LuaLog.Events().Count);
        EndsWith("|true", LuaLog.Events()[1]);
        // One loop, one id every 2 s.
        World.Run(61);
        rsp(5);
        rsp(4);
        Equal(3, LuaLog.Events().Count);
        // Each stop event ends the loop and disables the report.
        uint next = 6;
        foreach (string stop in new[] { "SceneServerInvalid", "NetworkDisconnect", "NetworkNeedRelogin" })
        {
            Fire("SceneServerValid");
            True(oss());
            Fire(stop);
            False(oss());
            World.Run(61);
            // With the loop stopped, the id that a running loop would have sent next gets no
            // record, so the count stays at 3.
            rsp(next++);
        }
        Equal(3, LuaLog.Events().Count);
    }

    [Fact]
    public void J66_PriorityQueueDrainsInOrder()
    {
        World.Reset();
        // A null comparer falls back to ascending order, so the smallest item is on top.
        var q = new PriorityQueue<int>((IComparer<int>)null);
        foreach (int n in new[] { 5, 3, 9, 1, 7, 3, 8, 2 }) q.Add(n);
        Equal(1, q.Top());
        // Remove(3) takes out only one of the two 3s, leaving seven items.
        True(q.Contains(7) && !q.Contains(4) && q.Remove(3) && !q.Remove(42));
        var copy = new int[q.Count + 1];
        q.CopyTo(copy, 1);
        Equal(new[] { 1, 2, 3, 5, 7, 8, 9 }, copy.Skip(1).OrderBy(x => x));
        // ToArray and CopyTo give the same internal order, which is not sorted; only Dequeue
        // yields sorted order.
        Equal(copy.Skip(1), q.ToArray());
        var drained = new List<int>();
        while (!q.IsEmpty) drained.Add(q.Dequeue());
        Equal(copy.Skip(1).OrderBy(x => x), drained);
        // An empty queue throws ArgumentOutOfRangeException on Top and Dequeue instead of
        // returning a default.
        Throws<ArgumentOutOfRangeException>(() => q.Top());
        Throws<ArgumentOutOfRangeException>(() => q.Dequeue());

        var desc = new PriorityQueue<int>(new[] { 4, 10, 6, 1 }, Comparer<int>.Create((a, b) => b.CompareTo(a)));
        Equal(10, desc.Top());
        desc.Enqueue(12);
        desc.Remove(10);
        // With the reversed comparer, the largest comes first. 12 is added and 10 is removed,
        // leaving 12, 6, 4, 1.
        Equal(new[] { 12, 6, 4, 1 }, Enumerable.Range(0, desc.Count).Select(_ => desc.Dequeue()).ToList());

        // A null item is looked for like any other.
        var names = new PriorityQueue<string>(new[] { "b", null, "a" }, StringComparer.Ordinal);
        True(names.Contains(null) && names.Contains("b") && !names.Contains("c"));
    }
}
