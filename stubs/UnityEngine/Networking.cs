// Stand-in for Unity's web requests (UnityWebRequest, WWW, WWWForm and their handlers). They do real
// HTTP over a socket, each on its own background thread, or read a local path; coroutines poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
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

        /// <summary>HTTP/1.1 over a socket with blocking calls only: Mono's HttpWebRequest waits on ThreadPool
        /// threads, which SocketClient's connect needs as well.</summary>
        void Run(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                using (var tcp = new TcpClient(uri.Host, uri.Port))
                {
                    Stream s = tcp.GetStream();
                    if (uri.Scheme == Uri.UriSchemeHttps) { var ssl = new SslStream(s); ssl.AuthenticateAsClient(uri.Host); s = ssl; }
                    bool send = body != null && method != "GET";
                    var head = new StringBuilder(method + " " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority + "\r\nConnection: close\r\n");
                    foreach (var h in headers ?? new Dictionary<string, string>()) head.Append(h.Key + ": " + h.Value + "\r\n");
                    if (send) head.Append("Content-Length: " + body.Length + "\r\n");
                    byte[] bytes = Encoding.UTF8.GetBytes(head.Append("\r\n").ToString());
                    s.Write(bytes, 0, bytes.Length);
                    if (send) s.Write(body, 0, body.Length);
                    Read(s);
                }
                if (code >= 400) error = "HTTP status " + code;
            }
            catch (Exception e)
            {
                connectionError = true;
                error = e.Message;
            }
            done = true;
        }

        /// <summary>The status line and headers, then the body: chunked, Content-Length bytes, or up to the close.</summary>
        void Read(Stream s)
        {
            code = long.Parse(Line(s).Split(' ')[1]);
            bool chunked = false;
            for (string line; (line = Line(s)) != "";)
            {
                string name = line.Split(':')[0].Trim().ToLowerInvariant(), value = line.Substring(line.IndexOf(':') + 1).Trim();
                if (name == "content-length") total = long.Parse(value);
                if (name == "transfer-encoding") chunked = value.ToLowerInvariant() == "chunked";
            }
            var ms = new MemoryStream();
            if (!chunked) Copy(s, ms, total);
            else for (long size; (size = Convert.ToInt64(Line(s).Split(';')[0], 16)) > 0; Line(s)) Copy(s, ms, size);
            data = ms.ToArray();
        }

        /// <summary>Copies count bytes, or all up to the close when count is negative.</summary>
        void Copy(Stream s, Stream to, long count)
        {
            var buf = new byte[16384];
            for (int n; count != 0 && (n = s.Read(buf, 0, count < 0 ? buf.Length : (int)Math.Min(buf.Length, count))) > 0; received += n)
            {
                to.Write(buf, 0, n);
                if (count > 0) count -= n;
            }
        }

        static string Line(Stream s)
        {
            var bytes = new List<byte>();
            for (int c; (c = s.ReadByte()) >= 0 && c != '\n';) bytes.Add((byte)c);
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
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
        /// <summary>
        /// Dispose does nothing here, while Unity's Dispose releases the request's native
        /// resources.
        /// </summary>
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
        /// <summary>
        /// This gives a new blank Texture2D whenever data exists and never decodes the downloaded
        /// bytes, unlike Unity, which builds the texture from the image data.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) { return www.downloadHandler.data == null ? null : new Texture2D(); }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        /// <summary>
        /// The clip returned is empty (zero samples, one channel, 44100 Hz) and the downloaded
        /// bytes are not decoded, unlike Unity, which decodes them into the clip.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www) { return www.downloadHandler.data == null ? null : AudioClip.Create("audio", 0, 1, 44100, false); }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAssetBundle)) throw new InvalidOperationException("the request's download handler is not a DownloadHandlerAssetBundle");
            return www.downloadHandler.data == null ? null : AssetBundle.LoadFromMemory(www.downloadHandler.data);
        }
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
        /// <summary>
        /// audioType is ignored here, while Unity uses it to choose how the downloaded audio is
        /// decoded.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(), null); }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's AudioType members are declared here.
    /// </summary>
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
        /// <summary>
        /// Dispose does nothing here, unlike Unity's WWW, which releases the request.
        /// </summary>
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
