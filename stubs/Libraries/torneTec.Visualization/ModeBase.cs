// Stand-in for torneTec.Visualization (the instrument library): the user input processors (UIP modes) of an
// instrument container. The edit mode selects, moves, deletes, copies and pastes instruments, connects dropped
// variables and creates dropped instruments; a mode that is an ILockedMode only lets the user look.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Navigator;
using IKeyboardContext = torneTec.Common.Keyboard.IKeyboardContext;

namespace torneTec.Visualization
{
    /// <summary>
    /// Marks a mode in which the layout cannot be edited.
    /// </summary>
    public interface ILockedMode
    {
    }

    /// <summary>
    /// A component that processes the user's input in a container window.
    /// </summary>
    public interface IUserInputProcessor
    {
    }

    /// <summary>
    /// Control of a container's processing by its owner.
    /// </summary>
    public interface IContainerProcessControl
    {
        /// <summary>Gets or sets whether the selection helper (grab handles) is shown.</summary>
        bool GrabberEnabled { get; set; }
    }

    /// <summary>
    /// Provides a keyboard context of its own.
    /// </summary>
    public interface IProvideLocalKeyboardContext
    {
        /// <summary>Gets the keyboard context.</summary>
        IKeyboardContext Context { get; }
    }

    /// <summary>
    /// Tells which edit operations are allowed now.
    /// </summary>
    public interface IInstrumentationProcessControl
    {
        /// <summary>Tells whether instruments can be pasted.</summary>
        bool IsPasteAllowed();

        /// <summary>Tells whether the selection can be cut.</summary>
        bool IsCutAllowed();

        /// <summary>Tells whether the selection can be copied.</summary>
        bool IsCopyAllowed();

        /// <summary>Tells whether <paramref name="instrument"/> can be deleted.</summary>
        bool IsDeleteAllowed(IInstrumentCore instrument);
    }

    /// <summary>
    /// A data source (current data or a measurement) the instruments of a layout can be switched to.
    /// </summary>
    public interface ISwitchDataSourceItem
    {
        /// <summary>Gets the data source's name.</summary>
        string Name { get; }

        /// <summary>Gets the sub-sources, or null.</summary>
        List<ISwitchDataSourceItem> Children { get; }

        /// <summary>Switches the instruments to this data source.</summary>
        void SwitchTo();
    }

    /// <summary>
    /// Provides the data sources the instruments of a layout can be switched to.
    /// </summary>
    public interface ISwitchDataSourceProvider
    {
        /// <summary>Gets whether switching is possible now.</summary>
        bool Enabled { get; }

        /// <summary>Gets the data sources.</summary>
        List<ISwitchDataSourceItem> DataSources { get; }
    }

    /// <summary>
    /// Handles variables dropped where no instrument can take them.
    /// </summary>
    public delegate void VariableInfosDroppedEventHandler(IVaVariableInfos variableInfos);

    /// <summary>
    /// Handles data dropped onto a container; set <paramref name="result"/> when handled.
    /// </summary>
    public delegate void DataDroppedEventHandler(IDataObject data, ref bool result);

    /// <summary>
    /// A user input processor (UIP mode) of an instrument container; by itself the edit mode.
    /// </summary>
    public class ModeBase : IUserInputProcessor, IContainerProcessControl, IProvideLocalKeyboardContext, IClientComponent, INavigatorDropSupport, INavigatorCopySupport, INavigatorPasteSupport2
    {
        private const int PasteOffset = 10;
        private static byte[] clipboardBuffer;
        private Point dragStart;
        private bool dragging;
        private bool moved;

        /// <summary>
        /// Creates the mode.
        /// </summary>
        public ModeBase()
        {
            InstrumentationProcessControl = new ProcessControl(this);
        }

        /// <summary>Raised with dropped variables that no instrument takes (the layout shall visualize them).</summary>
        public event VariableInfosDroppedEventHandler InapplicableVarInfosDropped;

        /// <summary>Raised first for all data dropped onto the container.</summary>
        public event DataDroppedEventHandler DataDropped;

