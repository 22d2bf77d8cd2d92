// Stand-in for the Unity engine (stubs/UnityEngine): the frame driver that a host or a test calls
// (not a Unity API): Frame(), RunFrames(n), RunUntil(condition, maxFrames), Reset(), scene
// builders, prefabs. It sends the messages Unity sends (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy), runs coroutines and destroys objects at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        static List<GameObject> live = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>();
        internal static SceneData buildingScene;
        internal static int pendingWebRequests;

        /// <summary>Exceptions thrown by scripts' messages and coroutines; Unity logs and goes on.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Raised by Reset, so that other stand-ins clear their own state.</summary>
        public static event Action onReset;

        public static int frameCount { get { return Time.frameCount; } }

        /// <summary>Web requests sent and not answered yet.</summary>
        public static int PendingWebRequests { get { return pendingWebRequests; } }

        /// <summary>Registers what a scene holds: run when SceneManager loads that name.</summary>
        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        /// <summary>Registers an asset under Resources that is not in src/Resources (the art is
        /// missing): Resources.Load of that path gives what make returns, if of the type asked for.</summary>
        public static void RegisterResource(string path, Func<Object> make) { resources[path] = make; }

        /// <summary>Makes a prefab (an asset, outside every scene) built by the given action.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            var go = new GameObject(name, true);
            build(go);
            return go;
        }

        public static void Reset()
        {
            foreach (GameObject go in live.ToList()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            live.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            sceneBuilders.Clear();
            resources.Clear();
            exceptions.Clear();
            Debug.messages.Clear();
            Time.reset();
            Input.reset();
            UnityEngine.Random.InitState(1);
            SceneManager.reset();
            Networking.WebPoll.reset();
            PlayerPrefs.reset();
            if (onReset != null) onReset();
        }

        /// <summary>Runs one frame: queued scene operations, Start, Update, coroutines, LateUpdate,
        /// end-of-frame coroutines, then the destroys asked for.</summary>
        public static void Frame()
        {
            if (pendingWebRequests > 0) System.Threading.Thread.Sleep(17);
            Time.advance();
            SceneManager.processQueue();
            Networking.WebPoll.poll();
            // FixedUpdate is never sent, unlike Unity, which calls it on its fixed timestep.
            foreach (MonoBehaviour mb in behaviours()) if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; send(mb, "Start", null, false); }
            foreach (MonoBehaviour mb in behaviours()) if (mb.started && mb.isActiveAndEnabled) send(mb, "Update", null, false);
            runCoroutines(false);
            foreach (MonoBehaviour mb in behaviours()) if (mb.started && mb.isActiveAndEnabled) send(mb, "LateUpdate", null, false);
            runCoroutines(true);
            processDestroys();
            Input.endFrame();
            PlayerPrefs.flush();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds * 60) + 1); }

        // ---- registry ----

        internal static void register(GameObject go) { live.Add(go); }
        internal static IEnumerable<GameObject> liveObjects() { return live.Where(g => !g.destroyed).ToList(); }

        internal static SceneData sceneForNewObjects() { return buildingScene ?? SceneManager.activeScene; }

        static List<MonoBehaviour> behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in live.ToList())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToList())
                        if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            return list;
        }

        internal static IEnumerable<GameObject> hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToList())
                foreach (GameObject g in hierarchy(c.gameObject)) yield return g;
        }

        internal static List<GameObject> activeList(GameObject root) { return hierarchy(root).Where(g => g.activeInHierarchy).ToList(); }

        internal static void applyActivation(GameObject root, List<GameObject> before)
        {
            foreach (GameObject g in hierarchy(root).ToList())
            {
                bool was = before.Contains(g), now = g.activeInHierarchy;
                if (now && !was) activate(g);
                if (was && !now)
                {
                    foreach (Component c in g.components.ToList())
                        if (c is Behaviour b && b.enabled) send(b, "OnDisable", null, false);
                    foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner.gameObject, g)) co.stopped = true;
                }
            }
        }

        internal static void activate(GameObject g)
        {
            foreach (Component c in g.components.ToList()) if (!c.destroyed && g.activeInHierarchy) awakeAndEnable(c);
        }

        internal static void awakeAndEnable(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null && !mb.awoken) { mb.awoken = true; send(mb, "Awake", null, false); }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) send(b, "OnEnable", null, false);
        }

        internal static void makeAsset(GameObject go)
        {
            foreach (GameObject g in hierarchy(go)) { g.isAsset = true; live.Remove(g); }
        }

        // ---- messages ----

        static MethodInfo find(Type type, string name, int args)
        {
            string key = type.FullName + "." + name + "/" + args;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) break;
            }
            methods[key] = m;
            return m;
        }

        /// <summary>Calls a message on the behaviour if it declares one; an exception is logged, as
        /// Unity does. Returns whether a method was found.</summary>
        internal static bool send(Behaviour b, string name, object arg, bool withArg)
        {
            MethodInfo m = find(b.GetType(), name, withArg && arg != null ? 1 : 0);
            if (m == null && withArg) m = find(b.GetType(), name, arg == null ? 1 : 0);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object result = m.Invoke(b, args);
                if (result is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { logException(ex.InnerException); }
            return true;
        }

        internal static void logException(Exception e)
        {
            exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return new Coroutine(owner, routine) { stopped = true };
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            step(co, false);
            return co;
        }

        internal static void stopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner) && (routine == null || co.stack.Contains(routine))) co.stopped = true;
        }

        static void runCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.stopped || co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.stopped = true; continue; }
                if (co.waitEndOfFrame != endOfFrame) continue;
                // One that started or stepped during this frame's Update resumes next frame.
                if (!endOfFrame && co.lastStepFrame == Time.frameCount) continue;
                step(co, true);
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static bool waiting(Coroutine co)
        {
            object w = co.current;
            if (w == null) return false;
            if (w is WaitForSeconds ws) return Time.time < ws.until;
            if (w is Coroutine inner) return !inner.done && !inner.stopped;
            if (w is AsyncOperation op) return !op.isDone;
            if (w is CustomYieldInstruction cy) return cy.keepWaiting;
            return false;
        }

        static void step(Coroutine co, bool resumed)
        {
            if (resumed && waiting(co)) return;
            co.current = null;
            co.waitEndOfFrame = false;
            co.lastStepFrame = Time.frameCount;
            while (!co.stopped && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { logException(e); co.stopped = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
                if (y is WaitForEndOfFrame) co.waitEndOfFrame = true;
                co.current = y;
                return;
            }
            co.done = true;
        }

        // ---- destroy ----

        internal static void destroy(Object obj, float delay)
        {
            toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void processDestroys()
        {
            var due = toDestroy.Where(p => p.Value <= Time.time).ToList();
            toDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) destroyNow(p.Key);
        }

        internal static void destroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = hierarchy(go).ToList();
                foreach (GameObject g in all)
                {
                    bool active = g.activeInHierarchy;
                    foreach (Component c in g.components.ToList())
                    {
                        if (active && c is Behaviour b && b.enabled) send(b, "OnDisable", null, false);
                        if (c is MonoBehaviour mb && mb.awoken) send(mb, "OnDestroy", null, false);
                    }
                }
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    live.Remove(g);
                }
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { destroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) send(b, "OnDisable", null, false);
                if (c is MonoBehaviour mb && mb.awoken) send(mb, "OnDestroy", null, false);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- instantiate ----

        internal static Object instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (Object)cloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            SceneData scene = parent != null ? parent.root.gameObject.sceneData : sceneForNewObjects();
            GameObject copy = cloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc) copyFields(sc, pair.Value, map);
            foreach (GameObject g in hierarchy(copy)) { if (!g.isAsset) continue; g.isAsset = false; live.Add(g); }
            copy.sceneData = scene;
            if (parent != null) copy.transform.SetParentQuiet(parent, worldPositionStays);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (GameObject g in hierarchy(copy).ToList()) if (g.activeInHierarchy) activate(g);
            return (Object)map[original];
        }

        static GameObject cloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, true);
            copy.activeFlag = source.activeFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = cloneTree(child.gameObject, map);
                cg.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cg.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> serializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public readonly fields pass this test, so Instantiate copies them, unlike
                    // Unity, which never serializes readonly fields.
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null || f.IsInitOnly && !f.IsPublic) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    yield return f;
                }
        }

        /// <summary>As Unity's serializer does for a new component: empty arrays and lists, and
        /// serializable classes, where a serialized field is null.</summary>
        internal static void serializationDefaults(object target)
        {
            foreach (FieldInfo f in serializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string)) continue;
                if (f.FieldType.IsArray) f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsClass && f.FieldType.GetConstructor(Type.EmptyTypes) != null
                    && (f.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(f.FieldType) || f.FieldType.GetCustomAttribute<SerializableAttribute>() != null))
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
            }
        }

        static void copyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in serializedFields(source.GetType()))
                f.SetValue(target, copyValue(f.GetValue(source), map));
        }

        static object copyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) { object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is UnityEngine.Events.UnityEventBase ev) return ev.cloneFor(map);
            if (t.IsArray)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(copyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(copyValue(item, map));
                return copy;
            }
            if (t.GetCustomAttribute<SerializableAttribute>() != null && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(t, true);
                copyFields(v, copy, map);
                return copy;
            }
            // Any other class value, such as a Dictionary or a class without Serializable, goes to
            // the clone as the same instance. Unity does not serialize such fields, so its clone
            // keeps what its own initializers give.
            return v;
        }

        static object cloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            copyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object current;
        internal bool stopped, done, waitEndOfFrame;
        internal int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    /// <summary>Waits unscaled time; starts over when reused after it ended, as Unity's does.</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }
}
