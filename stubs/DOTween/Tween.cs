// Stand-in for DOTween's core (DG.Tweening: Tween, Tweener, Sequence, Ease, LoopType, the callbacks and the tween
// manager). Tweens advance with the stand-in player loop (Engine.BeforeUpdate), by Time.deltaTime, or by
// Time.unscaledDeltaTime after SetUpdate(true) so they run while Time.timeScale is 0. As in DOTween: a tween
// starts on the frame after it is made, takes its start value when it starts (after its delay), eases (OutQuad by
// default, Linear for Sequences), loops (Restart/Yoyo, -1 = forever), sets its end value exactly when it completes,
// fires OnComplete, and is killed when complete unless SetAutoKill(false). Safe mode: an error in a callback is
// logged as a warning; a tween whose target (a UnityEngine.Object) was destroyed, or whose setter throws, is killed
// quietly (inside a Sequence only that tween is dropped). Engine.Reset is noticed (the frame count goes back) and kills every tween without callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InBack, INTERNAL_Custom }

    public enum LoopType { Restart, Yoyo }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object target;
        internal double duration, delay, elapsedDelay, fullPosition;
        internal int loops = 1;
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
            int loop;
            double pos;
            if (complete) { to = full; loop = loops - 1; pos = duration; }
            else if (duration <= 0) { loop = 0; pos = 0; }
            else
            {
                loop = (int)Math.Min(int.MaxValue, Math.Floor(to / duration + 1e-9));
                pos = Math.Max(0, to - loop * duration);
            }
            fullPosition = to;
            bool wasComplete = isComplete;
            isComplete = complete;
            if (complete) isPlaying = false;
            try
            {
                if (!startedOnce)
                {
                    startedOnce = true;
                    Startup();
                }
                Render(loop, pos, callbacks);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("DOTween: the target or a field of a tween is missing, the tween is dropped (" + ex.Message + ")");
                return false;
            }
            if (callbacks && complete && !wasComplete && active) Fire(onComplete);
            return true;
        }

        /// <summary>Back to the start of the first loop, applying the start state if the tween has played.</summary>
        internal void DoRewind(bool includeDelay)
        {
            if (includeDelay) { elapsedDelay = 0; delayComplete = delay <= 0; }
            fullPosition = 0; isComplete = false;
            if (startedOnce)
            {
                try { Render(0, 0, false); }
                catch (Exception ex) { Debug.LogWarning("DOTween: rewind failed (" + ex.Message + ")"); }
            }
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
        internal Tweener() : base(Ease.OutQuad) { }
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
            m_Setter(k == 1 ? endValue : k == 0 ? startValue : m_Lerp(startValue, endValue, k));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> m_Tweens = new List<Tween>();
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
                // Forward: nested tweens reached by p, by start time, then in the order they were added.
                var order = new List<(double at, int index)>();
                for (int i = 0; i < m_Tweens.Count; i++) order.Add((m_Tweens[i].seqStart, i));
                order.Sort();
                foreach (var (at, index) in order)
                {
                    if (!active) return;
                    if (at > p + 1e-9) continue;
                    var t = m_Tweens[index];
                    double local = Math.Min(p - t.seqStart, t.FullDuration);
                    if (!t.seqRendered || local != t.seqLastLocal) RenderNested(t, local, callbacks);
                }
            }
            else
            {
                // Backward (rewind or yoyo): undo in reverse order, no callbacks.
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
                t.Advance(dt);
            }
            s_Active.RemoveAll(t => !t.active || t.isSequenced);
        }
    }

    internal static class EaseManager
    {
        internal static double Evaluate(Ease ease, double t, double s)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            switch (ease)
            {
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                default: return t; // Linear
            }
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