        /// <summary>Gets or sets the container the mode works on.</summary>
        public InstrumentManager Container { get; set; }

        /// <summary>Gets the mode's keyboard context.</summary>
        public IKeyboardContext Context { get; } = new KeyboardContextImpl("Visualization.UipBase");

        /// <summary>Gets or sets whether the selection helper (grab handles) is shown.</summary>
        public bool GrabberEnabled { get; set; } = true;

        /// <summary>Gets which edit operations are allowed now.</summary>
        public IInstrumentationProcessControl InstrumentationProcessControl { get; }

        /// <summary>Gets whether a context menu of the mode is open.</summary>
        public bool IsContextMenuOpen { get; private set; }

        /// <summary>Gets or sets whether the move-and-resize mode (keyboard moving) is on.</summary>
        public bool MoveAndResizeModeEnabled { get; set; }

        /// <summary>Gets or sets the provider of data sources for switching; none by default.</summary>
        public ISwitchDataSourceProvider SwitchDataSourceProvider { get; set; }

        /// <summary>Gets whether the mode lets the user edit the layout.</summary>
        protected bool CanEdit
        {
            get { return !(this is ILockedMode) && VisualizationFeatures.Full; }
        }

        /// <summary>Gets whether the selection can be copied.</summary>
        public bool IsCopyPossible
        {
            get { return InstrumentationProcessControl.IsCopyAllowed(); }
        }

        /// <summary>Gets whether the selection can be cut.</summary>
        public bool IsCutPossible
        {
            get { return InstrumentationProcessControl.IsCutAllowed(); }
        }

        /// <summary>Copies the selected instruments (with their connections).</summary>
        public void Copy()
        {
            HandleCommand("Visualization.UipBase.EditCopy");
        }

        /// <summary>Cuts the selected instruments.</summary>
        public void Cut()
        {
            HandleCommand("Visualization.UipBase.EditCut");
        }

        /// <summary>Tells whether copied instruments can be pasted.</summary>
        public bool IsPasteEnabled()
        {
            return InstrumentationProcessControl.IsPasteAllowed();
        }

        /// <summary>Tells whether copied instruments can be pasted with their connections.</summary>
        public bool IsPasteWithConnectionsEnabled()
        {
            return InstrumentationProcessControl.IsPasteAllowed();
        }

        /// <summary>Tells whether variables on the clipboard can be pasted (as new instruments).</summary>
        public bool IsPasteVariableEnabled()
        {
            return CanEdit && Container != null && GetVariables(GetClipboardData()) != null;
        }

        /// <summary>Pastes the copied instruments without their connections.</summary>
        public void Paste()
        {
            if (IsPasteEnabled())
            {
                Container.PasteFromBuffer(clipboardBuffer, new Size(PasteOffset, PasteOffset), false);
            }
        }

        /// <summary>Pastes the copied instruments with their connections.</summary>
        public void PasteWithConnections()
        {
            HandleCommand("Visualization.UipBase.EditPaste");
        }

        /// <summary>Pastes the variables on the clipboard: the layout visualizes them.</summary>
        public void PasteVariable()
        {
            IVaVariableInfos variables = CanEdit ? GetVariables(GetClipboardData()) : null;
            if (variables != null)
            {
                InapplicableVarInfosDropped?.Invoke(variables);
            }
        }

        /// <summary>
        /// Gets a service from the library's service registry.
        /// </summary>
        public static T GetServiceFromServiceProvider<T>()
        {
            return ServiceProvider.Instance.GetService<T>();
        }

        /// <summary>
        /// Builds the menu offered when bus-tree items are dropped for layout generation: one entry per item.
        /// </summary>
        public ContextMenuStrip GetDropListForLayoutGeneration(IEnumerable<object> items, object instrument)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (object item in items ?? Enumerable.Empty<object>())
            {
                menu.Items.Add(new ToolStripMenuItem(item?.ToString()) { Tag = item });
            }
            menu.Opened += (sender, e) => IsContextMenuOpen = true;
            menu.Closed += (sender, e) => IsContextMenuOpen = false;
            return menu;
        }

