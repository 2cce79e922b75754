// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): windows, document windows, their
// sites and document types; the frame stand-in implements the sites and the document type.
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// How a document saves its changes.
    /// </summary>
    public enum SaveBehavior
    {
        /// <summary>Ask the user whether to save.</summary>
        Prompt = 0,

        /// <summary>Save the changes.</summary>
        SaveChanges = 1,

        /// <summary>Save the changes without asking and without messages to the user.</summary>
        SaveChangesSilent = 2,

        /// <summary>Save the changes without asking: the same as <see cref="SaveChangesSilent"/>.</summary>
        SaveNoAsk = SaveChangesSilent,
    }

    /// <summary>
    /// Something the frame shows an icon for (a window site, a workbook tab, a document type).
    /// </summary>
    public interface IIconHolder
    {
        /// <summary>Sets the image shown.</summary>
        void AddIcon(Image image);

        /// <summary>Sets the icon shown.</summary>
        void AddIcon(Icon icon);
    }

    /// <summary>
    /// A window the frame hosts.
    /// </summary>
    public interface IWindow
    {
        /// <summary>The window's handle.</summary>
        IntPtr WindowHandle { get; }

        /// <summary>The content the frame places into its window (a control).</summary>
        object WindowContent { get; }
    }

    /// <summary>
    /// The frame's site of a hosted window.
    /// </summary>
    public interface IWindowSite
    {
        /// <summary>Raised when <see cref="IsCovered"/> changes.</summary>
        event EventHandler IsCoveredChanged;

        /// <summary>The caption of the frame window.</summary>
        string Caption { get; set; }

        /// <summary>The help id of the window.</summary>
        string HelpID { get; set; }

        /// <summary>Whether the window is the active one.</summary>
        bool IsActive { get; }

        /// <summary>Whether the window is hidden by others or not shown.</summary>
        bool IsCovered { get; }

        /// <summary>Activates and shows the window.</summary>
        void Activate();
    }

    /// <summary>
    /// The frame's commands every document window can bind to.
    /// </summary>
    public interface IPredefinedCommands
    {
        /// <summary>The frame's "close document" command.</summary>
        IFrameCommand DocumentClose { get; }

        /// <summary>The frame's "save document" command.</summary>
        IFrameCommand DocumentSave { get; }
    }

    /// <summary>
    /// The frame's site of a document window.
    /// </summary>
    public interface IDocumentWindowSite : IWindowSite, IFrameCommandManager
    {
        /// <summary>Raised when the document window becomes active.</summary>
        event EventHandler Activated;

        /// <summary>Raised before another document window becomes active.</summary>
        event EventHandler<EventArgs> DeactivatingDocument;

        /// <summary>Raised before the frame destroys the document window.</summary>
        event EventHandler Destroying;

        /// <summary>Raised when the user asks for help (F1); the handler sets the help id.</summary>
        event EventHandler<HelpRequestedEventArgs> HelpRequested;

        /// <summary>Asked for the state of frame commands; returns true when it set the state.</summary>
        Func<UpdateCommandStateEventArgs, bool> UpdateCommandState { get; set; }

        /// <summary>Handles a frame command; returns true when handled.</summary>
        Func<string, bool> HandleCommand { get; set; }

        /// <summary>Returns the automation object of the document's content.</summary>
        Func<object> GetAutomationContent { get; set; }

        /// <summary>The frame's commands every document window can bind to.</summary>
        IPredefinedCommands PredefinedCommands { get; }

        /// <summary>The tab of the document in the frame's workbook.</summary>
        IWorkbookTab WorkbookTab { get; }

        /// <summary>The key by which the frame restores the document's window.</summary>
        string DocumentKey { get; set; }

        /// <summary>The window placement as a string, or null when the window has none.</summary>
        string Placement { get; }

        /// <summary>Whether the document is the frame's active document.</summary>
        bool IsDocumentActive { get; }

        /// <summary>Whether the activation moves the focus into the window.</summary>
        bool FocusOnActivating { get; set; }

        /// <summary>Whether the document has unsaved changes (the frame marks its caption).</summary>
        bool IsModified { get; set; }

        /// <summary>Whether the document is read-only.</summary>
        bool IsReadOnly { get; set; }

        /// <summary>Creates a keyboard context of the frame with the given id.</summary>
        IKeyboardContext CreateKeyboardContext(string contextId);

        /// <summary>Destroys the frame window of the document.</summary>
        void DestroyWindow();
    }

    /// <summary>
    /// A document window the frame hosts.
    /// </summary>
    public interface IDocumentWindow : IWindow
    {
        /// <summary>The document's title.</summary>
        string Title { get; }

        /// <summary>The document's icon.</summary>
        Icon Icon { get; }

        /// <summary>The document's command bindings.</summary>
        FrameCommandBindings Commands { get; }

        /// <summary>The keyboard context of the focused part, or null.</summary>
        IKeyboardContext KeyboardContext { get; }

        /// <summary>Hands the document its site.</summary>
        void SetSite(IDocumentWindowSite site);

        /// <summary>Loads the document from the given file.</summary>
        bool ReadDocumentFile(string documentFile);

        /// <summary>Saves the document's changes.</summary>
        bool SaveChanges(SaveBehavior saveBehavior);
    }

    /// <summary>
    /// A document type of a component: the frame creates and opens its documents.
    /// </summary>
    public interface IDocumentType : IIconHolder
    {
        /// <summary>The title of a new, unsaved document.</summary>
        string UnsavedDocumentTitle { get; set; }

        /// <summary>The filter of the file dialogs.</summary>
        string FileFilter { get; set; }

        /// <summary>The file extensions of the documents.</summary>
        string[] FileExtensions { get; set; }

        /// <summary>The class of the document windows (an <see cref="IDocumentWindow"/> with a parameterless constructor).</summary>
        Type DocumentWindowType { get; set; }

        bool CanBeCreated { get; set; }

        bool CanBeOpened { get; set; }

        bool CanBeClosed { get; set; }

        bool CanBeSaved { get; set; }

        /// <summary>Creates a new document window.</summary>
        IDocumentWindow NewDocument(DocumentWindowSettings settings);

        /// <summary>Opens the given file in a new document window.</summary>
        IDocumentWindow OpenDocument(string fileName, bool addToRecentFiles, DocumentWindowSettings settings);

        /// <summary>Opens several files, each in a new document window.</summary>
        IEnumerable<IDocumentWindow> OpenDocuments(IEnumerable<DocumentWindowInfo> documents);
    }

    /// <summary>
    /// Where and how the frame places a document window.
    /// </summary>
    public class DocumentWindowSettings
    {
        /// <summary>The key by which the frame restores the window.</summary>
        public string DocumentKey { get; set; }

        /// <summary>The window placement as a string.</summary>
        public string Placement { get; set; }
    }

    /// <summary>
    /// A file to open with <see cref="IDocumentType.OpenDocuments"/>.
    /// </summary>
    public class DocumentWindowInfo
    {
        public string FileName { get; set; }

        public bool AddToRecentFiles { get; set; }

        public DocumentWindowSettings Settings { get; set; }
    }

    /// <summary>
    /// Arguments of <see cref="IDocumentWindowSite.HelpRequested"/>.
    /// </summary>
    public class HelpRequestedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance with the window's help id.</summary>
        public HelpRequestedEventArgs(string helpId)
        {
            HelpID = helpId;
        }

        /// <summary>The help id to show; the handler sets it.</summary>
        public string HelpID { get; set; }
    }

    /// <summary>
    /// Arguments of a change of a window's visibility.
    /// </summary>
    public class VisibilityChangedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance.</summary>
        public VisibilityChangedEventArgs(bool visible)
        {
            Visible = visible;
        }

        /// <summary>Whether the window is visible now.</summary>
        public bool Visible { get; }
    }

    /// <summary>
    /// Handles the commands and window messages of a window.
    /// </summary>
    public interface IMessageProcessing
    {
        /// <summary>Executes the command with the given id; returns true when handled.</summary>
        bool HandleCommandMessage(string command);

        /// <summary>Handles a window message.</summary>
        void OnWindowMessage(ref Message msg);
    }
}
