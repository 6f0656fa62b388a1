// Stand-in for the Unity engine's player loop, run headless on a virtual clock: scenes built by registered builders,
// the script lifecycle (Awake, OnEnable, Start, Update, OnGUI, OnDestroy, ...), coroutines, Invoke, Instantiate and
// Destroy. The typed-command console that drives it lives in Console.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeTime;
        internal int waitFrame;
        internal bool done;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public static class Headless
    {
        class SceneDef
        {
            public Action build;
            public bool inBundle;
        }

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float rate;
        }

        class DelayedDestroy
        {
            public Object target;
            public float time;
        }

        /// <summary>Settings, each from an environment variable (named in the README).</summary>
        public static int Seed = EnvInt("GAME_SEED", 12345);
        public static string PingHost = Env("GAME_PING_HOST", "127.0.0.1");
        public static string ResourcesPath = Env("GAME_RESOURCES", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
        /// <summary>GAME_REALTIME=1 keeps the virtual clock from running ahead of the real one.</summary>
        public static bool RealTime = Env("GAME_REALTIME", "0") == "1";
        static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public const float FrameTime = 1f / 30f;

        static Dictionary<string, SceneDef> scenes = new Dictionary<string, SceneDef>();
        static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static List<DelayedDestroy> destroys = new List<DelayedDestroy>();
        static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static int nextOrder;
        static bool building;
        static string pendingScene;
        static AsyncOperation pendingOperation;

        /// <summary>Name of the scene now loaded.</summary>
        public static string ActiveScene { get; private set; }
        internal static int frameCount;
        internal static float time;
        internal static float realtime;
        internal static float levelLoadTime;

        /// <summary>Console output of the running game (Debug.Log and the console's own lines).</summary>
        public static System.IO.TextWriter Out = System.Console.Out;

        public static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        static int EnvInt(string name, int fallback)
        {
            int v;
            return int.TryParse(Environment.GetEnvironmentVariable(name), out v) ? v : fallback;
        }

        public static void RegisterScene(string name, Action build, bool inBundle = false)
        {
            scenes[name] = new SceneDef { build = build, inBundle = inBundle };
        }

        internal static bool HasScene(string name, bool includeBundle)
        {
            SceneDef def;
            return name != null && scenes.TryGetValue(name, out def) && (includeBundle || !def.inBundle);
        }

        internal static void Register(GameObject go)
        {
            go.order = nextOrder++;
            objects.Add(go);
        }

        internal static List<GameObject> Live()
        {
            return objects.Where(o => !o.destroyed && !o.isAsset).ToList();
        }

        /// <summary>
        /// Marks an object tree as an asset (a prefab): it stays out of the scene and only its copies live.
        /// </summary>
        public static void MakePrefab(GameObject go)
        {
            go.isAsset = true;
            go.persistent = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
        }

        internal static bool NameMatches(GameObject go, string path)
        {
            string[] parts = path.Split('/');
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return true;
        }

        // ---- lifecycle ----

        static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            string key = type.FullName + ":" + name + ":" + args.Length;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        /// <summary>
        /// Calls a script method by name (private ones too), as Unity sends its messages; an exception is logged and the
        /// loop goes on.
        /// </summary>
        internal static object Call(MonoBehaviour mb, string method, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), method, args.Select(a => a.GetType()).ToArray());
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException, mb);
                return null;
            }
        }

        internal static bool Has(MonoBehaviour mb, string method, params Type[] args)
        {
            return FindMethod(mb.GetType(), method, args) != null;
        }

        internal static void LogException(Exception e, Object context)
        {
            Out.WriteLine("EXCEPTION in " + (context != null ? context.GetType().Name + " (" + context.name + ")" : "?") + ": " + e.GetType().Name + ": " + e.Message);
            string[] lines = (e.StackTrace ?? string.Empty).Split('\n');
            foreach (string line in lines.Where(l => !l.Contains("System.Reflection") && !l.Contains("(wrapper")).Take(3)) Out.WriteLine("   " + line.Trim());
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable");
        }

        static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
            {
                foreach (GameObject g in Subtree(child.gameObject, activeOnly)) yield return g;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !building && !go.isAsset && go.activeInHierarchy) Awaken(mb);
            return c;
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool was = go.activeInHierarchy;
            go.active = value;
            if (was == go.activeInHierarchy || go.isAsset || building) return;
            foreach (GameObject g in Subtree(go, true).ToList())
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (value)
                    {
                        Awaken(mb);
                    }
                    else
                    {
                        if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                        StopCoroutines(mb, c => true);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || building || !b.gameObject.activeInHierarchy) return;
            Call(mb, b.enabled ? "OnEnable" : "OnDisable");
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                Component from = pair.Key as Component;
                if (from != null) CopyFields(from, (Component)pair.Value, map);
            }
            copy.transform.SetParent(parent, false);
            if (!building && copy.activeInHierarchy)
            {
                foreach (GameObject g in Subtree(copy, true).ToList())
                {
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList()) Awaken(mb);
                }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Copies what Unity would serialize: for scripts the public and [SerializeField] fields, for the engine's own
        /// components all their state. References into the copied tree are re-pointed at the copies; events start empty.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            // Each UnityEvent comes out of Instantiate as a new, empty event, so listeners set up
            // on the prefab are lost, unlike Unity, which copies an event's persistent
            // (serialized) listeners to the clone.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other reference value, such as an instance of one of the game's own
            // [Serializable] classes, is shared between the original and the copy here, while
            // Unity gives the clone its own copy of such an object.
            return value;
        }

        // ---- Destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            // A zero-delay destroy made during Update is carried out at the end of Step, so the
            // object still gets OnGUI and end-of-frame coroutine steps in that frame; Unity
            // destroys it after the Update loop and before rendering.
            destroys.Add(new DelayedDestroy { target = obj, time = time + delay });
        }

        static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray().Reverse()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp != null && !(comp is Transform))
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, r => true);
                invokes.RemoveAll(i => i.target == mb);
                // Only OnDestroy is sent here; Unity sends OnDisable first to a script that is
                // enabled on an active object that is being destroyed.
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- scenes ----

        internal static void RequestScene(string name, AsyncOperation operation)
        {
            if (!HasScene(name, true))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = name;
            pendingOperation = operation;
        }

        /// <summary>
        /// Unloads every object not kept with DontDestroyOnLoad, builds the named scene and awakens its objects.
        /// </summary>
        public static void LoadSceneNow(string name)
        {
            pendingScene = null;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.persistent).Reverse().ToList()) DestroyNow(go);
            ActiveScene = name;
            levelLoadTime = time;
            int first = nextOrder;
            building = true;
            try
            {
                scenes[name].build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.Where(o => o.order >= first).ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) Awaken(mb);
            }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e, c.owner);
                    more = false;
                    c.stack.Clear();
                }
                if (c.done) return;
                if (!more)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        coroutines.Remove(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = y;
                c.waitFrame = frameCount;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) c.resumeTime = time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            object y = c.waitFor;
            if (y is WaitForEndOfFrame) return false;
            if (y is WaitForSeconds) return time >= c.resumeTime - 1e-4f;
            Coroutine other = y as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = y as AsyncOperation;
            if (op != null) return op.isDone;
            WWW www = y as WWW;
            if (www != null) return www.isDone;
            // Any other yielded value, WaitForFixedUpdate included, resumes on the next frame;
            // Unity resumes WaitForFixedUpdate after the next physics step instead.
            return c.waitFrame < frameCount;
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float rate)
        {
            invokes.Add(new InvokeEntry { target = mb, method = method, time = time + delay, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.target == mb && (method == null || i.method == method));
        }

        // ---- the frame ----

        static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.enabled && mb.awoken) list.Add(mb);
                }
            }
            return list;
        }

        internal static void Broadcast(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                if (!mb.destroyed) Call(mb, method, args);
            }
        }

        /// <summary>
        /// Runs one frame of the virtual clock.
        /// </summary>
        public static void Step()
        {
            // The frame sends no FixedUpdate or LateUpdate, unlike Unity's player loop, which
            // calls both.
            frameCount++;
            time += FrameTime;
            realtime += FrameTime;
            Commands.ApplyInput();

            foreach (MonoBehaviour mb in ActiveBehaviours().Where(b => !b.started).ToList())
            {
                if (mb.destroyed || mb.started) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (MonoBehaviour mb in ActiveBehaviours().Where(b => b.started).ToList())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, "Update");
            }
            foreach (GameObject go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Animator a in go.components.OfType<Animator>().ToList()) a.Tick(FrameTime);
            }

            foreach (InvokeEntry i in invokes.Where(i => i.time <= time + 1e-4f).OrderBy(i => i.time).ToList())
            {
                if (!invokes.Contains(i)) continue;
                if (i.rate > 0f) i.time += i.rate; else invokes.Remove(i);
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                Call(i.target, i.method);
            }

            foreach (Coroutine c in coroutines.Where(Ready).ToList())
            {
                if (!c.done) Advance(c);
            }

            GUI.BeginFrame();
            foreach (MonoBehaviour mb in ActiveBehaviours())
            {
                // OnGUI runs once a frame here; Unity calls it several times a frame, at least
                // once for layout and once for repaint, and once more for each input event.
                if (!mb.destroyed && mb.started && Has(mb, "OnGUI")) Call(mb, "OnGUI");
            }
            GUI.EndFrame();

            foreach (Coroutine c in coroutines.Where(c => c.waitFor is WaitForEndOfFrame).ToList())
            {
                if (!c.done) Advance(c);
            }

            foreach (DelayedDestroy d in destroys.Where(d => d.time <= time + 1e-4f).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }

            if (pendingOperation != null && !pendingOperation.isDone)
            {
                // Progress rises by a fixed 0.15 a frame whatever the scene, so the load completes
                // after about six frames; in Unity, progress follows the actual loading work.
                pendingOperation.progress = Mathf.Min(pendingOperation.progress + 0.15f, 0.9f);
                if (pendingOperation.progress >= 0.9f)
                {
                    AsyncOperation op = pendingOperation;
                    pendingOperation = null;
                    LoadSceneNow(pendingScene);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            else if (pendingScene != null)
            {
                LoadSceneNow(pendingScene);
            }

            WWW.Pace();
            if (RealTime && clock.Elapsed.TotalSeconds < realtime) Thread.Sleep(TimeSpan.FromSeconds(realtime - clock.Elapsed.TotalSeconds));
        }

        /// <summary>
        /// Runs frames for the given seconds of virtual time.
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>
        /// Runs frames until the condition holds or the virtual time runs out; true when it holds.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0f; t < maxSeconds; t += FrameTime)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>
        /// Lets real time pass while the game is out of focus: no frames run, as on a paused device.
        /// </summary>
        internal static void Sleep(float seconds)
        {
            realtime += seconds;
        }

        /// <summary>
        /// Drops every object, coroutine and pending call, for a fresh start in the same process (tests).
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pendingScene = null;
            pendingOperation = null;
            ActiveScene = null;
        }
    }
}
