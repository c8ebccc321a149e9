// Stand-in for the Unity engine's Profiling package (not Unity itself): the namespace CityWallBuilder
// names in its using directives and takes nothing from. A namespace only exists in an assembly with a
// type in it, so it holds one internal marker.
namespace Unity.Profiling { internal static class NamespaceMarker { } }
