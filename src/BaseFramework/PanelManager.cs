/*
 * Contains two small types. PanelManager's Parent property finds the GameObject tagged UICanvas on
 * first use, caches its transform, and searches again while none is found. TimerInfo holds a tick
 * count, stop and delete flags, a target object and a class name, with delete cleared at
 * construction.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FairyGUI;
using DG.Tweening;

namespace BaseFramework {
    public class PanelManager : Manager
    {
        private Transform parent;

        Transform Parent
        {
            get {
                if (parent == null) {
                    GameObject obj = GameObject.FindWithTag("UICanvas");
                    if (obj != null) {
                        parent = obj.transform;
                    }
                }

                return parent;
            }
        }
    }

    public class TimerInfo
    {
        public long tick;
        public bool stop;
        public bool delete;

        public UnityEngine.Object target;
        public string className;

        public TimerInfo(string className, UnityEngine.Object target)
        {
            this.className = className;
            this.target = target;
            this.delete = false;
        }
    }
}
