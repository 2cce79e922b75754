// Stand-in for torneTec.Common.ComBase (the XDesk frame's common COM helpers). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.Common.ComBase
{
    /// <summary>
    /// Common helpers for COM objects.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
