// Replacement for the BriefFiniteElementNet library (not that library itself): the namespaces that
// BenchmarkRunner names in its using directives and takes nothing from. A namespace only exists in an
// assembly with a type in it, so each holds one internal marker.
namespace BriefFiniteElementNet { internal static class NamespaceMarker { } }
namespace BriefFiniteElementNet.Common { internal static class NamespaceMarker { } }
namespace BriefFiniteElementNet.Elements { internal static class NamespaceMarker { } }
namespace BriefFiniteElementNet.Sections { internal static class NamespaceMarker { } }
