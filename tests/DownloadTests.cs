/*
 * Exercises the download code end to end against an in-process TestServer: plain GETs and POSTs
 * with progress events, the Lua notice and server-list helpers, resumable large files scheduled
 * from Lua or a UI test component, and DownloadJob used directly with stops, retries and offsets
 * past 2 GB. Each test calls World.Reset first and polls with World.RunUntil, so results arriving
 * on other threads or in later frames are awaited rather than assumed. Three of the resume tests
 * share the Ranged handler, which cuts the first answer short and records every Range header. Data
 * supplies reproducible bytes for comparing the assembled files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DownloadCommander;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>HTTP requests, the notice and server list for Lua, and resumable large downloads (J12, J13).</summary>
public class DownloadTests
{
    /// <summary>
    /// Returns the chunk's first result, so chunks run only for their effects end with return 0 to
    /// give it a value to take.
    /// </summary>
    static object Lua(string chunk) { return LuaManager.Ins.DoString(chunk)[0]; }

    /// <summary>
    /// Byte i is (i * 7 + i / 251) truncated, e.g. i = 1 gives 7 and i = 251 gives 1758 &amp; 255 =
    /// 222. The i / 251 term breaks the 256-byte period, so a block written at the wrong offset
    /// fails the comparison.
    /// </summary>
    static byte[] Data(int n) { return Enumerable.Range(0, n).Select(i => (byte)(i * 7 + i / 251)).ToArray(); }

    [Fact]
    public void J12_GetPostFormWithProgressAndNoticeAndServerListForLua()
    {
        World.Reset();
        using (var web = new TestServer())
        using (World.Boot())
        {
            // Larger than the 1000-byte threshold in the callback, so /big is reported as a
            // content match rather than as text.
            byte[] big = Data(200000);
            // The second half is held back until the game has reported progress on the first.
            var half = new ManualResetEventSlim();
            // Announces the full length but sends only half, then blocks until progress is seen
            // (10 s at most). This guarantees at least one progress value strictly between 0 and
            // 1.
            web.Map("/big", (q, r) => { r.ContentLength64 = big.Length; r.OutputStream.Write(big, 0, 100000); r.OutputStream.Flush(); half.Wait(10000); r.OutputStream.Write(big, 100000, 100000); });
            // Echoes the method and body: an empty body gives "POST ", and the url-encoded form
            // gives "POST name=Ann".
            web.Map("/post", (q, r) => { byte[] b = Encoding.UTF8.GetBytes(q.HttpMethod + " " + new StreamReader(q.InputStream).ReadToEnd()); r.OutputStream.Write(b, 0, b.Length); });
            web.Map("/notice", "{\"result\":0,\"error\":\"\",\"content\":[{\"timeStamp\":7,\"info\":\"Hello%20World\"}]}");
            // A server error with a body, for the notice helper's failure path.
            web.Map("/down", "{}", 500);
            web.Map("/servers", "s1;s2");
            var progress = new List<float>();
            // Only progress for /big is kept, and the first value strictly between 0 and 1
            // releases the held second half.
            new Eventer.Scope(GameManager.Ins.gameObject).Listen("DownloadingFileProgress", a => { if (((string)a[0]).EndsWith("/big")) { progress.Add((float)a[1]); if ((float)a[1] > 0f && (float)a[1] < 1f) half.Set(); } });
            var got = new List<string>();
            // Records the path after the server address, then the error, the big-body match or the
            // text.
            DownloadCallback cb = (e, u, w) => got.Add(u.Substring(web.Url.Length) + " " + (e ?? (w.downloadHandler.data.Length > 1000 ? w.downloadHandler.data.SequenceEqual(big).ToString() : w.downloadHandler.text)));
            DownloadManager.Ins.Download(web.Url + "/big", cb, true);
            DownloadManager.Ins.PostUrl(web.Url + "/post", cb);
            var form = new WWWForm();
            form.AddField("name", "Ann");
            DownloadManager.Ins.Post(web.Url + "/post", form, cb);
            DownloadManager.Ins.Download(web.Url + "/nothing", cb);
            // Completion order is not fixed, so the results are sorted before comparing.
            Assert.True(World.RunUntil(() => got.Count == 4, 400, 5));
            // /nothing has no mapping, so its error is the 404 status line.
            Assert.Equal(new[] { "/big True", "/nothing HTTP/1.1 404 Not Found", "/post POST ", "/post POST name=Ann" }, got.OrderBy(s => s));
            // The request flagged true carries a t query parameter.
            Assert.Contains(web.Requests, r => r.StartsWith("GET /big?t="));
            Assert.Contains(progress, p => p > 0f && p < 1f);
            // Lua asks for the notice (on success and on a server error) and the server list.
            Lua("local H = luanet.import_type('HttpHelper') "
                + "Handlers.OnNotice = function(t) Notices[#Notices + 1] = t.result .. ' ' .. (t.content and t.content[1].info or t.error) end Notices = {} "
                + "H.GetNoticeInfo('" + web.Url + "/notice', 5, 'OnNotice') H.GetNoticeInfo('" + web.Url + "/down', 5, 'OnNotice') "
                + "H.GetDirServerList('" + web.Url + "/servers', 'OnDir', 'OnDirFail') H.GetDirServerList('" + web.Url + "/none', 'OnDir', 'OnDirFail') return 0");
            // Waits for both directory callbacks and both notices, since each completes
            // independently.
            Assert.True(World.RunUntil(() => LuaLog.Events().Count(e => e.StartsWith("OnDir")) == 2 && Convert.ToInt32(Lua("return #Notices")) == 2, 300, 5));
            // Sorting puts the "-1 …" failure before the "0 …" success, whichever arrived first.
            var notices = new[] { (string)Lua("return Notices[1]"), (string)Lua("return Notices[2]") }.OrderBy(n => n).ToArray();
            Assert.StartsWith("-1 GetNoticeInfo: WebRequest Error[HTTP/1.1 500", notices[0]);
            // The notice info comes back unescaped from Hello%20World.
            Assert.Equal("0 Hello World", notices[1]);
            Assert.Contains("OnDir|s1;s2", LuaLog.Events());
            Assert.Contains("OnDirFail|HTTP/1.1 404 Not Found", LuaLog.Events());
        }
    }

    // The server drops the first transfer halfway; the job waits, reconnects and the rest comes with Range (or, from a
    // server without Range support, the whole file again). Lua hears only the success.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J13_LargeFileResumesWithRangeAndTellsLua(bool rangeSupported)
    {
        World.Reset();
        byte[] data = Data(300000);
        var ranges = new List<string>();
        using (var web = new TestServer())
        using (World.Boot())
        {
            // The first transfer stops after 120000 bytes by throwing, which drops the connection.
            web.Map("/big.bin", Ranged(data, ranges, 120000, () => throw new IOException("dropped"), rangeSupported));
            string url = web.Url + "/big.bin", file = Path.Combine(Application.temporaryCachePath, "big.bin");
            string schedule = "return luanet.import_type('LargeFileDownloadMgr').ScheduleDownloadToTemporary('" + url + "', 'DlOk', 'DlFail')";
            Assert.True((bool)Lua(schedule));
            Assert.True(World.RunUntil(() => LuaLog.Events().Any(e => e.StartsWith("Dl")), 1500, 5));
            // Only the success reaches Lua, even though a transfer failed on the way.
            Assert.Equal(new[] { "DlOk|" + url }, LuaLog.Events().Where(e => e.StartsWith("Dl")));
            Assert.Equal(data, File.ReadAllBytes(file));
            // Nothing besides the finished file is left in the cache folder.
            Assert.Equal(new[] { "big.bin" }, Directory.GetFiles(Application.temporaryCachePath).Select(Path.GetFileName));
            // Three requests were made, and the last asks for an open-ended range from a nonzero
            // offset. Without Range support, Ranged ignores that header and sends the whole file
            // again.
            Assert.Equal(3, ranges.Count);
            Assert.Matches("^bytes=[1-9][0-9]*-$", ranges[2]);
            // A server that gives no Content-Length: the download fails and the finished file stays.
            web.Map("/big.bin", (q, r) => { r.SendChunked = true; r.OutputStream.Write(data, 0, 10); });
            // Clears the earlier DlOk so the wait below only sees this run.
            LuaLog.Clear();
            Assert.True((bool)Lua(schedule));
            Assert.True(World.RunUntil(() => LuaLog.Events().Contains("DlFail|" + url), 300, 5));
            // The failed second schedule leaves the earlier file intact.
            Assert.Equal(data, File.ReadAllBytes(file));
        }
    }

    [Fact]
    public void J13_DownloaderTestStartsStopsAndResumes()
    {
        World.Reset();
        byte[] data = Data(400000);
        var ranges = new List<string>();
        var gate = new ManualResetEventSlim();
        using (var web = new TestServer())
        {
            // The first answer is held open, not dropped, after 150000 bytes, until the gate
            // opens.
            web.Map("/clip.mp4", Ranged(data, ranges, 150000, () => gate.Wait(10000)));
            new GameObject("Downloader").AddComponent<Downloader>();
            var test = new GameObject("DownloaderTest").AddComponent<DownloaderTest>();
            test.url = web.Url + "/clip.mp4";
            test.status = new GameObject("Status").AddComponent<Text>();
            test.startButton = new GameObject("Start").AddComponent<Button>();
            test.stopButton = new GameObject("Stop").AddComponent<Button>();
            // One frame lets the test component set its initial status.
            World.Run(1);
            Assert.StartsWith("Download: 0", test.status.text);
            // The test's four other downloads go to a host that does not resolve: each fails (re-enabling Start) in its
            // own time, and all have ended before they are started again and before the test ends.
            var downloads = new[] { "_download", "d2", "d3", "d4", "d5" }.Select(n => (Download)typeof(DownloaderTest).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(test)).ToArray();
            // The component's private download fields are read by reflection, so the other four
            // can be checked for having ended.
            test.onStartClicked();
            // Waits until progress has moved off 0 and every extra download has left Downloading.
            Assert.True(World.RunUntil(() => !test.status.text.StartsWith("Download: 0") && downloads.Skip(1).All(d => d.state != Download.State.Downloading), 300, 5));
            test.onStopClicked();
            // Releases the held server handler only after the stop, so it is the stop that ends
            // the transfer.
            gate.Set();
            Assert.True(test.startButton.interactable);
            // A stopped download does not produce the final file.
            Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "clip.mp4")));
            test.onStartClicked();
            // Completion also needs the four failing downloads to have ended before the test
            // finishes.
            Assert.True(World.RunUntil(() => test.status.text.StartsWith("Download: 100") && downloads.All(d => d.state != Download.State.Downloading), 300, 5));
            Assert.False(test.stopButton.interactable);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "clip.mp4")));
            // Three requests, the last resuming from a nonzero offset.
            Assert.Equal(3, ranges.Count);
            Assert.Matches("^bytes=[1-9][0-9]*-$", ranges[2]);
        }
    }

    // Serves data from the asked range and records each Range header; the first answer stops after cut bytes, then
    // runs first (drops or holds the transfer).
    static TestServer.Handler Ranged(byte[] data, List<string> ranges, int cut, Action first, bool rangeSupported = true)
    {
        // ranges.Count doubles as the call counter, so every call needs a fresh list. Example: a
        // 300000-byte file asked for bytes=120000- gets status 206, length 180000 and data from
        // 120000 on.
        return (q, r) =>
        {
            string range = q.Headers["Range"];
            ranges.Add(range ?? "-");
            // "bytes=120000-" minus its six-character prefix and trailing dash parses to 120000.
            // No header, or no Range support, means offset 0 with the default status.
            int from = rangeSupported && range != null ? int.Parse(range.Substring(6).TrimEnd('-')) : 0;
            if (from > 0) r.StatusCode = 206;
            r.ContentLength64 = data.Length - from;
            // Only the first answer is cut; later ones send the whole remainder.
            r.OutputStream.Write(data, from, ranges.Count == 1 ? cut : data.Length - from);
            if (ranges.Count == 1) first();
        };
    }

    // What a DownloadJob reports (on its own thread), and that thread.
    sealed class JobEvents : DownloadJob.IHandler
    {
        /// <summary>
        /// Locked on each add, because the job reports on its own thread while the test reads the
        /// list.
        /// </summary>
        public readonly List<string> Got = new List<string>();
        /// <summary>
        /// Last thread that reported an update, so a test can see whether the job's thread is
        /// blocked.
        /// </summary>
        public Thread Thread;
        public void OnUpdate(long done, long size, float progress) { Thread = Thread.CurrentThread; }
        public void OnComplete() { lock (Got) Got.Add("Complete"); }
        public void OnFailed(DownloadError error) { lock (Got) Got.Add("Failed " + error); }
        public void OnFailedHttp(System.Net.HttpWebResponse r) { lock (Got) Got.Add("FailedHttp " + (int)r.StatusCode); }
        public void OnStopped() { lock (Got) Got.Add("Stopped"); }
    }

    // A stop while the read waits for the first bytes, and one in the wait before a reconnect, both report Stopped, and
    // the job starts again and finishes the file.
    [Fact]
    public void J13_JobStopsMidReadAndInItsRetryWaitAndStartsAgain()
    {
        World.Reset();
        byte[] data = Data(300000);
        var config = new Downloader.Configuration();
        string file = Path.Combine(Application.temporaryCachePath, "clip.bin");
        // True when the job's thread is sleeping or waiting, as during the pause before a
        // reconnect.
        Func<JobEvents, bool> waiting = e => e.Thread != null && e.Thread.ThreadState == ThreadState.WaitSleepJoin;
        // A server that sends its headers and then nothing.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        silent.Start();
        var accepted = silent.AcceptSocketAsync();
        var events = new JobEvents();
        var job = new DownloadJob(config, events, new MemoryPool(config), "http://" + silent.LocalEndpoint + "/clip.bin", new DownloadedToFile(config, file));
        job.Start();
        Assert.True(World.RunUntil(() => accepted.IsCompleted, 1000, 5));
        // Headers promise the full length, but no body follows, so the job's read blocks.
        accepted.Result.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + data.Length + "\r\n\r\n"));
        FieldInfo stream = typeof(DownloadJob).GetField("_responseStream", BindingFlags.NonPublic | BindingFlags.Instance);
        // A non-null response stream shows the job has reached the read.
        Assert.True(World.RunUntil(() => stream.GetValue(job) != null, 1000, 5));
        job.Stop();
        accepted.Result.Close();
        silent.Stop();
        Assert.Equal(new[] { "Stopped" }, events.Got);
        // This server drops the first transfer after 120000 bytes: the job waits before it reconnects, and is stopped there.
        var ranges = new List<string>();
        int failures = 0;
        // Logged from any thread, hence the Interlocked count.
        Application.LogCallback log = (m, st, t) => { if (m.StartsWith("Download failed")) Interlocked.Increment(ref failures); };
        Application.logMessageReceivedThreaded += log;
        using (var web = new TestServer())
        try
        {
            web.Map("/clip.bin", Ranged(data, ranges, 120000, () => throw new IOException("dropped")));
            events = new JobEvents();
            job = new DownloadJob(config, events, new MemoryPool(config), web.Url + "/clip.bin", new DownloadedToFile(config, file));
            job.Start();
            // One failure logged and the thread blocked means the job is in its wait before
            // reconnecting.
            Assert.True(World.RunUntil(() => failures == 1 && waiting(events), 1000, 5));
            job.Stop();
            Assert.Equal(new[] { "Stopped" }, events.Got);
            job.Start();
            Assert.True(World.RunUntil(() => events.Got.Count == 2, 1000, 5));
            Assert.Equal("Complete", events.Got[1]);
            Assert.Equal(data, File.ReadAllBytes(file));
            // The restarted job resumes from 120000, the bytes the dropped first answer delivered.
            Assert.Equal(new[] { "-", "-", "bytes=120000-" }, ranges);
        }
        finally { Application.logMessageReceivedThreaded -= log; }
    }

    // A stored part past 2 GB (a sparse file) resumes from its own offset.
    [Fact]
    public void J13_JobResumesPastTwoGigabytes()
    {
        // Reset returns the temporary folder deleted at the end.
        string tmp = World.Reset();
        // size is 3 GiB (3221225472) and stored is 2.5 GiB (2684354560), beyond the int range.
        long size = 3L << 30, stored = 5L << 29;
        var ranges = new List<string>();
        string file = Path.Combine(Application.temporaryCachePath, "huge.bin");
        // The part file holds size data bytes followed by an 8-byte offset, mirrored below with
        // 1000 bytes and 600.
        using (var f = new FileStream(file + ".downloading", FileMode.Create))
        using (var w = new BinaryWriter(f))
        {
            f.SetLength(size + 8);
            f.Position = size;
            w.Write(stored);
        }
        using (var web = new TestServer())
        {
            web.Map("/huge.bin", (q, r) =>
            {
                ranges.Add(q.Headers["Range"] ?? "-");
                // Every request after the first gets 404, so the job ends reporting FailedHttp.
                if (ranges.Count > 1) { r.StatusCode = 404; return; }
                r.ContentLength64 = size;
                r.OutputStream.Write(new byte[1], 0, 1);
                // One byte and then a dropped connection force a second, ranged request.
                throw new IOException("not read");
            });
            var config = new Downloader.Configuration();
            var events = new JobEvents();
            new DownloadJob(config, events, new MemoryPool(config), web.Url + "/huge.bin", new DownloadedToFile(config, file)).Start();
            Assert.True(World.RunUntil(() => events.Got.Count == 1, 1000, 5));
            Assert.Equal(new[] { "FailedHttp 404" }, events.Got);
            // The second request resumes at the stored long offset.
            Assert.Equal(new[] { "-", "bytes=" + stored + "-" }, ranges);
            // A part left from an earlier run, met by a new job whose first request fails, is kept for the next job.
            string part = Path.Combine(Application.temporaryCachePath, "part.bin");
            using (var w = new BinaryWriter(File.Create(part + ".downloading"))) { w.Write(new byte[1000]); w.Write(600L); }
            ranges.Clear();
            web.Map("/part.bin", (q, r) =>
            {
                ranges.Add(q.Headers["Range"] ?? "-");
                // Request 1 gets 503, request 2 serves and drops, and request 3 gets 404.
                if (ranges.Count != 2) { r.StatusCode = ranges.Count == 1 ? 503 : 404; return; }
                r.ContentLength64 = 1000;
                r.OutputStream.Write(new byte[1], 0, 1);
                throw new IOException("not read");
            });
            foreach (string status in new[] { "503", "404" })
            {
                events = new JobEvents();
                new DownloadJob(config, events, new MemoryPool(config), web.Url + "/part.bin", new DownloadedToFile(config, part)).Start();
                Assert.True(World.RunUntil(() => events.Got.Count == 1, 1000, 5));
                Assert.Equal(new[] { "FailedHttp " + status }, events.Got);
            }
            // The third request resumes at 600, so the part file survived the first job's 503.
            Assert.Equal(new[] { "-", "-", "bytes=600-" }, ranges);
        }
        Directory.Delete(tmp, true);
    }
}
