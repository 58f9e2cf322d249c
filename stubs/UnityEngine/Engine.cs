// Stand-in for the Unity player loop: what the engine does between the scripts' calls. The host
// (example/) registers scene builders and resources and drives frames through this class.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly FrameContext context = new FrameContext();
        static int loading;
        static string pendingScene;

        /// <summary>Scene builders by name; LoadScene runs the one registered under the name.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; private set; }
        public const float FrameTime = 0.02f;

        internal static bool Loading => loading > 0;
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.inScene && !g.destroyed).ToList();
        internal static void Register(GameObject g)
        {
            objects.Add(g);
            g.inScene = !building;
        }
        static bool building;

        internal static void SetInScene(GameObject g, bool inScene)
        {
            g.inScene = inScene;
            foreach (var c in g.transform.children) SetInScene(c.gameObject, inScene);
            if (inScene && !Loading && g.activeInHierarchy) AwakeTree(g);
        }

        /// <summary>Builds an asset (a prefab or a resource): objects made by build stay outside the scene.</summary>
        public static T Asset<T>(Func<T> build) where T : Object
        {
            bool wasBuilding = building;
            loading++; building = true;
            try { return build(); }
            finally { loading--; building = wasBuilding; }
        }

        internal static void Awake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || b.destroyed) return;
            b.awoken = true;
            Message(b, "Awake");
        }
        internal static void AwakeTree(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToList()) Awake(c);
            foreach (var child in g.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Method(Type t, string name)
        {
            if (!methods.TryGetValue((t, name), out var m))
            {
                for (var x = t; x != null && m == null; x = x.BaseType)
                    m = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(t, name)] = m;
            }
            return m;
        }
        /// <summary>Calls a message by name, as Unity does; an exception is logged and the frame goes on.</summary>
        public static void Message(Component c, string name)
        {
            var m = Method(c.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, null);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }
        internal static void Invoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.timeAsDouble + delay));

        internal static void Destroy(Object obj, bool now)
        {
            if (!now) { if (!toDestroy.Contains(obj)) toDestroy.Add(obj); return; }
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) Destroy(child.gameObject, true);
                if (g.destroyed) return;
                // Only OnDestroy is sent, and only to behaviours that were awoken. Unity first
                // sends OnDisable to enabled behaviours and then sends OnDestroy.
                foreach (var b in g.components.OfType<Behaviour>().Where(b => b.awoken).ToList()) Message(b, "OnDestroy");
                g.transform.parentRef?.children.Remove(g.transform);
                g.transform.parentRef = null;
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.awoken) Message(b, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            loading++;
            GameObject copy;
            try { copy = CopyTree(source, map); }
            finally { loading--; }
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            SetInScene(copy, false);
            copy.transform.SetParent(parent, false);
            if (parent == null || parent.gameObject.inScene) SetInScene(copy, true);
            return map[original];
        }
        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { tag = source.tag };
            g.SetActive(source.activeSelf);
            g.components[0] = source.transform.CopyValues(g);
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (var c in source.components.Skip(1))
            {
                var clone = (Component)FormatterServices.GetUninitializedObject(c.GetType());
                clone.gameObjectRef = g;
                clone.NewId();
                g.components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentRef = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }
        /// <summary>
        /// Every instance field is copied, including private and non-serialized ones. Any reference
        /// that is not a scene object, a UnityEvent, or an array or generic list of objects is
        /// shared with the original. Unity instead copies only serialized fields, deep-copying
        /// serializable classes.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == nameof(Component.gameObjectRef) || f.Name.StartsWith("<awoken") || f.Name.StartsWith("<started") || f.Name == "awoken" || f.Name == "started") continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // A copied UnityEvent starts as a new, empty event of the same type. Unity copies
                // the event's persistent listeners into the clone.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                default: return v;
            }
        }

        // ---- frames -------------------------------------------------------------------------

        /// <summary>Runs one frame: posted callbacks, Start, OnMouseDown, Update, coroutines, Invoke, then
        /// end-of-frame destruction, scene load and quit.</summary>
        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance();
            context.Pump();
            var behaviours = SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(Live))
                if (!b.started) { b.started = true; Message(b, "Start"); }
            if (Input.GetMouseButtonDown(0) && Camera.main is Camera cam && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit))
                foreach (var b in hit.transform.GetComponents<MonoBehaviour>().Where(Live)) Message(b, "OnMouseDown");
            foreach (var b in behaviours.Where(b => b.started && Live(b))) Message(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.lastFrame < Time.frameCount && c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var inv in invokes.Where(i => i.due <= Time.timeAsDouble + 1e-6).ToList())
            {
                invokes.Remove(inv);
                if (!inv.target) continue;
                try { Method(inv.target.GetType(), inv.method)?.Invoke(inv.target, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            EndOfFrame();
        }
        static bool Live(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy && b.gameObject.inScene;

        static void EndOfFrame()
        {
            foreach (var o in toDestroy.ToList()) if (o) Destroy(o, true);
            toDestroy.Clear();
            // Quitting only sends OnApplicationQuit, and only once. RunFrame never checks
            // QuitRequested, so frames go on running if the host keeps calling them, whereas Unity
            // stops the player.
            if (QuitRequested && !quitDone)
            {
                quitDone = true;
                foreach (var b in SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) Message(b, "OnApplicationQuit");
            }
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
            Input.EndFrame();
        }
        static bool quitDone;

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));

        internal static void RequestScene(string name) => pendingScene = name;
        internal static void RequestQuit() => QuitRequested = true;

        /// <summary>Destroys the scene's objects and builds the named scene at once.</summary>
        public static void LoadScene(string name)
        {
            if (!Scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (var g in SceneObjects().Where(g => g.transform.parent == null)) Destroy(g, true);
            coroutines.Clear();
            invokes.Clear();
            ActiveScene = name;
            loading++;
            try { build(); }
            finally { loading--; }
            foreach (var g in SceneObjects().Where(g => g.transform.parent == null)) AwakeTree(g);
        }

        /// <summary>Starts over: no scene, no pending work, time and input at zero. Statics of the scripts survive.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToList()) if (g.inScene) Destroy(g, true);
            coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
            pendingScene = null; QuitRequested = false; quitDone = false; ActiveScene = "";
            context.Clear();
            Time.Reset();
            Input.Reset();
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> posts = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => posts.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            internal void Clear() { while (posts.TryDequeue(out _)) { } }
            internal void Pump()
            {
                for (int n = posts.Count; n > 0 && posts.TryDequeue(out var p); n--)
                {
                    try { p.Item1(p.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    /// <summary>Unity's serializer defaults: null strings, lists, arrays and [Serializable] classes get values.</summary>
    internal static class Serializer
    {
        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (depth > 6) return;
            for (var t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || f.GetValue(obj) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(obj, "");
                    else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsSerializable && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var v = Activator.CreateInstance(ft);
                        ApplyDefaults(v, depth + 1);
                        f.SetValue(obj, v);
                    }
                }
        }
    }
}
