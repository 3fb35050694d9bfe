/*
 * Bridges a FairyGUI window's lifecycle to Lua handlers. ConnectLua reads named functions from a
 * Lua peer table into delegates. Each override (init, click, show, hide, animations, dispose) then
 * calls its delegate with that table, adding to or replacing the base behavior. The rest keeps
 * loading-display state (description, progress, resource size and index, current loader) for the
 * Lua side to read, and adds a backdrop mask and a close button.
 */
using System;
using FairyGUI;
using UnityEngine;
using XLua;

public class LuaLoadingWin : BaseFGUI
{
    /// <summary>
    /// One Lua environment shared by every instance, created when the class is first used.
    /// </summary>
    internal static LuaEnv luaEnv = new LuaEnv();
    private Action<LuaTable, GObject> _OnClick;
    private Action<LuaTable> _OnInit;
    private Action<LuaTable> _DoHideAnimation;
    private Action<LuaTable> _DoShowAnimation;
    private Action<LuaTable> _OnShown;
    private Action<LuaTable> _OnHide;
    private Action<LuaTable> _OnDispose;
    private LuaTable scriptEnv;
    public bool isDoAnimation = false;
    public LoaderBytesVO loaderBytesVO;
    public string desText;
    public int progress;
    public int resSize;
    public int resIndex;

    /// <summary>
    /// Must run before the lifecycle methods fire, or their hooks stay null. A function missing
    /// from the table leaves its delegate null, and the matching override then does nothing or only
    /// the base behavior.
    /// </summary>
    public void ConnectLua(LuaTable peerTable)
    {
        scriptEnv = peerTable;
        scriptEnv.Get("OnClick", out _OnClick);
        scriptEnv.Get("OnInit", out _OnInit);
        scriptEnv.Get("DoHideAnimation", out _DoHideAnimation);
        scriptEnv.Get("DoShowAnimation", out _DoShowAnimation);
        scriptEnv.Get("OnShown", out _OnShown);
        scriptEnv.Get("OnHide", out _OnHide);
        scriptEnv.Get("OnDispose", out _OnDispose);

    }

    protected override void InitUI()
    {
        if (_OnInit != null)
        {
            _OnInit(scriptEnv);
        }
    }

    /// <summary>
    /// 释放逻辑
    /// </summary>
    public override void Dispose()
    {
        if (_OnDispose != null)
        {
            _OnDispose(scriptEnv);
            // Cleared after the call, so a repeated Dispose does not run the Lua handler twice.
            _OnDispose = null;
        }
        base.Dispose();
    }
    protected override void DoHideAnimation()
    {
        if (_DoHideAnimation != null)
        {
            _DoHideAnimation(scriptEnv);
            // The Lua handler runs first; the script can set isDoAnimation to true to run its own
            // hide animation and skip the base one.
            if (!isDoAnimation) base.DoHideAnimation();
        }
        else
        {
            base.DoHideAnimation();
        }
    }


    protected override void DoShowAnimation()
    {
        // The base show animation starts before the Lua hook, so the script can add to it.
        base.DoShowAnimation();
        if (_DoShowAnimation != null)
        {
            _DoShowAnimation(scriptEnv);
        }
    }

    /// <summary>
    /// 增加关闭按钮,可以自己取名
    /// </summary>
    /// <param name="btnName">按钮的名字</param>
    public void AddCloseButton(string btnName = "closeBtn")
    {
        // If no child has this name, the existing closeButton is kept.
        GObject closeBtn = GetGObject(btnName);
        if (closeBtn != null)
        {
            closeButton = closeBtn;
        }
    }

    /// <summary>
    /// 点击事件
    /// </summary>
    protected override void OnClick(GObject obj)
    {

        if (_OnClick != null)
        {
            _OnClick(scriptEnv, obj);
        }

    }

    protected override void OnShown()
    {
        base.OnShown();
        if (_OnShown != null)
        {
            _OnShown(scriptEnv);
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        if (_OnHide != null)
        {
            _OnHide(scriptEnv);
        }
    }

    /// <summary>
    /// 创建一个MASK，一般用到这里
    /// </summary>
    public void CreatMask(float w = 1280f, float h = 720f, float a = 0.7f)
    {
        // The mask always takes the root's current size, so the width and height passed in have no
        // effect; only the alpha is used.
        w = GRoot.inst.width;
        h = GRoot.inst.height;
        UnityEngine.Color color = new UnityEngine.Color(0f, 0, 0, a);
        GGraph g = new GGraph();
        g.DrawRect(w, h, 0, color, color);
        g.Center();
        g.name = "_BgMask";
        // Not touchable, so clicks reach whatever lies under the mask.
        g.touchable = false;
        // Index 0 places the mask behind every other child.
        AddChildAt(g, 0);
    }

    public void RemoveMask()
    {

        // Finds the child by the name CreatMask gives it and disposes it. Each call removes one
        // mask, so two CreatMask calls need two RemoveMask calls.
        var a = ((GComponent)this).GetChild("_BgMask") as GGraph;
        if (a != null)
        {
            this.RemoveChild(a, true);
        }
    }


    public void ShowUI(string desText, int size = 0, int progress = 0)
    {
        // Resets the loader and resource index before showing, so progress from an earlier load
        // does not carry over.
        loaderBytesVO = null;
        resIndex = 0;
        this.progress = progress;
        resSize = size;
        UpdataDes(null, 0, desText);
        Show();
    }

    /// <summary>
    /// desText is only replaced when non-null. The loader and index always take the arguments, so a
    /// call with no arguments keeps the text and clears both to null and 0.
    /// </summary>
    public void UpdataDes(LoaderBytesVO loaderBytesVO = null, int resIndex = 0, string desText = null)
    {
        if (desText != null) { this.desText = desText; }
        this.loaderBytesVO = loaderBytesVO;
        this.resIndex = resIndex;
    }
}
