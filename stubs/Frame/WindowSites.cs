// Stand-in for the XDesk frame program: the sites the frame hands to a component, its tool windows and its document
// windows, the document type that creates document windows, the workbook tab with its context menu and the keyboard
// contexts.
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using torneTec.Common.FrameComponent;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// The frame's site of one component.
    /// </summary>
    public sealed class ComponentSite : IFrameComponentSite
    {
        private readonly FrameCommandTable commandTable;

        /// <summary>Initializes a new site.</summary>
        public ComponentSite(FrameCommandTable commandTable, IApplication application)
        {
            this.commandTable = commandTable;
            Application = application;
        }

        /// <inheritdoc/>
        public event EventHandler<CreateUserInterfaceEventArgs> CreateUserInterface;

        /// <inheritdoc/>
        public event EventHandler ConnectToOtherComponents;

        /// <inheritdoc/>
        public event EventHandler StartupCompleted;

        /// <inheritdoc/>
        public event EventHandler RemoveComponentConnections;

        /// <inheritdoc/>
        public event EventHandler RemoveUserInterface;

        /// <inheritdoc/>
        public event EventHandler Disconnect;

        /// <inheritdoc/>
        public IApplication Application { get; }

        /// <inheritdoc/>
        public FrameCommandBindings Commands { get; } = new FrameCommandBindings();

        /// <summary>The ids of the commands the component asked for.</summary>
        public List<string> RequestedCommands { get; } = new List<string>();

        /// <inheritdoc/>
        public IFrameCommand GetCommand(string id)
        {
            if (!RequestedCommands.Contains(id))
            {
                RequestedCommands.Add(id);
            }

            return commandTable.GetCommand(id);
        }

        /// <summary>Raises <see cref="CreateUserInterface"/>.</summary>
        public void OnCreateUserInterface(CreateUserInterfaceEventArgs e) => CreateUserInterface?.Invoke(this, e);

        /// <summary>Raises <see cref="ConnectToOtherComponents"/>.</summary>
        public void OnConnectToOtherComponents() => ConnectToOtherComponents?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises <see cref="StartupCompleted"/>.</summary>
        public void OnStartupCompleted() => StartupCompleted?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises <see cref="RemoveComponentConnections"/>.</summary>
        public void OnRemoveComponentConnections() => RemoveComponentConnections?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises <see cref="RemoveUserInterface"/>.</summary>
        public void OnRemoveUserInterface() => RemoveUserInterface?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises <see cref="Disconnect"/>.</summary>
        public void OnDisconnect() => Disconnect?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The frame's site of a tool window: a docked panel of the main window.
    /// </summary>
    public sealed class ToolWindowSite : IToolWindowSite
    {
        private readonly FrameCommandTable commandTable;

        /// <summary>Initializes a new site for the tool window shown in <paramref name="panel"/>.</summary>
        public ToolWindowSite(FrameCommandTable commandTable, IToolWindow toolWindow, Control panel, string id)
        {
            this.commandTable = commandTable;
            ToolWindow = toolWindow;
            Panel = panel;
            Id = id;
            panel.VisibleChanged += (sender, e) => IsCoveredChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public event EventHandler IsCoveredChanged;

        /// <summary>The tool window's id.</summary>
        public string Id { get; }

        /// <summary>The tool window.</summary>
        public IToolWindow ToolWindow { get; }

        /// <summary>The panel that shows the tool window.</summary>
        public Control Panel { get; }

        /// <inheritdoc/>
        public string Caption
        {
            get => Panel.Text;
            set => Panel.Text = value;
        }

        /// <inheritdoc/>
        public string HelpID { get; set; }

        /// <inheritdoc/>
        public bool IsActive => Panel.ContainsFocus;

        /// <inheritdoc/>
        public bool IsCovered => !Panel.Visible;

        /// <inheritdoc/>
        public void Activate()
        {
            Panel.Show();
            Panel.BringToFront();
            Panel.Focus();
        }

        /// <inheritdoc/>
        public IFrameCommand GetCommand(string id) => commandTable.GetCommand(id);
    }

    /// <summary>
    /// A document type of a component: creates document windows (MDI children of the main window).
    /// </summary>
    public sealed class DocumentType : IDocumentType
    {
        private readonly FrameHost host;

        /// <summary>Initializes a new document type.</summary>
        public DocumentType(FrameHost host, string templateId)
        {
            this.host = host;
            TemplateId = templateId;
        }

        /// <summary>The template id the component created the type with.</summary>
        public string TemplateId { get; }

        /// <summary>The icon of the documents.</summary>
        public Image Image { get; private set; }

        /// <inheritdoc/>
        public string UnsavedDocumentTitle { get; set; }

        /// <inheritdoc/>
        public string FileFilter { get; set; }

        /// <inheritdoc/>
        public string[] FileExtensions { get; set; }

        /// <inheritdoc/>
        public Type DocumentWindowType { get; set; }

        /// <inheritdoc/>
        public bool CanBeCreated { get; set; }

        /// <inheritdoc/>
        public bool CanBeOpened { get; set; }

        /// <inheritdoc/>
        public bool CanBeClosed { get; set; }

        /// <inheritdoc/>
        public bool CanBeSaved { get; set; }

        /// <inheritdoc/>
        public void AddIcon(Image image) => Image = image;

        /// <inheritdoc/>
        public void AddIcon(Icon icon) => Image = icon?.ToBitmap();

        /// <inheritdoc/>
        public IDocumentWindow NewDocument(DocumentWindowSettings settings)
        {
            return CreateWindow(settings).Document;
        }

        /// <inheritdoc/>
        public IDocumentWindow OpenDocument(string fileName, bool addToRecentFiles, DocumentWindowSettings settings)
        {
            DocumentWindowSite site = CreateWindow(settings);
            if (!site.Document.ReadDocumentFile(fileName))
            {
                site.DestroyWindow();
                return null;
            }

            return site.Document;
        }

        /// <inheritdoc/>
        public IEnumerable<IDocumentWindow> OpenDocuments(IEnumerable<DocumentWindowInfo> documents)
        {
            return documents.Select(info => OpenDocument(info.FileName, info.AddToRecentFiles, info.Settings)).Where(doc => doc != null).ToList();
        }

        private DocumentWindowSite CreateWindow(DocumentWindowSettings settings)
        {
            IDocumentWindow document = (IDocumentWindow)Activator.CreateInstance(DocumentWindowType);
            DocumentWindowSite site = new DocumentWindowSite(host, document, settings);
            document.SetSite(site);
            site.Show();
            return site;
        }
    }

    /// <summary>
    /// The frame's site of a document window: an MDI child of the main window that hosts the document's content.
    /// </summary>
    public sealed class DocumentWindowSite : IDocumentWindowSite, IIconHolder
    {
        private readonly FrameHost host;
        private bool destroying;

        /// <summary>Initializes a new site with its (not yet shown) window.</summary>
        public DocumentWindowSite(FrameHost host, IDocumentWindow document, DocumentWindowSettings settings)
        {
            this.host = host;
            Document = document;
            DocumentKey = settings?.DocumentKey;
            Form = new Form { MdiParent = host.MainWindow, Text = UntitledText(document), ShowInTaskbar = false };
            if (TryParsePlacement(settings?.Placement, out Rectangle bounds, out FormWindowState state))
            {
                Form.StartPosition = FormStartPosition.Manual;
                Form.Bounds = bounds;
                Form.WindowState = state;
            }

            // the frame reports a window's activation once the call that showed it has returned (the document has read
            // its file and set up its window by then), as the frame's dispatcher does
            Form.Activated += (sender, e) =>
            {
                if (host.MainWindow.IsHandleCreated && !host.MainWindow.IsDisposed)
                {
                    host.MainWindow.BeginInvoke(new Action(OnActivated));
                }
            };
            Form.Deactivate += (sender, e) => DeactivatingDocument?.Invoke(this, EventArgs.Empty);
            Form.FormClosing += OnFormClosing;
            Form.FormClosed += (sender, e) => host.OnDocumentClosed(this);
            Form.VisibleChanged += (sender, e) => IsCoveredChanged?.Invoke(this, EventArgs.Empty);
            Form.Resize += (sender, e) => IsCoveredChanged?.Invoke(this, EventArgs.Empty);
            Form.HelpRequested += (sender, e) =>
            {
                HelpRequestedEventArgs args = new HelpRequestedEventArgs(HelpID);
                HelpRequested?.Invoke(this, args);
                host.HelpDesk.Open(string.Empty, args.HelpID);
            };
            WorkbookTab = new WorkbookTab();
        }

        /// <inheritdoc/>
        public event EventHandler IsCoveredChanged;

        /// <inheritdoc/>
        public event EventHandler Activated;

        /// <inheritdoc/>
        public event EventHandler<EventArgs> DeactivatingDocument;

        /// <inheritdoc/>
        public event EventHandler Destroying;

        /// <inheritdoc/>
        public event EventHandler<HelpRequestedEventArgs> HelpRequested;

        /// <summary>The document shown in the window.</summary>
        public IDocumentWindow Document { get; }

        /// <summary>The MDI child window.</summary>
        public Form Form { get; }

        /// <summary>The image of the window.</summary>
        public Image Image { get; private set; }

        /// <summary>Whether the window was destroyed.</summary>
        public bool IsDestroyed { get; private set; }

        /// <inheritdoc/>
        public Func<UpdateCommandStateEventArgs, bool> UpdateCommandState { get; set; }

        /// <inheritdoc/>
        public Func<string, bool> HandleCommand { get; set; }

        /// <inheritdoc/>
        public Func<object> GetAutomationContent { get; set; }

        /// <inheritdoc/>
        public IPredefinedCommands PredefinedCommands => host.CommandTable;

        /// <inheritdoc/>
        public IWorkbookTab WorkbookTab { get; }

        /// <inheritdoc/>
        public string DocumentKey { get; set; }

        /// <inheritdoc/>
        public string Placement
        {
            get
            {
                if (IsDestroyed)
                {
                    return null;
                }

                Rectangle r = Form.WindowState == FormWindowState.Normal ? Form.Bounds : Form.RestoreBounds;
                return string.Join(",", r.X, r.Y, r.Width, r.Height, (int)Form.WindowState);
            }
        }

        /// <inheritdoc/>
        public bool IsDocumentActive => !IsDestroyed && host.MainWindow.ActiveMdiChild == Form;

        /// <inheritdoc/>
        public bool FocusOnActivating { get; set; } = true;

        /// <inheritdoc/>
        public bool IsModified { get; set; }

        /// <inheritdoc/>
        public bool IsReadOnly { get; set; }

        /// <inheritdoc/>
        public string Caption
        {
            get => Form.Text;
            set => Form.Text = value;
        }

        /// <inheritdoc/>
        public string HelpID { get; set; }

        /// <inheritdoc/>
        public bool IsActive => IsDocumentActive;

        /// <inheritdoc/>
        public bool IsCovered => IsDestroyed || !Form.Visible || Form.WindowState == FormWindowState.Minimized;

        /// <inheritdoc/>
        public void Activate()
        {
            if (!IsDestroyed)
            {
                Form.Activate();

                // Mono raises Form.Activated for an MDI child only when the main window's active control changes
                if (host.MainWindow.IsHandleCreated)
                {
                    host.MainWindow.BeginInvoke(new Action(OnActivated));
                }

                if (FocusOnActivating)
                {
                    (Document.WindowContent as Control)?.Focus();
                }
            }
        }

        /// <inheritdoc/>
        public void AddIcon(Image image) => Image = image;

        /// <inheritdoc/>
        public void AddIcon(Icon icon) => Image = icon?.ToBitmap();

        /// <inheritdoc/>
        public IKeyboardContext CreateKeyboardContext(string contextId) => new KeyboardContext(contextId, null);

        /// <inheritdoc/>
        public IFrameCommand GetCommand(string id) => host.CommandTable.GetCommand(id);

        /// <summary>Shows the window with the document's content.</summary>
        public void Show()
        {
            if (Document.WindowContent is Control content)
            {
                content.Dock = DockStyle.Fill;
                Form.Controls.Add(content);
            }

            host.OnDocumentOpened(this);
            Form.Show();
        }

        /// <inheritdoc/>
        public void DestroyWindow()
        {
            if (IsDestroyed)
            {
                return;
            }

            if (!destroying)
            {
                destroying = true;
                Destroying?.Invoke(this, EventArgs.Empty);
            }

            IsDestroyed = true;
            if (Document.WindowContent is Control content && Form.Controls.Contains(content))
            {
                Form.Controls.Remove(content);
            }

            Form.Close();
            Form.Dispose();
        }

        /// <summary>The frame destroys the window (e.g. at shutdown): raises <see cref="Destroying"/> first.</summary>
        public void DestroyByFrame()
        {
            if (!IsDestroyed)
            {
                destroying = true;
                Destroying?.Invoke(this, EventArgs.Empty);
                DestroyWindow();
            }
        }

        private static string UntitledText(IDocumentWindow document)
        {
            try
            {
                return document.Title ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static bool TryParsePlacement(string placement, out Rectangle bounds, out FormWindowState state)
        {
            bounds = Rectangle.Empty;
            state = FormWindowState.Normal;
            int[] parts = (placement ?? string.Empty).Split(',').Select(p => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : int.MinValue).ToArray();
            if (parts.Length != 5 || parts.Contains(int.MinValue) || parts[2] <= 0 || parts[3] <= 0)
            {
                return false;
            }

            bounds = new Rectangle(parts[0], parts[1], parts[2], parts[3]);
            state = (FormWindowState)parts[4];
            return true;
        }

        /// <summary>Raises <see cref="Activated"/> if the window is still the active one.</summary>
        private void OnActivated()
        {
            if (!IsDestroyed && IsDocumentActive)
            {
                Activated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The user closes the window: the frame asks the document (its close command), which destroys the window.</summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsDestroyed)
            {
                return;
            }

            e.Cancel = true;
            if (e.CloseReason == CloseReason.MdiFormClosing)
            {
                // the main window closes: the frame's shutdown closes the documents
                return;
            }

            host.BeginInvokeOnMainWindow(() =>
            {
                FrameCommandBinding binding = Document.Commands?.TryGetBinding(FrameCommandTable.DocumentCloseId);
                if (binding == null || !binding.Execute())
                {
                    DestroyWindow();
                }
            });
        }
    }

    /// <summary>
    /// The tab of a document: its context menu, offered by the frame in the Window menu.
    /// </summary>
    public sealed class WorkbookTab : IWorkbookTab, IIconHolder
    {
        /// <inheritdoc/>
        public event EventHandler MenuOpening;

        /// <inheritdoc/>
        public IMenuItems MenuItems => Items;

        /// <summary>The entries of the context menu.</summary>
        public MenuItems Items { get; } = new MenuItems();

        /// <summary>The image of the tab.</summary>
        public Image Image { get; private set; }

        /// <inheritdoc/>
        public void ClearMenuItems() => Items.Entries.Clear();

        /// <inheritdoc/>
        public void AddIcon(Image image) => Image = image;

        /// <inheritdoc/>
        public void AddIcon(Icon icon) => Image = icon?.ToBitmap();

        /// <summary>Raises <see cref="MenuOpening"/>.</summary>
        public void OnMenuOpening() => MenuOpening?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The entries of a menu: submenus, buttons and frame commands.
    /// </summary>
    public sealed class MenuItems : IMenuItems
    {
        /// <summary>The entries: a <see cref="MenuItems"/> (submenu, with its caption), a <see cref="MenuButton"/> or an <see cref="IFrameCommand"/>.</summary>
        public List<(string Caption, object Entry, bool BeginGroup)> Entries { get; } = new List<(string, object, bool)>();

        /// <inheritdoc/>
        public IMenuItems AddSubmenu(string caption, bool beginGroup)
        {
            MenuItems submenu = new MenuItems();
            Entries.Add((caption, submenu, beginGroup));
            return submenu;
        }

        /// <inheritdoc/>
        public IMenuButton AddButton(string commandId)
        {
            MenuButton button = new MenuButton(commandId);
            Entries.Add((commandId, button, false));
            return button;
        }

        /// <inheritdoc/>
        public void AddCommand(IFrameCommand command, bool beginGroup)
        {
            Entries.Add((command.Caption ?? command.Id, command, beginGroup));
        }
    }

    /// <summary>
    /// A button of a menu.
    /// </summary>
    public sealed class MenuButton : IMenuButton
    {
        /// <summary>Initializes a new button for the given command id.</summary>
        public MenuButton(string commandId)
        {
            CommandId = commandId;
            Caption = commandId;
        }

        /// <inheritdoc/>
        public event Action Executed;

        /// <summary>The command id.</summary>
        public string CommandId { get; }

        /// <inheritdoc/>
        public string Caption { get; set; }

        /// <inheritdoc/>
        public bool Visible { get; set; } = true;

        /// <summary>Raises <see cref="Executed"/>.</summary>
        public void OnExecuted() => Executed?.Invoke();
    }

    /// <summary>
    /// A keyboard context of the frame: a name below a parent.
    /// </summary>
    public sealed class KeyboardContext : IKeyboardContext
    {
        /// <summary>Initializes a new context.</summary>
        public KeyboardContext(string name, KeyboardContext parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>The context's id.</summary>
        public string Name { get; }

        /// <summary>The parent context, or null.</summary>
        public KeyboardContext Parent { get; }

        /// <inheritdoc/>
        public IKeyboardContext CreateChild(string name) => new KeyboardContext(name, this);

        /// <inheritdoc/>
        public override string ToString() => Parent == null ? Name : Parent + "/" + Name;
    }
}
