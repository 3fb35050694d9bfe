// Stand-in for Unity's web requests (UnityWebRequest, WWW, WWWForm and their handlers). They do real
// HTTP through .NET, each on its own background thread, or read a local path; coroutines poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>One request's work and result, shared by UnityWebRequest and WWW.</summary>
    internal class WebJob
    {
        internal volatile bool done;
        internal byte[] data;
        internal long code, received, total = -1;
        internal string error;
        internal bool connectionError;

        internal static WebJob Start(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            var job = new WebJob();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url.Split('?')[0];
                if (File.Exists(path)) { job.data = File.ReadAllBytes(path); job.code = 200; }
                else { job.connectionError = true; job.error = "no file at " + path; }
                job.done = true;
                return job;
            }
            new Thread(() => job.Run(url, method, body, headers)) { IsBackground = true }.Start();
            return job;
        }

        void Run(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                foreach (var h in headers ?? new Dictionary<string, string>())
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                    else try { req.Headers[h.Key] = h.Value; } catch (ArgumentException) { }
                }
                if (body != null && method != "GET")
                    using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                using (var resp = (HttpWebResponse)req.GetResponse()) Read(resp);
            }
            catch (WebException e) when (e.Response is HttpWebResponse resp)
            {
                Read(resp);
                error = "HTTP status " + code;
            }
            catch (Exception e)
            {
                connectionError = true;
                error = e.Message;
            }
            done = true;
        }

        void Read(HttpWebResponse resp)
        {
            code = (long)resp.StatusCode;
            total = resp.ContentLength;
            var ms = new MemoryStream();
            using (var s = resp.GetResponseStream())
            {
                var buf = new byte[16384];
                for (int n; (n = s.Read(buf, 0, buf.Length)) > 0; received += n) ms.Write(buf, 0, n);
            }
            data = ms.ToArray();
        }

        internal float Progress { get { return done ? 1 : total > 0 ? (float)received / total : 0; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        WebJob job;
        public string url, method;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data));
            foreach (var h in form.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            job = WebJob.Start(url, method, uploadHandler?.data, headers);
            if (downloadHandler != null) downloadHandler.job = job;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public bool isDone { get { return job != null && job.done; } }
        public Result result { get { return !isDone ? Result.InProgress : job.connectionError ? Result.ConnectionError : job.code >= 400 ? Result.ProtocolError : Result.Success; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public string error { get { return isDone ? job.error : null; } }
        public long responseCode { get { return isDone ? job.code : 0; } }
        public float downloadProgress { get { return job == null ? 0 : job.Progress; } }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public abstract class DownloadHandler
    {
        internal WebJob job;
        public byte[] data { get { return job != null && job.done ? job.data : null; } }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www) { return www.downloadHandler.data == null ? null : new Texture2D(); }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        public static AudioClip GetContent(UnityWebRequest www) { return www.downloadHandler.data == null ? null : AudioClip.Create("audio", 0, 1, 44100, false); }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www) { return www.downloadHandler.data == null ? null : AssetBundle.LoadFromMemory(www.downloadHandler.data); }
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(), null); }
    }
}

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, MPEG }

    public class WWW : IDisposable
    {
        readonly WebJob job;
        public WWW(string url) { job = WebJob.Start(url, "GET", null, null); }
        public WWW(string url, WWWForm form) { job = WebJob.Start(url, "POST", form.data, form.headers); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { job = WebJob.Start(url, postData == null ? "GET" : "POST", postData, headers); }

        public bool isDone { get { return job.done; } }
        public byte[] bytes { get { return isDone ? job.data : null; } }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public string error { get { return isDone ? job.error : null; } }
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
        readonly string boundary = "----form" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary } }; }
        }

        /// <summary>URL-encoded fields, or a multipart body once binary data is added.</summary>
        public byte[] data
        {
            get
            {
                if (files.Count == 0) return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
                var ms = new MemoryStream();
                Action<string> write = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (var f in fields) write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in files)
                {
                    write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length);
                    write("\r\n");
                }
                write("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
