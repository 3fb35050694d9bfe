/*
 * Drives a BaseFGUI window from a Lua peer table: ConnectLua reads the functions OnClick, OnInit,
 * DoHideAnimation, DoShowAnimation, OnShown, OnHide and OnDispose once, and each override calls
 * its function with the table as first argument, skipping any that is missing. ConnectLua must
 * therefore run before the base lifecycle reaches these hooks. By default hiding the window also
 * disposes it, and a mask graph can be placed behind all other children.
 */
using FairyGUI;
using UnityEngine;
using XLua;
using System;

namespace BaseFramework
{
    [CSharpCallLua]
    public class LuaWindow : BaseFGUI
    {
        private Action<LuaTable, GObject> _OnClick;//Event
        private Action<LuaTable> _OnInit;//初始化资源，OnShown前自动会调用
        private Action<LuaTable> _DoHideAnimation;
        private Action<LuaTable> _DoShowAnimation;
        private Action<LuaTable> _OnShown;
        private Action<LuaTable> _OnHide;
        private Action<LuaTable> _OnDispose;
        private LuaTable scriptEnv;
        /// <summary>
        /// When true, OnHide ends by calling Dispose, so the window is disposed on every hide.
        /// </summary>
        public bool isHideDispose = true;
        /// <summary>
        /// When true and Lua supplies DoHideAnimation, the base hide animation is skipped and the
        /// Lua function alone handles hiding.
        /// </summary>
        public bool isDoAnimation = false;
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

        public override void Dispose()
        {
            if (_OnDispose != null)
            {
                _OnDispose(scriptEnv);
                // Cleared so a repeated Dispose does not call Lua again.
                _OnDispose = null;
            }
            base.Dispose();
        }

        protected override void DoHideAnimation()
        {
            if (_DoHideAnimation != null)
            {
                _DoHideAnimation(scriptEnv);
                if (!isDoAnimation)
                    base.DoHideAnimation();
            }
            else
            {
                base.DoHideAnimation();
            }
        }
        protected override void DoShowAnimation()
        {
            base.DoShowAnimation();
            if (_DoShowAnimation != null)
            {
                _DoShowAnimation(scriptEnv);
            }
        }

        public void AddCloseButton(string btnName = "closeBtn")
        {
            var btn = GetGObject(btnName);
            if (btn != null)
            {
                closeButton = btn;
            }
        }

        protected override void OnClick(GObject go)
        {
            if (_OnClick != null)
            {
                _OnClick(scriptEnv, go);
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
            if (isHideDispose)
            {
                Dispose();
            }
        }

        public void CreatMask(float w = 1280, float h = 720, float a = 0.7f)
        {
            // The size always comes from GRoot's current width and height; only a changes the
            // result, e.g. 0.7 gives black at 70% opacity.
            w = GRoot.inst.width;
            h = GRoot.inst.height;
            var alpha = new Color(0, 0, 0, a);
            var g = new GGraph();
            g.DrawRect(w, h, 0, alpha, alpha);
            g.Center();
            g.name = "_BgMask";
            g.touchable = false;
            // Index 0 puts the mask behind every other child, and touchable false lets clicks pass
            // through to them.
            AddChildAt(g, 0);
        }

        public void RemoveMask()
        {
            // Finds the first child named _BgMask, the name CreatMask gives it; RemoveChild with
            // true also disposes it.
            var mask = ((GComponent)this).GetChild("_BgMask")?.asGraph;
            if (mask != null)
            {
                RemoveChild(mask, true);
            }
        }
    }
}
