// Stands in for UnityEngine.Scripting (PreserveAttribute, a hint to code stripping; nothing to do here).
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute { }
}
