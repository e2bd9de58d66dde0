using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ProtoBuf;
using UnityEngine;
using Xunit;

/// <summary>Helpers of PlatformTests and UtilityTests.</summary>
public static class Plat
{
    /// <summary>A Lua VM recording C# events in EventLog, for tests that need no whole boot.</summary>
    public static void InitLua()
    {
        LuaManager.Ins.Init();
        LuaManager.Ins.DoString("EventLog = {} function CSharpFireEvent(name, ...) EventLog[#EventLog+1] = table.pack(name, ...) end");
        LuaFunSet.Init();
    }

    /// <summary>The object at a scene path, made (active) where missing.</summary>
    public static GameObject Path(string path)
    {
        GameObject go = GameObjectHelper.Find(path);
        if (go != null) return go;
        int cut = path.LastIndexOf('/');
        go = new GameObject(path.Substring(cut + 1));
        if (cut > 0) go.transform.SetParent(Path(path.Substring(0, cut)).transform, false);
        return go;
    }

    /// <summary>Log lines written while the action runs.</summary>
    public static List<string> Logs(Action a)
    {
        var lines = new List<string>();
        Application.LogCallback cb = (s, st, t) => { lock (lines) lines.Add(s); };
        Application.logMessageReceived += cb;
        try { a(); } finally { Application.logMessageReceived -= cb; }
        return lines;
    }
}

/// <summary>An HTTP server on a fixed 127.0.0.1 port (for the addresses the code builds with its own port).</summary>
public sealed class PortServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<string> Bodies = new List<string>();
    public volatile int Status = 200;
    public string Answer = "ok";

    public PortServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (Bodies) Bodies.Add(ctx.Request.Url.AbsolutePath + " " + body);
                ctx.Response.StatusCode = Status;
                byte[] b = Encoding.UTF8.GetBytes(Answer);
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public int Count { get { lock (Bodies) return Bodies.Count; } }

    public void Dispose() { listener.Close(); }
}

[ProtoContract]
public class TestChatMsg : IExtensible
{
    [ProtoMember(1)] public uint id;
    [ProtoMember(2)] public string text;
    IExtension ext;
    public IExtension GetExtensionObject(bool createIfMissing) { return Extensible.GetExtensionObject(ref ext, createIfMissing); }
}

public static class PlatScene
{
    /// <summary>The objects the dev SDK panels and bundle loads need, laid out as the boot scene has them; startup bundles loaded as the boot loads them.</summary>
    public static GameObject Build()
    {
        Plat.Path("_ROOT/UI_SYSTEM/_UI_ROOT").AddComponent<RectTransform>();
        Plat.Path("_ROOT/GLOBAL_MANAGER/BundleMgr").AddComponent<BundleMgr>();
        Assert.True(BundleMgr.Ins.LoadStartupExclusiveBundles(new BundlePatchRoute()));
        return Plat.Path("_ROOT/GLOBAL_MANAGER/_SDK_MANAGER");
    }
}
