// Stand-in for UnityEngine.GameObject: components, activation (driving OnEnable/OnDisable), tags, layers, scenes.
// An object that stands for art or a prefab the project does not have (a "placeholder") creates a component on
// demand when GetComponent asks for one it lacks, as the missing prefab would have held it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroy;
        internal bool m_Placeholder;
        internal bool m_IsAsset; // a prefab loaded from a bundle: in no scene, never awake; its copies are
        internal int m_SceneHandle;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            m_SceneHandle = SceneManagement.SceneManager.s_ActiveHandle;
            s_All.Add(this);
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string can be set as a tag in this stub, where Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_IsAsset) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after) Lifecycle.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_GameObject = this;
            if (comp is Transform nt)
            {
                nt.m_LocalPosition = m_Transform.m_LocalPosition; nt.m_LocalRotation = m_Transform.m_LocalRotation; nt.m_LocalScale = m_Transform.m_LocalScale;
                var parent = m_Transform.m_Parent;
                foreach (var child in m_Transform.m_Children.ToArray()) child.SetParentRaw(nt);
                m_Transform.SetParentRaw(null);
                nt.SetParentRaw(parent);
                m_Components[m_Components.IndexOf(m_Transform)] = nt;
                m_Transform.m_Destroyed = true;
                m_Transform = nt;
                return nt;
            }
            m_Components.Add(comp);
            if (m_Placeholder) Placeholders.Fill(comp);
            Lifecycle.ComponentAdded(comp);
            return comp;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            if (m_Placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return AddComponent(type);
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Walk(this, includeInactive))
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && c is T t) return t;
            // On a placeholder, a missing concrete component type is added to this object itself
            // and returned, where Unity gives null.
            if (m_Placeholder && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract) return (T)(object)AddComponent(typeof(T));
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in Walk(this, includeInactive))
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            // In this stub inactive objects are searched too, where Unity returns components only
            // from active GameObjects.
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                foreach (var c in t.m_GameObject.m_Components)
                    if (!c.m_Destroyed && c is T r) return r;
            return default;
        }

        static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (var child in root.m_Transform.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                foreach (var g in Walk(child.m_GameObject, includeInactive)) yield return g;
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var go in s_All.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent == null && go.name == parts[0] && go.activeInHierarchy)
                    {
                        var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return s_All.FirstOrDefault(g => !g.m_Destroyed && g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => s_All.FirstOrDefault(g => !g.m_Destroyed && g.tag == tag && g.activeInHierarchy);
        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => s_All.Where(g => !g.m_Destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
