/*
 * Runs a full game start against a web port where nothing listens, then starts a server on that
 * port and retries from the failure window. After startup it checks that the Lua main script
 * receives lifecycle and log events, that a bundle in the data path adds a FairyGUI package, that
 * GRoot scales to the screen width, and that a reboot destroys the game and returns to the
 * GameMain scene.
 */
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class GameStartTests
{
    [Fact]
    public void StartsAfterTheVersionCheckAndRetriesAFailedOne()
    {
        TestEnv.Reset();
        // Nothing listens on this free port yet, so the version check request fails.
        int port = ServerProcess.FreePort();
        using (var log = new TestEnv.Log())
        {
            EnterGame enter = TestEnv.NewGame(port);
            Assert.True(TestEnv.Until(() => log.Has("请求出错了")));
            TestEnv.Frames(1);
            GComponent failure = StaticLoadingResWin.instance.contentPane.GetChild("updateFailureWindow").asCom;
            Assert.True(failure.visible);
            Assert.False(log.Has("启动lua"));

            // The server binds the same port so the retry reaches it, and is disposed once the Lua
            // start is logged.
            using (new ServerProcess("", port))
            {
                failure.GetChild("btn_fail_sure").onClick.Call();
                Assert.True(TestEnv.Until(() => log.Has("启动lua")));
            }
            Assert.False(failure.visible);
            Assert.True(log.Has("LUA: main awake"));
            Assert.Null(UIPackage.GetByName("LoadingShowLogo"));
            Assert.True(HttpManager.mgr != null && enter.GetComponent<SoundManager>() != null && enter.GetComponent<AppView>().isInit);

            Debug.LogError("boom");
            Assert.True(log.Has("LUA: main onMessage Exception logtype_Error|logString_boom|stackTrace"));
            System.IO.File.WriteAllBytes(Util.DataPath + "ui@pack.unity3d", ResourceSite.Zip(ResourceSite.Entry("Assets/Resources/UI/Pack_fui.xml", "<package name='Pack'><component name='Main'/></package>")));
            Assert.NotNull(enter.GetComponent<AppView>().LuaLoadAssetBundle("ui@pack.unity3d", true));
            Assert.NotNull(UIPackage.CreateObject("Pack", "Main"));
            AppFacade.Instance.SendMessageCommand("ResourcesLoaded");
            Assert.True(log.Has("加载完成,进入Lua生命周期"));

            // At 1600 wide the scale stays 1 and GRoot sits at x = (1600 - 1280) / 2 = 160; at
            // 1300 only scaleX grows, to 1300/1280, with no offset.
            Screen.width = 1600;
            TestEnv.Frames(1);
            Assert.Equal(new[] { 1f, 1f, 160f }, new[] { GRoot.inst.scaleX, GRoot.inst.scaleY, GRoot.inst.x });
            Screen.width = 1300;
            TestEnv.Frames(1);
            Assert.Equal(new[] { 1300f / 1280, 1f, 0f }, new[] { GRoot.inst.scaleX, GRoot.inst.scaleY, GRoot.inst.x });
            // The width is put back for later tests.
            Screen.width = 1280;

            EngineLoop.Focus(false);
            EngineLoop.Pause(true);
            Assert.True(log.Has("LUA: main OnApplicationFocus false") && log.Has("LUA: main OnApplicationPause true"));
            EngineLoop.Quit();
            Assert.True(log.Has("LUA: main OnApplicationQuit after"));
            SceneMgr.RebootGameMain();
            TestEnv.Frames(1);
            // Unity's overloaded == reports a destroyed component as null.
            Assert.True(enter == null);
            Assert.Equal(0, GRoot.inst.numChildren);
            Assert.Equal("GameMain", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
