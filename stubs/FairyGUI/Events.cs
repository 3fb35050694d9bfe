// Stand-in for the FairyGUI library: events, timers, the stage and display objects. Written from
// the project's calls; nothing is drawn. Timers are ticked by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);
    public delegate void TimerCallback(object param);

    public class InputEvent
    {
        public KeyCode keyCode;
    }

    public class EventContext
    {
        public string type;
        public object data;
        public object sender;
        public object initiator;
        /// <summary>The input that raised the event: what the caller passed as data, when it is an InputEvent.</summary>
        public InputEvent inputEvent;
    }

    public class EventDispatcher
    {
        readonly Dictionary<string, List<Delegate>> listeners = new Dictionary<string, List<Delegate>>();

        internal List<Delegate> Listeners(string type)
        {
            if (!listeners.TryGetValue(type, out List<Delegate> list)) listeners[type] = list = new List<Delegate>();
            return list;
        }

        public void AddEventListener(string strType, EventCallback1 callback) { AddListener(strType, callback); }
        public void AddEventListener(string strType, EventCallback0 callback) { AddListener(strType, callback); }
        public void RemoveEventListener(string strType, EventCallback1 callback) { Listeners(strType).Remove(callback); }
        public void RemoveEventListener(string strType, EventCallback0 callback) { Listeners(strType).Remove(callback); }
        public bool hasEventListeners(string strType) { return Listeners(strType).Count > 0; }

        internal void AddListener(string type, Delegate callback)
        {
            var list = Listeners(type);
            if (!list.Contains(callback)) list.Add(callback);
        }

        public bool DispatchEvent(string strType, object data = null, object initiator = null)
        {
            return DispatchEvent(new EventContext { type = strType, data = data, initiator = initiator });
        }

        public bool DispatchEvent(EventContext context)
        {
            context.sender = this;
            if (context.inputEvent == null) context.inputEvent = context.data as InputEvent ?? new InputEvent();
            foreach (var d in Listeners(context.type).ToArray())
            {
                if (d is EventCallback0 c0) c0();
                else ((EventCallback1)d)(context);
            }
            AfterDispatch(context.type);
            // Always returns false, unlike FairyGUI, which returns whether a listener prevented
            // the default action.
            return false;
        }

        internal virtual void AfterDispatch(string type) { }
    }

    public class EventListener
    {
        readonly EventDispatcher owner;
        readonly string type;
        public EventListener(EventDispatcher owner, string type) { this.owner = owner; this.type = type; }

        public void Add(EventCallback0 callback) { owner.AddListener(type, callback); }
        public void Add(EventCallback1 callback) { owner.AddListener(type, callback); }
        public void Remove(EventCallback0 callback) { owner.Listeners(type).Remove(callback); }
        public void Remove(EventCallback1 callback) { owner.Listeners(type).Remove(callback); }
        public void Clear() { owner.Listeners(type).Clear(); }
        public bool Call() { return owner.DispatchEvent(type); }
        public bool Call(object data) { return owner.DispatchEvent(type, data); }
    }

    /// <summary>Callbacks by interval and repeat count (repeat &lt;= 0 is forever), one entry a callback.</summary>
    public class Timers
    {
        class Item { public float interval, elapsed; public int repeat; public object param; public bool deleted; }
        static Timers instance;
        readonly Dictionary<TimerCallback, Item> items = new Dictionary<TimerCallback, Item>();

        public static Timers inst
        {
            get
            {
                if (instance == null) { instance = new Timers(); EngineLoop.Ticks += instance.Update; }
                return instance;
            }
        }

        /// <summary>Adding a callback again resets it with the new interval and repeat.</summary>
        public void Add(float interval, int repeat, TimerCallback callback, object callbackParam = null)
        {
            lock (items) items[callback] = new Item { interval = interval, repeat = repeat, param = callbackParam };
        }

        public void AddUpdate(TimerCallback callback, object callbackParam = null) { Add(0, 0, callback, callbackParam); }
        public bool Exists(TimerCallback callback) { lock (items) return items.ContainsKey(callback); }

        public void Remove(TimerCallback callback)
        {
            lock (items)
                if (items.TryGetValue(callback, out Item item)) { item.deleted = true; items.Remove(callback); }
        }

        void Update(float dt)
        {
            KeyValuePair<TimerCallback, Item>[] due;
            lock (items) due = items.ToArray();
            foreach (var pair in due)
            {
                Item t = pair.Value;
                if (t.deleted) continue;
                t.elapsed += dt;
                if (t.elapsed < t.interval) continue;
                t.elapsed = t.interval > 0 ? t.elapsed - t.interval : 0;
                if (t.repeat > 0 && --t.repeat == 0) lock (items) if (items.TryGetValue(pair.Key, out Item cur) && cur == t) items.Remove(pair.Key);
                EngineLoop.Guard(() => pair.Key(t.param));
            }
        }
    }

    public class DisplayObject
    {
        GameObject go;
        public float scaleX = 1, scaleY = 1;
        public Container parent { get; internal set; }
        /// <summary>A GameObject of its own, made on first use; it is not in the scene.</summary>
        public GameObject gameObject { get { return go ?? (go = new GameObject("DisplayObject", false)); } }
    }

    public class Container : DisplayObject
    {
        internal readonly List<DisplayObject> children = new List<DisplayObject>();
        public void AddChild(DisplayObject child)
        {
            child.parent?.children.Remove(child);
            children.Add(child);
            child.parent = this;
        }
    }

    /// <summary>Holds a GameObject shown in a GGraph.</summary>
    public class GoWrapper : DisplayObject
    {
        public GameObject wrapTarget { get; private set; }
        public GoWrapper(GameObject go) { wrapTarget = go; }
    }

    public class NTexture
    {
        public Texture nativeTexture { get; private set; }
        public NTexture(Texture texture) { nativeTexture = texture; }
    }

    public class Stage : Container
    {
        static Stage instance;
        public static Stage inst { get { return instance ?? (instance = new Stage()); } }
        public float soundVolume = 1;
        internal bool soundEnabled = true;
        /// <summary>It plays on an AudioSource of its own GameObject.</summary>
        AudioSource audio { get { return gameObject.GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>(); } }
        /// <summary>Where the pointer is; nothing moves it but the host or a test.</summary>
        public Vector2 touchPosition;

        /// <summary>
        /// Ignores touchId and returns the single stored position, unlike FairyGUI, which reports
        /// the position of the touch with that id.
        /// </summary>
        public Vector2 GetTouchPosition(int touchId) { return touchPosition; }
        public void EnableSound() { soundEnabled = true; }
        public void DisableSound() { soundEnabled = false; audio.Stop(); }

        public void PlayOneShotSound(AudioClip clip, float volumeScale)
        {
            if (!soundEnabled || clip == null) return;
            audio.clip = clip;
            audio.volume = soundVolume * volumeScale;
            // Sets the clip and calls Play, so a new sound cuts off the one before it; FairyGUI
            // uses PlayOneShot, which lets sounds overlap.
            audio.Play();
        }
    }

    public class BaseFont { public string name; }
    public class DynamicFont : BaseFont { public Font nativeFont; }

    public static class FontManager
    {
        internal static readonly Dictionary<string, BaseFont> fonts = new Dictionary<string, BaseFont>();
        public static void RegisterFont(BaseFont font, string alias = null) { fonts[alias ?? font.name] = font; }
    }

    public static class UIConfig
    {
        public static string defaultFont = "";
        public static string globalModalWaiting;
    }
}
