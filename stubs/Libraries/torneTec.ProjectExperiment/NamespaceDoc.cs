// Stand-in for torneTec.ProjectExperiment (the XDesk frame's project and experiment API). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.ProjectExperiment
{
    /// <summary>
    /// The frame's public project and experiment API.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
