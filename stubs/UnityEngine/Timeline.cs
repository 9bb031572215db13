// Stand-in for UnityEngine.Timeline: a TimelineAsset holds tracks, a track holds clips; the director plays the clips
// of the output tracks (see Playables.cs). Each track is one output whose streamName is the track's name. The
// duration is the end of the last clip, or fixedDuration when durationMode is FixedLength. Signals are plain holders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
        /// <summary>Unity's length for a new clip whose asset has no finite duration.</summary>
        public const double kDefaultClipDurationInSeconds = 5;
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public Object asset { get; set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        internal readonly List<TimelineClip> m_Clips = new List<TimelineClip>();
        internal readonly List<TrackAsset> m_Children = new List<TrackAsset>();

        public bool muted { get; set; }
        public double start => m_Clips.Count == 0 ? 0 : m_Clips.Min(c => c.start);
        public double end => m_Clips.Count == 0 ? 0 : m_Clips.Max(c => c.end);
        public override double duration => end - start;
        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { streamName = name, sourceObject = this }; }
        }
        public IEnumerable<TimelineClip> GetClips() => m_Clips.ToArray();

        /// <summary>Adds a clip of a new T after the last clip of the track.</summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var asset = new T();
            double d = asset.duration;
            var clip = new TimelineClip
            {
                start = end, duration = d > 0 && !double.IsInfinity(d) ? d : TimelineClip.kDefaultClipDurationInSeconds,
                asset = asset
            };
            m_Clips.Add(clip);
            return clip;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;
    }

    public class PlayableTrack : TrackAsset { }
    public class AnimationTrack : TrackAsset { }
    public class MarkerTrack : TrackAsset { }
    public class SignalTrack : MarkerTrack { }

    public class SignalAsset : Object { }

    public class SignalEmitter : Object { }

    public class SignalReceiver : MonoBehaviour { }

    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }

        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            var all = new List<TrackAsset>();
            void Add(IEnumerable<TrackAsset> ts) { foreach (var t in ts) { all.Add(t); Add(t.m_Children); } }
            Add(m_Tracks);
            return all;
        }

        public T CreateTrack<T>(string name) where T : TrackAsset, new() => CreateTrack<T>(null, name);
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = new T { name = name ?? typeof(T).Name };
            (parent != null ? parent.m_Children : m_Tracks).Add(track);
            return track;
        }

        public override double duration => durationMode == DurationMode.FixedLength ? fixedDuration
            : GetOutputTracks().Select(t => t.end).DefaultIfEmpty(0).Max();
        public override IEnumerable<PlayableBinding> outputs => GetOutputTracks().SelectMany(t => t.outputs).ToArray();
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;

        internal override IEnumerable<DirectorClip> Clips() =>
            from t in GetOutputTracks() where !t.muted
            from c in t.GetClips() where c.asset is PlayableAsset
            select new DirectorClip { Start = c.start, End = c.end, Asset = (PlayableAsset)c.asset, Track = t };
    }
}
