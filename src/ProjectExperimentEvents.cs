/*
 * Receives project manager notifications over a COM connection point and passes the project and
 * experiment update notifications on as .NET events. Connect finds the connection point and
 * advises this object, then registers it with LayouterProjectAccess and LayouterExperimentAccess,
 * the targets of the forwarded events; it also registers the locked-layout image as an icon.
 * Navigator item additions and removals are filtered to items of this component and reflected in
 * the layout navigator bindings, while most other callbacks are empty. Disconnect unregisters and
 * unadvises.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Ps = torneTec.ProjectExperimentInternalLib5;
using torneTec.Common.Types.ExtensionMethods;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    internal class ProjectExperimentEvents : LayouterComponentBase, IProjectExperimentEvents, Ps.IDSProjectManagerEvents4
    {
        #region IProjectExperimentEvents

        public event ExperimentEventHandler ExperimentUpdatedEvent;
        public event ExperimentEventHandler ExperimentUpdatingEvent;
        public event ProjectEventHandler ProjectUpdatedEvent;
        public event ProjectEventHandler ProjectUpdatingEvent;

        #endregion

        private IConnectionPoint connectionPoint;
        private int cookie;

        #region LayouterComponentBase

        public override void Connect()
        {
            if (Owner.ProjectManager is Ps.IDSProjectManager projectManager)
            {
                if (projectManager is IConnectionPointContainer container)
                {
                    // The connection point is identified by the base events interface's GUID, not
                    // by the derived interface this class implements.
                    Guid guid = typeof(Ps.IDSProjectManagerEvents).GUID;     // hardcoded guid from assembly
                    container.FindConnectionPoint(ref guid, out connectionPoint);
                    // Advise does nothing if no connection point was found.
                    Advise();
                }

                // Runs even when the project manager is not a connection point container; the
                // returned icon id is stored for locked layouts.
                LayouterExperimentAccess.Instance.LockedLayoutIconId = projectManager.AddIcon(Resources.LockedLayoutModeImage.GetHicon().ToObjectPtr());
            }
        }

        public override void Disconnect()
        {
            Unadvise();
        }

        #endregion

        #region IDSProjectManagerEvents

        public int ExperimentActionFinished(Ps.IDSExperiment experiment, Ps.UpdateReason reason, int turn)
        {
            return 0;
        }

        public void ExperimentUpdated(Ps.IDSExperiment experiment, Ps.UpdateReason reason)
        {
            // forward to LayouterExperimentAccess
            ExperimentUpdatedEvent?.Invoke(experiment, reason);
        }

        public void ExperimentUpdating(Ps.IDSExperiment experiment, Ps.UpdateReason reason)
        {
            // forward to LayouterExperimentAccess
            ExperimentUpdatingEvent?.Invoke(experiment, reason);
        }

        public void GainFocus(Ps.NavigatorItems selectedItems, int newCookie)
        {
        }

        public void ItemAdded(Ps.IDSNavigatorItem item)
        {
            // Only items that pass VerifyItem are inserted, under their parent.
            if (VerifyItem(item))
            {
                LayouterExperimentAccess.Instance.InsertItemInternal(item, item.Parent, true);
            }
        }

        public void ItemAdding(Ps.IDSNavigatorItem item, Ps.ItemScope scopeAddingInto)
        {
        }

        public void ItemRemoved(Ps.IDSNavigatorItem item, Ps.ItemScope scopeRemovedFrom, int fileWillBeDeleted)
        {
            // Acts only for document items of this component, while the navigator is not ignoring
            // notifications and the layout navigator is enabled.
            if (!ProjectNavigatorAccess.Instance.IgnoreNotify
                && item != null && item.ComponentName == XDeskLayouterHelpers.ComponentName && 
                item.Type == Ps.ItemType.ITEM_TYPE_DOCUMENT && Configuration.Instance.LayoutNavigatorSupported)
            {
                if (item is Ps.IDSNavigatorItem4 item4)
                {
                    // The item's unique id, as a string, is the key of both bindings removed
                    // below.
                    string guid = item4.UniqueID.ToString();

                    ProjectNavigatorItem layoutItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorItem>(guid);
                    if (layoutItem != null)
                    {
                        layoutItem.IgnoreParentChanged = false;
                        VirtualObjectTracker.Instance.RemoveBinding(guid, layoutItem);
                    }

                    NavigatorInfoItem layoutGroupItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(guid);
                    if (layoutGroupItem != null)
                    {
                        VirtualObjectTracker.Instance.RemoveBinding(guid, layoutGroupItem);
                        // Unlike the plain navigator item, the group item is also taken out of the
                        // navigator.
                        layoutGroupItem.RemoveFromNavigator(true);
                    }
                }
            }
        }

        public void ItemRemoving(Ps.IDSNavigatorItem item, int fileWillBeDeleted)
        {
        }

        public void ItemUpdated(Ps.IDSNavigatorItem item, Ps.UpdateReason reason)
        {
        }

        public void ItemUpdating(Ps.IDSNavigatorItem item, Ps.UpdateReason reason)
        {
        }

        public void LoseFocus(Ps.NavigatorItems selectedItems, int newCookie)
        {
        }

        public int ProjectActionFinished(Ps.IDSProject project, Ps.UpdateReason reason, int turn)
        {
            // Passes the turn value back unchanged.
            return turn;
        }

        public void ProjectOpenedFromBackup(Ps.IDSProject project, string fullArchivePath)
        {
        }

        public void ProjectOpeningFromBackup(string projectName, string fullArchivePath)
        {
        }

        public void ProjectRootUpdated()
        {
        }

        public void ProjectRootUpdating()
        {
        }

        public void ProjectUpdated(Ps.IDSProject project, Ps.UpdateReason reason)
        {
            // forward to LayouterProjectAccess
            ProjectUpdatedEvent?.Invoke(project, reason);
        }

        public void ProjectUpdating(Ps.IDSProject project, Ps.UpdateReason reason)
        {
            // forward to LayouterProjectAccess
            ProjectUpdatingEvent?.Invoke(project, reason);
        }

        #endregion

        #region IDSProjectManagerEvents3

        public void ActiveProjectBackedUp(string fullArchivePath)
        {
        }

        public void ActiveProjectBackingUp(string fullArchivePath)
        {
        }

        #endregion

        #region Private Methods

        private bool VerifyItem(Ps.IDSNavigatorItem item)
        {
            bool situationValid = false;

            // Nothing is accepted while the navigator is unsupported or notifications are being
            // ignored.
            if (Configuration.Instance.NavigatorSupported && !ProjectNavigatorAccess.Instance.IgnoreNotify)
            {
                // Check if item belongs to XDeskLayouter
                while (item != null && !situationValid && item.Type != Ps.ItemType.ITEM_TYPE_PROJECT)
                {
                    // Walks from the item up through its parents, stopping at the project item,
                    // and accepts the first one owned by this component or named like the layout
                    // base folder. Example: a folder nested inside the layout base folder is
                    // accepted once the walk reaches the base folder.
                    situationValid = item.ComponentName == XDeskLayouterHelpers.ComponentName || 
                        item.DisplayName == XDeskLayouterHelpers.LayoutBaseFolder;
                    item = item.Parent;
                }
            }

            return situationValid;
        }

        private void Advise()
        {
            // Clears any earlier subscription first, so at most one cookie and one registration
            // exist.
            Unadvise();

            if (connectionPoint != null)
            {
                connectionPoint.Advise(this, out cookie);
                // Registration with the access classes happens only when a connection point exists
                // and has been advised.
                LayouterProjectAccess.Instance.RegisterEvents(this);
                LayouterExperimentAccess.Instance.RegisterEvents(this);
            }
        }

        private void Unadvise()
        {
            if (connectionPoint != null && cookie != 0)
            {
                // Unregisters before unadvising, then drops the connection point, so a later
                // Connect must look it up again. With a zero cookie nothing happens.
                LayouterProjectAccess.Instance.UnregisterEvents(this);
                LayouterExperimentAccess.Instance.UnregisterEvents(this);
                connectionPoint.Unadvise(cookie);
                connectionPoint = null;
                cookie = 0;
            }
        }

        #endregion
    }
}
