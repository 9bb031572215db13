// Stand-in for UnityEngine.SceneManagement and AsyncOperation. Scenes are not written: loading one completes with
// an empty scene (allowSceneActivation honoured); a Single load destroys what DontDestroyOnLoad did not keep, an
// unload destroys the objects of that scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        protected internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var c = m_Completed; m_Completed = null;
            c?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    [Flags] public enum UnloadSceneOptions { UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene
    {
        internal readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public string name => SceneManager.s_Names.TryGetValue(m_Handle, out var n) ? n : (m_Handle == -1 ? "DontDestroyOnLoad" : "");
        public bool isLoaded => SceneManager.s_Names.ContainsKey(m_Handle);
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string> { { 1, "Boot" } };
        internal static int s_ActiveHandle = 1;
        static int s_NextHandle = 2;
        static readonly List<SceneOp> s_Ops = new List<SceneOp>();
        static bool s_Hooked;

        public static Scene GetActiveScene() => new Scene(s_ActiveHandle);
        public static Scene GetSceneByName(string name) => new Scene(s_Names.FirstOrDefault(kv => kv.Value == name).Key);

        /// <summary>The host's part of a scene that is not written: called as the scene activates, before its load
        /// completes, to create the objects that scene would hold (its controllers), as the player would awake them.</summary>
        public static Action<Scene> Populate;

        /// <summary>The names of the scenes loaded so far, in order (for the start and the tests).</summary>
        public static readonly List<string> LoadHistory = new List<string>();

        class SceneOp : AsyncOperation
        {
            public string Name; public LoadSceneMode Mode; public bool Unload; public int Handle; public int Frames;
        }

        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.BeforeUpdate += Advance;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Hook();
            var op = new SceneOp { Name = sceneName, Mode = mode };
            s_Ops.Add(op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options)
        {
            Hook();
            var handle = s_Names.FirstOrDefault(kv => kv.Value == sceneName).Key;
            if (handle == 0) return null;
            var op = new SceneOp { Name = sceneName, Unload = true, Handle = handle };
            s_Ops.Add(op);
            return op;
        }

        static void Advance()
        {
            foreach (var op in s_Ops.ToArray())
            {
                op.Frames++;
                if (op.Unload)
                {
                    s_Ops.Remove(op);
                    Unload(op.Handle);
                    op.Complete();
                    continue;
                }
                if (op.Frames < 2 || !op.allowSceneActivation) continue;
                s_Ops.Remove(op);
                Activate(op);
                op.Complete();
            }
        }

        static void Activate(SceneOp op)
        {
            if (op.Mode == LoadSceneMode.Single)
            {
                foreach (var handle in s_Names.Keys.ToArray()) Unload(handle);
            }
            int h = s_NextHandle++;
            s_Names[h] = op.Name;
            if (op.Mode == LoadSceneMode.Single) s_ActiveHandle = h;
            LoadHistory.Add(op.Name);
            Debug.Log("[SceneManager] loaded scene " + op.Name + (op.Mode == LoadSceneMode.Additive ? " (additive)" : ""));
            // The new scene is made active while Populate runs, so the host creates its objects
            // with that scene current. An additive load then restores the previous active scene,
            // as Unity leaves the active scene unchanged after an additive load.
            int prev = s_ActiveHandle;
            s_ActiveHandle = h;
            Populate?.Invoke(new Scene(h));
            if (op.Mode == LoadSceneMode.Additive) s_ActiveHandle = prev;
        }

        static void Unload(int handle)
        {
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && !go.m_DontDestroy && go.transform.m_Parent == null && go.m_SceneHandle == handle)
                    Object.DestroyImmediate(go);
            s_Names.Remove(handle);
        }

        internal static void ResetScenes()
        {
            s_Names.Clear(); s_Names[1] = "Boot"; s_ActiveHandle = 1; s_NextHandle = 2; s_Ops.Clear(); LoadHistory.Clear(); Populate = null;
        }
    }
}
