// Stand-in for the Unity engine's player loop and message dispatch (part of the Unity engine, which can't run here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop: lifecycle messages, coroutines, the main-thread SynchronizationContext and deferred Destroy.
    /// Step it by hand (tests) or Run it at 60 frames a second (player).
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Only these messages are ever dispatched: FixedUpdate, OnGUI, OnApplicationQuit and
        /// Unity's other callbacks are never called in this stub.
        /// </summary>
        private enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }

        private sealed class TypeMessages
        {
            public MethodInfo[] Methods;
            public int Order;
        }

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static Transform s_AssetRoot;
        internal static int? s_PendingScene;
        private static readonly List<Component> s_Updatables = new List<Component>();
        private static Component[] s_Snapshot;
        private static readonly Dictionary<Type, TypeMessages> s_Messages = new Dictionary<Type, TypeMessages>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly List<(int frame, Action action)> s_NextFrame = new List<(int, Action)>();
        private static readonly LoopContext s_Context = new LoopContext();
        private static int s_Seq, s_ThreadId = -1;
        private static bool s_InStep;

        /// <summary>Raised at the start of every frame, after Time advances (input devices update here).</summary>
        public static event Action BeforeFrame;

        /// <summary>Raised at the end of every frame, before deferred Destroy.</summary>
        public static event Action AfterFrame;

        /// <summary>True while Step runs (SceneManager.LoadScene is then deferred to the end of the frame).</summary>
        internal static bool InStep => s_InStep;

        /// <summary>Inactive, DontDestroyOnLoad parent of loaded prefabs: they never get messages and Find* never returns them.</summary>
        public static Transform AssetRoot
        {
            get
            {
                if (s_AssetRoot == null)
                {
                    var go = new GameObject("AssetRoot") { m_ActiveSelf = false, m_DontDestroyOnLoad = true };
                    s_AssetRoot = go.transform;
                }
                return s_AssetRoot;
            }
        }

        /// <summary>Queues work for the loop thread; it runs when the frame pumps the queue.</summary>
        public static void Post(Action a) => s_Posted.Enqueue(a);

        internal static void PostNextFrame(Action a)
        {
            lock (s_NextFrame) s_NextFrame.Add((Time.frameCount, a));
        }

        /// <summary>One frame: Time, BeforeFrame, Start, Update, coroutines, posted work, LateUpdate, end-of-frame coroutines, AfterFrame, Destroy.</summary>
        public static void Step(float deltaTime)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_ThreadId = Environment.CurrentManagedThreadId;
            s_InStep = true;
            try
            {
                Time.Advance(deltaTime);
                Raise(BeforeFrame);
                RunStarts();
                foreach (Component c in Snapshot())
                {
                    if (c.m_Started && c.ActiveAndEnabled) Send(c, Msg.Update);
                }
                ResumeCoroutines(false);
                Pump();
                foreach (Component c in Snapshot())
                {
                    if (c.m_Started && c.ActiveAndEnabled) Send(c, Msg.LateUpdate);
                }
                ResumeCoroutines(true);
                Raise(AfterFrame);
                ProcessDestroys();
                if (s_PendingScene is int scene)
                {
                    s_PendingScene = null;
                    SceneManager.Load(scene);
                }
            }
            finally
            {
                s_InStep = false;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Steps at 60 frames a second of real time until keepRunning() is false or Application.Quit() was called.</summary>
        public static void Run(Func<bool> keepRunning)
        {
            // Frames are held to 60 a second of real time whatever Application.targetFrameRate or
            // vSync say, unlike Unity, where those settings decide the rate.
            const double frame = 1.0 / 60.0;
            Stopwatch clock = Stopwatch.StartNew();
            double last = -frame, next = 0;
            while (keepRunning() && !Application.IsQuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                // Each frame's deltaTime is capped at 0.1 seconds, while Unity's default
                // Time.maximumDeltaTime allows about a third of a second.
                Step((float)Math.Min(now - last, 0.1));
                last = now;
                next = Math.Max(next + frame, clock.Elapsed.TotalSeconds);
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones and assets too) and clears queues and Time; for tests between games.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Transform.m_Parent == null) DestroyNow(go);
            }
            ScriptableObject[] assets;
            lock (s_Scriptables) assets = s_Scriptables.ToArray();
            foreach (ScriptableObject so in assets) DestroyNow(so);
            lock (s_Scriptables) s_Scriptables.Clear();
            s_GameObjects.Clear();
            s_Updatables.Clear();
            s_Snapshot = null;
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            lock (s_NextFrame) s_NextFrame.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            s_AssetRoot = null;
            s_PendingScene = null;
            Time.Reset();
            Application.IsQuitRequested = false;
            PlayerPrefs.Unload();
            Screen.Reset();
            QualitySettings.Reset();
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action a in handlers.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static Component[] Snapshot()
        {
            if (s_Snapshot == null)
            {
                s_Updatables.RemoveAll(c => c.m_Destroyed);
                s_Updatables.Sort((a, b) =>
                {
                    int o = Info(a.GetType()).Order.CompareTo(Info(b.GetType()).Order);
                    return o != 0 ? o : a.m_Seq.CompareTo(b.m_Seq);
                });
                s_Snapshot = s_Updatables.ToArray();
            }
            return s_Snapshot;
        }

        private static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (Component c in Snapshot())
                {
                    if (c.m_Started || !c.m_Awoken || !c.ActiveAndEnabled) continue;
                    c.m_Started = true;
                    Send(c, Msg.Start);
                    again |= s_Snapshot == null;
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.Ready(endOfFrame)) c.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void Pump()
        {
            List<Action> due = new List<Action>();
            lock (s_NextFrame)
            {
                s_NextFrame.RemoveAll(e =>
                {
                    if (e.frame >= Time.frameCount) return false;
                    due.Add(e.action);
                    return true;
                });
            }
            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out Action a); n--) due.Add(a);
            foreach (Action a in due)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void ProcessDestroys()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }

        private static TypeMessages Info(Type type)
        {
            if (s_Messages.TryGetValue(type, out TypeMessages info)) return info;
            info = new TypeMessages { Methods = new MethodInfo[7] };
            string[] names = Enum.GetNames(typeof(Msg));
            for (int i = 0; i < names.Length; i++)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                    && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    info.Methods[i] = m;
                    break;
                }
            }
            info.Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return s_Messages[type] = info;
        }

        private static void Send(Object target, Msg msg)
        {
            MethodInfo m = Info(target.GetType()).Methods[(int)msg];
            if (m == null) return;
            try
            {
                // The return value is dropped, so a Start, Awake or OnEnable declared as
                // IEnumerator only builds its iterator and its body never runs, unlike Unity,
                // which runs such a Start as a coroutine.
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Register(Component c)
        {
            c.m_Seq = ++s_Seq;
            MethodInfo[] m = Info(c.GetType()).Methods;
            if (m[(int)Msg.Start] != null || m[(int)Msg.Update] != null || m[(int)Msg.LateUpdate] != null)
            {
                s_Updatables.Add(c);
                s_Snapshot = null;
            }
        }

        /// <summary>Awake (once) and OnEnable for a component on an active GameObject.</summary>
        internal static void ActivateComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, Msg.Awake);
            }
            if (!c.m_EnableCalled && c.ActiveAndEnabled) SendEnable(c);
        }

        internal static void SendEnable(Object o)
        {
            o.m_EnableCalled = true;
            Send(o, Msg.OnEnable);
        }

        internal static void SendDisable(Object o)
        {
            o.m_EnableCalled = false;
            Send(o, Msg.OnDisable);
        }

        /// <summary>Runs Awake/OnEnable down a GameObject that became active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                ActivateComponent(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && go.activeInHierarchy) Activate(child.m_GameObject);
            }
        }

        /// <summary>Runs OnDisable down a GameObject that became inactive and stops its coroutines.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_EnableCalled) SendDisable(c);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) Deactivate(child.m_GameObject);
        }

        internal static void AwakeScriptable(ScriptableObject so)
        {
            so.m_Awoken = true;
            Send(so, Msg.Awake);
            SendEnable(so);
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy (on Awake'd components), coroutines stopped; a GameObject takes its children.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    Deactivate(go);
                    DestroyTree(go);
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                    break;
                case Transform _:
                    // Destroying a Transform does nothing and reports nothing; Unity also refuses
                    // it but logs an error.
                    return;
                case Component c:
                    if (c.m_EnableCalled) SendDisable(c);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c.m_Awoken) Send(c, Msg.OnDestroy);
                    c.m_Destroyed = true;
                    c.m_GameObject.m_Components.Remove(c);
                    s_Snapshot = null;
                    break;
                case ScriptableObject so:
                    if (so.m_EnableCalled) SendDisable(so);
                    Send(so, Msg.OnDestroy);
                    so.m_Destroyed = true;
                    lock (s_Scriptables) s_Scriptables.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed) Send(c, Msg.OnDestroy);
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            s_Snapshot = null;
        }

        /// <summary>Single-threaded context of the loop thread: continuations come back through EngineLoop.Post.</summary>
        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == s_ThreadId)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                EngineLoop.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
