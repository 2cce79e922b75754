// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): the tab of a document in the
// frame's workbook and its context menu; the frame stand-in implements them.
namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// The tab of a document in the frame's workbook.
    /// </summary>
    public interface IWorkbookTab
    {
        /// <summary>Raised before the tab's context menu opens; handlers fill <see cref="MenuItems"/>.</summary>
        event EventHandler MenuOpening;

        /// <summary>The entries of the tab's context menu.</summary>
        IMenuItems MenuItems { get; }

        /// <summary>Removes all entries of the tab's context menu.</summary>
        void ClearMenuItems();
    }

    /// <summary>
    /// The entries of a menu.
    /// </summary>
    public interface IMenuItems
    {
        /// <summary>Adds a submenu with the given caption.</summary>
        IMenuItems AddSubmenu(string caption, bool beginGroup);

        /// <summary>Adds a button for the command with the given id.</summary>
        IMenuButton AddButton(string commandId);

        /// <summary>Adds an entry for the given frame command.</summary>
        void AddCommand(IFrameCommand command, bool beginGroup);
    }

    /// <summary>
    /// A button of a menu.
    /// </summary>
    public interface IMenuButton
    {
        /// <summary>Raised when the user clicks the button.</summary>
        event Action Executed;

        string Caption { get; set; }

        bool Visible { get; set; }
    }
}
