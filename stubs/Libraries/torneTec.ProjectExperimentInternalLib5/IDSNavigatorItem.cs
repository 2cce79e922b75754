// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the items of the
// project navigator and the events they raise to the sinks advised at them.
// An item is an IConnectionPointContainer (System.Runtime.InteropServices.ComTypes); the project manager hands out
// the same item object each time, so callers compare items with ==.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// An item of the project navigator: a project, an experiment, a folder, a group or a file.
    /// </summary>
    public interface IDSNavigatorItem
    {
        /// <summary>Gets or sets the item's type, one of the <see cref="ItemType"/> codes.</summary>
        int Type { get; set; }

        /// <summary>Gets or sets the item's name (for files the file name).</summary>
        string Name { get; set; }

        /// <summary>Gets or sets the text the navigator shows.</summary>
        string DisplayName { get; set; }

        /// <summary>Gets or sets the name of the component the item belongs to.</summary>
        string ComponentName { get; set; }

        /// <summary>Gets the parent item; null for a project.</summary>
        IDSNavigatorItem Parent { get; }

        /// <summary>Gets or sets the folder the item's file is stored in.</summary>
        string StoragePath { get; set; }

        /// <summary>Gets or sets the modification state, one of the <see cref="ModifyState"/> values.</summary>
        int Modified { get; set; }

        /// <summary>Gets or sets the item's flags, a combination of <see cref="ItemFlags"/>.</summary>
        int Flags { get; set; }
    }

    /// <summary>
    /// A navigator item with a unique id.
    /// </summary>
    public interface IDSNavigatorItem4 : IDSNavigatorItem
    {
        /// <summary>Gets the id of the item, unique in the project manager.</summary>
        int UniqueID { get; }
    }

    /// <summary>
    /// A navigator item with icon, children and an external (linked) source.
    /// </summary>
    public interface IDSNavigatorItem6 : IDSNavigatorItem4
    {
        /// <summary>Gets or sets the path of the external file the item's file is linked to; empty if not linked.</summary>
        string ExternalSourcePath { get; set; }

        /// <summary>Gets or sets the item's icon, an <see cref="ItemIcon"/> value or an id from IDSProjectManager.AddIcon.</summary>
        int Icon { get; set; }

        /// <summary>Gets or sets the tool tip text.</summary>
        string InfoText { get; set; }

        /// <summary>Gets or sets the position of the item in the dependency order of its component's items.</summary>
        int DependencyOrderPosition { get; set; }

        /// <summary>Gets or sets the synchronization state image of a linked item.</summary>
        DSLayoutState StateImage { get; set; }

        /// <summary>Gets the item's children.</summary>
        /// <returns>The children, in their order.</returns>
        NavigatorItems GetChildren();

        /// <summary>Moves the item below another parent.</summary>
        /// <param name="newParent">The new parent.</param>
        /// <param name="flags">Reserved; 0.</param>
        void MoveTo(IDSNavigatorItem newParent, int flags);

        /// <summary>Removes the item from the navigator; its file stays on disk.</summary>
        void Remove();

        /// <summary>Removes the item from the navigator, together with what the flags name.</summary>
        /// <param name="flags">A torneTec.ComDS.Base.dsStorageTypeEx category (1: delete the item's file too).</param>
        void RemoveExtended(int flags);

        /// <summary>Updates the link information of the item from its <see cref="ExternalSourcePath"/>.</summary>
        void UpdateExternalLink();
    }

    /// <summary>
    /// A navigator item with activation state and overlay image.
    /// </summary>
    public interface IDSNavigatorItem7 : IDSNavigatorItem6
    {
        /// <summary>Gets a value (not 0) telling that the item is active (its experiment is the active one).</summary>
        int Activated { get; }

        /// <summary>Gets or sets the overlay icon, an id from IDSProjectManager6.AddOverlayIcon; -1 for none.</summary>
        int OverlayImage { get; set; }
    }

    /// <summary>
    /// The events of a navigator item (the sink advised at the item's connection point).
    /// </summary>
    [System.Runtime.InteropServices.Guid("AA61CC72-3273-4CBE-B1ED-44A469D5BFBF")]
    public interface IDSNavigatorItemEvents
    {
        /// <summary>A property of the item changed.</summary>
        /// <param name="item">The item.</param>
        /// <param name="property">The name of the property, e.g. "DisplayName", "Modified", "Parent".</param>
        void ItemChanged(IDSNavigatorItem item, string property);

        /// <summary>The item was selected or deselected.</summary>
        /// <param name="item">The item.</param>
        /// <param name="selectedCount">The number of selected items; 0 when the item was deselected.</param>
        void ItemSelected(IDSNavigatorItem item, int selectedCount);
    }

    /// <summary>
    /// The further events of a navigator item.
    /// </summary>
    public interface IDSNavigatorItemEvents2 : IDSNavigatorItemEvents
    {
        /// <summary>The item was clicked.</summary>
        /// <param name="item">The item.</param>
        /// <param name="firstSelection">Not 0 if the click selected the item.</param>
        void ItemClicked(IDSNavigatorItem item, int firstSelection);

        /// <summary>The item's node was expanded or collapsed.</summary>
        /// <param name="item">The item.</param>
        /// <param name="expandAction">What happened.</param>
        void ItemExpanded(IDSNavigatorItem item, TreeExpandOptions expandAction);

        /// <summary>The item's node became visible or hidden.</summary>
        /// <param name="item">The item.</param>
        /// <param name="visible">Not 0 if visible.</param>
        void ItemVisible(IDSNavigatorItem item, int visible);
    }
}
