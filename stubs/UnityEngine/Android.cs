// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJavaRunnable):
// a Java class name is looked up among the C# stand-ins marked [JavaClass] (stubs/Sdk), whose members are called by
// name through reflection; listeners given as AndroidJavaProxy are called back by method name, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public readonly string Name;
        public JavaClassAttribute(string name) { Name = name; }
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, Type> s_Classes;
        internal readonly Type m_Type;
        internal readonly object m_Object;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Type = FindClass(className);
            m_Object = Bridge.Construct(m_Type, args);
        }

        internal AndroidJavaObject(Type type, object obj) { m_Type = type; m_Object = obj; }

        internal static Type FindClass(string className)
        {
            if (s_Classes == null)
                s_Classes = typeof(AndroidJavaObject).Assembly.GetTypes()
                    .Select(t => (t, a: t.GetCustomAttribute<JavaClassAttribute>()))
                    .Where(p => p.a != null).ToDictionary(p => p.a.Name, p => p.t);
            if (s_Classes.TryGetValue(className, out var type)) return type;
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public void Call(string methodName, params object[] args) => Bridge.Call(m_Type, m_Object, methodName, args);
        public T Call<T>(string methodName, params object[] args) => Bridge.To<T>(Bridge.Call(m_Type, m_Object, methodName, args));
        public void CallStatic(string methodName, params object[] args) => Bridge.Call(m_Type, null, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Bridge.To<T>(Bridge.Call(m_Type, null, methodName, args));
        public T Get<T>(string fieldName) => Bridge.To<T>(Bridge.Field(m_Type, fieldName, false).GetValue(m_Object));
        public T GetStatic<T>(string fieldName) => Bridge.To<T>(Bridge.Field(m_Type, fieldName, true).GetValue(null));
        public void Set<T>(string fieldName, T val)
        {
            var f = Bridge.Field(m_Type, fieldName, false);
            f.SetValue(m_Object, Bridge.Arg(Bridge.Unwrap(val), f.FieldType, out var v) ? v : val);
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose releases the global JNI reference
        /// the object holds; here the wrapped C# object is left to the garbage collector.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null) { }
    }

    /// <summary>A C# implementation of a Java interface: the Java side calls its methods by name.</summary>
    public class AndroidJavaProxy
    {
        internal readonly string m_Interface;
        public AndroidJavaProxy(string javaInterface) { m_Interface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            var m = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException("No such proxy method: " + m_Interface + "." + methodName);
            var ps = m.GetParameters();
            var call = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                call[i] = Bridge.Arg(Bridge.Wrap(args[i]), ps[i].ParameterType, out var v) ? v : args[i];
            var result = Bridge.Invoke(m, this, call);
            return result == null ? null : result as AndroidJavaObject ?? new AndroidJavaObject(result.GetType(), result);
        }
    }

    static class Bridge
    {
        /// <summary>Java objects cross as AndroidJavaObject; strings and primitives as themselves.</summary>
        internal static object Wrap(object o)
            => o == null || o is string || o.GetType().IsPrimitive || o is AndroidJavaObject || o is AndroidJavaProxy
                ? o : new AndroidJavaObject(o.GetType(), o);

        internal static object Unwrap(object o) => o is AndroidJavaObject j ? j.m_Object : o;

        internal static bool Arg(object o, Type type, out object value)
        {
            value = o;
            if (o == null) return !type.IsValueType;
            if (type.IsInstanceOfType(o)) return true;
            if (o is AndroidJavaRunnable r && type == typeof(Action)) { value = new Action(r); return true; }
            if (o is IConvertible && (type.IsPrimitive || type == typeof(string)))
            {
                try { value = Convert.ChangeType(o, type); return true; } catch (Exception) { return false; }
            }
            return false;
        }

        internal static T To<T>(object o)
        {
            if (o == null) return default;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)Wrap(o);
            if (o is T t) return t;
            return (T)Convert.ChangeType(o, typeof(T));
        }

        static object[] Match(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return null;
            var call = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                if (!Arg(Unwrap(args[i]), ps[i].ParameterType, out call[i])) return null;
            return call;
        }

        internal static object Invoke(MethodBase m, object target, object[] call)
        {
            try { return m is ConstructorInfo c ? c.Invoke(call) : m.Invoke(target, call); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        internal static object Construct(Type type, object[] args)
        {
            args = args ?? new object[0];
            foreach (var c in type.GetConstructors())
            {
                var call = Match(c.GetParameters(), args);
                if (call != null) return Invoke(c, null, call);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.Name + ".<init>");
        }

        internal static object Call(Type type, object target, string name, object[] args)
        {
            args = args ?? new object[0];
            var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (var m in type.GetMethods(flags).Where(mi => mi.Name == name))
            {
                var call = Match(m.GetParameters(), args);
                if (call != null) return Invoke(m, target, call);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.Name + "." + name);
        }

        internal static FieldInfo Field(Type type, string name, bool isStatic)
            => type.GetField(name, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
               ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.Name + "." + name);
    }
}
