// Stand-in for UnityEngine animation: Animator keeps the parameters set on it (readable back) and its controller;
// no state machine runs (CrossFade does nothing). An AnimationCurve holds no keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { CullUpdateTransforms = 1 }
    public enum HumanBodyBones { Head = 10 }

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

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out var v) && v;
        // A trigger stays set (GetBool reads it) until ResetTrigger: no state machine consumes it.
        public void SetTrigger(string name) => m_Bools[name] = true;
        public void ResetTrigger(string name) => m_Bools[name] = false;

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

    /// <summary>A curve the scene sets; its keys are scene data that the stand-in does not hold, so it has none
    /// and evaluates to 0, as an empty curve does.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public int length => 0;
        public float Evaluate(float time) => 0f;
    }
}
