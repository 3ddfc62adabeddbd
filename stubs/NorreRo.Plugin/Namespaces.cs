// Stand-in for the host's SDK: two namespaces that Guest Guide imports and uses nothing from
// directly; their types live in NorreRo.Plugin here.
namespace NorreRo.Plugin.Models { internal static class NamespaceMarker { } }
namespace NorreRo.Plugin.Abstractions { internal static class NamespaceMarker { } }