        /// <summary>
        /// Selects the variables of the instruments in the variable browser (a host feature; nothing to do here).
        /// </summary>
        public void SelectInVarBrowser(List<InstrumentCore> instruments)
        {
        }

        void IDropTarget.OnDragDrop(DragEventArgs e)
        {
            IVaVariableInfos variables = GetVariables(e.Data);
            if (variables != null && variables.Count > 0 && CanEdit)
            {
                InapplicableVarInfosDropped?.Invoke(variables);
            }
        }

        void IDropTarget.OnDragEnter(DragEventArgs e)
        {
            e.Effect = CanEdit && GetVariables(e.Data) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        void IDropTarget.OnDragLeave(EventArgs e)
        {
        }

        void IDropTarget.OnDragOver(DragEventArgs e)
        {
            e.Effect = CanEdit && GetVariables(e.Data) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        internal static bool HandleCommand(InstrumentManager container, string command, bool canEdit)
        {
            if (container == null)
            {
                return false;
            }
            SelectionList selection = (SelectionList)container.Selection;
            List<InstrumentCore> selected = selection.Cast<InstrumentCore>().Where(item => item.ParentGroup == null || !selection.Contains(item.ParentGroup)).ToList();
            switch (command)
            {
                case "Visualization.UipBase.SelectAllInstruments":
                    selection.SelectAll();
                    return true;
                case "Visualization.UipBase.EditCopy":
                    if (selected.Count == 0)
                    {
                        return false;
                    }
                    SetClipboard(container.CopyToBuffer(selected));
                    return true;
                case "Visualization.UipBase.EditCut":
                    if (selected.Count == 0 || !canEdit)
                    {
                        return false;
                    }
                    SetClipboard(container.CopyToBuffer(selected));
                    container.DeleteInstruments(selected);
                    return true;
                case "Visualization.UipBase.EditPaste":
                    if (clipboardBuffer == null || !canEdit || !DataObjectTransport.PasteAllowed)
                    {
                        return false;
                    }
                    container.PasteFromBuffer(clipboardBuffer, new Size(PasteOffset, PasteOffset), true);
                    return true;
                case "Visualization.UipBase.InstrumentDelete":
                    if (selected.Count == 0 || !canEdit)
                    {
                        return false;
                    }
                    container.DeleteInstruments(selected);
                    return true;
                default:
                    return false;
            }
        }

        internal bool HandleCommand(string command)
        {
            return HandleCommand(Container, command, CanEdit);
        }

        internal void OnDragDrop(ContainerWindow window, DragEventArgs e)
        {
            bool handled = false;
            DataDropped?.Invoke(e.Data, ref handled);
            if (handled || !CanEdit || Container == null)
            {
                return;
            }
            Point point = window.ToContent(window.PointToClient(new Point(e.X, e.Y)));
            if (e.Data.GetData(typeof(LibraryElement)) is LibraryElement element)
            {
                element.CreateInstrument(Container, new Rectangle(point, InstrumentFactory.DefaultSize), null);
                return;
            }
            IVaVariableInfos variables = GetVariables(e.Data);
            if (variables == null || variables.Count == 0)
            {
                return;
            }
            if (Container.HitTest(point) is Instrument target)
            {
                target.ConnectionObject.Connect(variables.Item(0));
            }
            else
            {
                InapplicableVarInfosDropped?.Invoke(variables);
            }
        }

        internal void OnDragOver(ContainerWindow window, DragEventArgs e)
        {
            bool accepted = CanEdit && (e.Data.GetDataPresent(typeof(LibraryElement)) || GetVariables(e.Data) != null);
            e.Effect = accepted ? DragDropEffects.Copy : DragDropEffects.None;
        }

        internal void OnKeyDown(ContainerWindow window, KeyEventArgs e)
        {
            if (Container == null)
            {
                return;
            }
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = HandleCommand("Visualization.UipBase.InstrumentDelete");
            }
            else if (e.Control && e.KeyCode == Keys.A)
            {
                e.Handled = HandleCommand("Visualization.UipBase.SelectAllInstruments");
            }
            else if (CanEdit && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                int step = e.Shift ? 10 : 1;
                Size offset = e.KeyCode == Keys.Left ? new Size(-step, 0) : e.KeyCode == Keys.Right ? new Size(step, 0) : e.KeyCode == Keys.Up ? new Size(0, -step) : new Size(0, step);
                ((SelectionList)Container.Selection).MoveBy(offset);
                e.Handled = true;
            }
        }

        internal void OnMouseDown(ContainerWindow window, MouseEventArgs e)
        {
            if (Container == null || this is ILockedMode)
            {
                return;
            }
            SelectionList selection = (SelectionList)Container.Selection;
            Point point = window.ToContent(e.Location);
            InstrumentCore hit = Container.HitTest(point);
            if (hit == null)
            {
                selection.DeselectAll();
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(window, e.Location);
                }
                return;
            }
            if ((Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
            {
                selection.Toggle(hit);
                return;
            }
            if (!selection.Contains(hit))
            {
                selection.SelectOnly(hit);
            }
            if (e.Button == MouseButtons.Right)
            {
                ShowContextMenu(window, e.Location);
            }
            else if (e.Button == MouseButtons.Left && CanEdit)
            {
                dragging = true;
                moved = false;
                dragStart = point;
            }
        }

        internal void OnMouseMove(ContainerWindow window, MouseEventArgs e)
        {
            if (dragging && Container != null)
            {
                Point point = window.ToContent(e.Location);
                Size offset = new Size(point.X - dragStart.X, point.Y - dragStart.Y);
                if (!offset.IsEmpty)
                {
                    ((SelectionList)Container.Selection).MoveBy(offset);
                    dragStart = point;
                    moved = true;
                }
            }
        }

        internal void OnMouseUp(ContainerWindow window, MouseEventArgs e)
        {
            dragging = false;
            if (moved)
            {
                moved = false;
                window.Invalidate();
            }
        }

        private void ShowContextMenu(ContainerWindow window, Point location)
        {
            ContextMenuStrip menu = Container.Client?.Component<ContextMenuProvider>()?.CreateMenu(window);
            if (menu == null)
            {
                return;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                string command = item.Tag as string;
                item.Enabled = command == "Visualization.UipBase.EditCopy" || command == "Visualization.UipBase.SelectAllInstruments" ? InstrumentationProcessControl.IsCopyAllowed() || command.EndsWith("SelectAllInstruments", StringComparison.Ordinal)
                    : command == "Visualization.UipBase.EditPaste" ? InstrumentationProcessControl.IsPasteAllowed() : InstrumentationProcessControl.IsCutAllowed();
            }
            menu.Opened += (sender, e) => IsContextMenuOpen = true;
            menu.Closed += (sender, e) => IsContextMenuOpen = false;
            menu.Show(window, location);
        }

        private static IVaVariableInfos GetVariables(IDataObject data)
        {
            if (data == null)
            {
                return null;
            }
            IVaVariableAccessManager manager = ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
            try
            {
                IVaVariableInfos variables = manager?.GetVariableDataObject(data)?.VariableInfos;
                return variables != null && variables.Count > 0 ? variables : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IDataObject GetClipboardData()
        {
            try
            {
                return Clipboard.GetDataObject();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void SetClipboard(byte[] data)
        {
            clipboardBuffer = data;
            DataObjectTransport.PasteAllowed = true;
        }

        private sealed class ProcessControl : IInstrumentationProcessControl
        {
            private readonly ModeBase mode;

            public ProcessControl(ModeBase mode)
            {
                this.mode = mode;
            }

            public bool IsCopyAllowed()
            {
                return mode.Container != null && mode.Container.Selection.Count > 0;
            }

            public bool IsCutAllowed()
            {
                return mode.CanEdit && IsCopyAllowed();
            }

            public bool IsDeleteAllowed(IInstrumentCore instrument)
            {
                return mode.CanEdit && instrument is InstrumentCore core && core.Container == mode.Container;
            }

            public bool IsPasteAllowed()
            {
                return mode.CanEdit && mode.Container != null && clipboardBuffer != null && DataObjectTransport.PasteAllowed;
            }
        }
    }
}
