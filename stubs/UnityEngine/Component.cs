// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the lifecycle messages are sent by Lifecycle,
// coroutines and Invoke run on the player loop (Engine). A destroyed component's gameObject (and transform) throws
// MissingReferenceException, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's component base classes, keeping the lifecycle flags and coroutine list that
    /// Lifecycle and Engine read and set, and handing coroutines and Invoke calls on to Engine.
    /// </summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>
        /// A destroyed Transform still returns its GameObject here, whereas Unity throws
        /// MissingReferenceException for it as for any other destroyed component.
        /// </summary>
        public GameObject gameObject => m_Destroyed && !(this is Transform) ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : m_GameObject;
        public Transform transform => gameObject?.transform;
        /// <summary>
        /// Tag and name go straight to the GameObject with no destroyed check, so a destroyed
        /// component still answers here, where Unity would throw.
        /// </summary>
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        internal virtual void ResetForClone(GameObject owner)
        {
            m_GameObject = owner;
            m_Destroyed = false;
            NewId();
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed)
                {
                    if (value) Lifecycle.Enable(mb); else Lifecycle.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_StartPending, m_EnabledSent;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Awoken = m_Started = m_StartPending = m_EnabledSent = false;
            m_Coroutines = new List<Coroutine>();
        }


        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            Engine.StartCoroutine(co);
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var result = Lifecycle.Send(this, methodName, value == null ? null : new[] { value });
            return result is IEnumerator e ? StartCoroutine(e) : null;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            m_Coroutines.Remove(routine);
        }
        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) co.Stop();
            m_Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }
}
