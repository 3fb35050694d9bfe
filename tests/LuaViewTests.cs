/*
 * Drives the Lua-backed views (windows, a loading window, wrapped components, a prefab view and a
 * game object) against Lua tables that log each hook call. The tests then check which hooks fire,
 * and in what order, across show, click, hide and dispose. Every peer is built by Peer and read
 * back by Calls. All tests share one static LuaEnv, so the Lua global view is overwritten each
 * time Peer runs.
 */
using System;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using XLua;
using Xunit;

public class LuaViewTests
{
    /// <summary>
    /// One state for the whole class, so globals set by one test, such as view, stay visible to the
    /// next.
    /// </summary>
    static readonly LuaEnv env = new LuaEnv();

    /// <summary>A Lua table whose hooks record their calls into self, connected to the view by Lua as
    /// a view script connects its own table.</summary>
    static LuaTable Peer(object view)
    {
        // t:Connect() runs inside the same DoString, so the table is bound to this view before a
        // later Peer call replaces the global.
        env.Global.Set("view", view);
        // Each hook appends its name, plus ':' and the argument's name when one is passed, so a
        // click on wechatBtn logs 'OnClick:wechatBtn'. Calls joins the log with commas and then
        // empties it.
        return (LuaTable)env.DoString(@"
            local t = { calls = {} }
            function t:Connect() view:ConnectLua(self) end
            for _, n in ipairs({ 'OnInit', 'OnShown', 'OnHide', 'OnClick', 'OnDispose', 'DoShowAnimation', 'DoHideAnimation' }) do
                t[n] = function(self, obj) table.insert(self.calls, n .. (obj and (':' .. obj.name) or '')) end
            end
            t.Calls = function(self) local s = table.concat(self.calls, ',') self.calls = {} return s end
            t:Connect()
            return t")[0];
    }

    static string Calls(LuaTable peer) { return peer.Get<Func<LuaTable, string>>("Calls")(peer); }

    [Fact]
    public void LuaWindowCallsItsTableAndDisposesWhenHidden()
    {
        TestEnv.Reset();
        AppConst.UpdateMode = false;
        var win = new LuaWindow { isShowLoading = false };
        win.SetUIPath("MahjongLogin", "MahjongLoginWin");
        LuaTable peer = Peer(win);
        win.Show();
        Assert.Equal("OnInit,OnShown,DoShowAnimation", Calls(peer));

        // AddClick routes the named child's click to the table's OnClick, with that child as the
        // argument.
        win.AddClick("wechatBtn");
        win.GetChild("wechatBtn").onClick.Call();
        Assert.Equal("OnClick:wechatBtn", Calls(peer));
        // CreatMask inserts a child named _BgMask at index 0, as wide as the root; RemoveMask
        // takes it out again.
        win.CreatMask();
        GComponent frame = win;
        Assert.Equal(GRoot.inst.width, frame.GetChildAt(0).width);
        Assert.Equal("_BgMask", frame.GetChildAt(0).name);
        win.RemoveMask();
        Assert.Null(frame.GetChild("_BgMask"));

        // The close button runs the whole hide path, ending in OnDispose, so the Dispose call
        // below logs nothing further.
        win.AddCloseButton();
        win.GetChild("closeBtn").onClick.Call();
        Assert.Equal("DoHideAnimation,OnHide,OnDispose", Calls(peer));
        Assert.False(win.isShowing);
        win.Dispose();
        Assert.Equal("", Calls(peer));

        // With isDoAnimation set, Hide stops after DoHideAnimation: OnHide is not logged and the
        // window keeps showing.
        var kept = new LuaWindow { isShowLoading = false, isDoAnimation = true };
        kept.SetUIPath("MahjongLogin", "MahjongLoginWin");
        peer = Peer(kept);
        kept.Show();
        // Drops the show-time calls so the next check sees only what Hide logged.
        Calls(peer);
        kept.Hide();
        Assert.Equal("DoHideAnimation", Calls(peer));
        Assert.True(kept.isShowing);
        kept.Dispose();
    }

    [Fact]
    public void LuaLoadingWinKeepsItsTextAndCallsItsTable()
    {
        TestEnv.Reset();
        AppConst.UpdateMode = false;
        var win = new LuaLoadingWin { isShowLoading = false };
        win.SetUIPath("MahjongLogin", "MahjongLoginWin");
        LuaTable peer = Peer(win);
        win.ShowUI("加载", 3);
        // A null text leaves desText as ShowUI set it, while the index 2 is still stored.
        win.UpdataDes(null, 2);
        Assert.Equal("OnInit,OnShown,DoShowAnimation", Calls(peer));
        Assert.Equal(new object[] { "加载", 3, 2 }, new object[] { win.desText, win.resSize, win.resIndex });

        win.Hide();
        // Here Hide logs no OnDispose; that comes only from Dispose, and only once although
        // Dispose runs twice.
        Assert.Equal("DoHideAnimation,OnHide", Calls(peer));
        win.Dispose();
        win.Dispose();
        Assert.Equal("OnDispose", Calls(peer));
    }

    [Fact]
    public void LuaGComponentDisposesWrappedChildrenThroughTheirTables()
    {
        var parent = new LuaGComponent();
        parent.SetGComponent(new GComponent());
        LuaTable parentPeer = Peer(parent);
        var child = new LuaGComponent();
        var childCom = new GComponent();
        child.SetGComponent(childCom);
        LuaTable childPeer = Peer(child);
        var other = new LuaGComponent();
        other.SetGComponent(new GComponent());

        // After adding two wrappers and removing one, one child remains.
        parent.AddChild(child);
        parent.AddChildAt(other, 0);
        parent.RemoveChild(other);
        parent.setX(4);
        Assert.Equal(1, parent.numChildren());
        Assert.Equal(4, parent.getX());

        // DisposeChildren reaches the child through its wrapper, so the child's table gets
        // OnDispose and its GComponent is disposed as well.
        parent.DisposeChildren();
        Assert.Equal("OnDispose", Calls(childPeer));
        Assert.True(childCom.isDisposed);
        parent.Dispose();
        Assert.Equal("OnDispose", Calls(parentPeer));
    }

    [Fact]
    public void PrefabViewAndGameObjectCallTheirLua()
    {
        var view = new LuaPrefabView();
        env.Global.Set("view", view);
        // ConnectLua takes two plain functions here, and SetPrefab followed by Show calls each of
        // them once; Lua integers come back to C# as long, hence 1L.
        env.DoString("inits, shown = 0, 0 view:ConnectLua(function() inits = inits + 1 end, function() shown = shown + 1 end)");
        view.SetPrefab(new GameObject("panel"));
        view.Show();
        Assert.Equal(new object[] { 1L, 1L }, env.DoString("return inits, shown"));

        var go = new LuaGameObject();
        LuaTable peer = Peer(go);
        // Disposing twice still logs a single OnDispose.
        go.Dispose();
        go.Dispose();
        Assert.Equal("OnDispose", Calls(peer));
        view.Dispose();
        TestEnv.Frames(1);
    }
}
