// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the information objects a
// navigator tree is built from and the callbacks through which they report changes to the tree.
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// One entry of a navigator: what a tree node shows and does.
    /// </summary>
    public interface INavigatorInfo
    {
        /// <summary>
        /// Gets the elements (texts, images) the node shows.
        /// </summary>
        INavigatorItemElement[] Elements { get; }

        /// <summary>
        /// Gets the child entries, or null if there are none.
        /// </summary>
        INavigatorInfos Children { get; }

        /// <summary>
        /// Gets the commands of the entry's context menu.
        /// </summary>
        INavigatorCommand[] Commands { get; }

        /// <summary>
        /// Gets or sets the entry the navigator shows this entry under.
        /// </summary>
        INavigatorInfo Parent { get; set; }

        /// <summary>
        /// Gets the provider of the data dragged away from this entry, or null.
        /// </summary>
        IDragDataProvider DragDataProvider { get; }

        /// <summary>
        /// Gets whether a double click expands or collapses the node.
        /// </summary>
        bool ExpandCollapseOnDoubleClick { get; }

        /// <summary>
        /// Gets or sets whether the navigator must not deselect the entry when it leaves the selection.
        /// </summary>
        bool IgnoreDeselect { get; set; }

        /// <summary>
        /// Gets whether the entry is active.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets whether the entry or one of its children has an alert.
        /// </summary>
        bool IsAlert { get; }

        /// <summary>
        /// Gets whether the entry's label is being edited.
        /// </summary>
        bool IsEditing { get; }

        /// <summary>
        /// Gets or sets whether the entry matches the current search.
        /// </summary>
        bool IsMatching { get; set; }

        /// <summary>
        /// Gets whether the entry is selected in its own context.
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        /// Adds the entry to the current selection.
        /// </summary>
        void AddToSelection();

        /// <summary>
        /// Removes the entry from the selection.
        /// </summary>
        void Deselect();

        /// <summary>
        /// Selects the entry alone.
        /// </summary>
        void Select();

        /// <summary>
        /// Sets the callback through which the entry reports its changes to the navigator.
        /// </summary>
        void SetNotificationSink(INavigatorInfoCallback sink);

        /// <summary>
        /// Handles a key pressed while the entry is selected.
        /// </summary>
        void OnKeyDown(KeyEventArgs e);

        /// <summary>
        /// Handles a double click on the entry.
        /// </summary>
        void OnMouseDoubleClick();

        /// <summary>
        /// Tells the entry that the content of its parent has changed.
        /// </summary>
        void OnParentContentChanged();
    }

    /// <summary>
    /// The navigator's side of an <see cref="INavigatorInfo"/>: the entry calls it when it changes.
    /// </summary>
    public interface INavigatorInfoCallback
    {
        /// <summary>
        /// The entry's content (texts, images, children) changed.
        /// </summary>
        void OnContentChanged();

        /// <summary>
        /// The content of a child changed (informational).
        /// </summary>
        void OnChildContentChanged();

        /// <summary>
        /// The entry's selection state changed.
        /// </summary>
        void OnSelectionStateChanged();

        /// <summary>
        /// The entry asks the navigator to select it.
        /// </summary>
        void Select();
    }

    /// <summary>
    /// A list of navigator entries.
    /// </summary>
    public interface INavigatorInfos : IEnumerable<INavigatorInfo>
    {
        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets whether the node that shows the list is expanded.
        /// </summary>
        bool Expanded { get; set; }

        /// <summary>
        /// Gets the entry at an index.
        /// </summary>
        INavigatorInfo this[int index] { get; }

        /// <summary>
        /// Sets the callback through which the list reports its changes to the navigator.
        /// </summary>
        void SetNotificationSink(INavigatorInfosCallback sink);
    }

    /// <summary>
    /// The navigator's side of an <see cref="INavigatorInfos"/>.
    /// </summary>
    public interface INavigatorInfosCallback
    {
        /// <summary>
        /// An entry was removed from the list.
        /// </summary>
        void OnChildRemoved(INavigatorInfo child);
    }

    /// <summary>
    /// The root of a navigator: the entries shown at its top level.
    /// </summary>
    public interface INavigatorInfoRoot
    {
        /// <summary>
        /// Gets the top-level entries.
        /// </summary>
        INavigatorInfos Children { get; }
    }

    /// <summary>
    /// An entry that decides where it and its children are shown (top-level navigator or detail navigator).
    /// </summary>
    public interface ITopLevelNavigatorInfo
    {
        /// <summary>
        /// Gets whether the entry is shown in the top-level navigator.
        /// </summary>
        bool ShowInTopLevelNavigator { get; }

        /// <summary>
        /// Gets whether the entry's children are shown in the detail navigator (else under the entry).
        /// </summary>
        bool ShowChildrenInDetailNavigator { get; }
    }

    /// <summary>
    /// An object that offers navigator entries for its content (e.g. the instruments of a layout).
    /// </summary>
    public interface INavigatorInfosAccess
    {
        /// <summary>
        /// Gets the navigator entries.
        /// </summary>
        INavigatorInfos NavigatorInfos { get; }
    }
}
