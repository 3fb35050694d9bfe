/*
 * Tests the FairyGUI window layer and UIMgr, which keep a count of holders for each UI package and
 * prefab and unload a package once its count is gone. TestWin asks for the Public package, a
 * prefab, and the MahjongLoginWin view from MahjongLogin. Its InitUI wires two clicks. WithPrefab
 * and Loading are shared with PrefabTests. The first builds a fresh asset copy with a blank box
 * prefab. The second sets up a pending bundle load, so a window can be disposed before the load
 * finishes. Later tests cover login input, loading windows, modal waits and tips, package counts,
 * drag and drop, events, object helpers, and a download from a local update server.
 */
using System.IO;
using System.Linq;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// The constructor only lists what to load; the counts appear once the window is shown.
    /// </summary>
    class TestWin : GameFGUI<TestWin>
    {
        public int clicks;
        public GObject handled;
        public TestWin() : this("box") { }
        public TestWin(string prefab)
        {
            AddPack("Public");
            AddPrefab(prefab);
            SetUIPath("MahjongLogin", "MahjongLoginWin");
        }
        protected override void InitUI()
        {
            // wechatBtn has no handler of its own and reaches OnClick. closeBtn's handler replaces
            // OnClick for it, which is why clicks ends at 1.
            AddClick("wechatBtn");
            AddClick("closeBtn", o => handled = o);
        }
        protected override void OnClick(GObject b) { clicks++; }
    }

    /// <summary>The Assets copy with a blank prefab at Resources/Prefabs/box.</summary>
    internal static void WithPrefab()
    {
        string data = TestEnv.CopyAssets();
        Directory.CreateDirectory(Path.Combine(data, "Resources/Prefabs"));
        File.WriteAllText(Path.Combine(data, "Resources/Prefabs/box.prefab"), "");
        TestEnv.Reset(data);
        // With update mode off, the tests that follow see loads finish inside the call that starts
        // them.
        AppConst.UpdateMode = false;
    }

    /// <summary>UpdateMode from the web, with Prefabs/NAME listed and its load under way; ExeComFun ends it.</summary>
    internal static LoaderBytesVO Loading(string name)
    {
        AppConst.UpdateMode = AppConst.isWeb = true;
        AppConst.isHH = false;
        typeof(AssetMgr).GetMethod("SetFileMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { "prefabs@" + name + ".unity3d|1" });
        // The returned VO matches the pending load for Prefabs/NAME, and calling ExeComFun on it
        // completes that load.
        return new LoaderBytesVO("", "Prefabs/" + name);
    }

    [Fact]
    public void GameWindowCountsWhatItLoadsAndReleasesItOnDispose()
    {
        WithPrefab();
        var win = new TestWin();
        int calls = 0, ticks = 0;
        win.ShowData("data", () => calls++);
        // Public may be counted already, so only its before and after values are compared.
        // MahjongLogin and box are checked to be exactly 1.
        int publicCount = UIMgr.PackageDic["UI/Public"];
        Assert.True(win.isShow);
        Assert.Equal(1, UIMgr.PackageDic["UI/MahjongLogin"]);
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/box"]);

        // A second Show on a window that is already showing neither reruns the ShowData callback
        // nor adds to the package count.
        win.Show();
        Assert.Equal(1, calls);
        Assert.Equal(1, UIMgr.PackageDic["UI/MahjongLogin"]);
        win.GetChild("wechatBtn").onClick.Call();
        win.GetChild("closeBtn").onClick.Call();
        Assert.Equal(1, win.clicks);
        Assert.Same(win.GetChild("closeBtn"), win.handled);
        TimerCallback tick = p => ticks++;
        // The timer is registered through the window so that Dispose removes it, as Exists
        // confirms below.
        win.AddTimer(0.01f, 0, tick);
        TestEnv.Frames(2);
        Assert.True(ticks > 0);
        var graph = new GGraph();
        GameObject clone = UIMgr.CreatePrefab("box", graph);
        Assert.Same(clone, ((GoWrapper)graph.nativeObject).wrapTarget);

        // Dispose brings MahjongLogin and box to zero and unloads MahjongLogin, while Public keeps
        // its count and stays loaded.
        win.Dispose();
        Assert.False(Timers.inst.Exists(tick));
        Assert.False(UIMgr.PackageDic.ContainsKey("UI/MahjongLogin"));
        Assert.Null(UIPackage.GetByName("MahjongLogin"));
        Assert.Equal(publicCount, UIMgr.PackageDic["UI/Public"]);
        Assert.NotNull(UIPackage.GetByName("Public"));
        Assert.False(PrefabMgr.loadNumDic.ContainsKey("Prefabs/box"));

        // A disposed window can be shown again: its callback runs and both counts return to 1.
        win.ShowData(null, () => calls++);
        Assert.Equal(2, calls);
        Assert.Equal(1, UIMgr.PackageDic["UI/MahjongLogin"]);
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/box"]);

        // late is disposed while crate is still loading, and that completion leaves no count. A
        // second Show with a fresh pending load then completes normally, leaving crate at 1 and
        // the window showing.
        LoaderBytesVO crate = Loading("crate");
        var late = new TestWin("crate") { isShowLoading = false };
        late.Show();
        late.Dispose();
        crate.ExeComFun();
        crate = new LoaderBytesVO("", "Prefabs/crate");
        late.Show();
        crate.ExeComFun();
        AppConst.UpdateMode = AppConst.isWeb = false;
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/crate"]);
        Assert.True(late.isShow);
        late.Dispose();
        // win was shown again after its first Dispose, so it is disposed once more to release
        // those counts.
        win.Dispose();
    }

    [Fact]
    public void LoginRefusesAnEmptyAccount()
    {
        TestEnv.Reset();
        AppConst.UpdateMode = false;
        FguiWin win = FguiWin.instance;
        win.Show();
        // With update mode off, the loginState controller starts on the winDebug page.
        Assert.Equal("winDebug", win.GetController("loginState").selectedPage);
        using (var log = new TestEnv.Log())
        {
            // An empty account logs the refusal. After text is typed, the next click logs the
            // account and no new refusal, so the count stays at 1.
            win.GetChild("wechatBtn").onClick.Call();
            Assert.True(log.Has("帐号不能为空"));
            win.GetInputField("accountText").text = "abc";
            win.GetChild("wechatBtn").onClick.Call();
            Assert.Equal(1, log.Count("帐号不能为空"));
            Assert.Contains("abc", log.Lines);
        }
        win.Dispose();
    }

    [Fact]
    public void LoadingWindowsShowTextAndProgress()
    {
        TestEnv.Reset();
        // Load needs the coroutine host, and Until polls until the file is fully read.
        TestEnv.CoroutineHost();
        LoaderBytesVO done = LoaderBytesVO.Load(Path.Combine(TestEnv.Assets, "Lua/main.lua"), "progress");
        Assert.True(TestEnv.Until(() => done.Progress() == 1));

        GameFGUI<LoadingWin>.instance.ShowUI("正在加载", done);
        StaticLoadingWin.instance.ShowUI("Loadfiles", done);
        GameFGUI<LoadingUIWin>.instance.ShowUI("请稍后");
        TestEnv.Frames(1);

        GComponent loading = GameFGUI<LoadingWin>.instance.ui;
        Assert.Equal("正在加载", loading.GetChild("load_lab_info").text);
        // Both progress bars show 100 for a finished load.
        Assert.Equal(100, loading.GetChild("loadprogress").asProgress.value);
        Assert.Equal(100, StaticLoadingWin.instance.contentPane.GetChild("loadprogressanim").asProgress.value);
        Assert.Equal("请稍后", GameFGUI<LoadingUIWin>.instance.ui.text);

        int logo = 0;
        // Disposing twice still runs the logo callback only once, and the LoadingShowLogo package
        // is unloaded.
        ShowLogoWin.instance.ShowLogo(() => logo++);
        ShowLogoWin.instance.Dispose();
        ShowLogoWin.instance.Dispose();
        Assert.Equal(1, logo);
        Assert.Null(UIPackage.GetByName("LoadingShowLogo"));
    }

    [Fact]
    public void UIMgrWaitsTipsAndCountsPackages()
    {
        TestEnv.Reset();
        AppConst.UpdateMode = false;
        UIMgr.AddPackage("UI/waitingwin");
        UIMgr.ShowModalWait("first");
        // The second call reuses the single wait view and replaces its text, and Single confirms
        // there is only one. Passing null restores the default text.
        UIMgr.ShowModalWait("连接中");
        GObject wait = Enumerable.Range(0, GRoot.inst.numChildren).Select(GRoot.inst.GetChildAt).Single(c => c.resourceURL == "ui://waitingwin/ModalWaitingWin");
        Assert.Equal("连接中", wait.text);
        UIMgr.ShowModalWait(null);
        Assert.Equal("加载中，请稍后...", wait.text);
        UIMgr.CloseModalWait();
        Assert.Null(wait.parent);

        UIMgr.AddPackage("UI/Public");
        UIMgr.ShowTextTip("hi");
        GObject tip = GRoot.inst.GetChildAt(GRoot.inst.numChildren - 1);
        Assert.Equal("hi", tip.text);
        // Three 0.5 s frames, 1.5 s in all, are enough for the tip to dispose itself.
        TestEnv.Frames(3, 0.5f);
        Assert.True(tip.isDisposed);

        string got = null;
        // Each AddLoadePack adds one, so two calls make 2, and the package unloads only at the
        // second RemoveLoadePack.
        UIMgr.AddLoadePack("MahjongLogin", n => got = n);
        UIMgr.AddLoadePack("MahjongLogin", n => got = n);
        Assert.Equal("MahjongLogin", got);
        Assert.Equal(2, UIMgr.PackageDic["UI/MahjongLogin"]);
        UIMgr.RemoveLoadePack("MahjongLogin");
        Assert.NotNull(UIPackage.GetByName("MahjongLogin"));
        UIMgr.RemoveLoadePack("MahjongLogin");
        Assert.Null(UIPackage.GetByName("MahjongLogin"));

        // LoaderOtherPack takes the full path and counts in the same way. RemoveOtherPackage takes
        // the count from 2 to 1, and DelOtherPackage then removes the entry and unloads the
        // package even though the count is 1.
        UIMgr.LoaderOtherPack("UI/MahjongLogin", n => got = n + "!");
        UIMgr.LoaderOtherPack("UI/MahjongLogin", n => got = n + "!");
        Assert.Equal("MahjongLogin!", got);
        UIMgr.RemoveOtherPackage("UI/MahjongLogin");
        Assert.Equal(1, UIMgr.PackageDic["UI/MahjongLogin"]);
        UIMgr.DelOtherPackage("UI/MahjongLogin");
        Assert.False(UIMgr.PackageDic.ContainsKey("UI/MahjongLogin"));
        Assert.Null(UIPackage.GetByName("MahjongLogin"));

        bool called = false;
        // Here the icon lookup gives the callback null.
        UIMgr.LoadIconPack("UI/Public_fui", "star", sp => called = sp == null);
        Assert.True(called);
    }

    [Fact]
    public void DragDropDeliversToTheNearestDropListener()
    {
        var outer = new GComponent();
        var inner = new GComponent();
        var leaf = new GButton();
        outer.AddChild(inner);
        inner.AddChild(leaf);
        GRoot.inst.AddChild(outer);
        object dropped = null;
        int outerDrops = 0;
        inner.AddEventListener("onDrop", ctx => dropped = ctx.data);
        outer.AddEventListener("onDrop", ctx => outerDrops++);
        var icon = new GButton();
        DragDropMgr drag = DragDropMgr.inst;

        drag.StartDrag(leaf, icon, "card");
        // A StartDrag made while a drag is running is ignored: the agent keeps icon and the data
        // stays card.
        drag.StartDrag(leaf, null, "other");
        Assert.True(drag.dragging);
        Assert.Same(icon, drag.dragAgent.GetChildAt(0));
        // The drop goes to the nearest ancestor of the touch target that listens for onDrop, so
        // inner receives it and outer does not.
        GRoot.inst.touchTarget = leaf;
        drag.dragAgent.onDragEnd.Call();
        Assert.Equal("card", dropped);
        Assert.Equal(0, outerDrops);
        Assert.False(drag.dragging);

        // Starting a new drag disposes the icon left from the last one. Cancel then ends the drag
        // with no drop, so dropped is still card.
        drag.StartDrag(leaf, null, "again");
        Assert.True(icon.isDisposed);
        drag.Cancel();
        drag.dragAgent.onDragEnd.Call();
        Assert.Equal("card", dropped);
        GRoot.inst.RemoveChild(outer);
    }

    [Fact]
    public void EventsAndObjectHelpers()
    {
        object got = null;
        EventMgr.AddEventListener("evt", ctx => got = ctx.data);
        EventMgr.DispatchEvent("evt", 5);
        Assert.Equal(5, got);

        var root = new GameObject("root");
        var a = new GameObject("a");
        var b = new GameObject("b");
        a.transform.SetParent(root.transform);
        b.transform.SetParent(a.transform);
        // Paths are relative to the given root, so b alone is not found from root.
        Assert.Same(b, GameObjectUtils.GetChildObject(root, "a/b"));
        Assert.Null(GameObjectUtils.GetChildObject(root, "b"));
        // Only direct children are deactivated: b stays active itself and is hidden only through
        // a.
        GameObjectUtils.SetPrefabChildrenVisible(root, false);
        Assert.False(a.activeSelf);
        Assert.True(b.activeSelf);
        GameObjectUtils.SetPrefabPosX(a, 5);
        Assert.Equal(5, a.transform.localPosition.x);
        using (var log = new TestEnv.Log())
        {
            // Without an Animation component PlayAnimation logs the not-found message. With one it
            // plays without logging, so the message appears once.
            GameObjectUtils.PlayAnimation(a, "run");
            a.AddComponent<Animation>();
            GameObjectUtils.PlayAnimation(a, "run");
            Assert.Equal(1, log.Count("找不到Animation"));
        }
        var rend = a.AddComponent<Renderer>();
        // The three values set the material's colour channels, giving a green value of 0.25.
        GameObjectUtils.SetFilter(a, "Color", 0.5f, 0.25f, 1);
        Assert.Equal(0.25f, rend.material.GetColor("_Color").g);
        // Children are destroyed at frame end, so the count drops only after one frame.
        GameObjectUtils.DisposePrefabChildren(root);
        Assert.Equal(1, root.transform.childCount);
        TestEnv.Frames(1);
        Assert.Equal(0, root.transform.childCount);
        Object.Destroy(root);

        var com = new GComponent();
        com.AddChild(new GButton());
        GameObjectUtils.SetChildrenVisible(com, false);
        Assert.False(com.GetChildAt(0).visible);
        GameObjectUtils.SetLayerToFGui(com);
        // SetLayerToFGui moves the container to a local z of 500.
        Assert.Equal(500, com.container.gameObject.transform.localPosition.z);
        GameObjectUtils.DisposeChildren(com);
        Assert.Equal(0, com.numChildren);
    }

    [Fact]
    public void UpdateModeLoadsArrivingAfterDisposeAreReleased()
    {
        TestEnv.Reset();
        int port = ServerProcess.FreePort();
        var site = new ResourceSite(port);
        // The local resource site serves two zipped bundles that appear in its written file list,
        // and the server process is pointed at that site.
        site.Add("prefabs@crate.unity3d", ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/Prefabs/crate.prefab", "")));
        site.Add("icon@attr.unity3d", ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/Icon/Attr/star.png", "")));
        site.WriteList();
        using (var server = new ServerProcess("version=0.9.0_1_0 files=" + site.Root, port))
        using (var log = new TestEnv.Log())
        {
            // Seeds the data path with three files from the site folder before the update starts.
            foreach (string f in new[] { "Server.xml", "luatemp.bytes", "protos.bytes" }) File.Copy(Path.Combine(site.Dir, f), Util.DataPath + f);
            EnterGame enter = HotUpdateTests.Start(server, log, "hot onMessage OnResAllUpdateComMsg");
            var win = new TestWin("crate") { isShowLoading = false };
            // The window is disposed while crate is still downloading. Once the file arrives and
            // two frames pass, nothing is counted for crate or MahjongLogin and ui is null.
            win.Show();
            win.Dispose();
            Assert.True(TestEnv.Until(() => File.Exists(Util.DataPath + "prefabs@crate.unity3d")));
            TestEnv.Frames(2);
            Assert.False(PrefabMgr.loadNumDic.ContainsKey("Prefabs/crate"));
            Assert.Null(win.ui);
            Assert.False(UIMgr.PackageDic.ContainsKey("UI/MahjongLogin"));

            Sprite icon = null;
            // Icon/Attr is fetched as a bundle from the server, and the callback receives the star
            // sprite as a clone.
            UIMgr.LoadIconPack("Icon/Attr", "star", sp => icon = (Sprite)sp);
            Assert.True(TestEnv.Until(() => icon != null));
            Assert.Equal("star(Clone)", icon.name);
            HotUpdateTests.Stop(enter);
        }
    }
}
