// Stand-in for small parts of UnityEngine: UnityEngine.Serialization, UnityEngine.Assertions (imported by src/
// only) and Gizmos (editor drawing; does nothing in a player).

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Serialization
{
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
