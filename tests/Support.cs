using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestRun
{
    /// <summary>HTTP completions run on pool workers; enough of them from the start that none waits for a new one.</summary>
    [ModuleInitializer]
    internal static void Init() { ThreadPool.SetMinThreads(32, 32); }
}

/// <summary>A fresh world for each test: no objects, shipped Assets, empty persistent and cache folders.</summary>
public static class World
{
    public static readonly string Root = FindRoot();

    static string FindRoot([CallerFilePath] string here = null)
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(here)).Replace('\\', '/');
    }

    /// <summary>Clears the world and points the application folders at the shipped Assets and new temporary folders.</summary>
    public static string Reset()
    {
        FrameLoop.Reset();
        string tmp = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")).Replace('\\', '/');
        Application.dataPath = Root + "/Assets";
        Application.streamingAssetsPath = null;
        Application.persistentDataPath = tmp + "/persistent";
        Application.temporaryCachePath = tmp + "/cache";
        Directory.CreateDirectory(Application.persistentDataPath);
        Directory.CreateDirectory(Application.temporaryCachePath);
        PlayerPrefs.DeleteAll();
        // A fresh start: DirDefine takes the document folders once per process.
        typeof(DirDefine).GetField("IsDirDefineInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        return tmp;
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) FrameLoop.Step();
    }

    /// <summary>Steps frames until the condition holds; waits a little between frames when waiting on another thread.</summary>
    public static bool RunUntil(Func<bool> done, int maxFrames = 600, int sleepMs = 0)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return true;
            FrameLoop.Step();
            if (sleepMs > 0) Thread.Sleep(sleepMs);
        }
        return done();
    }

    /// <summary>
    /// Boots the game as the program does: serves a CDN stand-in (version.xml: the given XML, or current = the shipped
    /// version), points a copy of the shipped Assets at it, lays out BootScene and runs frames (sleeping a little for HTTP)
    /// until Lua is in the game state and UpdateLua has run a few times (or, given until, until that holds). Call after
    /// Reset; the caller disposes the server.
    /// </summary>
    public static TestServer Boot(string versionXml = null, int maxFrames = 600, Func<bool> until = null)
    {
        return Boot(null, versionXml, maxFrames, until);
    }

    /// <summary>As Boot(xml), with version.xml answered by the handler.</summary>
    public static TestServer Boot(TestServer.Handler version, int maxFrames = 600, Func<bool> until = null)
    {
        return Boot(version, null, maxFrames, until);
    }

    static TestServer Boot(TestServer.Handler version, string versionXml, int maxFrames, Func<bool> until)
    {
        string data = Path.GetDirectoryName(Application.persistentDataPath) + "/Assets";
        foreach (string f in Directory.GetFiles(Root + "/Assets", "*", SearchOption.AllDirectories))
        {
            string to = data + f.Substring(Root.Length + "/Assets".Length);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        var server = new TestServer();
        string config = data + "/Resources/BinaryData/Config/Config.xml";
        File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "cdnUrl=\"[^\"]*\"", "cdnUrl=\"" + server.Url + "/version.xml\""));
        string shipped = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(data + "/Resources/BinaryData/Config/Version.xml"), "ver=\"([^\"]*)\"").Groups[1].Value;
        if (version != null) server.Map("/version.xml", version);
        else server.Map("/version.xml", versionXml ?? "<version current=\"" + shipped + "\"/>");
        Application.dataPath = data;
        var before = LuaManager.Ins.GetLuaState();
        BootScene.Build();
        bool booted = RunUntil(until ?? (() => LuaManager.Ins.GetLuaState() != before && LuaManager.Ins.IsLuaStarted()
            && Convert.ToInt64(LuaManager.Ins.DoString("return UpdateCount")[0]) >= 3), maxFrames, 5);
        if (!booted && until == null) { server.Dispose(); Assert.Fail("the boot did not reach the game state"); }
        return server;
    }
}

/// <summary>A VFS archive as VFSPackage reads it: seconds, ver[4], encrypt, md5[16], count, then (nameLen, name, dataLen, data), XOR 0x7F when encrypted.</summary>
public static class Vfs
{
    public static byte[] Build(bool xor, byte[] md5, params (string name, byte[] data)[] files)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (int x in new[] { 0, 1, 0, 0, 0, xor ? 1 : 0 }) w.Write(x);
        w.Write(md5 ?? new byte[16]);
        w.Write(files.Length);
        Func<byte[], byte[]> X = b => { if (xor) { b = (byte[])b.Clone(); for (int i = 0; i < b.Length; i++) b[i] ^= 0x7F; } return b; };
        foreach (var (n, d) in files) { byte[] name = Encoding.UTF8.GetBytes(n); w.Write(name.Length); w.Write(X(name)); w.Write(d.Length); w.Write(X(d)); }
        return ms.ToArray();
    }
}

/// <summary>An HTTP server on 127.0.0.1 for one test: routes by path, records what it was asked.</summary>
public sealed class TestServer : IDisposable
{
    public delegate void Handler(HttpListenerRequest req, HttpListenerResponse rsp);

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler>();
    public readonly List<string> Requests = new List<string>();
    public readonly string Url;

    public TestServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public TestServer Map(string path, Handler handler) { lock (routes) routes[path] = handler; return this; }

    public TestServer Map(string path, byte[] body, int status = 200)
    {
        return Map(path, (req, rsp) => { rsp.StatusCode = status; rsp.OutputStream.Write(body, 0, body.Length); });
    }

    public TestServer Map(string path, string body, int status = 200) { return Map(path, Encoding.UTF8.GetBytes(body), status); }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch { return; }
            Handler h;
            lock (routes)
            {
                Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                routes.TryGetValue(ctx.Request.Url.AbsolutePath, out h);
            }
            try
            {
                if (h == null) ctx.Response.StatusCode = 404; else h(ctx.Request, ctx.Response);
                ctx.Response.Close();
            }
            catch (Exception) { try { ctx.Response.Abort(); } catch { } }
        }
    }

    public void Dispose() { listener.Close(); }
}

/// <summary>What the shipped Boot.lua recorded: each event from C# as "name|arg|arg...".</summary>
public static class LuaLog
{
    public static List<string> Events()
    {
        var ret = LuaManager.Ins.DoString(
            "local out = {} for i, e in ipairs(EventLog) do local s = {} for j = 1, e.n do s[j] = tostring(e[j]) end out[i] = table.concat(s, '|') end return table.concat(out, '\\n')");
        string text = ret != null && ret.Length > 0 ? ret[0] as string : null;
        return string.IsNullOrEmpty(text) ? new List<string>() : new List<string>(text.Split('\n'));
    }

    public static void Clear() { LuaManager.Ins.DoString("EventLog = {}"); }
}
