// Stand-in for the FairyGUI library: the GObject tree and its widgets, holding the state the
// project reads and writes (text, values, pages, selection, children). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Components hold ordered lists of children, controllers and transitions, and the widgets only
    /// keep the values set on them; an onClick dispatched on a list's child selects that item
    /// through AfterDispatch, and a transition just ends on Timers after its duration.
    /// </summary>
    public enum ObjectType { Component }
    public delegate void ListItemRenderer(int index, GObject item);
    public delegate void PlayCompleteCallback();

    public class GObject : EventDispatcher
    {
        float w, h;
        public string name = "";
        public object data;
        public string gameObjectName;
        public bool touchable = true, draggable;
        public int sortingOrder;
        public float x, y;
        public GGroup group;
        public string resourceURL { get; internal set; }
        public bool isDisposed { get; private set; }
        public GComponent parent { get; internal set; }
        public DisplayObject displayObject { get; protected set; } = new DisplayObject();
        bool shown = true;
        internal GObject home;

        public virtual string text { get; set; }
        public virtual string icon { get; set; }
        public bool visible { get { return shown; } set { shown = value; } }
        public virtual float width { get { return w; } set { w = value; } }
        public virtual float height { get { return h; } set { h = value; } }
        public float scaleX { get { return displayObject.scaleX; } set { displayObject.scaleX = value; } }
        public float scaleY { get { return displayObject.scaleY; } set { displayObject.scaleY = value; } }
        public Vector2 xy { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }

        public EventListener onClick { get { return new EventListener(this, "onClick"); } }
        public EventListener onKeyDown { get { return new EventListener(this, "onKeyDown"); } }
        public EventListener onDragEnd { get { return new EventListener(this, "onDragEnd"); } }

        public void SetXY(float xv, float yv) { x = xv; y = yv; }
        public void SetSize(float wv, float hv) { width = wv; height = hv; }
        public void SetScale(float sx, float sy) { scaleX = sx; scaleY = sy; }
        /// <summary>
        /// The pivot is ignored in this stub, unlike FairyGUI, which stores it and scales and
        /// rotates the object around it.
        /// </summary>
        public void SetPivot(float xv, float yv, bool asAnchor = false) { }
        public void SetHome(GObject obj) { home = obj; }
        public void RequestFocus() { GRoot.inst.focus = this; }

        /// <summary>Centres it on its parent, or on the root.</summary>
        public void Center()
        {
            GObject p = (GObject)parent ?? GRoot.inst;
            SetXY((int)((p.width - width) / 2), (int)((p.height - height) / 2));
        }

        /// <summary>A drag ends when the pointer is released: a test or the host calls onDragEnd.</summary>
        public void StartDrag(int touchId = -1) { GRoot.inst.dragging = this; }
        public void StopDrag() { if (GRoot.inst.dragging == this) GRoot.inst.dragging = null; }

        internal override void AfterDispatch(string type)
        {
            if (type == "onClick" && parent is GList list) list.ItemClicked(this);
        }

        public virtual void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            parent?.RemoveChild(this);
        }

        public GComponent asCom { get { return this as GComponent; } }
        public GButton asButton { get { return this as GButton; } }
        public GLabel asLabel { get { return this as GLabel; } }
        public GTextField asTextField { get { return this as GTextField; } }
        public GTextInput asTextInput { get { return this as GTextInput; } }
        public GProgressBar asProgress { get { return this as GProgressBar; } }
        public GSlider asSlider { get { return this as GSlider; } }
        public GList asList { get { return this as GList; } }
        public GComboBox asComboBox { get { return this as GComboBox; } }
        public GLoader asLoader { get { return this as GLoader; } }
        public GImage asImage { get { return this as GImage; } }
        public GGraph asGraph { get { return this as GGraph; } }
        public GGroup asGroup { get { return this as GGroup; } }
    }

    public class GComponent : GObject
    {
        internal readonly List<GObject> children = new List<GObject>();
        internal readonly List<Controller> controllers = new List<Controller>();
        internal readonly List<Transition> transitions = new List<Transition>();
        public ScrollPane scrollPane { get; internal set; }

        public GComponent() { displayObject = new Container(); }
        public Container container { get { return (Container)displayObject; } }
        public int numChildren { get { return children.Count; } }

        public GObject AddChild(GObject child) { return AddChildAt(child, children.Count); }

        /// <summary>A child already here is moved to the index.</summary>
        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child.parent == this) { SetChildIndex(child, index); return child; }
            child.parent?.RemoveChild(child);
            // An index past the end is clamped to the end here, whereas FairyGUI throws for an
            // index outside 0 to numChildren.
            children.Insert(Math.Min(index, children.Count), child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child, bool dispose = false)
        {
            int i = children.IndexOf(child);
            return i < 0 ? child : RemoveChildAt(i, dispose);
        }

        public GObject RemoveChildAt(int index, bool dispose = false)
        {
            GObject child = children[index];
            children.RemoveAt(index);
            child.parent = null;
            if (dispose) child.Dispose();
            return child;
        }

        public void RemoveChildren() { for (int i = children.Count - 1; i >= 0; i--) RemoveChildAt(i); }
        public GObject GetChild(string name) { return children.FirstOrDefault(c => c.name == name); }
        public GObject GetChildAt(int index) { return children[index]; }
        public int GetChildIndex(GObject child) { return children.IndexOf(child); }

        public void SetChildIndex(GObject child, int index)
        {
            int old = children.IndexOf(child);
            if (old < 0) throw new ArgumentException("the object is not in this component");
            children.RemoveAt(old);
            children.Insert(Math.Max(0, Math.Min(index, children.Count)), child);
        }

        public Controller GetController(string name) { return controllers.FirstOrDefault(c => c.name == name); }
        public Transition GetTransition(string name) { return transitions.FirstOrDefault(t => t.name == name); }
        public Transition GetTransitionAt(int index) { return transitions[index]; }

        public override void Dispose()
        {
            if (isDisposed) return;
            foreach (var c in children.ToArray()) c.Dispose();
            base.Dispose();
        }
    }

    public class Controller
    {
        public string name;
        internal List<string> pages = new List<string>();
        int index;
        public int pageCount { get { return pages.Count; } }
        /// <summary>
        /// Changing the page raises no event in this stub, unlike FairyGUI's Controller, which
        /// dispatches onChanged when the selection changes.
        /// </summary>
        public int selectedIndex
        {
            get { return pages.Count == 0 ? -1 : index; }
            set { if (value < -1 || value >= pages.Count) throw new Exception("this controller has no page " + value); index = value; }
        }
        public string selectedPage
        {
            get { return index < 0 || index >= pages.Count ? null : pages[index]; }
            set { int i = pages.IndexOf(value); selectedIndex = i < 0 ? 0 : i; }
        }
        public void SetSelectedIndex(int value) { selectedIndex = value; }
        public void SetSelectedPage(string value) { selectedPage = value; }
    }

    /// <summary>Completes after its duration, on the timers.</summary>
    public class Transition
    {
        public string name;
        internal float duration;
        public bool playing { get; private set; }

        public void Play() { Play(null); }
        public void Play(PlayCompleteCallback onComplete)
        {
            playing = true;
            TimerCallback done = null;
            done = p => { playing = false; onComplete?.Invoke(); };
            Timers.inst.Add(duration, 1, done);
        }
    }

    public class ScrollPane
    {
        public float posX, posY;
        /// <summary>
        /// The ani argument is ignored and the value is stored unclamped, unlike FairyGUI, which
        /// clamps to the scrollable range and can animate the move.
        /// </summary>
        public void SetPosX(float value, bool ani) { posX = value; }
        public void SetPosY(float value, bool ani) { posY = value; }
    }

    public class GTextField : GObject { }
    public class GTextInput : GTextField { public bool editable = true; }
    public class GImage : GObject { public NTexture texture; }
    public class GGroup : GObject { }

    public class GGraph : GObject
    {
        public Color fillColor;
        public DisplayObject nativeObject { get; private set; }
        /// <summary>
        /// Only the size and fill colour are kept; lineSize and lineColor are ignored, and nothing
        /// is drawn, unlike FairyGUI, which builds the rectangle shape.
        /// </summary>
        public void DrawRect(float aWidth, float aHeight, int lineSize, Color lineColor, Color fillColor)
        {
            SetSize(aWidth, aHeight);
            this.fillColor = fillColor;
        }
        public void SetNativeObject(DisplayObject obj) { nativeObject = obj; }
    }

    public class GLoader : GObject
    {
        public NTexture texture;
        public string url { get { return icon; } set { icon = value; } }
    }

    public class GLabel : GComponent
    {
        public string title { get { return text; } set { text = value; } }
    }

    public class GButton : GComponent
    {
        public bool selected;
        public string title { get { return text; } set { text = value; } }
    }

    public class GProgressBar : GComponent
    {
        public double max = 100, value;
    }

    public class GSlider : GComponent
    {
        public double max = 100, value;
        public EventListener onChanged { get { return new EventListener(this, "onChanged"); } }
    }

    public class GComboBox : GComponent
    {
        public string[] items = new string[0];
        public int visibleItemCount;
        int index = -1;
        public EventListener onChanged { get { return new EventListener(this, "onChanged"); } }
        public int selectedIndex
        {
            get { return index; }
            set { index = value < items.Length ? value : -1; text = index >= 0 ? items[index] : ""; }
        }
    }

    /// <summary>Items are made from defaultItem by numItems and filled by itemRenderer; a click selects one.</summary>
    public class GList : GComponent
    {
        public string defaultItem;
        public ListItemRenderer itemRenderer;
        public int selectedIndex = -1;
        public EventListener onClickItem { get { return new EventListener(this, "onClickItem"); } }

        public int numItems
        {
            get { return numChildren; }
            set
            {
                while (numChildren > value) RemoveChildAt(numChildren - 1, true);
                while (numChildren < value) AddChild(UIPackage.CreateObjectFromURL(defaultItem));
                if (selectedIndex >= value) selectedIndex = -1;
                for (int i = 0; i < value; i++) itemRenderer?.Invoke(i, children[i]);
            }
        }

        internal void ItemClicked(GObject item)
        {
            selectedIndex = GetChildIndex(item);
            for (int i = 0; i < numChildren; i++) if (children[i] is GButton b) b.selected = i == selectedIndex;
            DispatchEvent("onClickItem", item);
        }
    }

    public static class UIObjectFactory
    {
        public static GObject NewObject(ObjectType type) { return new GComponent(); }
    }
}
