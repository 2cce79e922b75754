// Stand-in for torneTec.ProjectExperimentNXInternalLib5 (the XDesk frame's project manager, NX part). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.ProjectExperimentNXInternalLib5
{
    /// <summary>
    /// The project manager's types of the NX (next) generation.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
