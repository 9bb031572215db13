// The stand-in engine's player loop: what the Unity player would do each frame. The example and the tests drive it
// frame by frame (Engine.Frame / Run / RunUntil). The clock belongs to the loop: each frame advances unscaled time by
// FrameStep and scaled time by FrameStep x timeScale. The loop's thread has a SynchronizationContext that runs
// posted continuations in the next frame, so `await` in the game resumes on the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameStep = 1f / 30f;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        internal static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static event Action s_BeforeUpdate, s_AfterUpdate;
        static readonly LoopContext s_Context = new LoopContext();

        /// <summary>Hooks for the other stand-ins (tweens, scene loading, web requests) that advance with the loop.</summary>
        public static event Action BeforeUpdate { add => s_BeforeUpdate += value; remove => s_BeforeUpdate -= value; }
        public static event Action AfterUpdate { add => s_AfterUpdate += value; remove => s_AfterUpdate -= value; }

        public static SynchronizationContext Context => s_Context;

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                Time.Advance(FrameStep);
                s_Context.RunPosted();
                Hook(s_BeforeUpdate);
                RunStarts();
                // Only Update and LateUpdate are sent to behaviours in a frame; Unity's player
                // loop also sends FixedUpdate on its fixed timestep, which never happens here.
                foreach (var mb in s_Behaviours.ToArray())
                    if (mb.isActiveAndEnabled && mb.m_Started && !mb.m_Destroyed) Lifecycle.Send(mb, "Update");
                RunInvokes();
                RunCoroutines(false);
                Hook(s_AfterUpdate);
                foreach (var mb in s_Behaviours.ToArray())
                    if (mb.isActiveAndEnabled && mb.m_Started && !mb.m_Destroyed) Lifecycle.Send(mb, "LateUpdate");
                // End-of-frame coroutines resume straight after LateUpdate; Unity resumes them
                // after the frame is rendered, a step this loop does not have.
                RunCoroutines(true);
                RunDestroys();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        // As in Unity, an exception in game code is logged and the frame goes on.
        static void Hook(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList())
            {
                try { a(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }
        public static void RunSeconds(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-4f) Frame();
        }
        /// <summary>Runs frames until the condition holds; false when maxFrames passed first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Destroys every object, forgets every queue and restarts the clock (for tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) Lifecycle.DestroyNow(go);
            GameObject.s_All.Clear();
            s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear(); s_StartQueue.Clear(); s_Behaviours.Clear();
            s_Context.Clear();
            Time.ResetClock();
            Application.ResetQuit();
            SceneManagement.SceneManager.ResetScenes();
            PlayerPrefs.Reload();
            DG.Tweening.DOTween.KillAll();
            AssetBundle.UnloadAllAssetBundles(true);
            Networking.UnityWebRequest.ForgetAll();
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var list = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var mb in list)
                {
                    mb.m_StartPending = false;
                    if (mb.m_Destroyed || mb.m_Started) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Lifecycle.Send(mb, "Start");
                }
            }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            co.Step();
            if (!co.Done) s_Coroutines.Add(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.Done) { s_Coroutines.Remove(co); continue; }
                if (co.Owner.m_Destroyed || !co.Owner.gameObject.activeInHierarchy) { co.Stop(); s_Coroutines.Remove(co); continue; }
                if (co.WaitsForEndOfFrame != endOfFrame) continue;
                if (co.Ready()) co.Step();
                if (co.Done) s_Coroutines.Remove(co);
            }
        }

        class InvokeEntry { public MonoBehaviour Target; public string Method; public float At; public float Repeat; }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
            => s_Invokes.Add(new InvokeEntry { Target = mb, Method = method, At = Time.time + delay, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method)
            => s_Invokes.RemoveAll(e => e.Target == (object)mb && (method == null || e.Method == method));

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.OrderBy(i => i.At).ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.Target.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (Time.time + 1e-5f < e.At) continue;
                if (e.Repeat > 0) e.At += e.Repeat; else s_Invokes.Remove(e);
                Lifecycle.Send(e.Target, e.Method);
            }
        }

        internal static void AddDestroy(Object obj, float delay) => s_Destroys.Add((obj, Time.time + delay));

        static void RunDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
            {
                if (Time.time + 1e-5f < d.at) continue;
                s_Destroys.Remove(d);
                if (!Object.IsNull(d.obj)) Lifecycle.DestroyNow(d.obj);
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            /// <summary>
            /// The callback runs at once on the calling thread, from any thread; Unity's context
            /// runs it directly only on the main thread, and from any other thread it queues the
            /// callback for the main thread and blocks until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void RunPosted()
            {
                int n = m_Queue.Count;
                for (int i = 0; i < n && m_Queue.TryDequeue(out var item); i++)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
            public void Clear() { while (m_Queue.TryDequeue(out _)) { } }
        }
    }

    /// <summary>Sends Unity's messages (Awake, OnEnable, Start, OnDisable, OnDestroy...) as the player does.</summary>
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && !mi.IsGenericMethod);
                    if (m != null) break;
                }
                s_Methods[(type, name)] = m;
                return m;
            }
        }

        internal static object Send(MonoBehaviour mb, string name, object[] args = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                call[i] = args != null && i < args.Length ? args[i] : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
            object result;
            try { result = m.Invoke(mb, call); }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
            if (name == "Start" && result is IEnumerator e)
            {
                mb.StartCoroutine(e);
                return null;
            }
            return result;
        }

        internal static void ComponentAdded(Component comp)
        {
            if (comp is MonoBehaviour mb)
            {
                Engine.s_Behaviours.Add(mb);
                if (mb.gameObject.activeInHierarchy) Activate(mb);
            }
        }

        internal static void ActivateNew(GameObject root)
        {
            var all = new List<MonoBehaviour>();
            Collect(root, all);
            foreach (var mb in all) Engine.s_Behaviours.Add(mb);
            foreach (var mb in all)
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb) list.Add(mb);
            foreach (var t in go.transform.m_Children.ToArray()) Collect(t.gameObject, list);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_EnabledSent) return;
            mb.m_EnabledSent = true;
            Send(mb, "OnEnable");
            if (!mb.m_Started && !mb.m_StartPending)
            {
                mb.m_StartPending = true;
                Engine.s_StartQueue.Add(mb);
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnabledSent) return;
            mb.m_EnabledSent = false;
            Send(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var all = new List<MonoBehaviour>();
            CollectActive(go, all);
            foreach (var mb in all)
            {
                if (mb.m_Destroyed) continue;
                if (active) { if (mb.gameObject.activeInHierarchy) Activate(mb); }
                else
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                }
            }
        }

        static void CollectActive(GameObject go, List<MonoBehaviour> list)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb) list.Add(mb);
            foreach (var t in go.transform.m_Children.ToArray())
                if (t.gameObject.m_ActiveSelf) CollectActive(t.gameObject, list);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => Engine.AddDestroy(obj, delay);

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) DestroyGameObject(t.gameObject);
            else if (obj is Component c) DestroyComponent(c, true);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            foreach (var t in go.transform.m_Children.ToArray())
                if (!t.m_Destroyed) DestroyGameObject(t.gameObject);
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c, false);
            go.transform.SetParentRaw(null);
            go.m_Destroyed = true;
            GameObject.s_All.Remove(go);
        }

        static void DestroyComponent(Component c, bool remove)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy) Disable(mb);
                mb.StopAllCoroutines();
                Engine.CancelInvoke(mb, null);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
                Engine.s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            if (remove) c.gameObject.m_Components.Remove(c);
        }

        /// <summary>Sends an application message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit) to every live behaviour.</summary>
        internal static void Broadcast(string name, object[] args)
        {
            foreach (var mb in Engine.s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Send(mb, name, args);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil - 1e-5f;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
    }

    /// <summary>A running coroutine: a stack of IEnumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            m_Stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame => m_Wait is WaitForEndOfFrame;

        internal void Stop() { Done = true; m_Stack.Clear(); }

        internal bool Ready()
        {
            switch (m_Wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time + 1e-5f >= m_WaitUntil;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                case IEnumerator e: return !e.MoveNext();
                default: return true;
            }
        }

        internal void Step()
        {
            while (!Done && m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Stop();
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    m_Wait = null;
                    if (m_Stack.Count == 0) { Done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = y;
                if (y is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
                if (y is CustomYieldInstruction cy && !cy.keepWaiting) m_Wait = null;
                return;
            }
        }
    }

    /// <summary>Fills the serialized fields that a scene or prefab would have set with blank placeholder objects.</summary>
    public static class Placeholders
    {
        /// <summary>Creates a GameObject as a scene would hold it: T added, its serialized engine-object fields filled.</summary>
        public static T Create<T>(string name = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.m_Placeholder = true;
            return go.AddComponent<T>();
        }

        /// <summary>A blank GameObject standing for missing art or a prefab: GetComponent makes what it asks for.</summary>
        public static GameObject Blank(string name)
        {
            var go = new GameObject(name, false);
            go.m_Placeholder = true;
            return go;
        }

        /// <summary>A blank prefab asset (from a bundle): in no scene and never awake; Instantiate makes live copies.</summary>
        internal static GameObject Asset(string name)
        {
            var go = Blank(name);
            go.m_IsAsset = true;
            go.m_SceneHandle = -1;
            return go;
        }

        internal static void Fill(Component comp)
        {
            for (Type t = comp.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                    object value = f.GetValue(comp);
                    Type ft = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        // Only engine types: a field of the game's own component type stays null for the test to set.
                        if (ft.Assembly != typeof(Object).Assembly) continue;
                        // Unity leaves an unassigned object reference null, but here a null field
                        // of a non-abstract engine type, or of type Object, gets a new placeholder
                        // made by Make under the component's transform, so the component finds a
                        // GameObject or component instead of null.
                        if (Object.IsNull(value as Object) && (!ft.IsAbstract || ft == typeof(Object))) f.SetValue(comp, Make(ft, f.Name, comp.transform));
                    }
                    else if (value != null) continue;
                    else if (ft == typeof(string)) f.SetValue(comp, "");
                    else if (ft.IsArray) f.SetValue(comp, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(comp, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(comp, Activator.CreateInstance(ft));
                }
            }
        }

        static Object Make(Type type, string name, Transform owner)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var go = new GameObject(name, false) { m_Placeholder = true };
                go.transform.SetParentRaw(owner);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, false) { m_Placeholder = true };
                go.transform.SetParentRaw(owner);
                if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(Transform) ? go.transform : go.AddComponent(type);
                return go.AddComponent(type);
            }
            try
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (MissingMethodException) { return null; }
        }
    }
}
