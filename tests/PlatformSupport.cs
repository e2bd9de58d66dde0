using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ProtoBuf;
using UnityEngine;
using Xunit;

public static class Plat
{
    /// <summary>World.Reset and World.Boot, then Lua's event log emptied.</summary>
    public static TestServer Boot()
    {
        World.Reset();
        TestServer boot = World.Boot();
        LuaLog.Clear();
        return boot;
    }

    /// <summary>Steps frames (for HTTP) until Lua heard as many events as wanted; checks them.</summary>
    public static void Events(params string[] want)
    {
        Assert.True(World.RunUntil(() => LuaLog.Events().Count >= want.Length, 300, 5));
        Assert.Equal(want, LuaLog.Events());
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

    const string Activity = "AndroidJava Call com.unity3d.player.UnityPlayer.currentActivity.";

    /// <summary>The Android stand-in's calls while the action runs (the activity's without its prefix).</summary>
    public static List<string> Calls(Action a)
    {
        return Logs(a).Where(l => l.StartsWith("AndroidJava Call")).Select(l => l.StartsWith(Activity) ? l.Substring(Activity.Length) : l).ToList();
    }
}

/// <summary>An HTTP server on 127.0.0.1 at a port the code names (fails naming it when busy); keeps "path body" of each request.</summary>
public sealed class PortServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<string> Bodies = new List<string>();
    public string Answer;

    public PortServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        try { listener.Start(); }
        catch (HttpListenerException e) { throw new InvalidOperationException("port " + port + ", which the game's code names, is busy: " + e.Message, e); }
        new Thread(() =>
        {
            for (HttpListenerContext ctx; listener.IsListening; ctx.Response.Close())
            {
                try { ctx = listener.GetContext(); } catch { return; }
                lock (Bodies) Bodies.Add(ctx.Request.Url.AbsolutePath + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd());
                ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Answer));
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
