// Stand-in for the Metrics plug-in (namespace Metrics). Files in src/ still have its using line but
// call nothing in it (checked against all of src/), so only the namespace is declared here; the
// internal class is an anchor for the using line, not an API.

namespace Metrics
{
    internal static class NamespaceAnchor { }
}
