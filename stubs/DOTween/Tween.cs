// Stand-in for DOTween's core (DG.Tweening: Tween, Tweener, Sequence, Ease, LoopType, the callbacks and the tween
// manager). Tweens advance with the stand-in player loop (Engine.BeforeUpdate), by Time.deltaTime, or by
// Time.unscaledDeltaTime after SetUpdate(true) so they run while Time.timeScale is 0. As in DOTween: a tween
// starts on the frame after it is made, takes its start value when it starts (after its delay), eases (OutQuad by
// default, Linear for Sequences), loops (Restart/Yoyo/Incremental, -1 = forever), sets its end value exactly when
// it completes, fires OnStart/OnUpdate/OnStepComplete/OnComplete/OnKill, and is killed when complete unless
// SetAutoDoKill(false). Safe mode: an error in a callback is logged as a warning; a tween whose target (a
// UnityEngine.Object) was destroyed, or whose setter throws, is killed quietly (inside a Sequence only that tween
// is dropped). Engine.Reset is noticed (the frame count goes back) and kills every tween without callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        public object id;
        public float timeScale = 1f;
        public TweenCallback onPlay, onPause, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;

        internal object target;
        internal double duration, delay, elapsedDelay, fullPosition;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal float easeOvershoot = 1.70158f;
        internal AnimationCurve easeCurve;
        internal bool isIndependentUpdate, autoKill = true;
        internal bool active = true, isPlaying = true, isComplete, delayComplete, startedOnce, killing;
        // Set while the tween is nested in a Sequence: the parent drives it.
        internal Sequence sequenceParent;
        internal double seqStart, seqLastLocal;
        internal bool seqRendered, seqFailed;

        internal Tween(Ease ease)
        {
            easeType = ease;
            TweenManager.Add(this);
        }

        internal bool isSequenced => sequenceParent != null;
        internal double FullDuration => loops < 0 ? double.PositiveInfinity : duration * loops;
        internal bool TargetDestroyed => target is UnityEngine.Object o && !ReferenceEquals(o, null) && o == null;

        /// <summary>Takes the start value (tweeners) when the tween first plays.</summary>
        internal virtual void Startup() { }
        /// <summary>Applies the state at position pos of loop loopIndex.</summary>
        internal abstract void Render(int loopIndex, double pos, bool callbacks);

        /// <summary>One frame of a top-level tween: delay first, then position.</summary>
        internal void Advance(double dt)
        {
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay - 1e-6) return;
                dt = Math.Max(0, elapsedDelay - delay);
                delayComplete = true;
            }
            if (!GotoFull(fullPosition + dt, true)) { DoKill(false); return; }
            if (active && isComplete && autoKill) DoKill(false);
        }

        /// <summary>Goes to a position counted from the start of the first loop; false when the target failed.</summary>
        internal bool GotoFull(double to, bool callbacks)
        {
            double full = FullDuration;
            if (to < 0) to = 0;
            bool complete = to >= full - 1e-6;
            int loop, done;
            double pos;
            if (complete) { to = full; done = loops; loop = loops - 1; pos = duration; }
            else if (duration <= 0) { done = 0; loop = 0; pos = 0; }
            else
            {
                done = (int)Math.Min(int.MaxValue, Math.Floor(to / duration + 1e-9));
                loop = done;
                pos = Math.Max(0, to - done * duration);
            }
            int before = completedLoops;
            fullPosition = to;
            completedLoops = done;
            bool wasComplete = isComplete;
            isComplete = complete;
            if (complete) isPlaying = false;
            try
            {
                if (!startedOnce)
                {
                    startedOnce = true;
                    Startup();
                    if (callbacks) { Fire(onStart); Fire(onPlay); }
                }
                Render(loop, pos, callbacks);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("DOTween: the target or a field of a tween is missing, the tween is dropped (" + ex.Message + ")");
                return false;
            }
            if (!callbacks) return true;
            Fire(onUpdate);
            for (int i = before; i < done && active; i++) Fire(onStepComplete);
            if (complete && !wasComplete && active) Fire(onComplete);
            return true;
        }

        /// <summary>Back to the start of the first loop, applying the start state if the tween has played.</summary>
        internal void DoRewind(bool includeDelay)
        {
            if (includeDelay) { elapsedDelay = 0; delayComplete = delay <= 0; }
            fullPosition = 0; completedLoops = 0; isComplete = false;
            if (startedOnce)
            {
                try { Render(0, 0, false); }
                catch (Exception ex) { Debug.LogWarning("DOTween: rewind failed (" + ex.Message + ")"); }
            }
        }

        internal void DoComplete(bool callbacks)
        {
            if (!active || loops < 0 || isSequenced) return;
            delayComplete = true;
            if (!GotoFull(FullDuration, callbacks)) { DoKill(false); return; }
            if (active && autoKill && !killing) DoKill(false);
        }

        internal void DoKill(bool complete)
        {
            if (!active || killing || isSequenced) return;
            killing = true;
            if (complete && loops >= 0 && !isComplete)
            {
                delayComplete = true;
                GotoFull(FullDuration, true);
            }
            KillSilently();
            Fire(onKill);
        }

        internal virtual void KillSilently() { active = false; isPlaying = false; }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception ex) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + ex); }
        }

        internal double Eased(double t)
        {
            if (easeCurve != null && easeCurve.length > 0) return t >= 1 ? 1 : t <= 0 ? 0 : easeCurve.Evaluate((float)t);
            return EaseManager.Evaluate(easeType, t, easeOvershoot);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(DOTween.defaultEaseType) { }
    }

    /// <summary>A tweener of one value of type T between a start taken from the getter and an end value.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        readonly Core.DOGetter<T> m_Getter;
        readonly Core.DOSetter<T> m_Setter;
        readonly Func<T, T, double, T> m_Lerp;
        internal T startValue, endValue;

        internal TweenerCore(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T end, float duration, Func<T, T, double, T> lerp)
        {
            m_Getter = getter; m_Setter = setter; endValue = end; m_Lerp = lerp;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup() => startValue = m_Getter();

        internal override void Render(int loopIndex, double pos, bool callbacks)
        {
            double t = duration > 0 ? pos / duration : 1;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1 - t;
            double k = Eased(t);
            if (loopType == LoopType.Incremental) k += loopIndex;
            m_Setter(k == 1 ? endValue : k == 0 ? startValue : m_Lerp(startValue, endValue, k));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> m_Tweens = new List<Tween>();
        readonly List<(double at, TweenCallback callback)> m_Callbacks = new List<(double, TweenCallback)>();
        readonly HashSet<int> m_Fired = new HashSet<int>();
        internal double lastInsertTime;
        double m_LastPos;
        int m_LastLoop = -1;

        internal Sequence() : base(Ease.Linear) { }

        internal void DoInsert(double at, Tween t)
        {
            if (t == null || !t.active || t.isSequenced || t == this)
            {
                Debug.LogWarning("DOTween: a tween that is killed or already nested cannot be added to a Sequence");
                return;
            }
            at += t.delay;
            lastInsertTime = at;
            if (t.loops < 0) t.loops = int.MaxValue;
            t.sequenceParent = this;
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0;
            t.delayComplete = true;
            t.isPlaying = true;
            t.seqStart = at;
            duration = Math.Max(duration, at + t.FullDuration);
            m_Tweens.Add(t);
        }

        internal void DoInsertCallback(double at, TweenCallback callback)
        {
            m_Callbacks.Add((at, callback));
            duration = Math.Max(duration, at);
        }

        internal override void Render(int loopIndex, double pos, bool callbacks)
        {
            bool yoyo = loopType == LoopType.Yoyo;
            if (m_LastLoop >= 0 && loopIndex != m_LastLoop)
            {
                if (loopIndex > m_LastLoop)
                {
                    bool prevBack = yoyo && (m_LastLoop & 1) == 1;
                    Sweep(prevBack ? 0 : duration, callbacks && !prevBack);
                    if (!yoyo) Sweep(0, false);
                }
                else Sweep(0, false);
            }
            m_LastLoop = loopIndex;
            double p = yoyo && (loopIndex & 1) == 1 ? duration - pos : pos;
            if (easeType != Ease.Linear && duration > 0) p = duration * Eased(p / duration);
            Sweep(p, callbacks && p >= m_LastPos);
        }

        void Sweep(double p, bool callbacks)
        {
            if (p >= m_LastPos)
            {
                // Forward: nested tweens and callbacks reached by p, in the order they were added.
                var order = new List<(double at, int index)>();
                for (int i = 0; i < m_Tweens.Count; i++) order.Add((m_Tweens[i].seqStart, i));
                for (int i = 0; i < m_Callbacks.Count; i++) order.Add((m_Callbacks[i].at, -1 - i));
                order.Sort((a, b) => a.at != b.at ? a.at.CompareTo(b.at) : (a.index < 0) != (b.index < 0) ? (a.index >= 0 ? -1 : 1) : Math.Abs(a.index).CompareTo(Math.Abs(b.index)));
                foreach (var (at, index) in order)
                {
                    if (!active) return;
                    if (at > p + 1e-9) continue;
                    if (index < 0)
                    {
                        int ci = -1 - index;
                        if (m_Fired.Add(ci) && callbacks) Fire(m_Callbacks[ci].callback);
                        continue;
                    }
                    var t = m_Tweens[index];
                    double local = Math.Min(p - t.seqStart, t.FullDuration);
                    if (!t.seqRendered || local != t.seqLastLocal) RenderNested(t, local, callbacks);
                }
            }
            else
            {
                // Backward (rewind or yoyo): undo in reverse order, no callbacks.
                for (int i = m_Callbacks.Count - 1; i >= 0; i--)
                    if (m_Callbacks[i].at > p) m_Fired.Remove(i);
                for (int i = m_Tweens.Count - 1; i >= 0; i--)
                {
                    var t = m_Tweens[i];
                    if (!t.seqRendered) continue;
                    double local = Math.Max(0, Math.Min(p - t.seqStart, t.FullDuration));
                    if (local != t.seqLastLocal) RenderNested(t, local, false);
                }
            }
            m_LastPos = p;
        }

        static void RenderNested(Tween t, double local, bool callbacks)
        {
            if (t.seqFailed) return;
            t.seqRendered = true;
            t.seqLastLocal = local;
            if (t.TargetDestroyed || !t.GotoFull(local, callbacks)) t.seqFailed = true;
        }

        internal override void KillSilently()
        {
            base.KillSilently();
            foreach (var t in m_Tweens) t.KillSilently();
        }

        internal bool AnyNestedTarget(object target)
        {
            foreach (var t in m_Tweens) if (ReferenceEquals(t.target, target) || t is Sequence s && s.AnyNestedTarget(target)) return true;
            return false;
        }
    }

    /// <summary>Runs the top-level tweens once per frame of the stand-in player loop.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> s_Active = new List<Tween>();
        static int s_LastUpdateFrame = -1;

        static TweenManager() { Engine.BeforeUpdate += Update; }

        internal static void Add(Tween t)
        {
            if (Time.frameCount < s_LastUpdateFrame) { ClearAll(); s_LastUpdateFrame = -1; }
            s_Active.Add(t);
        }

        internal static void ClearAll()
        {
            foreach (var t in s_Active.ToArray()) t.KillSilently();
            s_Active.Clear();
        }

        static void Update()
        {
            // Engine.Reset restarts the frame count: the tweens of before belong to destroyed objects.
            if (Time.frameCount <= s_LastUpdateFrame) ClearAll();
            s_LastUpdateFrame = Time.frameCount;
            foreach (var t in s_Active.ToArray())
            {
                if (!t.active || t.isSequenced) continue;
                if (t.TargetDestroyed) { t.DoKill(false); continue; }
                if (!t.isPlaying) continue;
                float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                t.Advance((double)dt * DOTween.timeScale * t.timeScale);
            }
            s_Active.RemoveAll(t => !t.active || t.isSequenced);
        }
    }

    internal static class EaseManager
    {
        const double HalfPi = Math.PI / 2;

        internal static double Evaluate(Ease ease, double t, double s)
        {
            if (t <= 0) return ease == Ease.INTERNAL_Zero ? 1 : 0;
            if (t >= 1) return 1;
            switch (ease)
            {
                case Ease.InSine: return 1 - Math.Cos(t * HalfPi);
                case Ease.OutSine: return Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5 * (Math.Cos(Math.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InOutQuad: return t < 0.5 ? 2 * t * t : -2 * t * t + 4 * t - 1;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Pow(t - 1, 3) + 1;
                case Ease.InOutCubic: return t < 0.5 ? 4 * t * t * t : Pow(2 * t - 2, 3) / 2 + 1;
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1 - Pow(t - 1, 4);
                case Ease.InOutQuart: return t < 0.5 ? 8 * Pow(t, 4) : 1 - Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return Pow(t - 1, 5) + 1;
                case Ease.InOutQuint: return t < 0.5 ? 16 * Pow(t, 5) : Pow(2 * t - 2, 5) / 2 + 1;
                case Ease.InExpo: return Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return 1 - Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (Math.Sqrt(1 - Pow(-2 * t + 2, 2)) + 1) / 2;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: return (t - 1) * (t - 1) * ((s + 1) * (t - 1) + s) + 1;
                case Ease.InOutBack:
                    s *= 1.525;
                    return t < 0.5 ? Pow(2 * t, 2) * ((s + 1) * 2 * t - s) / 2 : (Pow(2 * t - 2, 2) * ((s + 1) * (t * 2 - 2) + s) + 2) / 2;
                case Ease.InElastic: return -Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3));
                case Ease.OutElastic: return Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1;
                case Ease.InOutElastic:
                    return t < 0.5 ? -(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2
                                   : Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5)) / 2 + 1;
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                case Ease.INTERNAL_Zero: return 1;
                default: return t; // Linear, Flash family, Unset
            }
        }

        static double Pow(double x, int n) => Math.Pow(x, n);

        static double OutBounce(double t)
        {
            const double n = 7.5625, d = 2.75;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5 / d) * t + 0.75;
            if (t < 2.5 / d) return n * (t -= 2.25 / d) * t + 0.9375;
            return n * (t -= 2.625 / d) * t + 0.984375;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

// Imported by src/GameHelper.cs only.
namespace DG.Tweening.Plugins.Core.PathCore { internal static class NamespacePlaceholder { } }
