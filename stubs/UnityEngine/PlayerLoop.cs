// Stand-in for Unity's player loop (UnityEngine): frames driven by the host, messages by name, delayed destroys.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static double time;
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour b, Action a)> fixedUpdates = new List<(MonoBehaviour, Action)>(), updates = new List<(MonoBehaviour, Action)>();
        internal static readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<(Object o, double t)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static bool killed;

        public static bool QuitRequested { get; internal set; }

        public static void Frame()
        {
            time += Time.deltaTime;
            Input.Begin();
            for (int i = 0; i < all.Count; i++)
            {
                var b = all[i];
                if (b.started || !b.enabled || !Live(b)) continue;
                if (!b.awoken) Awake(b);
                b.started = true;
                Send(b, "Start", null);
                // Only FixedUpdate and Update are hooked; Unity also calls LateUpdate, OnEnable,
                // OnDisable and OnDestroy, which this stub never sends.
                Hook(b, "FixedUpdate", fixedUpdates);
                Hook(b, "Update", updates);
            }
            // FixedUpdate and the physics step run exactly once per frame with Time.deltaTime,
            // unlike Unity, which runs them zero or more times per frame at a fixed timestep.
            Run(fixedUpdates);
            Rigidbody2D.Step();
            Run(updates);
            foreach (var a in animators.ToArray()) if (a.enabled && Live(a)) a.Tick();
            destroys.RemoveAll(d => d.t <= time + 1e-6 && Kill(d.o));
            if (killed)
            {
                killed = false;
                all.RemoveAll(Dead);
                fixedUpdates.RemoveAll(u => u.b.destroyed);
                updates.RemoveAll(u => u.b.destroyed);
                colliders.RemoveAll(Dead);
                bodies.RemoveAll(Dead);
                animators.RemoveAll(Dead);
                cameras.RemoveAll(Dead);
            }
            Input.End();
        }

        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);
        public static void Quit() => Broadcast("OnApplicationQuit", null);

        static void Broadcast(string message, object arg)
        {
            foreach (var b in all.ToArray()) if (Live(b)) Send(b, message, arg);
        }

        static void Run(List<(MonoBehaviour b, Action a)> list)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                var (b, a) = list[i];
                if (b.enabled && Live(b))
                    try { a(); } catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        static void Hook(MonoBehaviour b, string name, List<(MonoBehaviour, Action)> list)
        {
            var m = Method(b.GetType(), name);
            if (m is not null && m.GetParameters().Length == 0) list.Add((b, (Action)m.CreateDelegate(typeof(Action), b)));
        }

        static bool Dead(Component c) => c.destroyed;

        static bool Kill(Object o)
        {
            killed = true;
            if (o is GameObject g)
            {
                if (g.destroyed) return true;
                var t = g.tr;
                var w = t.position;
                if (t.par is null) roots.Remove(t); else t.par.kids.Remove(t);
                t.par = null;
                t.lp = w;
                Mark(t);
            }
            else if (o is Component c) { if (!(c is Transform)) { c.destroyed = true; c.go.comps.Remove(c); } }
            else o.destroyed = true;
            return true;
        }

        static void Mark(Transform t)
        {
            t.go.destroyed = true;
            foreach (var c in t.go.comps) c.destroyed = true;
            foreach (var k in t.kids) Mark(k);
        }

        internal static bool Live(Component c) => !c.destroyed && !c.go.asset && c.go.activeInHierarchy;

        internal static void Add(Component c)
        {
            if (c.go.asset) return;
            switch (c)
            {
                case MonoBehaviour b: all.Add(b); break;
                case BoxCollider2D x: colliders.Add(x); break;
                case Rigidbody2D r: bodies.Add(r); break;
                case Animator a: animators.Add(a); break;
                case Camera k: cameras.Add(k); break;
            }
        }

        internal static void Wake(Transform t)
        {
            if (!t.go.asset && t.go.activeInHierarchy) WakeTree(t);
        }

        static void WakeTree(Transform t)
        {
            if (!t.go.active) return;
            var cs = t.go.comps;
            for (int i = 0; i < cs.Count; i++)
                if (cs[i] is MonoBehaviour b && !b.awoken && !b.destroyed) Awake(b);
            for (int i = 0; i < t.kids.Count; i++) WakeTree(t.kids[i]);
        }

        internal static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake", null);
        }

        internal static FieldInfo[] Fields(Type t) =>
            fields.TryGetValue(t, out var f) ? f : fields[t] = t.GetFields(BindingFlags.Instance | BindingFlags.Public);

        static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; m is null && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (var c in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == name && c.GetParameters().Length < 2) { m = c; break; }
            return methods[(t, name)] = m;
        }

        internal static void Send(MonoBehaviour b, string name, object arg)
        {
            var m = Method(b.GetType(), name);
            if (m is null) return;
            try { m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        internal static void SendAll(GameObject g, string name, object arg)
        {
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour b) Send(b, name, arg);
        }
    }
}
