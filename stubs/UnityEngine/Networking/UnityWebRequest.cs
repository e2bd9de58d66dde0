// Stand-in for UnityEngine.Networking's UnityWebRequest over HttpClient (UnityEngine.UnityWebRequestModule), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // The request runs on a background task; every result is written before isDone turns true,
    // and the frame loop finishes the returned operation on the next frame after that.
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        volatile bool done, aborted;
        long received, expected = -1;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return done; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }
        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? (float)Interlocked.Read(ref received) / total : 0f;
            }
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, crc), null);
        }
        // As in Unity, the string is form-encoded as a whole.
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] body = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWW.EscapeURL(postData));
            var upload = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetResponseHeader(string name)
        {
            string v;
            return done && responseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be changed");
            var op = operation = new UnityWebRequestAsyncOperation(this);
            op.Poll(() => { op.m_progress = downloadProgress; return done; });
            if (timeout > 0) cts.CancelAfter(timeout * 1000);
            Task.Run(Run);
            return operation;
        }

        async Task Run()
        {
            try
            {
                using (var msg = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    foreach (var h in requestHeaders)
                    {
                        if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value) || msg.Content == null) continue;
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                    {
                        foreach (var h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                        Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
                        var body = new MemoryStream();
                        using (var stream = await resp.Content.ReadAsStreamAsync(cts.Token))
                        {
                            var chunk = new byte[65536];
                            int n;
                            while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cts.Token)) > 0)
                            {
                                body.Write(chunk, 0, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                        responseCode = (long)resp.StatusCode;
                        if (downloadHandler != null) downloadHandler.Receive(body.ToArray(), responseCode < 400);
                        if (responseCode >= 400)
                            error = string.Format("HTTP/{0}.{1} {2} {3}", resp.Version.Major, resp.Version.Minor, responseCode, resp.ReasonPhrase);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            done = true;
        }

        public void Abort()
        {
            if (done || aborted) return;
            aborted = true;
            cts.Cancel();
        }
        public void Dispose() { Abort(); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    }

    public class DownloadHandler
    {
        internal byte[] bytes;
        public bool isDone { get; private set; }
        public virtual byte[] data { get { return bytes; } }
        public virtual string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        internal virtual void Receive(byte[] body, bool ok)
        {
            bytes = body;
            isDone = true;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    // The body is loaded as a bundle (AssetBundle.LoadFromMemory) when assetBundle is first read.
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle bundle;
        bool ok, loaded;
        /// <summary>
        /// The url and crc arguments are ignored, so no checksum is checked here; Unity compares a
        /// nonzero crc with the downloaded bundle and fails the request on a mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public override byte[] data { get { throw new NotSupportedException("Raw data access is not supported for asset bundles"); } }
        public override string text { get { throw new NotSupportedException("String access is not supported for asset bundles"); } }
        internal override void Receive(byte[] body, bool ok)
        {
            base.Receive(body, ok);
            this.ok = ok;
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (!loaded && isDone)
                {
                    loaded = true;
                    if (ok && bytes.Length > 0) bundle = AssetBundle.LoadFromMemory(bytes);
                }
                return bundle;
            }
        }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
