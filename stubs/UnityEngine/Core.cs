// Stand-in for Unity's core (UnityEngine): Object, GameObject, Component, Transform, RectTransform, behaviours, Resources, Application, Screen, SleepTimeout, Input, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        string nm;
        internal bool destroyed;
        public virtual string name { get => nm; set => nm = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool x = a is null || a.destroyed, y = b is null || b.destroyed;
            return x || y ? x && y : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static Object Instantiate(Object original) => Clone(original, null);
        /// <summary>
        /// The rotation argument is ignored here; Unity gives the copy that rotation.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position);

        static Object Clone(Object o, Vector3? at)
        {
            var src = o as GameObject ?? ((Component)o).go;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(src, null, map);
            copy.tr.lp = at ?? src.tr.position;
            foreach (var p in map)
                if (p.Value is Component c && !(c is Transform))
                {
                    if (c.GetType().Assembly != typeof(Object).Assembly)
                        foreach (var f in PlayerLoop.Fields(c.GetType()))
                            if (f.GetValue(c) is Object v && map.TryGetValue(v, out var n)) f.SetValue(c, n);
                    PlayerLoop.Add(c);
                }
            PlayerLoop.Wake(copy.tr);
            return map[o];
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, parent) { active = s.active, layer = s.layer };
            g.tr.lp = s.tr.lp; g.tr.ls = s.tr.ls; g.tr.eu = s.tr.eu; g.tr.sizeDelta = s.tr.sizeDelta;
            map[s] = g; map[s.tr] = g.tr;
            foreach (var c in s.comps)
                if (!(c is Transform) && !c.destroyed) { var n = c.Copy(); n.go = g; g.comps.Add(n); map[c] = n; }
            foreach (var k in s.tr.kids) CloneTree(k.go, g.tr, map);
            return g;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is not null) PlayerLoop.destroys.Add((obj, PlayerLoop.time + t));
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal readonly RectTransform tr;
        internal bool active = true, asset;
        public int layer;

        public GameObject(string name) : this(name, null) { }
        internal GameObject(string n, Transform p)
        {
            name = n;
            // Every object gets a RectTransform here, where Unity gives a plain object a
            // Transform.
            tr = new RectTransform { go = this };
            comps.Add(tr);
            if (p is null) PlayerLoop.roots.Add(tr); else { tr.par = p; p.kids.Add(tr); }
        }

        public Transform transform => tr;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.par is null || tr.par.go.activeInHierarchy);
        public void SetActive(bool value) { active = value; if (value) PlayerLoop.Wake(tr); }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { go = this };
            comps.Add(c);
            PlayerLoop.Add(c);
            if (c is MonoBehaviour b && !asset && activeInHierarchy) PlayerLoop.Awake(b);
            return c;
        }
        public T GetComponent<T>() where T : Component
        {
            foreach (var c in comps) if (c is T t) return t;
            return null;
        }
        internal Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);
        public T[] GetComponents<T>() where T : Component
        {
            var l = new List<T>();
            foreach (var c in comps) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            int s = name.IndexOf('/');
            foreach (var r in PlayerLoop.roots)
            {
                var t = s < 0 ? (r.name == name ? r : null) : r.name == name.Substring(0, s) ? r.Find(name.Substring(s + 1)) : null;
                if (t is not null && t.go.activeInHierarchy) return t.go;
            }
            if (s < 0)
                foreach (var r in PlayerLoop.roots) { var t = Search(r, name); if (t is not null) return t.go; }
            return null;
        }
        static Transform Search(Transform t, string n)
        {
            if (!t.go.active) return null;
            if (t.name == n) return t;
            foreach (var k in t.kids) { var f = Search(k, n); if (f is not null) return f; }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();
        public Renderer renderer => go.GetComponent<Renderer>();
        public Rigidbody2D rigidbody2D => go.GetComponent<Rigidbody2D>();
        public Camera camera => go.GetComponent<Camera>();

        // Unity copies serialized (public) fields into a freshly constructed script; stand-in types copy everything.
        internal Component Copy()
        {
            Component c;
            var t = GetType();
            if (t.Assembly == typeof(Component).Assembly) { c = (Component)MemberwiseClone(); c.Cloned(); }
            else
            {
                c = (Component)Activator.CreateInstance(t);
                foreach (var f in PlayerLoop.Fields(t)) f.SetValue(c, f.GetValue(this));
            }
            if (c is MonoBehaviour b) b.awoken = b.started = false;
            return c;
        }
        internal virtual void Cloned() { }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one, eu;

        public Transform parent { get => par; set => SetParent(value); }
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var w = position;
            var l = par is null ? PlayerLoop.roots : par.kids;
            int i = l.LastIndexOf(this);
            if (i >= 0) l.RemoveAt(i);
            par = parent;
            if (parent is null) { if (!go.asset) PlayerLoop.roots.Add(this); }
            else { parent.kids.Add(this); if (parent.go.asset) MarkAsset(); }
            if (worldPositionStays) position = w;
            PlayerLoop.Wake(this);
        }
        internal void MarkAsset() { go.asset = true; foreach (var k in kids) k.MarkAsset(); }

        public Vector3 position
        {
            // World position is only the sum of local positions up the chain; Unity also applies
            // each parent's rotation and scale.
            get => par is null ? lp : par.position + lp;
            set => lp = par is null ? value : value - par.position;
        }
        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 eulerAngles
        {
            get => eu;
            set => eu = new Vector3(Mathf.Repeat(value.x, 360), Mathf.Repeat(value.y, 360), Mathf.Repeat(value.z, 360));
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles = eu + new Vector3(xAngle, yAngle, zAngle);

        public Transform Find(string name)
        {
            var t = this;
            foreach (var s in name.Split('/'))
                if ((t = t.kids.Find(k => k.go.name == s)) is null) break;
            return t;
        }
        public Transform GetChild(int index) => kids[index];
        public int childCount => kids.Count;
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// anchoredPosition is the local position itself here; Unity measures it from the anchors
        /// and pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => lp; set => lp = new Vector3(value.x, value.y, lp.z); }
        public Vector3 anchoredPosition3D { get => lp; set => lp = value; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public static void print(object message) => Console.Error.WriteLine(message);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject g) { g.tr.MarkAsset(); PlayerLoop.roots.Remove(g.tr); }
        }

        public static Object Load(string path)
        {
            if (assets.TryGetValue(path, out var a)) return a;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path)), n = Path.GetFileName(path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, n + ".*"))
                    if (!f.EndsWith(".meta")) return new TextAsset { name = n, text = File.ReadAllText(f) };
            // A missing Audios/ or Materials/ path gives a new blank asset, and any other file
            // found loads as a TextAsset; Unity returns null for an asset it does not have.
            a = path.StartsWith("Audios/") ? new AudioClip() : path.StartsWith("Materials/") ? new Material() : null;
            if (a is null) return null;
            a.name = path;
            return assets[path] = a;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = Load(path);
            if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // LoadAll gives 64 blank sprites for any path and an empty array for other types;
            // Unity returns what the folder holds.
            var a = new T[typeof(T) == typeof(Sprite) ? 64 : 0];
            for (int i = 0; i < a.Length; i++) a[i] = (T)(Object)new Sprite { name = path + "_" + i };
            return a;
        }
    }

    public static class Application
    {
        public static string persistentDataPath = AppContext.BaseDirectory;
        public static void Quit() => PlayerLoop.QuitRequested = true;
    }

    public static class Screen
    {
        public static int width = 480, height = 800, sleepTimeout;
        public static float dpi = 160f;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        public static Vector3 acceleration;
        static HashSet<KeyCode> next = new HashSet<KeyCode>(), now = new HashSet<KeyCode>();
        public static void PressKey(KeyCode key) => next.Add(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key);
        internal static void Begin() => (now, next) = (next, now);
        internal static void End() => now.Clear();
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 s here; Unity's deltaTime is the measured time of the
        /// last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }
}
