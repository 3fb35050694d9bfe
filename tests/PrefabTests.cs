/*
 * Exercises the prefab layer. It uses a BasePrefab subclass that counts its two hooks, and the
 * static PrefabMgr, whose loadNumDic holds one load count per resource path. Prefabs() builds a
 * fresh asset copy holding blank box, ball and coin prefabs, and each test calls it first so these
 * paths resolve. The first test follows a view through show, hide, reshow and dispose. It then
 * follows a second view that is disposed while one of its bundles is still loading. The second
 * test drives the manager's counting, creation, child and transform helpers, and two loader
 * callbacks.
 */
using System;
using System.IO;
using FairyGUI;
using UnityEngine;
using Xunit;

public class PrefabTests
{
    /// <summary>
    /// Counts hook calls, so the test can check that InitUI runs once per view while OnShown runs
    /// on every show.
    /// </summary>
    class TestPrefab : BasePrefab
    {
        public int inits, shown;
        protected override void InitUI() { inits++; }
        protected override void OnShown() { shown++; }
    }

    /// <summary>
    /// WindowTests.WithPrefab already creates Resources/Prefabs with box in it, so only the Public
    /// folder needs creating here before ball and coin are written.
    /// </summary>
    static void Prefabs()
    {
        WindowTests.WithPrefab();
        File.WriteAllText(Path.Combine(Application.dataPath, "Resources/Prefabs/ball.prefab"), "");
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources/Public"));
        File.WriteAllText(Path.Combine(Application.dataPath, "Resources/Public/coin.prefab"), "");
    }

    [Fact]
    public void BasePrefabLoadsItsListThenItsPaneOnItsLayer()
    {
        Prefabs();
        // The GUID suffix gives this test a layer name that no other layer shares.
        string layerName = "layer" + Guid.NewGuid();
        PrefabObject layer = PrefabMgr.AddLayer(0, layerName);
        var view = new TestPrefab { layer = layerName, isShowLoading = true, loadingWin = new LuaLoadingWin() };
        view.SetPath("box");
        // Adding ball twice still leaves two resources, box and ball, as the resSize of 2 and the
        // ball count of 1 show below.
        view.AddPrefab("ball");
        view.AddPrefab("ball");

        int shownCalls = 0;
        view.ShowData("data", () => shownCalls++);
        Assert.Equal(2, view.loadingWin.resSize);
        Assert.True(view.isInit);
        Assert.Equal(new[] { 1, 1 }, new[] { view.inits, view.shown });
        // The pane is a clone of the SetPath prefab parented under the view, and the view sits
        // under the layer's transform.
        Assert.Equal("box(Clone)", view.ui.gameObject.name);
        Assert.Same(view.transform, view.ui.transform.parent);
        Assert.Same(layer.transform, view.transform.parent);
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/ball"]);
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/box"]);

        // Hiding and showing again calls OnShown a second time but not the ShowData callback, so
        // shown is 2 while shownCalls stays 1.
        view.Hide();
        Assert.False(view.visible);
        view.Show();
        Assert.True(view.visible);
        Assert.Equal(2, view.shown);
        Assert.Equal(1, shownCalls);

        GameObject pane = view.ui.gameObject;
        // Dispose destroys the pane, which Unity carries out only at frame end, hence the frame
        // before the null check. Both load counts also reach zero and their keys are removed.
        view.Dispose();
        TestEnv.Frames(1);
        Assert.True(pane == null);
        Assert.False(PrefabMgr.loadNumDic.ContainsKey("Prefabs/ball"));
        Assert.False(PrefabMgr.loadNumDic.ContainsKey("Prefabs/box"));
        UnityEngine.Object.Destroy(view.gameObject);

        // Puts the asset manager into web update mode with Prefabs/crate listed and its load
        // pending, so the request from late waits for ExeComFun.
        LoaderBytesVO crate = WindowTests.Loading("crate");
        // Holding ball once beforehand means the final count of 1 shows that Dispose undid the
        // claim late made on ball.
        PrefabMgr.AddRes("Prefabs/ball");
        var late = new TestPrefab();
        late.SetPath("box");
        late.AddPrefab("ball");
        late.AddPrefab("crate");
        late.Show();
        late.Dispose();
        // Completing the crate load after Dispose leaves no count for crate behind.
        crate.ExeComFun();
        // Both flags are set back to false so the later checks and tests run outside update mode.
        BaseFramework.AppConst.UpdateMode = BaseFramework.AppConst.isWeb = false;
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/ball"]);
        Assert.False(PrefabMgr.loadNumDic.ContainsKey("Prefabs/crate"));
        late.Destroy();
    }

