// Stand-in for UnityEngine's WWW and WWWForm (UnityEngine.UnityWebRequestWWWModule), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    // A WWW is a UnityWebRequest that a coroutine can wait on.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }
        public WWW(string url, WWWForm form)
        {
            request = UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !request.isDone; } }
        public bool isDone { get { return request.isDone; } }
        public string error { get { return request.error; } }
        public string text { get { return isDone ? request.downloadHandler.text : ""; } }
        public byte[] bytes { get { return isDone ? request.downloadHandler.data : new byte[0]; } }
        public void Dispose() { request.Dispose(); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    // Fields are sent form-urlencoded, or as multipart/form-data once binary data is added.
    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> files = new List<string>();
        readonly List<string> types = new List<string>();
        readonly string boundary = System.Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value)
        {
            Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null);
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }
        void Add(string name, byte[] value, string file, string type)
        {
            names.Add(name); values.Add(value); files.Add(file); types.Add(type);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                var s = new MemoryStream();
                for (int i = 0; i < names.Count; i++)
                {
                    if (!multipart)
                    {
                        Write(s, (i > 0 ? "&" : "") + WWW.EscapeURL(names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
                        continue;
                    }
                    Write(s, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"");
                    if (files[i] != null) Write(s, "; filename=\"" + files[i] + "\"\r\nContent-Type: " + types[i]);
                    else Write(s, "\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    Write(s, "\r\n\r\n");
                    s.Write(values[i], 0, values[i].Length);
                    Write(s, "\r\n");
                }
                if (multipart) Write(s, "--" + boundary + "--\r\n");
                return s.ToArray();
            }
        }
        static void Write(Stream s, string text)
        {
            var b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
