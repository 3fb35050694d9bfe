using System;
using UnityEngine;
using XLua;

namespace BaseFramework {
#if UNITY_EDITOR
    using UnityEditor;
    using Transform = UnityEngine.Transform;
    using GameObject = UnityEngine.GameObject;
#endif
    public class LuaGameObject
    {
        internal static LuaEnv luaEnv = new LuaEnv();
        private Action<LuaTable> _OnDispose;
        private LuaTable scriptEnv;
        public void ConnectLua(LuaTable peerTable)
        {
            scriptEnv = peerTable;
            scriptEnv.Get("OnDispose", out _OnDispose);
        }
        public void Dispose()
        {
            if (_OnDispose != null)
            {
                _OnDispose(scriptEnv);
                _OnDispose = null;
            }
        }
    }
}
