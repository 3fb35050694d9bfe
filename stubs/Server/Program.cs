// A stand-in for the game's version-check HTTP server, its resource CDN and its TCP game server,
// so the client can be run and tested locally. It binds loopback addresses only and runs until killed.
//
// Usage: mono Server.exe [http=PORT] [tcp=PORT] [version=VALUE] [files=DIR]
//   http     HTTP port on 127.0.0.1 (default 8080)
//   tcp      TCP game-server port on 127.0.0.1 and localhost's own loopback address, e.g. ::1 (default 10000)
//   version  value answered to the version check (default 1.0.0_0_0)
//   files    folder served to GET requests (default none: every GET is 404)
//
// HTTP: a POST whose form body has cmdid=1009 gets 200 {"value":"<version>"}; a GET maps the URL path
// to a file under the files folder (200 with its bytes, or 404). Every request is logged in one line.
// TCP: frames are [short index][int cmd][int body length][body] in the machine's byte order; each frame
// is echoed back with the same index, cmd and body, its three header numbers written big-endian.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    static string version = "1.0.0_0_0", files;

    static void Main(string[] args)
    {
        int httpPort = 8080, tcpPort = 10000;
        foreach (string arg in args)
        {
            int eq = arg.IndexOf('=');
            string name = eq < 0 ? arg : arg.Substring(0, eq), value = arg.Substring(eq + 1);
            switch (name)
            {
                case "http": httpPort = int.Parse(value); break;
                case "tcp": tcpPort = int.Parse(value); break;
                case "version": version = value; break;
                case "files": files = Path.GetFullPath(value); break;
                default: throw new ArgumentException("unknown option " + arg);
            }
        }

        var tcpAddresses = new List<IPAddress> { IPAddress.Loopback };
        try
        {
            var first = Dns.GetHostEntry("localhost").AddressList[0];
            if (IPAddress.IsLoopback(first) && !first.Equals(IPAddress.Loopback)) tcpAddresses.Add(first);
        } catch (Exception) { }
        var bound = new List<string>();
        foreach (var address in tcpAddresses)
        {
            try
            {
                var listener = new TcpListener(address, tcpPort);
                listener.Start();
                new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
                bound.Add(new IPEndPoint(address, tcpPort).ToString());
            }
            catch (SocketException e) when (!address.Equals(IPAddress.Loopback))
            {
                Console.WriteLine("tcp: cannot listen on " + address + ": " + e.Message);
            }
        }

        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        http.Start();
        Console.WriteLine("Listening: http://127.0.0.1:" + httpPort + "/ (version " + version + ", files "
            + (files ?? "none") + "), tcp " + string.Join(", ", bound));
        while (true)
        {
            var context = http.GetContext();
            ThreadPool.QueueUserWorkItem(_ => HandleHttp(context));
        }
    }

    static void HandleHttp(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        string path = Uri.UnescapeDataString(request.RawUrl.Split('?')[0]);
        byte[] body = null;
        string note = "";
        try
        {
            if (request.HttpMethod == "POST")
            {
                string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                note = " [" + form + "]";
                foreach (string pair in form.Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    if (kv.Length == 2 && Uri.UnescapeDataString(kv[0].Trim()) == "cmdid" && Uri.UnescapeDataString(kv[1].Trim()) == "1009")
                        body = Encoding.UTF8.GetBytes("{\"value\":\"" + version.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
                }
                if (body != null) response.ContentType = "application/json";
            }
            else if (request.HttpMethod == "GET" && files != null)
            {
                string full = Path.GetFullPath(Path.Combine(files, path.TrimStart('/')));
                if (full.StartsWith(files.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) && File.Exists(full))
                    body = File.ReadAllBytes(full);
            }
            response.StatusCode = body != null ? 200 : 404;
            body = body ?? Encoding.UTF8.GetBytes("not found");
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
        catch (Exception e) { note += " error: " + e.Message; }
        Console.WriteLine("http: " + request.HttpMethod + " " + path + " -> " + response.StatusCode + " (" + body?.Length + " bytes)" + note);
    }

    static void AcceptLoop(TcpListener listener)
    {
        while (true) { var client = listener.AcceptTcpClient(); new Thread(() => HandleClient(client)) { IsBackground = true }.Start(); }
    }

    static void HandleClient(TcpClient client)
    {
        string who = client.Client.RemoteEndPoint.ToString();
        Console.WriteLine("tcp: " + who + " connected");
        try
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new List<byte>();
                var chunk = new byte[65536];
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    for (int i = 0; i < read; i++) buffer.Add(chunk[i]);
                    while (buffer.Count >= 10)
                    {
                        byte[] header = buffer.GetRange(0, 10).ToArray();
                        short index = BitConverter.ToInt16(header, 0);
                        int cmd = BitConverter.ToInt32(header, 2), length = BitConverter.ToInt32(header, 6);
                        if (length < 0) throw new InvalidDataException("negative body length " + length);
                        if (buffer.Count < 10 + length) break;
                        var reply = new List<byte> { (byte)(index >> 8), (byte)index };
                        foreach (int n in new[] { cmd, length })
                            reply.AddRange(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n });
                        reply.AddRange(buffer.GetRange(10, length));
                        buffer.RemoveRange(0, 10 + length);
                        stream.Write(reply.ToArray(), 0, reply.Count);
                        Console.WriteLine("tcp: " + who + " frame index=" + index + " cmd=" + cmd + " length=" + length + " echoed");
                    }
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidDataException)
        {
            if (e is InvalidDataException) Console.WriteLine("tcp: " + who + " " + e.Message);
        }
        Console.WriteLine("tcp: " + who + " closed");
    }
}
