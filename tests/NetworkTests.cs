/*
 * Exercises the client networking against a server process, a raw loopback socket that the test
 * writes framed bytes through, and a loopback HTTP echo server. NetClientMgr and LuaSocketClient
 * send, and SocketClient splits the received stream into frames. Update or ExtendsRecvFun then
 * hands those frames to callbacks on the calling thread. Static handlers count the connect and
 * reconnect-error events for all tests, so each test compares against the count taken before it
 * acted. The heartbeat test changes a private timer by reflection and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using XLua;
using Xunit;

public class NetworkTests
{
    /// <summary>A raw TCP peer on loopback that the test writes bytes through.</summary>
    sealed class RawPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, read back through Port after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public RawPeer() { listener.Start(); }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public Socket Accept() { return listener.AcceptSocket(); }
        public void Dispose() { listener.Stop(); }
    }

    /// <summary>A frame as the server writes it: index, cmd and length big-endian, then the body.</summary>
    static byte[] Frame(short index, int cmd, string body, int? length = null)
    {
        byte[] data = Encoding.UTF8.GetBytes(body);
        var header = new List<byte>();
        // BitConverter uses the machine's byte order, so on a little-endian machine reversing
        // gives big-endian fields: 2 bytes of index, 4 of cmd and 4 of length, 10 header bytes in
        // all.
        header.AddRange(BitConverter.GetBytes(index).Reverse());
        header.AddRange(BitConverter.GetBytes(cmd).Reverse());
        // The length can be overridden so the header disagrees with the body.
        header.AddRange(BitConverter.GetBytes(length ?? data.Length).Reverse());
        return header.Concat(data).ToArray();
    }

    static int connects;
    static int errors;
    /// <summary>
    /// Registered once per process; the counters only grow, which is why tests compare against
    /// snapshots.
    /// </summary>
    static NetworkTests()
    {
        EventMgr.AddEventListener("onConnect", ctx => connects++);
        EventMgr.AddEventListener("reconnectionError", ctx => errors++);
    }

    /// <summary>NetClientMgr started as AppView starts it and connected to the port; the connect count before.</summary>
    static int Connect(int port, Func<Socket> accept = null)
    {
        NetClientMgr.init();
        NetClientMgr.hostIp = "127.0.0.1";
        NetClientMgr.hostPort = port;
        int before = connects;
        NetClientMgr.ConnectServer();
        // Lets a raw peer take the accepted socket before the wait for the connect event.
        accept?.Invoke();
        Assert.True(TestEnv.Until(() => connects > before));
        return before;
    }

    [Fact]
    public void NetClientMgrConnectsSendsAndDeliversToListeners()
    {
        using (var server = new ServerProcess())
        {
            int before = Connect(server.TcpPort);

            var got = new List<ProtobufMsg>();
            int removed = 0;
            // Listeners are keyed by cmd; after cmd 8 is removed, its messages reach no one.
            NetClientMgr.AddEventListener(7, got.Add);
            NetClientMgr.AddEventListener(8, m => removed++);
            NetClientMgr.RemoveEventListener(8);
            foreach (var (cmd, text) in new[] { (7, "hello"), (8, "x"), (7, "again"), (7, "third") })
                NetClientMgr.SendData(cmd, Encoding.UTF8.GetBytes(text));
            // The pause lets the replies arrive; they are held until Update runs on this thread.
            Thread.Sleep(500);
            NetClientMgr.Update();
            // The first Update hands over one message and the second hands over the rest.
            Assert.Single(got);
            NetClientMgr.Update();
            Assert.Equal(new[] { "hello", "again", "third" }, got.Select(m => Encoding.UTF8.GetString(m.data)));
            Assert.Equal(new[] { 2, 4, 5 }, got.Select(m => m.index));
            Assert.Equal(0, removed);
            NetClientMgr.Close();
            Assert.False(NetClientMgr.IsOpen());
        }
    }

    [Fact]
    public void LuaSocketClientDeliversToALuaListenerByHostName()
    {
        using (var server = new ServerProcess())
        {
            var env = new LuaEnv();
            int before = connects;
            // The Lua client resolves the host name 'localhost', and its Lua listener gets each
            // message object, logged as index:cmd:byte count.
            env.DoString("client = CS.LuaSocketClient() client.hostIp = 'localhost' client.hostPort = " + server.TcpPort +
                " got = {} client:AddEventListener(9, function(msg) table.insert(got, msg.index .. ':' .. msg.cmdId .. ':' .. msg.data.Length) end) client:ConnectServer()");
            Assert.True(TestEnv.Until(() => connects > before));
            var client = (LuaSocketClient)env.DoString("return client")[0];
            client.SendData(9, Encoding.UTF8.GetBytes("hi"));
            // Update is pumped inside the poll because delivery happens only there.
            Assert.True(TestEnv.Until(() => { client.Update(); return (long)env.DoString("return #got")[0] == 1; }));
            Assert.Equal("2:9:2", env.DoString("return got[1]")[0]);
            client.Close();
        }
    }

    [Fact]
    public void FramesAreParsedAcrossPacketsAndBadLengthsEndTheReceive()
    {
        using (var peer = new RawPeer())
        {
            var events = new List<string>();
            var got = new List<string>();
            SocketClient client = SocketClient.GetSocket();
            // The event callback may be called from another thread, so its list is locked. The
            // data callback gets index, cmd and body, and a null body is written as '-'.
            client.Connect("127.0.0.1", peer.Port, e => { lock (events) events.Add(e); }, (i, c, d) => got.Add(i + ":" + c + ":" + (d == null ? "-" : Encoding.UTF8.GetString(d))));
            Socket s = peer.Accept();
            Assert.Contains("onConnect", events);

            // Two whole frames arrive in one packet.
            s.Send(Frame(1, 7, "ab").Concat(Frame(2, 8, "c")).ToArray());
            foreach (byte[] split in new[] { Frame(3, 9, "xyz"), Frame(4, 0, "skip").Concat(Frame(5, 10, "")).ToArray() })
            {
                // The first send carries the 10-byte header plus 2 body bytes, and the pause makes
                // the rest a separate read. In the second buffer the cut falls inside 'skip'.
                s.Send(split.Take(12).ToArray());
                Thread.Sleep(100);
                s.Send(split.Skip(12).ToArray());
            }
            Thread.Sleep(500);
            // The first call delivers two frames and the second delivers the rest. The cmd 0 frame
            // never reaches the callback, and frame 5's empty body arrives as null.
            client.ExtendsRecvFun();
            Assert.Equal(2, got.Count);
            client.ExtendsRecvFun();
            Assert.Equal(new[] { "1:7:ab", "2:8:c", "3:9:xyz", "5:10:-" }, got);
            s.Close();
            // Closing the peer's socket ends the receive, and the last event is onClose;
            // Reconnection then dials the same port again.
            Assert.True(TestEnv.Until(() => !client.IsOpen() && events.Last() == "onClose"));
            client.Reconnection();
            s = peer.Accept();

            foreach (int bad in new[] { -1, SocketClient.maxDataSize + 1 })
            {
                // Both a negative length and one past maxDataSize end the receive, so the valid
                // 'late' frame after them is never delivered and got stays at 4.
                s.Send(Frame(6, 11, "", bad));
                Thread.Sleep(100);
                s.Send(Frame(7, 12, "late"));
                Thread.Sleep(100);
                client.ExtendsRecvFun();
                Assert.Equal(4, got.Count);
                client.Close();
                Assert.False(client.IsOpen());
                Assert.Equal("onClose", events.Last());
                client.Reconnection();
                s = peer.Accept();
            }

            // NetClientMgr connects to the raw peer here, so the test can read the bytes it
            // writes.
            Connect(peer.Port, () => s = peer.Accept());
            NetClientMgr.SendData(7, Encoding.UTF8.GetBytes("hi"));
            var wire = new byte[12];
            s.ReceiveTimeout = 5000;
            // Receive may return fewer bytes than asked for, so it loops until all 12 are in: the
            // 10-byte header and 'hi'.
            for (int n = 0; n < 12;) n += s.Receive(wire, n, 12 - n, SocketFlags.None);
            // Read with BitConverter in the machine's byte order, unlike the reversed fields Frame
            // builds: index 2, cmd 7, length 2.
            Assert.Equal(new object[] { (short)2, 7, 2, "hi" }, new object[] { BitConverter.ToInt16(wire, 0), BitConverter.ToInt32(wire, 2), BitConverter.ToInt32(wire, 6), Encoding.UTF8.GetString(wire, 10, 2) });
            NetClientMgr.Close();
        }
    }

    static GObject ModalWait()
    {
        // Looks only at direct children of GRoot for the resource UIConfig.globalModalWaiting;
        // null when none is shown.
        return Enumerable.Range(0, GRoot.inst.numChildren).Select(GRoot.inst.GetChildAt).FirstOrDefault(c => c.resourceURL == UIConfig.globalModalWaiting);
    }

    [Fact]
    public void HeartbeatLossReconnectsAndGivesUpAfterFifteenSeconds()
    {
        TestEnv.Reset();
        UIMgr.AddPackage("UI/waitingwin");
        UIMgr.ShowModalWait(null);
        UIMgr.CloseModalWait();
        FieldInfo heart = typeof(NetClientMgr).GetField("heartTimer", BindingFlags.NonPublic | BindingFlags.Static);
        // heartTimer is private and static, so it is set by reflection; the finally block puts
        // back 10 for later tests.
        heart.SetValue(null, 1);
        var server = new ServerProcess();
        try
        {
            int before = Connect(server.TcpPort);

            // Once the server stops, the modal wait must show within 8 seconds and carry the text
            // checked next.
            server.Stop();
            Assert.True(TestEnv.Until(() => ModalWait()?.parent != null, 8));
            Assert.Equal("连接服务器……", ModalWait().text);
            server.Start();
            // Reconnects are tried in the seconds 5 and 10 after the loss; a slow machine may miss the first.
            Assert.True(TestEnv.Until(() => connects > before + 1, 12));

            int gaveUp = errors;
            // Nothing listens on the new port, so each reconnect fails until reconnectionError
            // fires. By then the modal wait is gone, and before + 2 counts only the first connect
            // and the one reconnect.
            NetClientMgr.hostPort = ServerProcess.FreePort();
            server.Stop();
            NetClientMgr.Close();
            NetClientMgr.ConnectServer();
            Assert.True(TestEnv.Until(() => errors > gaveUp, 20));
            Assert.Null(ModalWait()?.parent);
            Assert.Equal(before + 2, connects);
        }
        finally
        {
            heart.SetValue(null, 10);
            NetClientMgr.Close();
            server.Dispose();
        }
    }

    /// <summary>An HTTP peer on loopback answering each request with its method, path, body and a POST's content type; /missing is 404.</summary>
    sealed class EchoServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// HttpListener needs the whole prefix, including the trailing slash.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + ServerProcess.FreePort() + "/";
        public int Requests;

        public EchoServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks; once Dispose closes the listener it throws, and the
                        // catch ends the background thread.
                        HttpListenerContext ctx = listener.GetContext();
                        Interlocked.Increment(ref Requests);
                        string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        // Method, raw URL with query and body, plus the content type for a POST,
                        // joined by spaces, so a GET with no body gives "GET /get ".
                        byte[] answer = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " " + body + (ctx.Request.HttpMethod == "POST" ? " " + ctx.Request.ContentType : ""));
                        ctx.Response.StatusCode = ctx.Request.RawUrl == "/missing" ? 404 : 200;
                        ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }

    [Fact]
    public void HttpManagerCalls()
    {
        TestEnv.Reset();
        var http = new GameObject("http").AddComponent<HttpManager>();
        TestEnv.Frames(1);
        // A free port with nothing listening, so connections to it are refused.
        string closed = "http://127.0.0.1:" + ServerProcess.FreePort() + "/";
        // The OS completes connections to this listener, but nothing ever answers, so requests to
        // it run into their timeout.
        var stall = new TcpListener(IPAddress.Loopback, 0);
        stall.Start();
        string silent = "http://127.0.0.1:" + ((IPEndPoint)stall.LocalEndpoint).Port + "/";
        using (var echo = new EchoServer())
        {
            var got = new Dictionary<string, string>();
            Action<string, string> keep = (k, v) => got[k] = v;
            HttpManager.mgr.HttpGet(echo.Url + "get", "get", keep, null, 10, false);
            HttpManager.mgr.HttpGet(echo.Url + "missing", "missing", keep, null, 10, false);
            HttpManager.mgr.HttpGet(closed, "refused", keep, null, 10, false);
            HttpManager.mgr.HttpPost(echo.Url + "post", "post", keep, null, new Dictionary<object, object>(), 10, false);
            HttpManager.mgr.HttpRequest(0, echo.Url + "q", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, (state, body) => got["rget"] = state + body);
            HttpManager.mgr.HttpRequest(1, echo.Url + "p", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, (state, body) => got["rpost"] = state + body);
            HttpManager.mgr.HttpRequest(1, closed, new Dictionary<string, string>(), (state, body) => got["rclosed"] = state);
            HttpManager.mgr.GetWWWByHttp(echo.Url + "w", (url, body) => got["www"] = body);
            HttpManager.mgr.HttpDownload(echo.Url + "icon.png", "dl", keep);
            HttpManager.mgr.HttpGet(silent, "slowget", keep, null, 0.2f, false);
            HttpManager.mgr.HttpPost(silent, "slowpost", keep, null, new Dictionary<object, object>(), 0.2f, false);
            // Eleven keys, one per request above, counting both timeouts.
            Assert.True(TestEnv.Until(() => got.Count == 11));
            Assert.Contains("请求超时", got["slowget"]);
            Assert.Contains("请求超时", got["slowpost"]);

            Assert.Equal("GET /get ", got["get"]);
            // A 404 comes back as a status text rather than the response body.
            Assert.Equal("HTTP status 404", got["missing"]);
            Assert.False(string.IsNullOrEmpty(got["refused"]));
            // With an empty dictionary the body is still post=post, sent form encoded.
            Assert.Equal("POST /post post=post application/x-www-form-urlencoded", got["post"]);
            // HttpRequest type 0 is a GET with the pairs as the query and type 1 a form POST with
            // charset. The callback's state is 1 on success and 0 for the refused host.
            Assert.Equal("1GET /q?a=1&b=2 ", got["rget"]);
            Assert.Equal("1POST /p a=1&b=2 application/x-www-form-urlencoded;charset=utf-8", got["rpost"]);
            Assert.Equal("0", got["rclosed"]);
            Assert.Equal("GET /w ", got["www"]);
            // The download is saved under Util.DataPath, named by the md5 of its URL, and the
            // callback gets JSON holding that path.
            string file = Util.DataPath + Util.md5(echo.Url + "icon.png");
            Assert.Equal("{\"data\":{\"file\":\"" + file + "\"},\"success\":true}", got["dl"]);
            Assert.Equal("GET /icon.png ", File.ReadAllText(file));

            int requests = echo.Requests;
            got.Remove("dl");
            // A second download of the same URL is answered at once from the saved file: the key
            // is back with no wait, and the server sees no new request.
            HttpManager.mgr.HttpDownload(echo.Url + "icon.png", "dl", keep);
            Assert.True(got.ContainsKey("dl"));
            Assert.Equal(requests, echo.Requests);
        }
        stall.Stop();
        UnityEngine.Object.Destroy(http.gameObject);
        TestEnv.Frames(1);
    }
}
