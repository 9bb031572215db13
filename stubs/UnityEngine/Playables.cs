// Stand-in for UnityEngine.Playables: PlayableDirector plays its asset on the player loop (after Update, on game time
// by default): time advances while playing, at the duration it stops (stopped event) unless its extrapolationMode is
// Loop or Hold. The graph is the clips of the asset: each clip's PlayableAsset makes its Playable when the graph is
// built (OnGraphStart), its behaviour gets OnBehaviourPlay when the time enters the clip or the director resumes
// inside it, PrepareFrame/ProcessFrame each frame inside, OnBehaviourPause when the time leaves it or the director
// pauses or stops, OnGraphStop when the director stops.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    /// <summary>
    /// Unity also has DSPClock = 0 and UnscaledGameTime = 2, which are unnamed here. Tick gives any
    /// value other than GameTime and Manual the unscaled delta time.
    /// </summary>
    public enum DirectorUpdateMode { GameTime = 1, Manual = 3 }

    /// <summary>
    /// Empty in this stub. Unity's FrameData carries values such as deltaTime and weight, which
    /// behaviours here never receive.
    /// </summary>
    public struct FrameData { }

    public struct PlayableGraph
    {
        /// <summary>
        /// The graph is an empty value with no state, and nothing is connected to it. In Unity, a
        /// created graph holds resources until it is destroyed.
        /// </summary>
        public static PlayableGraph Create() => new PlayableGraph();
    }

    public struct Playable
    {
        internal IPlayableBehaviour m_Behaviour;
        public static Playable Null => default;
    }

    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        Playable m_Playable;
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // The behaviour is the template instance itself, so playables made from one template
            // share it, whereas Unity clones the template. inputCount is ignored.
            var p = new Playable { m_Behaviour = template ?? new T() };
            p.m_Behaviour.OnPlayableCreate(p);
            return new ScriptPlayable<T> { m_Playable = p };
        }
        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.m_Playable;
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct PlayableBinding
    {
        public static readonly double DefaultDuration = double.PositiveInfinity;
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    /// <summary>A clip of an asset as the director plays it: [Start, End) on the director's time, bound through Track.</summary>
    internal sealed class DirectorClip
    {
        public double Start, End;
        public PlayableAsset Asset;
        public Object Track;
    }

    public abstract class PlayableAsset : Object
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => Enumerable.Empty<PlayableBinding>();
        internal virtual IEnumerable<DirectorClip> Clips() => new[] { new DirectorClip { Start = 0, End = duration, Asset = this } };
    }

    public class PlayableDirector : Behaviour
    {
        static readonly List<PlayableDirector> s_Playing = new List<PlayableDirector>();
        static PlayableDirector() { Engine.AfterUpdate += Tick; }

        sealed class Entry
        {
            public DirectorClip Clip;
            public Playable Playable;
            public bool Active;
        }

        Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        List<Entry> m_Graph;
        bool m_Playing;

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Bindings = new Dictionary<Object, Object>(m_Bindings);
            m_Graph = null;
            m_Playing = false;
        }

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;
        public PlayState state => m_Playing ? PlayState.Playing : PlayState.Paused;

        public event Action<PlayableDirector> paused, stopped;

        public void SetGenericBinding(Object key, Object value) { if (key != null) m_Bindings[key] = value; }
        public Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out var v) ? v : null;

        public void Play()
        {
            if (playableAsset == null) return;
            if (m_Graph == null) BuildGraph();
            if (m_Playing) return;
            m_Playing = true;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        public void Pause()
        {
            if (m_Graph == null && playableAsset != null) BuildGraph();
            if (!m_Playing) return;
            m_Playing = false;
            PauseClips(new FrameData());
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (m_Graph == null || m_Playing) return;
            m_Playing = true;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        public void Stop()
        {
            var graph = m_Graph;
            m_Playing = false;
            if (graph == null) return;
            PauseClips(new FrameData());
            m_Graph = null;
            foreach (var e in graph) Call(e, b => { b.OnGraphStop(e.Playable); b.OnPlayableDestroy(e.Playable); });
            time = initialTime;
            stopped?.Invoke(this);
        }

        void BuildGraph()
        {
            var pg = PlayableGraph.Create();
            var graph = new List<Entry>();
            m_Graph = graph;
            foreach (var clip in playableAsset.Clips())
            {
                Playable p;
                try { p = clip.Asset.CreatePlayable(pg, gameObject); }
                catch (Exception ex) { Debug.LogException(ex); continue; }
                graph.Add(new Entry { Clip = clip, Playable = p });
            }
            foreach (var e in graph) Call(e, b => b.OnGraphStart(e.Playable));
        }

        void PauseClips(FrameData fd)
        {
            foreach (var e in m_Graph.ToArray())
                if (e.Active) { e.Active = false; Call(e, b => b.OnBehaviourPause(e.Playable, fd)); }
        }

        void EvaluateClips()
        {
            var graph = m_Graph;
            var fd = new FrameData();
            // Leaving clips first, so that of two adjacent clips the old one pauses before the new one plays.
            foreach (var e in graph.ToArray())
            {
                if (m_Graph != graph) return;
                if (e.Active && !Inside(e)) { e.Active = false; Call(e, b => b.OnBehaviourPause(e.Playable, fd)); }
            }
            foreach (var e in graph.ToArray())
            {
                if (m_Graph != graph) return;
                if (!Inside(e)) continue;
                if (!e.Active && m_Playing) { e.Active = true; Call(e, b => b.OnBehaviourPlay(e.Playable, fd)); }
                if (m_Graph != graph) return;
                var binding = GetGenericBinding(e.Clip.Track);
                Call(e, b => { b.PrepareFrame(e.Playable, fd); b.ProcessFrame(e.Playable, fd, binding); });
            }
        }

        bool Inside(Entry e) => time >= e.Clip.Start && time < e.Clip.End;

        static void Call(Entry e, Action<IPlayableBehaviour> call)
        {
            if (e.Playable.m_Behaviour == null) return;
            try { call(e.Playable.m_Behaviour); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        static void Tick()
        {
            foreach (var d in s_Playing.ToArray())
            {
                if (IsNull(d) || !d.m_Playing) { s_Playing.Remove(d); continue; }
                if (!d.isActiveAndEnabled) continue;
                // Manual mode adds no time but still evaluates the clips every frame below. Unity
                // evaluates a Manual director only when Evaluate is called.
                float dt = d.timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime
                    : d.timeUpdateMode == DirectorUpdateMode.Manual ? 0f : Time.unscaledDeltaTime;
                d.time += dt;
                double dur = d.duration;
                if (d.time >= dur)
                {
                    if (d.extrapolationMode == DirectorWrapMode.Loop) d.time = dur > 0 ? d.time % dur : 0;
                    else if (d.extrapolationMode == DirectorWrapMode.Hold) d.time = dur;
                    else { d.Stop(); continue; }
                }
                d.EvaluateClips();
            }
        }
    }
}
