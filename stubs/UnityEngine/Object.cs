// Stand-in for UnityEngine.Object: names, Instantiate (deep copy of a hierarchy), Destroy with Unity's null
// semantics (a destroyed object compares equal to null), DontDestroyOnLoad and FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        internal int m_InstanceID = s_NextId++;
        internal void NewId() => m_InstanceID = s_NextId++;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }

        public int GetInstanceID() => m_InstanceID;
        public override string ToString() => name;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent);

        static Object CloneObject(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original is Component c ? c.gameObject : original as GameObject;
            if (srcGo == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.m_Destroyed = false;
                copy.NewId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Value is Component comp && !(comp is Transform)) RemapFields(comp, map);
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            Lifecycle.ActivateNew(clone);
            return original is Component ? map[original] : clone;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_Placeholder = src.m_Placeholder;
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            map[st] = dt;
            foreach (var comp in src.m_Components)
            {
                if (comp is Transform || comp.m_Destroyed) continue;
                var cc = (Component)comp.MemberwiseClone();
                cc.ResetForClone(go);
                if (cc is MonoBehaviour && cc.GetType().Assembly != typeof(Object).Assembly) ResetUnserialized(cc);
                go.m_Components.Add(cc);
                map[comp] = cc;
            }
            foreach (Transform child in st.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                var childGo = CloneHierarchy(child.gameObject, map);
                childGo.transform.SetParentRaw(dt);
            }
            return go;
        }

        // Unity copies a script through its serialized fields: the others start as a new instance has them (a list
        // or dictionary of the original is not shared, event handlers are not carried over).
        static void ResetUnserialized(Component comp)
        {
            object fresh = Activator.CreateInstance(comp.GetType(), true);
            for (Type t = comp.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetCustomAttribute<NonSerializedAttribute>() != null)
                        f.SetValue(comp, f.GetValue(fresh));
        }

        /// <summary>
        /// Only fields holding an Object, an Object array or a List of Objects are remapped and
        /// given a copy here. Any other serialized list, array or nested class instance stays
        /// shared with the original through MemberwiseClone, and Object references inside it keep
        /// pointing at the original hierarchy. Unity deep-copies serialized data and remaps
        /// references within nested serializable classes too.
        /// </summary>
        static void RemapFields(Component comp, Dictionary<Object, Object> map)
        {
            for (Type type = comp.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    object v = f.GetValue(comp);
                    if (v is Object o)
                    {
                        if (map.TryGetValue(o, out var n)) f.SetValue(comp, n);
                    }
                    else if (v is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var na = (Array)arr.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out var ne)) na.SetValue(ne, i);
                        f.SetValue(comp, na);
                    }
                    else if (v is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                             && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        var nl = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out var ne) ? ne : e);
                        f.SetValue(comp, nl);
                    }
                }
            }
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Lifecycle.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            // allowDestroyingAssets is not read in this stub, unlike Unity, which refuses to
            // destroy an asset unless it is true.
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroy = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { result.Add(go); continue; }
                foreach (var comp in go.m_Components)
                    if (!comp.m_Destroyed && type.IsInstanceOfType(comp)
                        && (includeInactive || !(comp is Behaviour b) || b.enabled)) result.Add(comp);
            }
            return result.ToArray();
        }
    }
}
