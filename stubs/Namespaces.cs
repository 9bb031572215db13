// Stand-in for plug-in namespaces that src/ only imports (EasyTouch, DuloGames UI, JKFrame, Plugins, Unity's
// Android notifications): each holds
// one internal placeholder type, since a namespace must contain a type for `using` to compile.
namespace HedgehogTeam.EasyTouch { internal static class NamespacePlaceholder { } }
namespace DuloGames.UI { internal static class NamespacePlaceholder { } }
namespace JKFrame { internal static class NamespacePlaceholder { } }
namespace Plugins { internal static class NamespacePlaceholder { } }
namespace Unity.Notifications.Android { internal static class NamespacePlaceholder { } }
