using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.Common.Types.TreeView;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Root of the Layouter Navigator. Handles drag&drop of layouts from experiment navigator.
    /// </summary>
    internal class LayoutCollectionRoot : INavigatorInfoRoot, IDropTarget
    {
        #region Constructors

        /// <summary>
        /// Creates a LayoutCollectionRoot object.
        /// </summary>
        /// <param name="naviRootChildren">List of layout navigator items.</param>
        public LayoutCollectionRoot(LayoutNavigatorItems naviRootChildren)
        {
            this.naviRootChildren = naviRootChildren;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the navigator items.
        /// </summary>
        public INavigatorInfos Children
        {
            get { return naviRootChildren; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Occurs when Drag & Drop operation has ended.
        /// </summary>
        /// <param name="e">Event data containing the dragged data.</param>
        public void OnDragDrop(DragEventArgs e)
        {
            // Drops are handled only when VisualizationFeatures.Full is set. Otherwise the drop
            // does nothing.
            if(VisualizationFeatures.Full)
            {
                //only handle layout drop
                string[] formats = e.Data.GetFormats();

                // Only the first offered format is checked. Data that carries the layout format in
                // a later position is ignored.
                if ((formats.Length == 0) || !formats[0].Equals(ClipboardDataFormats.LayoutNavigatorData))
                {
                    return;
                }

                // The 'as' cast yields null when the data is not a List<NavigatorInfoItem>, and
                // then nothing happens.
                List<NavigatorInfoItem> layoutItems = e.Data.GetData(ClipboardDataFormats.LayoutNavigatorData) as List<NavigatorInfoItem>;
                if (layoutItems != null)
                {
                    if (layoutItems.Count > 0)
                    {
                        // The foreach casts each element to LayoutNavigatorItem, so every dropped
                        // item must be of that type or the cast throws.
                        foreach (LayoutNavigatorItem item in layoutItems)
                        {
                            BaseTreeViewItem layoutTreeItem = LayoutNavigatorAccess.Instance.LayoutNavigator.Find(LayoutNavigatorAccess.Instance.LayoutNavigator.Items, item);
                            // Items already at the top level of the navigator are skipped. Only
                            // nested items are moved to the root.
                            if (!LayoutNavigatorAccess.Instance.LayoutNavigator.Items.Contains(layoutTreeItem))
                            {
                                layoutTreeItem.Remove();
                                LayoutNavigatorAccess.Instance.LayoutNavigator.Items.Add(layoutTreeItem);

                                //Update Experimentnavigator only if the layout is dropped into the layout root item
                                ProjectNavigatorItem layout = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorItem>(item.Key);
                                if(layout != null)
                                {
                                    // Both ignore flags suppress notifications while the
                                    // experiment item is moved. They are reset in reverse order
                                    // after the move.
                                    layout.IgnoreParentChanged = true;
                                    ProjectNavigatorAccess.Instance.IgnoreNotify = true;
                                    // Moves the layout to index 0, the first position under the
                                    // experiment's layout root item.
                                    layout.Item.MoveTo(LayouterExperimentAccess.Instance.ActiveExperiment.GetRootItem(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension), 0);
                                    ProjectNavigatorAccess.Instance.IgnoreNotify = false;
                                    layout.IgnoreParentChanged = false;
                                }
                            }
                        }
                        // Views refresh once after the whole batch. The null-conditional skips the
                        // refresh when no project manager service is registered.
                        ServiceProvider.Instance.GetService<IDSProjectManager>()?.RefreshViews();
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the Drag&Drop operation enters the bounds.
        /// </summary>
        /// <param name="e">Event data containing the dragged data.</param>
        public void OnDragEnter(DragEventArgs e)
        {
            // Copy is offered for any data. The format is checked only on drop.
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Occurs when the Drag&Drop operation leaves this node.
        /// </summary>
        /// <param name="e">EventArgs data containing the dragged data.</param>
        public void OnDragLeave(System.EventArgs e)
        {

        }

        /// <summary>
        /// Occurs when the Drag&Drop operation moves over the bounds.
        /// </summary>
        /// <param name="e">Event data containing the dragged data.</param>
        public void OnDragOver(DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        #endregion

        #region Fields

        private readonly LayoutNavigatorItems naviRootChildren;

        #endregion
    }
}
