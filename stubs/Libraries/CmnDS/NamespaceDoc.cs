// Stand-in for CmnDS (the XDesk frame's common command library). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace CmnDS
{
    /// <summary>
    /// The frame's common command types.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
