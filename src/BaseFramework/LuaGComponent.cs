/*
 * Wraps one FairyGUI GComponent for Lua, exposing position and child management, and maps each
 * child GObject added through it to that child's own wrapper. DisposeChildren uses the map so
 * wrapped children are disposed through their wrapper and their Lua OnDispose runs, while plain
 * children are disposed directly. SetGComponent must be called before any other member, and
 * ConnectLua before Dispose, since both fields are used without checks.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using XLua;

namespace BaseFramework
{
    [CSharpCallLua]
    public class LuaGComponent
    {
        /// <summary>
        /// Keyed by the GObject returned from AddChild or AddChildAt; entries for children removed
        /// by other means stay until Dispose or DisposeChildren clears the map.
        /// </summary>
        private HashMap<GObject, LuaGComponent> childMap = new HashMap<GObject, LuaGComponent>();
        private System.Action<LuaTable> _OnDispose;
        private LuaTable scriptEnv;
        private GComponent com;

        public void SetGComponent(GComponent com)
        {
            this.com = com;
        }

        #region 基础

        public int numChildren()
        {
            return com.numChildren;
        }

        public float getX()
        {
            return com.x;
        }

        public float getY()
        {
            return com.y;
        }

        public void setX(float x)
        {
            com.x = x;
        }

        public void setY(float y)
        {
            com.y = y;
        }

        public void AddChild(LuaGComponent gCom)
        {
            var obj = com.AddChild(gCom.com);
            childMap[obj] = gCom;
        }
        public void AddChildAt(LuaGComponent gCom, int index)
        {
            var obj = com.AddChildAt(gCom.com, index);
            childMap[obj] = gCom;
        }

        public void RemoveChild(LuaGComponent gCom)
        {
            var obj = com.RemoveChild(gCom.com);
            if (childMap.ContainsKey(obj))
            {
                childMap.Remove(obj);
            }
        }

        public void RemoveChildAt(int index)
        {
            var obj = com.RemoveChildAt(index);
            if (childMap.ContainsKey(obj))
            {
                childMap.Remove(obj);
            }
        }

        public void ConnectLua(LuaTable peerTable)
        {
            scriptEnv = peerTable;
        }

        public void Dispose()
        {
            // The callback is looked up on every call, so a function assigned to the peer table
            // after ConnectLua is still found.
            scriptEnv.Get("OnDispose", out _OnDispose);
            if (_OnDispose != null)
            {
                _OnDispose(scriptEnv);
                _OnDispose = null;
            }

            // Only this wrapper's Lua callback runs here; wrappers of its children are dropped
            // from the map without theirs.
            com.Dispose();
            childMap.Clear();
        }

        public void DisposeChildren()
        {
            var count = com.numChildren;
            // Going from the last index down keeps the lower indices valid when a disposed child
            // leaves the list.
            for (var i = count - 1; i >= 0; i--)
            {
                var obj = com.GetChildAt(i);
                if (childMap.ContainsKey(obj))
                {
                    childMap[obj].Dispose();
                }
                else
                {
                    obj.Dispose();
                }
            }
            childMap.Clear();
        }
        #endregion
    }
}
