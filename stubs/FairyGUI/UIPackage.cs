// Stand-in for the FairyGUI library: UI packages, windows and the root. A package's view is one
// XML file, <path>_fui.xml under Resources (or that entry of an AssetBundle): its items by name,
// each item's children typed by element name, with controllers, transitions, list default items,
// combobox items and sound items. No layout and no art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Packages sit in one static list in the order they were added. Create and Fill turn an item
    /// element into a GObject recursively, applying a src item's attributes and children before the
    /// element's own, and URLs are built from package and item names.
    /// </summary>
    public class UIPackage
    {
        static readonly List<UIPackage> packages = new List<UIPackage>();
        readonly Dictionary<string, XElement> items = new Dictionary<string, XElement>();
        readonly Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
        public string name { get; private set; }
        string assetPath;

        /// <summary>The latest one added under that name.</summary>
        public static UIPackage GetByName(string name) { return packages.LastOrDefault(p => p.name == name); }

        /// <summary>Reads the view file &lt;assetPath&gt;_fui through Resources.Load.</summary>
        public static UIPackage AddPackage(string assetPath)
        {
            var found = packages.FirstOrDefault(p => p.assetPath == assetPath);
            if (found != null) return found;
            var asset = Resources.Load<TextAsset>(assetPath + "_fui");
            if (asset == null) throw new Exception("no package description at " + assetPath);
            return Add(asset.bytes, assetPath);
        }

        public static UIPackage AddPackage(AssetBundle bundle) { return AddPackage(bundle, bundle); }

        /// <summary>Reads the bundle's view entry (the one whose name ends in _fui).</summary>
        public static UIPackage AddPackage(AssetBundle desc, AssetBundle res)
        {
            byte[] bytes = desc.LoadAllAssets().OfType<TextAsset>().FirstOrDefault(t => t.name.EndsWith("_fui"))?.bytes;
            if (bytes == null) throw new Exception("no package description in bundle " + desc.name);
            return Add(bytes, desc.name);
        }

        static UIPackage Add(byte[] bytes, string assetPath)
        {
            XElement root = XDocument.Parse(Encoding.UTF8.GetString(bytes)).Root;
            var pkg = new UIPackage { name = (string)root.Attribute("name"), assetPath = assetPath };
            foreach (var item in root.Elements()) pkg.items[(string)item.Attribute("name")] = item;
            packages.Add(pkg);
            return pkg;
        }

        /// <summary>By the package's name or the path it was added from.</summary>
        public static void RemovePackage(string packageIdOrName)
        {
            var pkg = packages.LastOrDefault(p => p.name == packageIdOrName || p.assetPath == packageIdOrName);
            if (pkg == null) throw new Exception("no package added with the id or name " + packageIdOrName);
            packages.Remove(pkg);
        }

        public static string GetItemURL(string pkgName, string resName)
        {
            var pkg = GetByName(pkgName);
            return pkg != null && pkg.items.ContainsKey(resName) ? "ui://" + pkgName + "/" + resName : null;
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            var pkg = GetByName(pkgName);
            return pkg == null || !pkg.items.ContainsKey(resName) ? null : pkg.Create(pkg.items[resName], null);
        }

        public static GObject CreateObjectFromURL(string url)
        {
            if (url == null || !url.StartsWith("ui://")) return null;
            string[] parts = url.Substring(5).Split('/');
            return parts.Length == 2 ? CreateObject(parts[0], parts[1]) : null;
        }

        /// <summary>A sound item's clip: a blank placeholder, the same one each time.</summary>
        public static object GetItemAsset(string pkgName, string resName)
        {
            var pkg = GetByName(pkgName);
            if (pkg == null || !pkg.items.TryGetValue(resName, out XElement item) || item.Name.LocalName != "sound") return null;
            if (!pkg.sounds.TryGetValue(resName, out AudioClip clip)) pkg.sounds[resName] = clip = AudioClip.Create(resName, 0, 1, 44100, false);
            return clip;
        }

        static GObject New(string kind)
        {
            switch (kind)
            {
                case "button": return new GButton();
                case "label": return new GLabel();
                case "text": return new GTextField();
                case "input": return new GTextInput();
                case "progress": return new GProgressBar();
                case "slider": return new GSlider();
                case "list": return new GList();
                case "combobox": return new GComboBox();
                case "loader": return new GLoader();
                case "image": return new GImage();
                case "graph": return new GGraph();
                case "group": return new GGroup();
                case "component": return new GComponent();
                default: return null;
            }
        }

        /// <summary>Builds an object from an element; src names an item of this package whose content it takes.</summary>
        GObject Create(XElement e, string childName)
        {
            string src = (string)e.Attribute("src"), itemName = (string)e.Attribute("name");
            GObject obj = New(e.Name.LocalName);
            if (obj == null) return null;
            obj.name = childName ?? itemName;
            obj.resourceURL = childName == null ? "ui://" + name + "/" + itemName : src != null ? "ui://" + name + "/" + src : null;
            if (src != null && items.TryGetValue(src, out XElement srcItem)) Fill(obj, srcItem);
            Fill(obj, e);
            return obj;
        }

        void Fill(GObject obj, XElement e)
        {
            string Attr(string n) { return (string)e.Attribute(n); }
            if (Attr("text") != null) obj.text = Attr("text");
            if (Attr("icon") != null) obj.icon = Attr("icon");
            if (Attr("visible") == "false") obj.visible = false;
            if (Attr("width") != null) obj.width = float.Parse(Attr("width"));
            if (Attr("height") != null) obj.height = float.Parse(Attr("height"));
            if (obj is GProgressBar bar && Attr("value") != null) bar.value = double.Parse(Attr("value"));
            if (obj is GSlider slider && Attr("value") != null) slider.value = double.Parse(Attr("value"));
            if (obj is GComboBox box && Attr("items") != null) { box.items = Attr("items").Split(','); box.selectedIndex = 0; }
            if (obj is GList list && Attr("defaultItem") != null) list.defaultItem = Attr("defaultItem").StartsWith("ui://") ? Attr("defaultItem") : "ui://" + name + "/" + Attr("defaultItem");
            if (obj is GLoader loader && Attr("url") != null) loader.url = Attr("url");
            if (!(obj is GComponent com)) return;
            if (Attr("scroll") == "true") com.scrollPane = new ScrollPane();
            foreach (var c in e.Elements())
            {
                string cname = (string)c.Attribute("name");
                if (c.Name.LocalName == "controller")
                    com.controllers.Add(new Controller { name = cname, pages = ((string)c.Attribute("pages") ?? "").Split(',').ToList() });
                else if (c.Name.LocalName == "transition")
                    com.transitions.Add(new Transition { name = cname, duration = float.Parse((string)c.Attribute("duration") ?? "0.5") });
                else
                {
                    GObject child = Create(c, cname ?? "n" + com.numChildren);
                    if (child != null) com.AddChild(child);
                }
            }
            foreach (var c in e.Elements().Where(c => c.Attribute("group") != null))
            {
                var child = com.GetChild((string)c.Attribute("name"));
                if (child != null) child.group = com.GetChild((string)c.Attribute("group")) as GGroup;
            }
        }
    }

    public class UIContentScaler
    {
        public enum ScreenMatchMode { MatchWidthOrHeight, MatchWidth, MatchHeight }
    }

    /// <summary>The first Show calls OnInit, then every Show calls DoShowAnimation, which calls OnShown.</summary>
    public class Window : GComponent
    {
        GComponent pane;
        GObject close;
        bool inited;

        public GComponent contentPane
        {
            get { return pane; }
            set
            {
                if (pane != null) RemoveChild(pane);
                pane = value;
                if (pane != null) { AddChild(pane); SetSize(pane.width, pane.height); }
            }
        }

        /// <summary>Clicking it hides the window.</summary>
        public GObject closeButton
        {
            get { return close; }
            set
            {
                close?.onClick.Remove(Hide);
                close = value;
                close?.onClick.Add(Hide);
            }
        }

        public bool isShowing { get { return parent != null; } }

        public void Show() { GRoot.inst.ShowWindow(this); }
        public void Hide() { if (isShowing) DoHideAnimation(); }

        public void HideImmediately()
        {
            if (parent == null) return;
            parent.RemoveChild(this);
            OnHide();
        }

        internal void Shown()
        {
            if (!inited) { inited = true; OnInit(); }
            DoShowAnimation();
        }

        protected virtual void OnInit() { }
        protected virtual void OnShown() { }
        protected virtual void OnHide() { }
        protected virtual void DoShowAnimation() { OnShown(); }
        protected virtual void DoHideAnimation() { HideImmediately(); }

        public override void Dispose()
        {
            if (isDisposed) return;
            if (parent != null) parent.RemoveChild(this);
            base.Dispose();
        }
    }

    /// <summary>Sized from the Screen and the content scale; shows windows and the modal wait.</summary>
    public class GRoot : GComponent
    {
        static GRoot instance;
        int designX, designY;
        UIContentScaler.ScreenMatchMode matchMode;
        GObject modalWaitPane;
        internal GObject dragging, focus;
        /// <summary>What the pointer is over; nothing moves it but the host or a test.</summary>
        public GObject touchTarget;

        public static GRoot inst { get { return instance ?? (instance = new GRoot { name = "GRoot" }); } }
        public override float width { get { return Screen.width / scaleFactor; } set { } }
        public override float height { get { return Screen.height / scaleFactor; } set { } }
        public bool modalWaiting { get { return modalWaitPane != null && modalWaitPane.parent == this; } }

        /// <summary>Follows the current screen with the design resolution and match mode given.</summary>
        float scaleFactor
        {
            get
            {
                if (designX == 0) return 1;
                float sx = (float)Screen.width / designX, sy = (float)Screen.height / designY;
                return matchMode == UIContentScaler.ScreenMatchMode.MatchWidth ? sx : matchMode == UIContentScaler.ScreenMatchMode.MatchHeight ? sy : Math.Min(sx, sy);
            }
        }

        public void SetContentScaleFactor(int designResolutionX, int designResolutionY, UIContentScaler.ScreenMatchMode screenMatchMode)
        {
            designX = designResolutionX;
            designY = designResolutionY;
            matchMode = screenMatchMode;
        }

        public void ShowWindow(Window win)
        {
            AddChild(win);
            if (modalWaiting) SetChildIndex(modalWaitPane, numChildren - 1);
            win.Shown();
        }

        /// <summary>Built from UIConfig.globalModalWaiting; nothing shows while that is unset.</summary>
        public void ShowModalWait()
        {
            if (UIConfig.globalModalWaiting == null) return;
            // The pane is not sized to the root in this stub, unlike FairyGUI, which sizes it to
            // cover the root before adding it.
            if (modalWaitPane == null) modalWaitPane = UIPackage.CreateObjectFromURL(UIConfig.globalModalWaiting);
            if (modalWaitPane != null) AddChild(modalWaitPane);
        }

        public void CloseModalWait()
        {
            if (modalWaiting) RemoveChild(modalWaitPane);
        }

        public Vector2 GlobalToLocal(Vector2 pt) { return new Vector2((pt.x - x) / scaleX, (pt.y - y) / scaleY); }
    }
}
