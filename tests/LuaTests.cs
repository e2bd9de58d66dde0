/*
 * Tests the C# and Lua bridge end to end. Helpers write VFS packages into the document folder or
 * plain files into StreamingAssets, mount them, and then drive LuaManager (Init, LoadFile, DoFile,
 * DoString, StartLua, UpdateLua), the LuaFunSet event calls, LuaTable and LuaUserData access,
 * DataTableManager loading and Lua scripts calling C# helpers through luanet.import_type. Each
 * test starts with World.Reset. Tests that flip the static BuildSetting.ReleaseMode restore it in
 * a finally, because that flag picks where scripts and tables are read from. Init must come before
 * any Do call, and BootShipped keeps the order Init, StartLua, LuaFunSet.Init. Several asserts
 * check that lua_gettop is 0, so each bridge call must leave the Lua stack as it found it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 5: the Lua bridge: the VM, events to Lua, tables, data tables, Lua calling C# (J14–J18).</summary>
public class LuaTests
{
    // A boot script with the globals C# needs, recording every UpdateLua call, and a module it requires.
    const string BootLua = @"
Updates = {}
function UpdateLua(tick, delta) Updates[#Updates + 1] = {tick, delta} end
Mod = require('ui.mod')";

    /// <summary>
    /// Every helper goes through this singleton, so state from an earlier Init or StartLua carries
    /// into later calls until Init is run again.
    /// </summary>
    static LuaManager Lm { get { return LuaManager.Ins; } }

    /// <summary>
    /// Returns every value the chunk returns, in order; Lua numbers come back as double, so a Lua 3
    /// is read in C# as 3.0.
    /// </summary>
    static object[] Do(string chunk) { return Lm.DoString(chunk); }

    /// <summary>
    /// Takes only the first return value, so every chunk passed here ends with a return.
    /// </summary>
    static object Do1(string chunk) { return Do(chunk)[0]; }

    static byte[] Utf8(string s) { return Encoding.UTF8.GetBytes(s); }

    // A VFS package (format of VFSPackage) in the document folder's BinaryData/Stream.
    static void WriteVfs(string package, params (string name, byte[] data)[] files)
    {
        // The file lands at persistentDataPath plus VFS_RUNTIME_DIR plus the package name plus
        // .bytes; MountVfs points DOCUMENT_DIR at the same root so the loader finds it there.
        string path = Path.Combine(Application.persistentDataPath, VFSRuntimeMap.VFS_RUNTIME_DIR + package + ".bytes");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Built with false and no hash, unlike the XOR-encoded archive J11 builds with true and a
        // hash; each tuple becomes one named file inside the package.
        File.WriteAllBytes(path, Vfs.Build(false, null, files));
    }

    static void MountVfs()
    {
        // DOCUMENT_DIR is set first because LoadAllPackage reads from the document folder that
        // WriteVfs wrote into.
        DirDefine.DOCUMENT_DIR = Application.persistentDataPath;
        VFSManager.Ins.LoadAllPackage();
    }

    // A data table file in the format lua_fill_datatable reads; a row's fields are name, value pairs.
    static byte[] TableFile(string name, params (int key, object[] fields)[] rows)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // A string is written as a ushort byte count and then its UTF-8 bytes, so the count is of
        // bytes, not chars: the SkillData desc is five chars but six bytes because its accented
        // letter takes two.
        Action<string> str = s => { byte[] b = Utf8(s); w.Write((ushort)b.Length); w.Write(b); };
        str(name);
        // After the table name come an int row count and then, per row, an int key and a ushort
        // field count that is half the fields array, since names and values alternate in it.
        w.Write(rows.Length);
        foreach (var row in rows)
        {
            w.Write(row.key);
            w.Write((ushort)(row.fields.Length / 2));
            for (int i = 0; i < row.fields.Length; i += 2)
            {
                str((string)row.fields[i]);
                // Each value carries a one-byte type tag: 1 for a string, 2 for a bool written as
                // a single byte, and 0 for a number written as an eight-byte double.
                switch (row.fields[i + 1])
                {
                    case string s: w.Write((byte)1); str(s); break;
                    case bool b: w.Write((byte)2); w.Write((byte)(b ? 1 : 0)); break;
                    default: w.Write((byte)0); w.Write(Convert.ToDouble(row.fields[i + 1])); break;
                }
            }
        }
        return ms.ToArray();
    }

    static byte[] ListFile(params string[] names)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // The list file is a ushort name count followed by each name as a ushort length and its
        // ASCII bytes, so ListFile("item", "skill") is 2 + (2 + 4) + (2 + 5) = 15 bytes.
        w.Write((ushort)names.Length);
        foreach (var n in names)
        {
            // The length is the char count, which equals the byte count for the plain ASCII names
            // used here.
            w.Write((ushort)n.Length);
            w.Write(Encoding.ASCII.GetBytes(n));
        }
        return ms.ToArray();
    }

    // A release build boots Lua as GameManager does: the shipped archives are released to the document folder and
    // mounted, then Init, StartLua (the shipped Boot.lua) and LuaFunSet.Init.
    static void BootShipped()
    {
        DirDefine.DOCUMENT_DIR = Application.persistentDataPath;
        foreach (var pkg in new[] { "TableData", "LuaScript" })
        {
            // Copies each shipped archive out of Resources into the document folder, using the
            // same path layout that WriteVfs uses; the assert stops the test if a copy fails.
            Assert.True(VfsHelper.ReleaseAssetFromResourcesFolderToDoc(Path.Combine(DirDefine.DOCUMENT_DIR,
                VFSRuntimeMap.VFS_RUNTIME_DIR + pkg + ".bytes"), VFSRuntimeMap.VFS_RUNTIME_DIR + pkg, string.Empty, true));
        }
        VFSManager.Ins.LoadAllPackage();
        // Init creates the state, StartLua runs Boot.lua from the mounted LuaScript package, and
        // LuaFunSet.Init comes last because it binds Lua functions that Boot.lua defines; J15
        // shows those calls staying silent on a state where that has not happened.
        Lm.Init();
        Lm.StartLua();
        LuaFunSet.Init();
    }

    static List<string> Logs(Action a)
    {
        var lines = new List<string>();
        // Only the message text is kept; the stack trace and log type are dropped, so asserts
        // compare whole messages.
        Application.LogCallback cb = (s, st, t) => lines.Add(s);
        Application.logMessageReceived += cb;
        // The handler is removed in finally so that a throwing action cannot leave it subscribed
        // for later tests.
        try { a(); } finally { Application.logMessageReceived -= cb; }
        return lines;
    }

    [Fact]
    public void J14_LuaManagerRunsBootAndUpdatesLua()
    {
        World.Reset();
        // ReleaseMode is static, so it is saved here and restored in finally to keep the other
        // tests reading scripts from their own source.
        bool release = BuildSetting.ReleaseMode;
        try
        {
            BuildSetting.ReleaseMode = true;
            // Login.lua returns a tag followed by its varargs, so the chunk's results show exactly
            // what Call passed in.
            WriteVfs("LuaScript", ("Boot.lua", Utf8(BootLua)), ("ui/mod.lua", Utf8("return {name = 'mod'}")),
                ("ui/Login.lua", Utf8("local a, b = ... return 'login', a, b")));
            MountVfs();
            Lm.Init();
            // Init alone builds the state without running Boot.lua, so Lua does not count as
            // started yet.
            Assert.False(Lm.IsLuaStarted());

            // LoadFile gives the chunk; DisposeChunk frees the latest one.
            LuaFunction chunk = Lm.LoadFile("ui/Login.lua");
            // Call(1, "x") yields login, 1.0 and x: the int argument comes back as a Lua number,
            // which is a double on the C# side.
            Assert.Equal(new object[] { "login", 1.0, "x" }, chunk.Call(1, "x"));
            Lm.DisposeChunk(null);
            Assert.Throws<LuaException>(() => chunk.Call());
            // A path missing from the package gives null rather than throwing.
            Assert.Null(Lm.LoadFile("ui/none.lua"));

            // This half second passes before StartLua and is not part of the tick that UpdateLua
            // reports below.
            FrameLoop.Step(0.5f);
            Lm.StartLua();
            Assert.True(Lm.IsLuaStarted());
            Assert.Equal("mod", Do1("return Mod.name"));
            // The script package is unloaded once Boot.lua ran.
            Assert.Null(VFSManager.Ins.ReadBytes("LuaScript/Boot.lua"));

            // From the asserts: four 0.25 steps give tick 1.0 and delta 0.25 on the first
            // UpdateLua, then one 0.125 step gives tick 1.125 and delta 0.125. So tick counts from
            // StartLua and delta is the last frame's step.
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Lm.UpdateLua();
            FrameLoop.Step(0.125f);
            Lm.UpdateLua();
            Assert.Equal(new object[] { 2.0, 1.0, 0.25, 1.125, 0.125 },
                Do("local u = Updates return #u, u[1][1], u[1][2], u[2][1], u[2][2]"));

            // A string-keyed table read before Init again caches its key's registry ref; after Init it works on the new state.
            LuaTable before = (LuaTable)Do1("return {hp = 3}");
            Assert.Equal(3, before.GetNumber("hp"));
            // Calling Init again replaces the state: globals such as Updates are gone and the
            // started flag is cleared.
            Lm.Init();
            Assert.False(Lm.IsLuaStarted());
            Assert.Null(Do1("return Updates"));
            // The string key hp sits beside twenty array entries, so the string-keyed read has to
            // find it among indexed items.
            LuaTable t = (LuaTable)Do1("local t = {} for i = 1, 20 do t[i] = i * 10 end t.hp = 7 return t");
            Assert.Equal(7, t.GetNumber("hp"));
            ((LuaTable)Do1("return _G"))["T"] = t;
            // SetNumber writes into the same Lua table that the global T now names, so Lua sees 8
            // through T.
            t.SetNumber("hp", 8);
            Assert.Equal(8.0, Do1("return T.hp"));
        }
        finally
        {
            BuildSetting.ReleaseMode = release;
        }
    }

    [Fact]
    public void J14_DevBuildReadsScriptsFromStreamingAssets()
    {
        string tmp = World.Reset();
        bool release = BuildSetting.ReleaseMode;
        try
        {
            BuildSetting.ReleaseMode = false;
            // In a non-release build scripts are read from streamingAssetsPath/LuaScript, so
            // Boot.lua and its module are written there.
            Application.streamingAssetsPath = tmp + "/sa";
            Directory.CreateDirectory(tmp + "/sa/LuaScript/ui");
            // The leading U+FEFF makes the file start with a UTF-8 byte order mark; Booted being
            // true below shows that the loader skips it.
            File.WriteAllText(tmp + "/sa/LuaScript/Boot.lua", "\uFEFFBooted = true Mod = require('ui.mod')");
            File.WriteAllText(tmp + "/sa/LuaScript/ui/mod.lua", "return {name = 'mod'}");
            File.WriteAllText(tmp + "/sa/LuaScript/ui/bad.lua", "local x = nil\nreturn x.y");
            Lm.Init();

            // Without UpdateLua, Boot.lua runs but Lua does not count as started.
            var logs = Logs(() => Lm.StartLua());
            Assert.Equal(new object[] { true, "mod" }, Do("return Booted, Mod.name"));
            Assert.False(Lm.IsLuaStarted());
            // StartLua logs this message when Boot.lua defines no UpdateLua, and it leaves
            // IsLuaStarted false.
            Assert.Contains("Can't find lua function: UpdateLua", logs);

            Assert.Equal("mod", ((LuaTable)Lm.DoFile("ui/mod.lua")[0])["name"]);
            Assert.Null(Lm.LoadFile("ui/none.lua"));
            // DoFile on a missing path logs the failure and returns null, while a script that
            // loads but then fails, such as bad.lua, throws instead.
            logs = Logs(() => Assert.Null(Lm.DoFile("ui/none.lua")));
            Assert.Contains("Load Lua Failed: ui/none.lua", logs);
            var e = Assert.Throws<LuaScriptException>(() => Lm.DoFile("ui/bad.lua"));
            Assert.Contains("bad.lua:2:", e.Message);
            // A syntax error and a call to Lua error() both surface as LuaScriptException.
            Assert.Throws<LuaScriptException>(() => Lm.DoString("return 1 +"));
            Assert.Throws<LuaScriptException>(() => Lm.DoString("error('boom')"));
            // After three failed runs the stack is back at 0, so the error paths pop what they
            // pushed.
            Assert.Equal(0, LuaDLL.lua_gettop(Lm.GetLuaState().L));
        }
        finally
        {
            BuildSetting.ReleaseMode = release;
        }
    }

    [Fact]
    public void J15_EventsReachCSharpFireEventWithArgsInOrder()
    {
        World.Reset();
        BootShipped();
        Assert.True(Lm.IsLuaStarted());
        var go = new GameObject("Btn");
        // The calls cover no args, a null args array, one to four mixed args and the count-limited
        // overloads; the expected log holds one entry per call in the same order, except for the
        // four-value FireUIEvent.
        LuaFunSet.FireEvent("E0");
        LuaFunSet.FireEvent("Null", (object[])null);
        LuaFunSet.FireEvent("E1", 7.0);
        LuaFunSet.FireEvent("E2", 1.5, "b");
        LuaFunSet.FireEvent("E4", 1, "two", true, 4.25f);
        // The int caps how many array items are passed: 2 keeps a and b out of three, and 9 with a
        // one-item array passes just a.
        LuaFunSet.FireEvent("Max2", 2, new object[] { "a", "b", "c" });
        LuaFunSet.FireEvent("Max9", 9, new object[] { "a" });
        // A GameObject reaches Lua as the object itself; its log text is its ToString, Btn
        // (UnityEngine.GameObject), which is checked by prefix.
        LuaFunSet.FireEvent("Obj", go);
        // FireUIEvent picks LuaCallback0 to LuaCallback3 by how many values follow the leading
        // number, and that number opens each logged entry.
        LuaFunSet.FireUIEvent(11.0);
        LuaFunSet.FireUIEvent(12.0, "x");
        LuaFunSet.FireUIEvent(13.0, "x", 2);
        LuaFunSet.FireUIEvent(14.0, "x", 2, false);
        // Four values after the number are more than the three supported, so nothing reaches Lua
        // and only this error is logged.
        var logs = Logs(() => LuaFunSet.FireUIEvent(15.0, 1, 2, 3, 4));
        Assert.Contains("BAD [FireUIEvent] Args Count [4]", logs);
        // CallLoadInitScene sets the InitDone and TablesLoaded globals that are checked below.
        LuaFunSet.CallLoadInitScene();
        var events = LuaLog.Events();
        Assert.StartsWith("Obj|Btn (UnityEngine.GameObject)", events[7]);
        Assert.Equal(new[] { "E0", "Null", "E1|7", "E2|1.5|b", "E4|1|two|true|4.25", "Max2|a|b", "Max9|a", events[7],
            "LuaCallback0|11", "LuaCallback1|12|x", "LuaCallback2|13|x|2", "LuaCallback3|14|x|2|false" }, events);
        Assert.Equal(new object[] { true, true }, Do("return InitDone, TablesLoaded"));
        // Entry 8 is the Obj event, and its second value is the very GameObject that was passed
        // in.
        Assert.Same(go, Do1("return EventLog[8][2]"));

        // GetTableString passes a Lua string through and turns anything else into "".
        Do("Strings.n = 5");
        Assert.Equal("Card Battle", LuaFunSet.GetTableString("GAME_TITLE"));
        Assert.Equal("", LuaFunSet.GetTableString("n"));
        Assert.Equal("", LuaFunSet.GetTableString("none"));
        // Redefining GetTableString to return two values and then running LuaFunSet.Init again
        // makes the lookup give an empty string for a key that worked above.
        Do("function GetTableString(key) return key, key end");
        LuaFunSet.Init();
        Assert.Equal("", LuaFunSet.GetTableString("GAME_TITLE"));

        // Each callback id traced on an object is released once, when it is disposed (or destroyed).
        LuaLog.Clear();
        EventListenerCleaner.Trace(go, 21);
        EventListenerCleaner.Trace(go, 22);
        // Disposing releases 21 and 22. Destroying the object afterwards must not release either
        // of them a second time, so each id appears once.
        go.GetComponent<EventListenerCleaner>().DisposeLuaFunctionCallback();
        EventListenerCleaner.Trace(go, 23);
        UnityEngine.Object.Destroy(go);
        World.Run(1);
        Assert.Equal(new[] { "LuaCallbackDispose|21", "LuaCallbackDispose|22" }, LuaLog.Events());

        // Once unloaded, or on a fresh state before Boot.lua ran, the calls are silent.
        LuaLog.Clear();
        LuaFunSet.Unload();
        LuaFunSet.FireEvent("Gone", 1.0);
        Assert.Empty(LuaLog.Events());
        Lm.Init();
        // CSharpFireEvent now exists in Lua, but LuaFunSet.Init has not run on this new state, so
        // the calls below still reach nothing.
        Do("EventLog = {} function CSharpFireEvent(...) EventLog[#EventLog + 1] = table.pack(...) end");
        LuaFunSet.FireEvent("Early", 1.0);
        LuaFunSet.FireUIEvent(5.0);
        Assert.Equal("", LuaFunSet.GetTableString("GAME_TITLE"));
        Assert.Empty(LuaLog.Events());
    }

    [Fact]
    public void J16_LuaTableReadsAndWritesFromBothSides()
    {
        World.Reset();
        Lm.Init();
        IntPtr L = Lm.GetLuaState().L;
        var go = new GameObject("Hero");
        LuaTable g = (LuaTable)Do1("return _G");
        LuaTable t = Lm.NewLuaTable();
        g["T"] = t;

        // BeginBatchSet returns the stack top, which EndBatchSet restores; the check below proves
        // nothing is left pushed.
        int top = t.BeginBatchSet();
        t.BatchSet("hp", 12.5);
        t.BatchSet("name", "Ann");
        t.BatchSet("kind", "hero", true);
        t.BatchSet("alive", true);
        t.BatchSet("self", go);
        // A byte[] value becomes a Lua string of the same bytes, so #t.blob is 3, and the two-byte
        // value at index 5 keeps its zero and has length 2.
        t.BatchSet("blob", new byte[] { 0, 1, 2 });
        // A byte[] key also becomes a string: 65, 0, 66 is the Lua string A, zero byte, B, and the
        // byte 9 in its value is what :byte() returns.
        t.BatchSet(new byte[] { 65, 0, 66 }, new byte[] { 9 });
        t.BatchSet(1, 3.0);
        t.BatchSet(2, "two");
        t.BatchSet(3, false);
        t.BatchSet(4, go);
        t.BatchSet(5, new byte[] { 7, 0 });
        t.EndBatchSet(top);
        Assert.Equal(0, LuaDLL.lua_gettop(L));
        // t.self == t[4] being true shows that the same GameObject set under two keys is one Lua
        // value.
        Assert.Equal(new object[] { 12.5, "Ann", "hero", true, true, 3.0, 3.0, "two", false, true, 2.0, 9.0, 9.0 },
            Do("local t = T return t.hp, t.name, t.kind, t.alive, t.self == t[4], #t.blob, t[1], t[2], t[3], " +
               "t[4] == t.self, #t[5], t['A\\0B']:byte(), 4 + 5"));
        Assert.Same(go, t["self"]);
        Assert.Same(go, t[4]);

        // Typed getters read raw fields; a missing or mistyped one gives 0, "" or false.
        Do("T.count = 40 T.text = '7' T.off = false T[6] = 'six' T[7] = 2.5");
        Assert.Equal(12.5, t.GetNumber("hp"));
        // The string '7' converts to 7, while the non-numeric Ann gives 0 instead of failing.
        Assert.Equal(7, t.GetNumber("text"));
        Assert.Equal(0, t.GetNumber("name"));
        Assert.Equal(3, t.GetNumber(1));
        Assert.Equal(0, t.GetNumber(9));
        Assert.Equal("Ann", t.GetString("name"));
        // Numbers convert to their text, so 40 gives "40" and 2.5 gives "2.5", but a bool such as
        // alive gives an empty string.
        Assert.Equal("40", t.GetString("count"));
        Assert.Equal("", t.GetString("alive"));
        Assert.Equal("two", t.GetString(2));
        Assert.Equal("2.5", t.GetString(7));
        Assert.Equal("", t.GetString(9));
        Assert.True(t.GetBool("alive"));
        Assert.False(t.GetBool("off"));
        Assert.True(t.Has("off"));
        Assert.False(t.Has("none"));
        t.SetNumber("count", 41);
        t.SetNumber(1, 4);
        Assert.Equal(new object[] { 41.0, 4.0 }, Do("return T.count, T[1]"));

        // Indexers by string and number go through Lua; a C# value set is what Lua sees.
        t["name"] = "Bob";
        // A double index addresses the array slot, so t[8.0] is the T[8] that Lua reads.
        t[8.0] = 1.25;
        Assert.Equal(new object[] { "Bob", 1.25 }, Do("return T.name, T[8]"));
        Assert.Equal("two", t[2]);
        Assert.Equal("two", t.GetAt(2));
        Assert.Null(t["none"]);

        LuaTable arr = (LuaTable)Do1("return {'a', 2, 'c', 4.5}");
        Assert.Equal(4, arr.GetLength());
        Assert.Equal(new[] { "a", "2", "c", "4.5" }, arr.GetStringArray());
        // Items that are not numbers read as 0, so a and c give 0 while 2 and 4.5 pass through.
        Assert.Equal(new[] { 0, 2, 0, 4.5 }, arr.GetNumberArray());
        Assert.Empty(Lm.NewLuaTable().GetStringArray());

        LuaTable small = (LuaTable)Do1("return {10, 20, x = 'y', [true] = 1}");
        var dict = small.GetTableDictionary();
        // Keys keep their Lua types: the array indexes come back as the doubles 1.0 and 2.0,
        // beside the string x and the bool true.
        Assert.Equal(4, dict.Count);
        Assert.Equal(10.0, dict[1.0]);
        Assert.Equal(20.0, dict[2.0]);
        Assert.Equal("y", dict["x"]);
        Assert.Equal(1.0, dict[true]);
        // ItemCount counts both the two array items and the two keyed ones.
        Assert.Equal(4, small.ItemCount);
        Assert.Equal(new HashSet<object> { 1.0, 2.0, "x", true }, new HashSet<object>(small.Keys.Cast<object>()));
        Assert.Equal(new HashSet<object> { 10.0, 20.0, "y", 1.0 }, new HashSet<object>(small.Values.Cast<object>()));

        // A metatable's __index answers the indexer, not the raw getters.
        LuaTable meta = (LuaTable)Do1("return {__index = {fallback = 5}}");
        small.SetMetaTable(meta);
        Assert.Equal(5.0, small["fallback"]);
        Assert.Equal(0, small.GetNumber("fallback"));
        Assert.False(small.Has("fallback"));
        Assert.Equal(0, LuaDLL.lua_gettop(L));

        // Dispose frees the reference: the table can then be collected.
        LuaTable held = (LuaTable)Do1("Weak = setmetatable({}, {__mode = 'v'}) Weak[1] = {} return Weak[1]");
        Do("collectgarbage()");
        Assert.Equal(true, Do1("return Weak[1] ~= nil"));
        // Dispose drops that reference, so the next full collection is able to clear Weak[1].
        held.Dispose();
        Do("collectgarbage()");
        Assert.Equal(true, Do1("return Weak[1] == nil"));

        // LuaUserData reads and writes through the userdata's metatable.
        var ud = (LuaUserData)Do1("Store = {} local u = io.tmpfile() debug.setmetatable(u, {__index = Store, __newindex = Store}) return u");
        ud["hp"] = 3.0;
        ud[1.0] = "one";
        Assert.Equal(new object[] { 3.0, "one" }, Do("return Store.hp, Store[1]"));
        Assert.Equal(3.0, ud["hp"]);
        Assert.Equal("one", ud[1.0]);
    }

    /// <summary>
    /// The rows mix an int price of 250, a double of 12.5 and bools, so the loader meets tags 0 and
    /// 2; both prices reach Lua as doubles.
    /// </summary>
    static readonly byte[] ItemTable = TableFile("ItemData",
        (1001, new object[] { "name", "Sword", "price", 250, "stack", false }),
        (1002, new object[] { "name", "Potion", "price", 12.5, "stack", true }));
    /// <summary>
    /// The desc holds a non-ASCII char to check UTF-8 decoding, and cd is an int written as a
    /// double.
    /// </summary>
    static readonly byte[] SkillTable = TableFile("SkillData", (7, new object[] { "desc", "Fire\u00e9", "cd", 3 }));

    [Fact]
    public void J17_DataTablesLoadIntoLua()
    {
        World.Reset();
        bool release = BuildSetting.ReleaseMode;
        try
        {
            BuildSetting.ReleaseMode = true;
            // Booting uses the shipped archives; the TableData package is then rewritten with test
            // files and mounted again.
            BootShipped();
            WriteVfs("TableData", ("list.bytes", ListFile("item", "skill")), ("item.bytes", ItemTable), ("skill.bytes", SkillTable));
            MountVfs();
            // Each file's own table name, ItemData or SkillData, becomes its key in Tables, not
            // its list name item or skill; n counts the two ItemData rows.
            Assert.Equal(new object[] { true, "Sword", 250.0, false, "Potion", 12.5, true, "Fire\u00e9", 3.0, 2.0 }, Do(
                "Tables = {} local ok = luanet.import_type('DataTableManager').LoadAllTable(Tables) local i, s = Tables.ItemData, Tables.SkillData " +
                "local n = 0 for _ in pairs(i) do n = n + 1 end " +
                "return ok, i[1001].name, i[1001].price, i[1001].stack, i[1002].name, i[1002].price, i[1002].stack, s[7].desc, s[7].cd, n"));
            // The package is unloaded once the tables are in Lua.
            Assert.Null(VFSManager.Ins.ReadBytes("TableData/list.bytes"));

            // A table file that cannot be read is logged and, like a missing one, stops the load.
            WriteVfs("TableData", ("list.bytes", ListFile("item", "broken", "missing", "skill")), ("item.bytes", ItemTable),
                ("broken.bytes", ItemTable.Take(20).ToArray()), ("skill.bytes", SkillTable));
            // broken is ItemTable cut at 20 bytes: name 2 + 8, row count 4, first key 4 and field
            // count 2, so it ends just before the first field name.
            MountVfs();
            LuaTable tables = Lm.NewLuaTable();
            ((LuaTable)Do1("return _G"))["Tables2"] = tables;
            bool ok = true;
            var logs = Logs(() => ok = DataTableManager.LoadAllTable(tables));
            Assert.False(ok);
            Assert.Contains("[Table Data] FillTable Failed [broken]", logs);
            // Only ItemData made it in, so n is 1: the load stopped at broken and never reached
            // missing or skill.
            Assert.Equal(new object[] { "Potion", 1.0 }, Do("local n = 0 for _ in pairs(Tables2) do n = n + 1 end return Tables2.ItemData[1002].name, n"));
            Assert.Equal(0, LuaDLL.lua_gettop(Lm.GetLuaState().L));

            // Without a list nothing loads.
            WriteVfs("TableData", ("item.bytes", ItemTable));
            MountVfs();
            Assert.False(DataTableManager.LoadAllTable(Lm.NewLuaTable()));

            // Other builds read the tables from StreamingAssets.
            BuildSetting.ReleaseMode = false;
            // The StreamingAssets root is placed under persistentDataPath so it lives in the
            // test's own folder.
            string sa = Application.persistentDataPath + "/sa";
            Application.streamingAssetsPath = sa;
            Directory.CreateDirectory(sa + "/TableData");
            File.WriteAllBytes(sa + "/TableData/list.bytes", ListFile("skill"));
            File.WriteAllBytes(sa + "/TableData/skill.bytes", SkillTable);
            // The list names only skill, so T3 gets SkillData alone.
            Assert.Equal(new object[] { true, 3.0 }, Do("T3 = {} return luanet.import_type('DataTableManager').LoadAllTable(T3), T3.SkillData[7].cd"));
        }
        finally
        {
            BuildSetting.ReleaseMode = release;
        }
    }

    [Fact]
    public void J18_LuaScriptCallsTheCSharpApi()
    {
        World.Reset();
        GameObject gm = BootScene.Build();
        BundleMgr.Ins.LoadStartupExclusiveBundles(new BundlePatchRoute());
        Lm.Init();
        var label = new GameObject("Label", typeof(RectTransform));
        label.AddComponent<Text>();
        // The label is stored under a string key and under index 1, so the script can compare the
        // two with rawequal.
        LuaTable scene = Lm.NewLuaTable();
        int top = scene.BeginBatchSet();
        scene.BatchSet("label", label);
        scene.BatchSet(1, label);
        scene.EndBatchSet(top);
        ((LuaTable)Do1("return _G"))["Scene"] = scene;

        // The script imports helper types by name through luanet.import_type and calls their
        // static members, returning values that the asserts below check against the Unity objects.
        object[] r = Do(@"
local UGUIHelper = luanet.import_type('UGUIHelper')
local Prefs = luanet.import_type('PlayerPrefsHelper')
local Audio = luanet.import_type('AudioHelper')
local Cards = luanet.import_type('CmdBattleCard')
local Spell = luanet.import_type('SpellAction')
local label = Scene.label
UGUIHelper.SetUGUIText(label, 'Hello')
UGUIHelper.SetUGUIRectSizeData(label, 120, 40)
local size = UGUIHelper.GetUGUiRectSizeData(label)
Prefs.SetString('name', 'Ann')
Prefs.SetInt('level', 7)
Audio.MusicVolume = 0.25
local cv = Audio.PlayCV('ButtonClick')
Cards.ChangeCardCameraDepth(true)
Cards.SetCardShowState(false)
local fx = Spell.PlayUIFxWithTime(label, 'UIFX/UIFX_skillpro_nuqiqiu', '', 0, 1, false)
return UGUIHelper.GetUGUIText(label), size.x, size.y, Prefs.GetInt('level'), cv, fx, Spell.GetFxGameObject(true, fx),
    label, rawequal(label, Scene[1])");
        Assert.Equal("Hello", label.GetComponent<Text>().text);
        Assert.Equal(new Vector2(120, 40), label.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new object[] { "Hello", 120.0, 40.0, 7.0, true }, r.Take(5));
        Assert.Equal("Ann", PlayerPrefs.GetString("name"));
        Assert.Equal(0.25f, AudioManager.Ins.audioSourceBGM.volume);
        Assert.Equal("ButtonClick", AudioManager.Ins.audioSourceCV.oneShots.Single().name);
        // ChangeCardCameraDepth(true) sets the card camera's depth to the value asserted here.
        Assert.Equal(102, gm.transform.Find("CardCamera").GetComponent<Camera>().depth);
        Assert.False(GameObject.Find("_ROOT").transform.Find("CARD_GROUP_ROOT/_HAND_CARDS_ROOT").gameObject.activeSelf);
        Assert.NotEqual(0.0, r[5]);
        // GetFxGameObject turns the id from PlayUIFxWithTime back into the effect object, which
        // was parented under the label.
        Assert.Same(label, ((GameObject)r[6]).transform.parent.gameObject);
        // Objects handed to Lua come back as the same objects, and as one Lua value.
        Assert.Same(label, r[7]);
        // rawequal gives true, so the label set twice into Scene is one userdata in Lua, not two.
        Assert.Equal(true, r[8]);
        Assert.Same(label, scene["label"]);
        // A number for a string parameter goes in as its text (ToLua's lua_tostring).
        Do("luanet.import_type('UGUIHelper').SetUGUIText(Scene.label, 42)");
        Assert.Equal("42", label.GetComponent<Text>().text);
    }
}
