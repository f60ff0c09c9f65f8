// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform, RectTransform, Time, and the stand-in-only StandIn.Frame.
// It is a stand-in: there is no engine, no scene and no renderer; objects live in a plain registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public enum PrimitiveType { Cube, Quad }

    public class Object
    {
        // every live object, in creation order
        internal static readonly List<Object> Live = new List<Object>();
        internal bool destroyed;
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// This destroys the object at once, along with its children and components. Unity only
        /// marks the object and destroys it after the current frame's updates, so until then it
        /// still compares unequal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            Live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Live) if (o is T t && Findable(o)) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var o in Live) if (o is T t && Findable(o)) r.Add(t);
            return r.ToArray();
        }

        private static bool Findable(Object o) =>
            o is Component c ? c.gameObject != null && c.gameObject.activeInHierarchy
            : o is GameObject g ? g.activeInHierarchy : true;

        internal static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            foreach (var t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag is set. Unity also calls OnEnable or OnDisable on the object's behaviours,
        /// and Awake on first activation; none of these happen here.
        /// </summary>
        public void SetActive(bool value) { _active = value; }

        private void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if ((componentType == typeof(Canvas) || typeof(Graphic).IsAssignableFrom(componentType)) && !(transform is RectTransform))
                SwapToRect();
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            // Awake runs at once here, even on an inactive GameObject, and OnEnable is never
            // called. Unity defers Awake until the object is active and calls OnEnable after it.
            // An exception from Awake reaches the caller here, where Unity logs it instead.
            if (c is MonoBehaviour)
            {
                var awake = StandIn.Find(componentType, "Awake");
                if (awake != null)
                {
                    try { awake.Invoke(c, null); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            }
            return c;
        }

        // a UI component needs a RectTransform: it takes the Transform's place in the hierarchy
        private void SwapToRect()
        {
            var old = transform;
            var rt = new RectTransform { go = this };
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch.parentT = rt;
            old.children.Clear();
            old.parentT = null;
            components[0] = rt;
            old.destroyed = true;
            Live.Remove(old);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var r = new List<T>();
            Collect(transform, r);
            return r.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> r)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x) r.Add(x);
            foreach (var ch in t.children) Collect(ch, r);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var size = type == PrimitiveType.Cube ? new Vector3(1, 1, 1) : new Vector3(1, 1, 0);
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            mesh.SetSubMesh(0, new Rendering.SubMeshDescriptor { bounds = mesh.bounds });
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        internal override void DestroyNow()
        {
            destroyed = true;
            var t = transform;
            foreach (var ch in t.children.ToArray()) Destroy(ch.gameObject);
            if (t.parentT != null) t.parentT.children.Remove(t);
            t.parentT = null;
            foreach (var c in components.ToArray()) c.DestroyNow();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();

        internal override void DestroyNow()
        {
            if (go != null && !go.destroyed && go.components.IndexOf(this) > 0) go.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is called on the new instance here, unlike Unity, which calls both
        /// when it creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (!worldPositionStays) return;
            rotation = wr;
            position = wp;
            if (parent == null) localScale = ws;
            else
            {
                var ps = parent.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>
        /// A root always gives 0 here, and SetSiblingIndex leaves a root where it is. In Unity a
        /// root's index counts its place among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            var l = parentT.children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, position);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = parentT == null ? position : parentT.InverseTransformPoint(position);
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            var s = localScale;
            return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Mul(sizeDelta, pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Mul(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Mul(d, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = gameObject.GetComponent<Canvas>();
                if (canvas != null && canvas.IsRoot) size = canvas.ScreenSize;
                else
                {
                    var ps = parentT is RectTransform prt ? prt.rect.size : Vector2.zero;
                    size = Vector2.Mul(ps, anchorMax - anchorMin) + sizeDelta;
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>Stand-in only: runs one frame of the engine.</summary>
    public static class StandIn
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Methods[(type, name)] = m;
        }

        /// <summary>
        /// Only Update and LateUpdate are called here. Unity also calls Start before a behaviour's
        /// first Update, along with FixedUpdate and its other frame messages.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.time += seconds;
            Time.realtimeSinceStartup += seconds;
            Time.deltaTime = seconds;
            var behaviours = new List<MonoBehaviour>();
            foreach (var o in Object.Live) if (o is MonoBehaviour mb) behaviours.Add(mb);
            foreach (var step in new[] { "Update", "LateUpdate" })
                foreach (var mb in behaviours)
                {
                    if (!mb || !mb.isActiveAndEnabled) continue;
                    var m = Find(mb.GetType(), step);
                    if (m == null) continue;
                    try { m.Invoke(mb, null); }
                    catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
                }
            var graphics = new List<Graphic>();
            foreach (var o in Object.Live) if (o is Graphic g) graphics.Add(g);
            foreach (var g in graphics)
                if (g && g.isActiveAndEnabled && g.verticesDirty) g.Rebuild();
        }
    }
}
