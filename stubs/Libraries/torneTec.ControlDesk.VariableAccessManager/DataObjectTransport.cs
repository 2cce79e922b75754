// Stand-in for torneTec.ControlDesk.VariableAccessManager (the host's variable access manager library). src/ only
// imports this namespace (LayoutDocument.cs, ConnectionFileExporter.cs); the DataObjectTransport that
// LayoutDocument.cs sets resolves to torneTec.Visualization.DataObjectTransport (the enclosing namespace wins), so
// this placeholder only makes the namespace exist.
namespace torneTec.ControlDesk.VariableAccessManager
{
    /// <summary>
    /// The host's variable access manager types.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
