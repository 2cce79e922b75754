// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): the component, its site and the
// frame application; the frame stand-in implements the site and the application.
namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// A component the frame loads: the frame hands it its site and disconnects it at shutdown.
    /// </summary>
    public interface IFrameComponent
    {
        /// <summary>Hands the component its site; the component registers for the site's events.</summary>
        void SetSite(IFrameComponentSite site);

        /// <summary>Called by the frame after the site's shutdown events.</summary>
        void Disconnect();
    }

    /// <summary>
    /// The frame's site of one component: its commands and the start-up and shutdown events.
    /// </summary>
    public interface IFrameComponentSite : IFrameCommandManager
    {
        /// <summary>Raised when the component creates its document types and tool windows.</summary>
        event EventHandler<CreateUserInterfaceEventArgs> CreateUserInterface;

        /// <summary>Raised when all components are created and may connect to each other.</summary>
        event EventHandler ConnectToOtherComponents;

        /// <summary>Raised when the frame has started completely.</summary>
        event EventHandler StartupCompleted;

        /// <summary>Raised at shutdown before the user interface is removed.</summary>
        event EventHandler RemoveComponentConnections;

        /// <summary>Raised at shutdown to remove the component's user interface.</summary>
        event EventHandler RemoveUserInterface;

        /// <summary>Raised last at shutdown.</summary>
        event EventHandler Disconnect;

        /// <summary>The frame application.</summary>
        IApplication Application { get; }

        /// <summary>The component's command bindings; the frame routes its commands through them.</summary>
        FrameCommandBindings Commands { get; }
    }

    /// <summary>
    /// The frame application.
    /// </summary>
    public interface IApplication
    {
        /// <summary>Raised before the frame closes several documents at once.</summary>
        event EventHandler ClosingMultipleDocuments;

        /// <summary>Raised after the frame closed several documents at once.</summary>
        event EventHandler ClosedMultipleDocuments;

        /// <summary>The frame's application commands with their keyboard shortcuts.</summary>
        IApplicationCommands ApplicationCommands { get; }
    }

    /// <summary>
    /// The frame's application commands with their keyboard shortcuts.
    /// </summary>
    public interface IApplicationCommands
    {
        /// <summary>Executes the command bound to the given key; returns true when a command was executed.</summary>
        bool HandleKey(System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifierKeys);
    }

    /// <summary>
    /// Arguments of <see cref="IFrameComponentSite.CreateUserInterface"/>: the component creates its document
    /// types and adds its tool windows through them.
    /// </summary>
    public class CreateUserInterfaceEventArgs : EventArgs
    {
        private readonly Func<string, IDocumentType> createDocumentType;
        private readonly Action<string, IToolWindow> addToolWindow;

        /// <summary>
        /// Initializes a new instance; the frame passes how it creates a document type and adds a tool window.
        /// </summary>
        public CreateUserInterfaceEventArgs(Func<string, IDocumentType> createDocumentType, Action<string, IToolWindow> addToolWindow)
        {
            this.createDocumentType = createDocumentType ?? throw new ArgumentNullException(nameof(createDocumentType));
            this.addToolWindow = addToolWindow ?? throw new ArgumentNullException(nameof(addToolWindow));
        }

        /// <summary>
        /// Creates the document type with the given template id.
        /// </summary>
        public IDocumentType CreateDocumentType(string templateId)
        {
            return createDocumentType(templateId);
        }

        /// <summary>
        /// Adds a tool window under the given id.
        /// </summary>
        public void AddToolWindow(string id, IToolWindow toolWindow)
        {
            addToolWindow(id, toolWindow);
        }
    }
}
