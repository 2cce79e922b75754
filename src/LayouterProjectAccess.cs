/*
 * Keeps layout bookkeeping in step with the lifecycle of a project. RegisterEvents subscribes to a
 * project's updating and updated events and UnregisterEvents removes those handlers. A close
 * clears the unique ID registry and marks unique IDs as not loaded. That cleanup runs on every
 * updated-close, and on an updating-close as well when the document action closes documents
 * internally.
 */
using torneTec.ProjectExperimentInternalLib5;
using torneTec.ProjectExperimentNXInternalLib5.Events;
using System;

namespace torneTec.Visualization.Layouter
{
    internal sealed class LayouterProjectAccess : LayouterComponentBase
    {
        /// <summary>
        /// There is only one instance; the private constructor prevents others.
        /// </summary>
        public static LayouterProjectAccess Instance { get; } = new LayouterProjectAccess();
        private bool recentlyCreated = false;

        public int Version { get; } = 1;

        private LayouterProjectAccess()
        {
        }

        public override void Connect()
        {
        }

        public override void Disconnect()
        {
        }

        internal void RegisterEvents(IProjectEvents pe)
        {
            pe.ProjectUpdatedEvent += new ProjectEventHandler(ProjectEvent_ProjectUpdated);
            pe.ProjectUpdatingEvent += new ProjectEventHandler(ProjectEvent_ProjectUpdating);
        }

        internal void UnregisterEvents(IProjectEvents pe)
        {
            // Removing works with new delegate instances because delegates with the same target
            // and method compare equal.
            pe.ProjectUpdatedEvent -= new ProjectEventHandler(ProjectEvent_ProjectUpdated);
            pe.ProjectUpdatingEvent -= new ProjectEventHandler(ProjectEvent_ProjectUpdating);
        }

        private void ProjectEvent_ProjectUpdated(IDSProject project, UpdateReason reason)
        {
            if (reason == UpdateReason.Closed)
            {
                OnCloseProject();
            }
        }

        private void OnCloseProject()
        {
            LayoutUniqueIDAgent.Instance.Clear();
            LayouterExperimentAccess.Instance.UniqueIDsLoaded = false;
        }

        private void ProjectEvent_ProjectUpdating(IDSProject project, UpdateReason reason)
        {
            IDocumentAction da = Configuration.Instance.DocumentAction;
            switch (reason)
            {
                case UpdateReason.Created:
                    recentlyCreated = true;
                    break;

                case UpdateReason.Opened:

                    // The created flag is cleared on the following open only when documents are
                    // created internally.
                    if (recentlyCreated && (da.CreateDocument == Visualization.ItemLocation.Internal))
                    {
                        recentlyCreated = false;
                    }
                    break;

                case UpdateReason.Closed:

                    // A close can reach OnCloseProject here and again from
                    // ProjectEvent_ProjectUpdated, so clearing must tolerate running twice.
                    if (da.CloseDocument == Visualization.ItemLocation.Internal)
                    {
                        OnCloseProject();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
