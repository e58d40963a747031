// Stand-in for the Unity engine: the player loop. Engine (the host's control API), MonoBehaviour
// messages found by reflection, coroutines, Time, and SceneManager over registered scene builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: scene builders, the frame loop, prefabs, input and settings.
    /// The engine's lists are guarded by one lock (Sync); game code never runs while it is held, so
    /// websocket and worker threads may call into the engine at any time.
    /// </summary>
    public static class Engine
    {
        internal static readonly object Sync = new object();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> doomed = new List<Object>();
        private static readonly List<Component> waking = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static string pendingScene;
        private static LoadSceneMode pendingMode;
        private static bool building;
        private static double lastFrame;
        internal static string activeScene = "";
        internal static volatile int frameCount;

        internal static double Now => clock.Elapsed.TotalSeconds;

        /// <summary>Registers the builder of a scene; it makes the scene's objects with new GameObject/AddComponent.</summary>
        public static void RegisterScene(string name, Action build) => Locked(() => builders[name] = build);

        /// <summary>
        /// Loads the first scene at once (not at the end of a frame): the builder runs, then Awake
        /// and OnEnable; Start and Update follow in the first Frame. Restarts the frame clock.
        /// </summary>
        public static void Start(string firstScene)
        {
            Locked(() => lastFrame = 0, clock.Restart);
            Load(firstScene, LoadSceneMode.Single);
        }

        /// <summary>
        /// Runs one frame: takes the input set for it, Start (the first time) and Update on each
        /// active component, resumes the coroutines that are due, destroys what Destroy marked,
        /// loads a requested scene, then clears the one-frame input (keys, button down/up, touches).
        /// </summary>
        public static void Frame()
        {
            lock (Sync)
            {
                double now = Now;
                frameCount++;
                Time.deltaTime = (float)(now - lastFrame);
                lastFrame = now;
                Input.BeginFrame();
            }
            List<Component> live = LiveComponents();
            SendWhere(live, c => c is MonoBehaviour && Running(c) && !c.started && (c.started = true), "Start");
            SendWhere(live, c => c is MonoBehaviour && Running(c) && c.started, "Update");
            foreach (Coroutine co in Locked(coroutines.ToArray))
            {
                if (co.owner.destroyed || co.owner.owner.destroyed) co.done = true;
                else if (co.Ready(frameCount, Now)) co.Step();
            }
            Locked(() => coroutines.RemoveAll(co => co.done));
            for (Object[] batch = Locked(TakeDoomed); batch.Length > 0; batch = Locked(TakeDoomed))
            {
                Array.ForEach(batch, DestroyNow);
            }
            string scene;
            LoadSceneMode mode;
            lock (Sync)
            {
                scene = pendingScene;
                mode = pendingMode;
                pendingScene = null;
            }
            if (scene != null) Load(scene, mode);
            Locked(Input.EndFrame);
        }

        /// <summary>
        /// Takes go (and its children) out of the running scene, so its components never run; an
        /// Instantiate of it gives a live copy. Returns go.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            ChangeHierarchy(go, go.transform.Detach);
            return go;
        }

        /// <summary>File that keeps PlayerPrefs (JSON); null keeps them in memory. Setting it loads the file (or starts empty).</summary>
        public static string PrefsFile
        {
            get { return PlayerPrefs.File; }
            set { PlayerPrefs.File = value; }
        }

        /// <summary>When false, every new WWW fails at once and internetReachability is NotReachable. Default true.</summary>
        public static bool NetworkOn { get; set; } = true;

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.PressKey(key);

        /// <summary>Mouse button 0 for the next frame: down and up last that frame; held stays until the next SetMouse, and so does the position.</summary>
        public static void SetMouse(Vector3 position, bool down, bool held, bool up) => Input.SetMouse(position, down, held, up);

        /// <summary>Input.touches for the next frame only.</summary>
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);

        /// <summary>Calls OnApplicationFocus(hasFocus) at once on every active component.</summary>
        public static void Focus(bool hasFocus) => SendWhere(LiveComponents(), Running, "OnApplicationFocus", hasFocus);

        /// <summary>Root objects of the running scene, in creation order.</summary>
        public static IEnumerable<GameObject> Roots() => Locked(() => roots.Where(r => !r.destroyed).ToArray());

        /// <summary>
        /// Tests: forgets every object (marked destroyed, without messages), the scene, coroutines,
        /// input, pending destroys and load. Keeps the builders, PlayerPrefs and the settings.
        /// </summary>
        public static void Reset()
        {
            lock (Sync)
            {
                foreach (GameObject go in roots.SelectMany(root => root.Subtree()).ToList())
                {
                    go.destroyed = true;
                    go.components.ForEach(c => c.destroyed = true);
                }
                coroutines.ForEach(co => co.done = true);
                roots.Clear();
                coroutines.Clear();
                doomed.Clear();
                waking.Clear();
                pendingScene = null;
                activeScene = "";
                building = false;
                frameCount = 0;
                lastFrame = Time.deltaTime = 0;
                clock.Restart();
                Input.Clear();
            }
        }

        internal static T Locked<T>(Func<T> read)
        {
            lock (Sync)
            {
                return read();
            }
        }

        internal static void Locked(params Action[] actions)
        {
            lock (Sync)
            {
                Array.ForEach(actions, action => action());
            }
        }

        internal static void QueueDestroy(Object obj) => Locked(() => doomed.Remove(obj), () => doomed.Add(obj));

        internal static void RequestLoad(string name, LoadSceneMode mode) => Locked(() => pendingScene = name, () => pendingMode = mode);

        // Active objects of the running scene, parents before children. Call under Sync.
        internal static List<GameObject> LiveObjects(List<GameObject> list = null, IEnumerable<GameObject> level = null)
        {
            list = list ?? new List<GameObject>();
            foreach (GameObject go in (level ?? roots).Where(o => o.activeFlag && !o.destroyed))
            {
                list.Add(go);
                LiveObjects(list, go.transform.children.Select(t => t.owner));
            }
            return list;
        }

        private static List<Component> LiveComponents() => Locked(() => LiveObjects().SelectMany(go => go.components).Where(c => !c.destroyed).ToList());

        private static bool Running(Component c) => !c.destroyed && c.awoken && c.enableSent && c.owner.IsActive();

        private static Object[] TakeDoomed()
        {
            Object[] batch = doomed.ToArray();
            doomed.Clear();
            return batch;
        }

        // Sends the message to each component for which when (tested under the lock) is true.
        private static void SendWhere(IEnumerable<Component> list, Func<Component, bool> when, string message, params object[] args)
        {
            foreach (Component c in list)
            {
                if (Locked(() => when(c))) Send(c, message, args);
            }
        }

        // Puts an instantiated copy under parent (or as a root) and wakes it when active.
        internal static void Place(GameObject copy, Transform parent)
        {
            Locked(() => copy.transform.Attach(parent));
            Wake(copy.Subtree().SelectMany(go => go.Components()).ToList());
        }

        // Awake then OnEnable for each component, at once, or after the builder while one runs.
        internal static void Wake(IList<Component> list)
        {
            lock (Sync)
            {
                if (building)
                {
                    waking.AddRange(list);
                    return;
                }
            }
            foreach (Component c in list) Activate(c);
        }

        // Runs a change of active flags or parents, then sends Awake/OnEnable to what became active
        // and OnDisable to what stopped being active (nothing while a builder runs).
        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            List<GameObject> objects;
            bool[] was;
            bool[] now;
            lock (Sync)
            {
                objects = go.Subtree();
                was = objects.Select(o => o.IsActive()).ToArray();
                change();
                now = objects.Select(o => o.IsActive()).ToArray();
                if (building) return;
            }
            for (int i = 0; i < objects.Count; i++)
            {
                if (was[i] == now[i]) continue;
                foreach (Component c in objects[i].Components())
                {
                    if (now[i]) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            lock (Sync)
            {
                if (b.enabledFlag == value) return;
                b.enabledFlag = value;
                if (building) return;
            }
            if (value) Activate(b);
            else Deactivate(b);
        }

        // Each flag is tested and set under the lock, so a message goes out once even across threads.
        private static void Activate(Component c)
        {
            SendWhere(new[] { c }, x => !x.destroyed && x.owner.IsActive() && !x.awoken && (x.awoken = true), "Awake");
            SendWhere(new[] { c }, x => !x.destroyed && x.owner.IsActive() && x.awoken && !x.enableSent
                && (!(x is Behaviour b) || b.enabledFlag) && (x.enableSent = true), "OnEnable");
        }

        private static void Deactivate(Component c) => SendWhere(new[] { c }, x => x.enableSent && !(x.enableSent = false), "OnDisable");

        // OnDisable, OnDestroy for what woke, then the object leaves its parent and is destroyed.
        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            List<GameObject> objects = obj is GameObject go ? go.Subtree() : new List<GameObject>();
            List<Component> comps = obj is Component one ? new List<Component> { one } : objects.SelectMany(o => o.Components()).ToList();
            comps.ForEach(Deactivate);
            SendWhere(comps, c => c.awoken && !c.destroyed, "OnDestroy");
            lock (Sync)
            {
                if (obj is GameObject root && !root.destroyed) root.transform.Detach();
                comps.ForEach(c => c.owner.components.Remove(c));
                comps.ForEach(c => c.destroyed = true);
                objects.ForEach(o => o.destroyed = true);
                obj.destroyed = true;
            }
        }

        // Single: the old scene's objects get OnDisable/OnDestroy and go, and the scene name changes;
        // then the builder runs and the objects it made wake in the order they were made.
        private static void Load(string name, LoadSceneMode mode)
        {
            Action build = Locked(() => builders.TryGetValue(name, out Action b) ? b : null);
            if (build == null)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                Array.ForEach(Locked(roots.ToArray), DestroyNow);
                Locked(() => activeScene = name);
            }
            Locked(() => building = true);
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Component[] made;
            lock (Sync)
            {
                made = waking.ToArray();
                waking.Clear();
                building = false;
            }
            Array.ForEach(made, Activate);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.destroyed || owner.owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because " + owner.GetType().Name + " is destroyed");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            co.Step();
            Locked(() =>
            {
                if (!co.done) coroutines.Add(co);
            });
            return co;
        }

        // Calls a MonoBehaviour message (private or public) if the script has it; an exception is
        // logged and the loop goes on. A message returning IEnumerator runs as a coroutine.
        private static void Send(Component c, string message, params object[] args)
        {
            MethodInfo method;
            lock (messages)
            {
                if (!messages.TryGetValue((c.GetType(), message), out method))
                {
                    for (Type t = c.GetType(); method == null && t != typeof(MonoBehaviour) && typeof(MonoBehaviour).IsAssignableFrom(t); t = t.BaseType)
                    {
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition);
                    }
                    messages[(c.GetType(), message)] = method;
                }
            }
            try
            {
                if (method?.Invoke(c, args) is IEnumerator routine) StartCoroutine((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    /// <summary>Base of scripts: Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationFocus are found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once (on the calling thread), then in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what the
    /// top one waits for: the next frame (null or anything else), WaitForSeconds, a WWW or a Coroutine.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal volatile bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitFor;
        private double resumeAt;
        private int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(int frame, double now)
        {
            if (done || frame <= lastFrame) return false;
            switch (waitFor)
            {
                case WaitForSeconds _:
                    return now >= resumeAt;
                case WWW www:
                    return www.isDone;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        // Runs to the next yield; when a nested enumerator ends, its parent goes on at once. An
        // exception is logged and ends the coroutine.
        internal void Step()
        {
            lastFrame = Engine.frameCount;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        done = stack.Count == 0;
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                waitFor = top.Current;
                if (!(waitFor is IEnumerator nested))
                {
                    if (waitFor is WaitForSeconds wait) resumeAt = Engine.Now + wait.seconds;
                    return;
                }
                stack.Push(nested);
            }
        }
    }

    /// <summary>deltaTime is the wall-clock length of the frame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    /// <summary>LoadScene takes effect at the end of the frame; the last request of a frame wins.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.Locked(() => Engine.activeScene));
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode);
    }
}
