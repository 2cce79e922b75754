/*
 * Places dropped variables onto the active layout by passing them to Configuration together with
 * that layout's instrument container. It returns false without acting when there is no owner, no
 * document manager, or no active layout document, or when that layout is locked. The change is
 * wrapped in one undo step.
 */
using torneTec.Common.Visualization.Layouter;
using torneTec.Common.VisualizationCommonClasses.VariablesManagement;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    internal sealed class LayoutManagementServices : ILayoutManagementServices
    {
        public bool VisualizeVariables(IVaVariableInfos variableInfos)
        {
            bool visualized = false;
            IXDeskLayouter owner = LayouterExperimentAccess.Instance.Owner;
            if (owner != null)
            {
                ILayoutDocumentManager documentManager = owner.DocumentManager;
                if (documentManager != null)
                {
                    if (documentManager.ActiveDocument is LayoutDocument layout && !layout.Locked)
                    {
                        // StartUndo and EndUndo bracket the configuration call so the whole
                        // visualization is recorded as a single undo step.
                        layout.StartUndo(Resources.DISPLAYNAME_VisualizeVariables);
                        object targetInstrumentContainer = LayouterExperimentAccess.Instance.Owner.DocumentManager.ActiveDocument.InstrumentContainer;
                        visualized = Configuration.Instance.VisualizeVariables(variableInfos, targetInstrumentContainer);
                        layout.EndUndo();
                    }
                }
            }

            return visualized;
        }
    }
}
