// Namespaces that src/ imports but takes no members from.
namespace Torrarex.GameEngine.Cinematography
{
    /// <summary>
    /// An empty class is enough for a namespace to exist, so a using directive that names it
    /// compiles; each marker below works the same way.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace Torrarex.GameEngine.Utils
{
    internal static class NamespaceMarker { }
}

namespace Torrarex.GameEngine.Scenes.Cameras
{
    internal static class NamespaceMarker { }
}

namespace Torrarex.GameEngine.Scenes.Resources
{
    internal static class NamespaceMarker { }
}

namespace Torrarex.Win10.Core.Performance
{
    internal static class NamespaceMarker { }
}
