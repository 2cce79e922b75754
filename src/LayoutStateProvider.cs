/*
 * Answers questions about what the layouter is busy with by reading flags held by the experiment
 * access, the document factory, the document manager and the helpers. The members are implemented
 * explicitly, so they can be read only through ILayoutStateProvider.
 */
using torneTec.Common.Visualization.Layouter;

namespace torneTec.Visualization.Layouter
{
    public class LayoutStateProvider : ILayoutStateProvider
    {
        bool ILayoutStateProvider.IsExperimentLoading
        {
            get
            {
                return LayouterExperimentAccess.Instance.IsLoading;
            }
        }

        bool ILayoutStateProvider.IsLoading
        {
            get
            {
                return LayoutDocumentFactory.Instance.IsLoading;
            }
        }

        bool ILayoutStateProvider.IsCopying
        {
            get
            {
                // Reads false when the document manager is not a LayoutDocumentManager.
                return (LayouterExperimentAccess.Instance.Owner.DocumentManager as LayoutDocumentManager)?.IsLayoutCopying ?? false;
            }
        }

        bool ILayoutStateProvider.IsClosing
        {
            get
            {
                return LayouterExperimentAccess.Instance.IsClosing;
            }
        }
        bool ILayoutStateProvider.IsRemoving
        {
            get
            {
                return LayouterExperimentAccess.Instance.IsRemoving;
            }
        }

        bool ILayoutStateProvider.IsImporting
        {
            get
            {
                return XDeskLayouterHelpers.ImportLayoutWithoutExperiment;
            }
        }
    }
}
