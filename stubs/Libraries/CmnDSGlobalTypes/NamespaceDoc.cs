// Stand-in for CmnDSGlobalTypes (the XDesk frame's global types library). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace CmnDSGlobalTypes
{
    /// <summary>
    /// The frame's global types.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
