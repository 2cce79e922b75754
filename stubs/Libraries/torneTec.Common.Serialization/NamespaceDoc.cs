// Stand-in for torneTec.Common.Serialization (the XDesk frame's common serialization helpers). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.Common.Serialization
{
    /// <summary>
    /// Common serialization helpers.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
