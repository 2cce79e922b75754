// Stand-in for torneTec.Singleton (the XDesk frame's singleton helpers). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.Singleton
{
    /// <summary>
    /// Helpers for singletons.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
