// Stand-in for torneTec.ProjectExperimentNXInternalLib5.Events (the XDesk frame's project manager, NX part, events). src/ only imports this namespace
// (a using directive) and uses none of its types; this placeholder makes the namespace exist.
namespace torneTec.ProjectExperimentNXInternalLib5.Events
{
    /// <summary>
    /// The events of the project manager's NX (next) generation.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
