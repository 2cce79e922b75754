// Stand-in for XDeskLayouterTypes (the type library of the XDesk Layouter component). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace XDeskLayouterTypes
{
    /// <summary>
    /// The Layouter component's type library.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
