// Stand-in for UnityEngine animation: Animator keeps the parameters set on it (readable back), its speed and
// controller; no state machine runs (Play/CrossFade do nothing). AnimationCurve evaluates linearly between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum HumanBodyBones { Hips = 0, Spine = 7, Chest = 8, Neck = 9, Head = 10 }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Floats = new Dictionary<string, float>(m_Floats);
            m_Bools = new Dictionary<string, bool>(m_Bools);
        }

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out var v) && v;
        // A trigger stays set (GetBool reads it) until ResetTrigger: no state machine consumes it.
        public void SetTrigger(string name) => m_Bools[name] = true;
        public void ResetTrigger(string name) => m_Bools[name] = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { }

        /// <summary>Without an avatar: the descendant named after the bone, else the animator's own transform.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            foreach (var t in gameObject.GetComponentsInChildren<Transform>(true))
                if (t.name == bone) return t;
            return transform;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set { m_Keys.Clear(); if (value != null) m_Keys.AddRange(value); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            m_Keys.Insert(i, key);
            return i;
        }

        /// <summary>Linear between keys, held flat before the first and after the last; 0 with no keys.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            for (int i = 1; i < m_Keys.Count; i++)
            {
                Keyframe a = m_Keys[i - 1], b = m_Keys[i];
                if (time <= b.time)
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return m_Keys[m_Keys.Count - 1].value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
