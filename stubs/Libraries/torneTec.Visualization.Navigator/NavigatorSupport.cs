// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): optional abilities of the
// objects behind navigator entries (copy, paste, drop, multiple selection).
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// Copy and cut of an entry's content.
    /// </summary>
    public interface INavigatorCopySupport
    {
        /// <summary>
        /// Gets whether copying is possible now.
        /// </summary>
        bool IsCopyPossible { get; }

        /// <summary>
        /// Gets whether cutting is possible now.
        /// </summary>
        bool IsCutPossible { get; }

        /// <summary>
        /// Copies the content to the clipboard.
        /// </summary>
        void Copy();

        /// <summary>
        /// Cuts the content to the clipboard.
        /// </summary>
        void Cut();
    }

    /// <summary>
    /// Paste into an entry.
    /// </summary>
    public interface INavigatorPasteSupport
    {
        /// <summary>
        /// Pastes the clipboard content.
        /// </summary>
        void Paste();

        /// <summary>
        /// Gets whether pasting is possible now.
        /// </summary>
        bool IsPasteEnabled();
    }

    /// <summary>
    /// Paste into an entry with or without connections, and paste of variables.
    /// </summary>
    public interface INavigatorPasteSupport2 : INavigatorPasteSupport
    {
        /// <summary>
        /// Pastes the clipboard content with its connections.
        /// </summary>
        void PasteWithConnections();

        /// <summary>
        /// Gets whether pasting with connections is possible now.
        /// </summary>
        bool IsPasteWithConnectionsEnabled();

        /// <summary>
        /// Pastes a variable from the clipboard.
        /// </summary>
        void PasteVariable();

        /// <summary>
        /// Gets whether pasting a variable is possible now.
        /// </summary>
        bool IsPasteVariableEnabled();
    }

    /// <summary>
    /// Drop onto an entry (the four drag events of a drop target).
    /// </summary>
    public interface INavigatorDropSupport : IDropTarget
    {
    }

    /// <summary>
    /// Selection of several child entries at once.
    /// </summary>
    public interface INavigatorMultipleSelectionSupport
    {
        /// <summary>
        /// Selects the given entries together.
        /// </summary>
        void SelectRange(INavigatorInfo[] items);
    }
}
