/*
 * Tests the hot update path. ResourceSite builds a folder of zipped bundles, Server.xml,
 * Output.xml and a files.txt listing, which a server process serves through its files= argument,
 * while its version= argument sets the version the game checks against. EnterGame with a web URL
 * downloads listed files into Util.DataPath and runs the downloaded Lua. Start waits until a log
 * text appears more times than before, so one Log can span several starts; Stop destroys the game
 * and disposes the loading window. TestEnv.Reset between starts gives each a new persistent data
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

/// <summary>A resource CDN folder: bundles (zips of assets by path), Server.xml and files.txt.</summary>
class ResourceSite
{
    /// <summary>
    /// Each site gets its own temp root; every file lives under its Android subfolder.
    /// </summary>
    public readonly string Root = TestEnv.NewTempDir();
    public string Dir { get { return Path.Combine(Root, "Android"); } }
    /// <summary>
    /// Names in Add order, which is the order of the files.txt lines.
    /// </summary>
    readonly List<string> names = new List<string>();

    /// <summary>
    /// The downloaded Lua prints on awake and on each message, and the tests wait on those prints;
    /// awake also sets isLuaUpdate and calls BeginDownload.
    /// </summary>
    public const string Lua = "function awake() print('hot awake') CS.BaseFramework.AssetMgr.isLuaUpdate = true CS.BaseFramework.AssetMgr.BeginDownload() end\n" +
        "function onMessage(name, msg) print('hot onMessage ' .. name) end";

    public static byte[] Zip(params KeyValuePair<string, byte[]>[] entries)
    {
        // leaveOpen true keeps ms usable after the archive is disposed, and disposing writes the
        // zip's directory, so ToArray has to come after the using.
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var e in entries)
                using (var s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
        return ms.ToArray();
    }

    public static KeyValuePair<string, byte[]> Entry(string path, string text) { return new KeyValuePair<string, byte[]>(path, Encoding.UTF8.GetBytes(text)); }

    public ResourceSite(int webPort)
    {
        Directory.CreateDirectory(Dir);
        // The Lua is AES-encrypted before zipping, under Assets/LuaTemp.
        Add("luatemp.bytes", Zip(new KeyValuePair<string, byte[]>("Assets/LuaTemp/main.bytes", AESEncryption.AesEncrypt(Encoding.UTF8.GetBytes(Lua)))));
        Add("protos.bytes", Zip(Entry("Assets/Resources/proto/game.bytes", "message Game {}")));
        // WebUrl points back at the site's own port, and port 10000 is what GetComfigXml("port")
        // later returns.
        Add("Server.xml", Encoding.UTF8.GetBytes("<root><ip>127.0.0.1</ip><port>10000</port><WebUrl>http://127.0.0.1:" + webPort + "/</WebUrl></root>"));
        Add("ui@hotpack.unity3d", Zip(Entry("Assets/Resources/UI/HotPack_fui.xml", "<package name='HotPack'><component name='Main'/></package>")));
        Add("Output.xml", Encoding.UTF8.GetBytes("<files><file><fileName>Assets/Resources/UI/HotPack.prefab</fileName><assetName>HotPack</assetName><bundleName>ui@hotpack.unity3d</bundleName></file></files>"));
    }

    public void Add(string name, byte[] bytes)
    {
        // Files written straight with File instead of Add are not listed in files.txt.
        File.WriteAllBytes(Path.Combine(Dir, name), bytes);
        names.Add(name);
    }

    /// <summary>files.txt: the BundleVersion line, then name|md5|size a file; badMd5 lists one file with another md5.</summary>
    public void WriteList(string version = "1.0.0", string badMd5 = null)
    {
        // The first line carries the version and two URLs, which the bad version window's buttons
        // open.
        var lines = new List<string> { "BundleVersion|" + version + "|http://down.example/app|http://official.example/" };
        foreach (string n in names)
        {
            byte[] b = File.ReadAllBytes(Path.Combine(Dir, n));
            // The badMd5 file is listed with the md5 of a single zero byte, so its listing never
            // matches its bytes.
            lines.Add(n + "|" + (n == badMd5 ? Util.md5Byte(new byte[1]) : Util.md5Byte(b)) + "|" + b.Length);
        }
        File.WriteAllText(Path.Combine(Dir, "files.txt"), string.Join("\n", lines));
    }
}

public class HotUpdateTests
{
    internal static GComponent ResWin { get { return StaticLoadingResWin.instance.contentPane; } }

    internal static EnterGame Start(ServerProcess server, TestEnv.Log log, string until)
    {
        // The downloaded Lua's awake sets isLuaUpdate true, so it is cleared before each start.
        AssetMgr.isLuaUpdate = false;
        // Counting before the start lets the wait see only new lines when one Log spans several
        // starts.
        int before = log.Count(until);
        EnterGame enter = TestEnv.NewGame(server.HttpPort, "http://127.0.0.1:" + server.HttpPort + "/");
        enter.DebugMode = false;
        Assert.True(TestEnv.Until(() => log.Count(until) > before), until);
        return enter;
    }

    internal static void Stop(EnterGame enter)
    {
        // One frame lets the destroy happen before the loading window is disposed, so the next
        // start builds a fresh window.
        Object.Destroy(enter.gameObject);
        TestEnv.Frames(1);
        StaticLoadingResWin.instance.Dispose();
    }

    [Fact]
    public void DownloadsWhatChangedThenNothingOnTheNextStart()
    {
        TestEnv.Reset();
        int port = ServerProcess.FreePort();
        var site = new ResourceSite(port);
        site.WriteList();
        // The server reports 0.9.0_0_0 while the listing says 1.0.0.
        using (var server = new ServerProcess("version=0.9.0_0_0 files=" + site.Root, port))
        {
            using (var log = new TestEnv.Log())
            {
                EnterGame enter = Start(server, log, "hot onMessage OnResAllUpdateComMsg");
                var downloads = log.Lines.Where(l => l.StartsWith("正在下载文件>>>")).ToList();
                Assert.Equal(5, downloads.Count);
                Assert.Contains("ui@hotpack.unity3d", downloads[3]);
                Assert.StartsWith("本次更新:", ResWin.GetChild("load_lab_size").text);
                Assert.True(log.Has("hot awake"));
                // The listing is kept byte for byte as files-temp.txt.
                Assert.Equal(File.ReadAllBytes(Path.Combine(site.Dir, "files.txt")), File.ReadAllBytes(Util.DataPath + "files-temp.txt"));
                Assert.Equal(File.ReadAllBytes(Path.Combine(site.Dir, "ui@hotpack.unity3d")), File.ReadAllBytes(Util.DataPath + "ui@hotpack.unity3d"));
                Assert.IsType<AssetBundle>(AssetMgr.LoadAssetBundle("UI/HotPack").data);
                enter.GetComponent<AppView>().LuaLoadFairyBundle("UI/HotPack.prefab");
                Assert.NotNull(UIPackage.CreateObject("HotPack", "Main"));
                Assert.Equal("message Game {}", Encoding.UTF8.GetString(AssetMgr.GetWWWProto("proto/game")));
                Assert.Equal("10000", AssetMgr.GetComfigXml("port"));
                Stop(enter);
            }
            // No Reset here, so this start sees the first start's files and downloads nothing.
            using (var log = new TestEnv.Log())
            {
                Stop(Start(server, log, "hot onMessage OnResAllUpdateComMsg"));
                Assert.False(log.Has("正在下载文件"));
            }
        }
    }

    [Fact]
    public void FailuresNewerVersionsAndMobileData()
    {
        TestEnv.Reset();
        int port = ServerProcess.FreePort();
        var site = new ResourceSite(port);
        using (var server = new ServerProcess("version=0.9.0_0_0 files=" + site.Root, port))
        using (var log = new TestEnv.Log())
        {
            // The wrong md5 for protos.bytes brings up the failure window; rewriting the listing
            // with true hashes lets the retry finish.
            site.WriteList("1.0.0", "protos.bytes");
            EnterGame enter = Start(server, log, "正在下载文件");
            Assert.True(TestEnv.Until(() => ResWin.GetChild("updateFailureWindow").visible));
            site.WriteList();
            ResWin.GetChild("updateFailureWindow").asCom.GetChild("btn_fail_sure").onClick.Call();
            Assert.True(TestEnv.Until(() => log.Has("hot onMessage OnResAllUpdateComMsg")));
            Stop(enter);

            TestEnv.Reset();
            // A listing at 1.0.1 opens badServerWindow instead of downloading, and each of its two
            // buttons opens one URL from the BundleVersion line.
            site.WriteList("1.0.1");
            enter = Start(server, log, "资源更新列表");
            Assert.True(TestEnv.Until(() => ResWin.GetChild("badServerWindow").visible));
            GComponent bad = ResWin.GetChild("badServerWindow").asCom;
            Assert.Equal("版本号不对应,请下载最新app", bad.GetChild("title").text);
            bad.GetChild("btn_bserver_sure").onClick.Call();
            bad.GetChild("btn_Official").onClick.Call();
            Assert.True(log.Has("OpenURL: http://down.example/app") && log.Has("OpenURL: http://official.example/"));
            Stop(enter);

            TestEnv.Reset();
            site.WriteList("0.9.9");
            // On carrier data with a 0.9.9 listing, sureUpdateWindow asks first; the single hot
            // awake counted is from this test's first start, since the log spans all three.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            enter = Start(server, log, "资源更新列表");
            Assert.True(TestEnv.Until(() => ResWin.GetChild("sureUpdateWindow").visible));
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.StartsWith("检测到新版本:", ResWin.GetChild("sureUpdateWindow").text);
            Assert.Equal(1, log.Count("hot awake"));
            ResWin.GetChild("sureUpdateWindow").asCom.GetChild("btn_update_sure").onClick.Call();
            Assert.True(TestEnv.Until(() => log.Count("hot awake") == 2));
            Stop(enter);
        }
    }

    [Fact]
    public void WebDynamicAndReviewBranches()
    {
        TestEnv.Reset();
        int port = ServerProcess.FreePort();
        var site = new ResourceSite(port);
        // Adds a font bundle and a loading UI bundle to the listing.
        site.Add("fonts.unity3d", ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/Fonts/GameFont.TTF", "")));
        site.Add("ui@loading.unity3d", ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/UI/Loading_fui.xml", File.ReadAllText(Path.Combine(TestEnv.Assets, "Resources/UI/Loading_fui.xml")))));
        // Server.xml is rewritten with port 10001 without Add, so the listing keeps one line for
        // it.
        File.WriteAllText(Path.Combine(site.Dir, "Server.xml"), "<root><ip>127.0.0.1</ip><port>10001</port><WebUrl>http://127.0.0.1:" + port + "/</WebUrl></root>");
        site.WriteList();
        using (var server = new ServerProcess("version=0.9.0_1_0 files=" + site.Root, port))
        using (var log = new TestEnv.Log())
        {
            // isWeb is set only for this start and cleared at once.
            AppConst.isWeb = true;
            EnterGame enter = Start(server, log, "hot awake");
            AppConst.isWeb = false;
            Assert.True(log.Has("加入字体=====GameFont"));
            Assert.Equal("GameFont", AssetMgr.GetFonts("GameFont").name);
            Assert.Equal("10001", AssetMgr.GetComfigXml("port"));
            Assert.Equal("正在加载协议数据。。。", GameFGUI<LoadingWin>.instance.ui.GetChild("load_lab_info").text);
            Stop(enter);

            TestEnv.Reset();
            Stop(Start(server, log, "hot onMessage OnResAllUpdateComMsg"));
            Assert.True(AppConst.DynamicUpdate);
            Assert.True(File.Exists(Util.DataPath + "luatemp.bytes"));
            int local = log.Lines.Count;
            Stop(Start(server, log, "hot onMessage OnResAllUpdateComMsg"));
            // Two starts on the same data folder; the second logs LoadDataPath== three times.
            Assert.Equal(3, log.Lines.Skip(local).Count(l => l.StartsWith("LoadDataPath==")));

            TestEnv.Reset();
            // With Server.xml gone from the site its fetch fails and is logged, yet the start
            // still finishes.
            File.Delete(Path.Combine(site.Dir, "Server.xml"));
            Stop(Start(server, log, "hot onMessage OnResAllUpdateComMsg"));
            Assert.True(log.Has("加载网络Server.xml出错"));
        }

        string data = TestEnv.CopyAssets();
        // The Assets copy carries files.txt, luatemp.bytes and protos.bytes in StreamingAssets,
        // and this server gets fresh ports and no files= folder.
        foreach (string f in new[] { "files.txt", "luatemp.bytes", "protos.bytes" }) File.Copy(Path.Combine(site.Dir, f), Path.Combine(data, "StreamingAssets", f));
        TestEnv.Reset(data);
        using (var server = new ServerProcess("version=1.0.0_0_0"))
        using (var log = new TestEnv.Log())
        {
            Stop(Start(server, log, "hot onMessage OnResAllUpdateComMsg"));
            Assert.True(AppConst.isHH);
            Assert.False(log.Has("正在下载文件"));
        }
        // Reset puts the data path back to the shared Assets folder for other tests.
        TestEnv.Reset();
    }
}
