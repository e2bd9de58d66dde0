using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ProtoBuf;
using UnityEngine;

/// <summary>Helpers of PlatformTests and UtilityTests.</summary>
public static class Plat
{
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

    /// <summary>The calls the Android stand-in logged while the action runs; the current activity's without that prefix.</summary>
    public static List<string> Calls(Action a)
    {
        return Logs(a).Where(l => l.StartsWith("AndroidJava Call")).Select(l => l.StartsWith(Activity) ? l.Substring(Activity.Length) : l).ToList();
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
