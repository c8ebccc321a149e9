// Stand-in for the Unity engine's Burst and Profiling packages (not Unity itself): the namespaces
// CityWallBuilder names in its using directives and takes nothing from. A namespace only exists in
// an assembly with a type in it, so each holds one internal marker.
namespace Unity.Burst { internal static class NamespaceMarker { } }
namespace Unity.Profiling { internal static class NamespaceMarker { } }
