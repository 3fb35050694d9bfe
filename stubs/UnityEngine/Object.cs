// Stand-in for the Unity engine (UnityEngine): objects, the GameObject and Transform tree and
// components. Written from the project's calls; it does what they need and nothing more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;
        public virtual string name { get { return objName; } set { objName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>A copy of an asset; GameObjects and components copy their whole tree into the scene.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original == null) throw new ArgumentException("Instantiate was given no object");
            if (original is GameObject go) return go.Clone(null) as T;
            if (original is Component c)
            {
                GameObject copy = c.gameObject.Clone(null);
                return copy.components[c.gameObject.components.IndexOf(c)] as T;
            }
            // Other objects get a shallow MemberwiseClone, so arrays and other reference fields
            // stay shared with the original, unlike Unity, which copies serialized fields.
            var clone = (T)original.MemberwiseClone();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Destroys at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            // The delay t is ignored and the object joins the end-of-frame queue at once, unlike
            // Unity, which waits t seconds.
            if (obj != null) EngineLoop.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of a child object is kept here, unlike Unity, which only accepts root
            // objects and logs a warning for the others.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        internal virtual void DestroyNow() { destroyed = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        /// <summary>An asset (such as a prefab) is not in the scene; its copies are.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (inScene) sceneObjects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
            // Only activation reaches behaviours; deactivation notifies none of them, unlike
            // Unity, which calls OnDisable.
            if (value) foreach (var b in GetComponentsInChildren<MonoBehaviour>()) b.WakeUp();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.behaviours.Add(mb);
                if (activeInHierarchy) mb.WakeUp();
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        /// <summary>
        /// Components on inactive children are included, unlike Unity's default for this method,
        /// which skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return list.ToArray();
        }

        /// <summary>Finds an active object by name, or by a path such as "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string first = name.TrimStart('/').Split('/')[0];
                foreach (var root in sceneObjects.Where(g => g.transform.parent == null && g.name == first && !g.destroyed))
                {
                    Transform t = root.transform.Find(name.TrimStart('/').Substring(first.Length).TrimStart('/'));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllInScene().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined just matches nothing and gives null, unlike Unity, which
            // throws.
            return AllInScene().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        internal static IEnumerable<GameObject> AllInScene()
        {
            foreach (var root in sceneObjects.ToArray())
                if (!root.destroyed && root.transform.parent == null)
                    foreach (var g in root.GetComponentsInChildren<Transform>()) yield return g.gameObject;
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name, parent == null) { active = active, tag = tag };
            Transform t = transform, ct = copy.transform;
            ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
            if (parent != null) ct.SetParentRaw(parent);
            var added = new List<MonoBehaviour>();
            foreach (var c in components.Skip(1))
            {
                var cc = c.CloneFor(copy);
                copy.components.Add(cc);
                if (cc is MonoBehaviour mb) { EngineLoop.behaviours.Add(mb); added.Add(mb); }
            }
            foreach (Transform child in t.children.ToArray()) child.gameObject.Clone(ct);
            if (parent == null) foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>()) if (copy.activeInHierarchy) mb.WakeUp();
            return copy;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            transform.SetParentRaw(null);
            sceneObjects.Remove(this);
            foreach (var c in components.ToArray()) c.DestroyNow();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        internal virtual Component CloneFor(GameObject owner)
        {
            // Components are copied shallowly, so reference fields stay shared with the source,
            // unlike Unity, which copies serialized fields.
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) mb.Destroyed();
            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public Transform root { get { return parentT == null ? this : parentT.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition); }
            set { localPosition = parentT == null ? value : Vector3.Unscale(Quaternion.Inverse(parentT.rotation) * (value - parentT.position), parentT.lossyScale); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }

        /// <summary>By default the world position, rotation and scale stay as they were.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentRaw(newParent);
            if (!worldPositionStays) return;
            rotation = rot;
            position = pos;
            localScale = parentT == null ? scale : Vector3.Unscale(scale, parentT.lossyScale);
        }

        internal void SetParentRaw(Transform newParent)
        {
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            if (newParent != null) GameObject.sceneObjects.Remove(gameObject);
            else if (!gameObject.destroyed && !GameObject.sceneObjects.Contains(gameObject)) GameObject.sceneObjects.Add(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part == "") continue;
                t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        internal override Component CloneFor(GameObject owner) { throw new InvalidOperationException(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so setting it calls no OnEnable or OnDisable, unlike Unity's
        /// property.
        /// </summary>
        public bool enabled = true;
    }
}