    [Fact]
    public void PrefabMgrCountsAndCreates()
    {
        Prefabs();
        // Two AddRes calls, one without a bundle, and one RemoveRes give 2 - 1 = 1.
        LoaderBytesVO box = BaseFramework.AssetMgr.LoadAssetBundle("Prefabs/box", null, typeof(GameObject));
        PrefabMgr.AddRes("Prefabs/box", box);
        PrefabMgr.AddRes("Prefabs/box", null);
        PrefabMgr.RemoveRes("Prefabs/box");
        Assert.Equal(1, PrefabMgr.loadNumDic["Prefabs/box"]);

        var graph = new GGraph();
        // The clone is wrapped in a GoWrapper that becomes the graph's native object. A name with
        // no prefab gives null.
        GameObject made = PrefabMgr.CreatePrefab("box", graph);
        Assert.Same(made, ((GoWrapper)graph.nativeObject).wrapTarget);
        Assert.Null(PrefabMgr.CreatePrefab("nothing"));
        // This RemoveRes brings the count to zero, which drops the path from ResMap as well as
        // from loadNumDic.
        PrefabMgr.RemoveRes("Prefabs/box");
        Assert.False(PrefabMgr.ResMap.ContainsKey("Prefabs/box"));

        GameObject loaded = null, viaUi = null;
        // Both loaders call back before the asserts run, so loading from Resources finishes within
        // the call. Each call gets its own clone.
        PrefabMgr.LoadPrefab("ball", go => loaded = go);
        UIMgr.LoadPrefab("ball", go => viaUi = go);
        Assert.Equal("ball(Clone)", loaded.name);
        Assert.NotSame(loaded, viaUi);
        // CreatePublicPrefab reads from the Public folder rather than Prefabs.
        Assert.Equal("coin(Clone)", PrefabMgr.CreatePublicPrefab("coin").name);

        var holder = new PrefabObject();
        holder.CreatePrefab("holder");
        holder.SetLocalRotation(0, 45, 0);
        // Setting the x angle afterwards keeps the y angle of 45 (checked to two decimals), and
        // SetAllScale(2) gives a y scale of 2.
        holder.SetLocalRotationX(30);
        holder.SetAllScale(2);
        Assert.Equal(45, holder.transform.localRotation.eulerAngles.y, 2);
        Assert.Equal(2, holder.transform.localScale.y);
        // AddChild parents the wrapped clone under holder, and GetChildAt(0) returns that same
        // GameObject.
        PrefabMgr.AddChild(new PrefabObject(loaded), holder);
        Assert.Same(loaded, holder.GetChildAt(0));
        holder.Destroy();

        string resName = null;
        AssetBundle bundle = null;
        // The bundle is built in memory from a one-entry zip under a GUID name. Both loaders below
        // are fed this one VO.
        var vo = new LoaderBytesVO("x", "pack" + Guid.NewGuid()) { data = AssetBundle.LoadFromMemory(ResourceSite.Zip(ResourceSite.Entry("a.txt", "a"))) };
        new LoaderRes(n => resName = n).LoadCom(vo);
        new PackLoader((n, ab) => bundle = ab).LoadCom(vo);
        // LoaderRes passes the name under which the asset manager now holds the VO, and PackLoader
        // passes vo.data as the bundle.
        Assert.Same(vo, BaseFramework.AssetMgr.GetRes(resName));
        Assert.Same(vo.data, bundle);
        TestEnv.Frames(1);
    }
}
