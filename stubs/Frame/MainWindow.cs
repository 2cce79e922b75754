// Stand-in for the XDesk frame program: the main window. An MDI frame with a menu of the registered commands (grouped
// by id prefix, state asked when a menu opens), the project navigator, the variable browser and the component's tool
// windows docked on the left, the property grid on the right and the message log at the bottom.
using System.Windows.Forms;
using torneTec.Common.FrameComponent;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// The frame's main window.
    /// </summary>
    public sealed class MainWindow : Form
    {
        private readonly FrameHost host;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly TableLayoutPanel toolWindowArea = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
        private readonly TreeView projectTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly Dictionary<string, ToolStripMenuItem> groupMenus = new Dictionary<string, ToolStripMenuItem>();
        private int knownCommandCount = -1;

        /// <summary>Initializes the main window of the frame.</summary>
        public MainWindow(FrameHost host)
        {
            this.host = host;
            Text = "XDesk";
            IsMdiContainer = true;
            Width = 1280;
            Height = 900;
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(0, 0);

            MessageLog = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            PropertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
            object[] watched = new object[0];
            System.ComponentModel.PropertyChangedEventHandler refresh = (sender, e) => PropertyGrid.Refresh();
            PropertyGrid.SelectedObjectsChanged += (sender, e) =>
            {
                // like the frame's grid, it shows the changes its objects report
                watched.OfType<System.ComponentModel.INotifyPropertyChanged>().ToList().ForEach(o => o.PropertyChanged -= refresh);
                watched = PropertyGrid.SelectedObjects ?? new object[0];
                watched.OfType<System.ComponentModel.INotifyPropertyChanged>().ToList().ForEach(o => o.PropertyChanged += refresh);
            };

            Panel left = new Panel { Dock = DockStyle.Left, Width = 280 };
            left.Controls.Add(toolWindowArea);
            AddToolWindowPanel("Project").Controls.Add(projectTree);
            AddToolWindowPanel("Variable Browser").Controls.Add(VariableBrowser);
            Panel right = new Panel { Dock = DockStyle.Right, Width = 280 };
            right.Controls.Add(PropertyGrid);
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 160 };
            bottom.Controls.Add(MessageLog);

            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(left);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(right);
            Controls.Add(new Splitter { Dock = DockStyle.Bottom });
            Controls.Add(bottom);
            Controls.Add(menu);
            MainMenuStrip = menu;

            menu.MenuActivate += (sender, e) => RefreshMenus();
            projectTree.NodeMouseClick += ProjectTree_NodeMouseClick;
            projectTree.NodeMouseDoubleClick += ProjectTree_NodeMouseDoubleClick;
            projectTree.AfterSelect += (sender, e) => (e.Node?.Tag as DSNavigatorItem)?.RaiseItemSelected(1);
            FormClosing += MainWindow_FormClosing;
            KeyboardFilter keyboardFilter = new KeyboardFilter(host);
            Application.AddMessageFilter(keyboardFilter);
            FormClosed += (sender, e) => Application.RemoveMessageFilter(keyboardFilter);
            RefreshMenus();
        }

        /// <summary>The message log.</summary>
        public ListBox MessageLog { get; }

        /// <summary>The frame's property grid (a service for the components).</summary>
        public PropertyGrid PropertyGrid { get; }

        /// <summary>The variable browser (a service for the instrument library).</summary>
        public VariableBrowser VariableBrowser { get; } = new VariableBrowser();

        /// <summary>The project navigator's tree.</summary>
        public TreeView ProjectTree => projectTree;

        /// <summary>The captions of the tool window panels, in their order.</summary>
        public IEnumerable<string> ToolWindowCaptions => toolWindowArea.Controls.Cast<Control>().Select(c => c.Text);

        /// <summary>Writes a line to the message log.</summary>
        public void AddLogLine(string line)
        {
            if (IsDisposed)
            {
                return;
            }

            MessageLog.Items.Add(line);
            MessageLog.TopIndex = Math.Max(0, MessageLog.Items.Count - 1);
        }

        /// <summary>Adds a docked panel for a tool window and returns it.</summary>
        public Control AddToolWindowPanel(string caption)
        {
            GroupBox panel = new GroupBox { Text = caption, Dock = DockStyle.Fill };
            toolWindowArea.RowCount = toolWindowArea.Controls.Count + 1;
            toolWindowArea.RowStyles.Clear();
            for (int i = 0; i < toolWindowArea.RowCount; i++)
            {
                toolWindowArea.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / toolWindowArea.RowCount));
            }

            toolWindowArea.Controls.Add(panel, 0, toolWindowArea.RowCount - 1);
            return panel;
        }

        /// <summary>Shows the project and experiment in the title.</summary>
        public void UpdateTitle()
        {
            DSProject project = host.ProjectManager.ActiveProject;
            DSExperiment experiment = host.ProjectManager.ActiveExperiment;
            Text = project == null ? "XDesk" : "XDesk - " + project.Name + (experiment == null ? string.Empty : " - " + experiment.Name);
        }

        /// <summary>Adds the menus of command groups that appeared since the last call.</summary>
        public void RefreshMenus()
        {
            if (IsDisposed || host.CommandTable.Commands.Count == knownCommandCount)
            {
                return;
            }

            knownCommandCount = host.CommandTable.Commands.Count;
            if (menu.Items.Count == 0)
            {
                ToolStripMenuItem file = new ToolStripMenuItem("File");
                file.DropDownItems.Add("Save Project", null, (sender, e) => host.SaveProject());
                file.DropDownItems.Add("Exit", null, (sender, e) => Close());
                menu.Items.Add(file);
                ToolStripMenuItem window = new ToolStripMenuItem("Window");
                window.DropDownOpening += (sender, e) => FillWindowMenu(window);
                window.DropDownItems.Add("(none)");
                menu.Items.Add(window);
            }

            foreach (string group in host.CommandTable.Commands.Select(c => GroupOf(c.Id)).Distinct())
            {
                if (!groupMenus.ContainsKey(group))
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(group) { Name = group };
                    item.DropDownItems.Add("(none)");
                    item.DropDownOpening += (sender, e) => FillCommandMenu(item, group);
                    groupMenus.Add(group, item);
                    menu.Items.Add(item);
                }
            }
        }

        /// <summary>Shows the project's navigator items.</summary>
        public void RefreshProjectTree()
        {
            if (IsDisposed)
            {
                return;
            }

            projectTree.BeginUpdate();
            projectTree.Nodes.Clear();
            DSProject project = host.ProjectManager.ActiveProject;
            if (project != null)
            {
                projectTree.Nodes.Add(CreateNode(project));
                projectTree.ExpandAll();
            }

            projectTree.EndUpdate();
        }

        /// <summary>
        /// Key presses go to the frame's keyboard scheme first (the active document's keyboard context), as the frame's
        /// message filter does.
        /// </summary>
        private sealed class KeyboardFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x0100;
            private readonly FrameHost host;

            public KeyboardFilter(FrameHost host)
            {
                this.host = host;
            }

            public bool PreFilterMessage(ref Message m)
            {
                return m.Msg == WM_KEYDOWN && host.HandleKey((Keys)(int)m.WParam.ToInt64() | ModifierKeys);
            }
        }

        /// <summary>The group of a command: its id up to the last dot ("Application" for ids without one).</summary>
        internal static string GroupOf(string id)
        {
            int dot = id.LastIndexOf('.');
            return dot > 0 ? id.Substring(0, dot) : "Application";
        }

        private static TreeNode CreateNode(DSNavigatorItem item)
        {
            TreeNode node = new TreeNode(string.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName) { Tag = item, ToolTipText = item.InfoText };
            foreach (DSNavigatorItem child in item.Children)
            {
                node.Nodes.Add(CreateNode(child));
            }

            return node;
        }

        private void FillCommandMenu(ToolStripMenuItem groupMenu, string group)
        {
            groupMenu.DropDownItems.Clear();
            foreach (FrameCommand command in host.CommandTable.Commands.Where(c => GroupOf(c.Id) == group))
            {
                UpdateCommandStateEventArgs state = host.QueryCommandState(command.Id);
                ToolStripMenuItem item = new ToolStripMenuItem(command.MenuText, command.Image)
                {
                    Name = command.Id,
                    ToolTipText = command.Id + (string.IsNullOrEmpty(command.Description) ? string.Empty : ": " + command.Description),
                    Enabled = state.IsEnabled,
                    Checked = state.IsChecked,
                };
                string id = command.Id;
                item.Click += (sender, e) => host.ExecuteCommand(id);
                groupMenu.DropDownItems.Add(item);
            }
        }

        private void FillWindowMenu(ToolStripMenuItem windowMenu)
        {
            windowMenu.DropDownItems.Clear();
            windowMenu.DropDownItems.Add("Close All", null, (sender, e) => host.CloseAllDocuments());
            foreach (DocumentWindowSite site in host.Documents)
            {
                ToolStripMenuItem documentItem = new ToolStripMenuItem(site.Caption) { Checked = site.IsDocumentActive };
                documentItem.DropDownItems.Add("(none)");
                documentItem.DropDownOpening += (sender, e) => FillTabMenu(documentItem, site);
                windowMenu.DropDownItems.Add(documentItem);
            }
        }

        /// <summary>The tab menu of a document: activate, then the entries the document adds when the menu opens.</summary>
        private void FillTabMenu(ToolStripMenuItem documentItem, DocumentWindowSite site)
        {
            documentItem.DropDownItems.Clear();
            documentItem.DropDownItems.Add("Activate", null, (sender, e) => site.Activate());
            WorkbookTab tab = (WorkbookTab)site.WorkbookTab;
            tab.OnMenuOpening();
            AddMenuEntries(documentItem.DropDownItems, tab.Items);
        }

        private void AddMenuEntries(ToolStripItemCollection target, MenuItems entries)
        {
            foreach ((string caption, object entry, bool beginGroup) in entries.Entries)
            {
                if (beginGroup)
                {
                    target.Add(new ToolStripSeparator());
                }

                switch (entry)
                {
                    case MenuItems submenu:
                        ToolStripMenuItem sub = new ToolStripMenuItem(caption);
                        AddMenuEntries(sub.DropDownItems, submenu);
                        target.Add(sub);
                        break;
                    case MenuButton button when button.Visible:
                        target.Add(button.Caption, null, (sender, e) => button.OnExecuted());
                        break;
                    case FrameCommand command:
                        UpdateCommandStateEventArgs state = host.QueryCommandState(command.Id);
                        ToolStripMenuItem item = new ToolStripMenuItem(command.MenuText) { Enabled = state.IsEnabled, Checked = state.IsChecked };
                        item.Click += (sender, e) => host.ExecuteCommand(command.Id);
                        target.Add(item);
                        break;
                }
            }
        }

        private void ProjectTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            projectTree.SelectedNode = e.Node;
            if (e.Button != MouseButtons.Right || e.Node.Tag is not DSNavigatorItem item)
            {
                return;
            }

            (item as DSNavigatorItem)?.RaiseItemClicked(1);
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            foreach ((string caption, string id) in ProvideCommands(item, out _))
            {
                // an entry without an id is a separator; the state of the others comes from their command bindings
                contextMenu.Items.Add(string.IsNullOrEmpty(id) ? new ToolStripSeparator()
                    : new ToolStripMenuItem(caption, null, (s, a) => RunItemCommand(item, id)) { Enabled = host.QueryCommandState(id).IsEnabled });
            }

            if (contextMenu.Items.Count > 0)
            {
                contextMenu.Show(projectTree, e.Location);
            }
        }

        private void ProjectTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag is DSNavigatorItem item)
            {
                ProvideCommands(item, out string defaultCommand);
                if (!string.IsNullOrEmpty(defaultCommand))
                {
                    RunItemCommand(item, defaultCommand);
                }
            }
        }

        /// <summary>Asks the component that owns the item for the item's commands.</summary>
        private List<(string Caption, string Id)> ProvideCommands(DSNavigatorItem item, out string defaultCommand)
        {
            List<(string, string)> result = new List<(string, string)>();
            defaultCommand = null;
            IDSProjectExperimentSupport support = host.ExperimentSupport;
            if (support == null || item.ComponentName != FrameHost.XDeskLayouterComponentName)
            {
                return result;
            }

            try
            {
                support.ProvideCommands(item, out IStrings captions, out IStrings ids, out ILongs keys, out defaultCommand);
                for (int i = 0; captions != null && ids != null && i < Math.Min(captions.Count, ids.Count); i++)
                {
                    result.Add((captions.Item(i), ids.Item(i)));
                }
            }
            catch (Exception ex)
            {
                host.ReportError("commands of " + item.DisplayName, ex);
            }

            return result;
        }

        private void RunItemCommand(DSNavigatorItem item, string id)
        {
            try
            {
                host.ExperimentSupport.Command(item, id);
            }
            catch (Exception ex)
            {
                host.ReportError("command " + id + " on " + item.DisplayName, ex);
            }

            RefreshMenus();
            RefreshProjectTree();
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!host.IsShutDown)
            {
                // the frame shuts down first (save, close the experiment, disconnect the component), then closes
                e.Cancel = true;
                BeginInvoke(new Action(host.Shutdown));
            }
        }
    }
}
