// Stand-in for torneTec.Common.VisualizationCommonClasses.VariablesManagement (the frame's common variables
// management classes). LayoutManagementServices.cs imports this namespace but uses none of its types; this type
// only keeps the import resolvable.
namespace torneTec.Common.VisualizationCommonClasses.VariablesManagement
{
    /// <summary>
    /// The common classes for the management of variables (none of them is used by the Layouter).
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
