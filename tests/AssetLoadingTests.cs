/*
 * Exercises LoaderBytesVO and AssetMgr against a local HTTP server process that serves a temp
 * folder holding a text file and two zip files named like asset bundles. Serve resets the engine
 * environment, writes those files, starts the server, points AppConst.WebUrl at it with update
 * mode off and installs a coroutine host. Each test disposes the server through using. Loads
 * finish over later frames, so every check on a callback result waits through TestEnv.Until, which
 * steps engine frames until the condition holds or ten seconds pass.
 */
using System.Collections.Generic;
using System.IO;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class AssetLoadingTests
{
    /// <summary>A resource folder served by the server stand-in, and a MonoBehaviour to run AssetMgr's coroutines.</summary>
    static ServerProcess Serve(out string url)
    {
        TestEnv.Reset();
        string dir = TestEnv.NewTempDir();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");
        // Each bundle is a zip whose entry path puts the asset under Assets/Resources, a prefab
        // for box and an image for star; the loads below read them back by those entry names.
        File.WriteAllBytes(Path.Combine(dir, "model@box.unity3d"), ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/Prefabs/box.prefab", "")));
        File.WriteAllBytes(Path.Combine(dir, "icon@star.unity3d"), ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/Icon/star.png", "")));
        var server = new ServerProcess("files=" + dir);
        url = "http://127.0.0.1:" + server.HttpPort + "/";
        // AppConst.WebUrl and UpdateMode are static, so later loads in the test resolve against
        // this server.
        AppConst.WebUrl = url;
        AppConst.UpdateMode = false;
        TestEnv.CoroutineHost();
        return server;
    }

    [Fact]
    public void LoaderSharesCallbacksRetriesAndReadsBundles()
    {
        using (Serve(out string url))
        using (var log = new TestEnv.Log())
        {
            var got = new List<LoaderBytesVO>();
            // Both loads of one URL are issued before either completes, and both callbacks receive
            // the first loader object; the second call's own object reports IsWWW() false.
            LoaderBytesVO first = LoaderBytesVO.Load(url + "a.txt", "a.txt", typeof(TextAsset), got.Add);
            LoaderBytesVO second = LoaderBytesVO.Load(url + "a.txt", "a.txt", typeof(TextAsset), got.Add);
            Assert.True(TestEnv.Until(() => got.Count == 2));
            Assert.Same(first, got[0]);
            Assert.Same(first, got[1]);
            Assert.False(second.IsWWW());
            Assert.Equal("hello", first.GetWebText());
            Assert.Equal(1f, first.Progress());

            int done = 0, errors = 0;
            // The server has no such file, so only the error callback (the sixth argument) runs,
            // exactly once, and the success callback never does.
            LoaderBytesVO.Load(url + "missing.txt", "missing", null, vo => done++, null, vo => errors++);
            Assert.True(TestEnv.Until(() => errors == 1));
            Assert.Equal(0, done);
            Assert.True(log.Has("加载失败:5/5"));

            LoaderBytesVO box = null;
            // Asking for typeof(GameObject) yields the prefab named after the entry's file name
            // without extension, here box.
            LoaderBytesVO.Load(url + "model@box.unity3d", "box", typeof(GameObject), vo => box = vo);
            Assert.True(TestEnv.Until(() => box != null));
            Assert.Equal("box", ((GameObject)box.data).name);
            LoaderBytesVO star = null;
            // Asking for typeof(AssetBundle) returns the bundle itself as data.
            LoaderBytesVO.Load(url + "icon@star.unity3d", "star", typeof(AssetBundle), vo => star = vo);
            Assert.True(TestEnv.Until(() => star != null));
            Assert.IsType<AssetBundle>(star.data);
        }
    }

    [Fact]
    public void AssetMgrLoadsResourcesModelsSpritesAndScenes()
    {
        using (Serve(out string url))
        {
            // A path under Resources is read from the local Assets folder and its data is there as
            // soon as the call returns, with no frames stepped.
            LoaderBytesVO fromResources = AssetMgr.LoadAssetBundle("UI/Loading_fui", null, typeof(TextAsset));
            Assert.Equal("Loading_fui", ((TextAsset)fromResources.data).name);

            string loaded = null;
            // The callback has run by the time LoadRes returns; RemoveLoad drops the entry, so
            // GetRes then gives null.
            AssetMgr.LoadRes("UI/waitingwin_fui", name => loaded = name);
            Assert.NotNull(AssetMgr.GetRes(loaded));
            AssetMgr.RemoveLoad(loaded);
            Assert.Null(AssetMgr.GetRes(loaded));

            var models = new List<LoaderBytesVO>();
            AssetMgr.LoadModel("model@box.unity3d", models.Add);
            AssetMgr.LoadModel("model@box.unity3d", models.Add);
            Assert.True(TestEnv.Until(() => models.Count == 2));
            // The third load after completion adds to the list before returning (count 3 with no
            // wait), and all three results are the same loader, which ClearModel forgets, so the
            // fourth is awaited again.
            AssetMgr.LoadModel("model@box.unity3d", models.Add);
            Assert.Equal(3, models.Count);
            Assert.True(models.TrueForAll(m => m == models[0]) && models[0].GetPrefab().name == "box");
            AssetMgr.ClearModel();
            AssetMgr.LoadModel("model@box.unity3d", models.Add);
            Assert.True(TestEnv.Until(() => models.Count == 4));

            var gloader = new GLoader();
            // LoadAndSetSprite takes either a FairyGUI GLoader or a uGUI Image, setting texture or
            // overrideSprite once the bundle arrives.
            AssetMgr.LoadAndSetSprite("icon@star.unity3d", gloader);
            Assert.True(TestEnv.Until(() => gloader.texture != null));
            var image = new GameObject("image").AddComponent<UnityEngine.UI.Image>();
            AssetMgr.LoadAndSetSprite("icon@star.unity3d", image);
            Assert.True(TestEnv.Until(() => image.overrideSprite != null));

            LoaderBytesVO download = null;
            // DownloadRes hands back the UnityWebRequest itself as data rather than a converted
            // asset.
            AssetMgr.DownloadRes(url + "a.txt", "a.txt", vo => download = vo);
            Assert.True(TestEnv.Until(() => download != null));
            Assert.Equal("hello", (download.data as UnityWebRequest).downloadHandler.text);

            string scene = null;
            // LoadScene calls back before returning, so scene is set without stepping frames.
            AssetMgr.LoadScene("Main", null, name => scene = name);
            Assert.Equal("Main", scene);
            Assert.Equal(new[] { "GameFont" }, AssetMgr.GetFonts("GameFont").fontNames);
        }
    }
}
