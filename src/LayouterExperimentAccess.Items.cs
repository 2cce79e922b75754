using System.Collections.Generic;
using torneTec.Common.DataTypes;
using torneTec.Common.FrameComponent;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The navigator items of the Layouter in an experiment and the end of an experiment's loading. The object is also
    /// the component's <see cref="IDSProjectExperimentServices"/> that <see cref="XDeskLayouter.GetInterface"/> hands out.
    /// </summary>
    internal sealed partial class LayouterExperimentAccess : IDSProjectExperimentServices
    {
        #region helpers
        /// <summary>
        /// Takes a navigator item of the Layouter into the plug-in: a layout file gets its layout navigator item and
        /// project navigator item, a group is announced through <see cref="GroupAdded"/>.
        /// </summary>
        /// <param name="item">The inserted or added navigator item.</param>
        /// <param name="parentItem">The parent of the item.</param>
        /// <param name="added"><c>true</c> if the item was just added to the experiment (event of the project manager),
        /// <c>false</c> if the project manager inserts the existing items of an experiment.</param>
        /// <returns>1 if the item belongs to the Layouter and was taken, 0 otherwise.</returns>
        internal int InsertItemInternal(IDSNavigatorItem item, IDSNavigatorItem parentItem, bool added)
        {
            // Items of other components, and null, are not taken: 0 is returned.
            if (item == null || item.ComponentName != XDeskLayouterHelpers.ComponentName)
            {
                return 0;
            }

            int result = 0;
            if (item.Type == (int)NavigatorItemType.LayoutFile || item.Type == (int)NavigatorItemType.LockedLayoutFile)
            {
                // Layout files that do not offer IDSNavigatorItem4 are not taken and return 0.
                if (item is IDSNavigatorItem4 ni4)
                {
                    this.AddLayoutItems(ni4);

                    // a layout inside a group is shown inside the group in the layout navigator too
                    string parentKey = this.GetGroupKey(parentItem);
                    // An empty key means the parent is not a Layouter group, for example the
                    // layouts folder, so the layout stays at the top level.
                    if (!string.IsNullOrEmpty(parentKey) && Configuration.Instance.LayoutNavigatorSupported)
                    {
                        // Navigator bindings are keyed by the file name without its extension.
                        string name = System.IO.Path.GetFileNameWithoutExtension(ni4.Name);
                        LayoutNavigatorAccess.Instance.AttachParent(
                            VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(parentKey),
                            VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(name));
                    }

                    result = 1;
                }
            }
            else if (IsGroup(item))
            {
                // Groups are announced only when the item offers IDSNavigatorItem6, which is the
                // type GroupAdded carries.
                if (item is IDSNavigatorItem6 ni6)
                {
                    this.FireGroupAdded(ni6, this.GetGroupKey(parentItem));
                    result = 1;
                }
            }
            else if (item.Type == (int)NavigatorItemType.ConnectionFile || item.Type == (int)NavigatorItemType.Folder)
            {
                // the connection file and the layouts folder are the plug-in's own but need no object of their own
                result = 1;
            }

            // an item added while the experiment is open shows at once; while many layouts are being opened the
            // navigator is updated once at the end
            if (result != 0 && added && Configuration.Instance.LayoutNavigatorSupported && !LayoutNavigatorAccess.Instance.RunCompressed)
            {
                LayoutNavigatorAccess.Instance.Update();
            }

            return result;
        }
        #endregion

        #region privates
        private static bool IsGroup(IDSNavigatorItem item)
        {
            return item != null
                && (item.Type == (int)NavigatorItemType.Group || item.Type == ItemType.ITM_USER_GROUP || item.Type == ItemType.ITM_VEHICLE_GRP);
        }

        /// <summary>
        /// Returns the key of a group of the Layouter (its unique id), or an empty string if the item is no such group
        /// (e.g. the layouts folder: the items below it are at the top level).
        /// </summary>
        private string GetGroupKey(IDSNavigatorItem parentItem)
        {
            string key = string.Empty;
            if (IsGroup(parentItem) && parentItem.ComponentName == XDeskLayouterHelpers.ComponentName && parentItem is IDSNavigatorItem4 parent4)
            {
                // The key is the parent's unique id as text, matching the key passed with
                // GroupAdded.
                key = parent4.UniqueID.ToString();
            }

            return key;
        }

        /// <summary>
        /// Ends the loading of an experiment: a just created experiment gets its connection file, the layouts that were
        /// open when the experiment was saved are opened again.
        /// </summary>
        /// <param name="experimentObject">The loaded experiment.</param>
        private void OnExperimentUpdatedLoad(object experimentObject)
        {
            if (experimentObject is IDSExperiment experiment)
            {
                if (this.JustCreated)
                {
                    this.OnNewExperiment(experiment);
                }
                else
                {
                    // The experiment is loaded here only if the updating-load step has not already
                    // set ActiveExperiment.
                    if (this.ActiveExperiment == null)
                    {
                        this.OnLoadExperiment(experiment);
                    }

                    // A copy is passed because filesToOpen is cleared right after this call.
                    if (this.filesToOpen.Count > 0 && this.Owner?.DocumentManager is LayoutDocumentManager manager)
                    {
                        manager.OpenDocumentFiles(new Dictionary<string, DocumentWindowSettings>(this.filesToOpen));
                    }
                }
            }

            // These resets run for every call, even when the object is no experiment, so no
            // loading state carries over to the next experiment.
            this.filesToOpen.Clear();
            this.IsLoading = false;
            this.JustCreated = false;
        }
        #endregion
    }
}
