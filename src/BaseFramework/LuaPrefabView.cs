/*
 * Forwards the BasePrefab InitUI and OnShown hooks to argument-less delegates that Lua supplies
 * through ConnectLua; a null delegate leaves its hook doing nothing.
 */
using FairyGUI;
using XLua;
using System;
using UnityEngine;

namespace BaseFramework
{
    [CSharpCallLua]
    public class LuaPrefabView : BasePrefab
    {
        private Action _OnInit;//初始化资源
        private Action _OnShown;

        public void ConnectLua(Action onInit = null, Action onShown = null)
        {
            _OnShown = onShown;
            _OnInit = onInit;
        }


        protected override void InitUI()
        {
            if (_OnInit != null)
            {
                _OnInit();
            }
        }

        protected override void OnShown()
        {
            // Base behavior runs before the Lua callback.
            base.OnShown();
            if (_OnShown != null)
            {
                _OnShown();
            }
        }
    }
}
