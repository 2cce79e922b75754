// Stand-in for Dsp.Vis.CtoCSharp.Conversion (the Visualization's conversion library). VariableAccessManager.cs
// imports this namespace but uses none of its types (IConnectionConverter is in
// torneTec.Visualization.Common.Elements); this type only keeps the import resolvable.
namespace Dsp.Vis.CtoCSharp.Conversion
{
    /// <summary>
    /// The conversion library of the Visualization (none of its types is used by the Layouter).
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
