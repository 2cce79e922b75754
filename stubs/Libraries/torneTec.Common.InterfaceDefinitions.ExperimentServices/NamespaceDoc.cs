// Stand-in for torneTec.Common.InterfaceDefinitions.ExperimentServices (interfaces shared by the XDesk frame's components: experiment services). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.Common.InterfaceDefinitions.ExperimentServices
{
    /// <summary>
    /// Interfaces of the services around experiments.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
