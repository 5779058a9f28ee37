// Stand-in for the Opencoding console plug-in (namespaces Opencoding.Console,
// Opencoding.CommandHandlers, Opencoding.CommandHandlerSystem). Files in src/ still have its using
// line but call nothing in it (checked against all of src/), so only the namespace is declared
// here; the internal class is an anchor for the using line, not an API.

namespace Opencoding.Console
{
    internal static class NamespaceAnchor { }
}

namespace Opencoding.CommandHandlers
{
    internal static class NamespaceAnchor { }
}

namespace Opencoding.CommandHandlerSystem
{
    internal static class NamespaceAnchor { }
}
