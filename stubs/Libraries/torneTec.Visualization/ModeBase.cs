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
        private const int HandleTolerance = 4;
        private readonly Dictionary<InstrumentCore, Rectangle> dragOrigins = new Dictionary<InstrumentCore, Rectangle>();
        private Point dragStart;
        private bool dragging;
        private bool moved;
        private InstrumentCore dragTarget;
        private InstrRegionType dragRegion;

        /// <summary>
        /// Creates the mode.
        /// </summary>
        public ModeBase()
        {
            InstrumentationProcessControl = new ProcessControl(this);
            SwitchDataSourceProvider = new RecordedDataSourceProvider(this);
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

        /// <summary>Gets or sets the provider of data sources for switching; by default the variable access manager's recorded data items.</summary>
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
        /// Selects the variables the instruments are connected to in the host's variable browser
        /// (<see cref="IVariableBrowser"/>).
        /// </summary>
        public void SelectInVarBrowser(List<InstrumentCore> instruments)
        {
            IEnumerable<IVaVariableInfo> variables = instruments.OfType<IConnectableInstrument>().SelectMany(instrument => instrument.ConnectionObject.ConnectedVariables);
            ServiceProvider.Instance.GetService<IVariableBrowser>()?.SelectVariables(variables.Where(variable => variable != null).ToList());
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
                if (element.CreateInstrument(Container, Snap(Container, new Rectangle(point, InstrumentFactory.DefaultSize), InstrRegionType.Center, InstrRegionType.None), null) is InstrumentCore created)
                {
                    ((SelectionList)Container.Selection).SelectOnly(created);
                }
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
                InstrRegionType direction = e.KeyCode == Keys.Left ? InstrRegionType.Left : e.KeyCode == Keys.Right ? InstrRegionType.Right : e.KeyCode == Keys.Up ? InstrRegionType.Up : InstrRegionType.Down;
                MoveSelection(offset, e.Shift ? InstrRegionType.None : direction);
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
            if (e.Button == MouseButtons.Left && CanEdit && (Control.ModifierKeys & (Keys.Control | Keys.Shift)) == 0)
            {
                InstrRegionType corner = HitHandle(selection, point, out InstrumentCore sized);
                if (corner != InstrRegionType.None)
                {
                    StartDrag(point, sized, corner, new[] { sized });
                    return;
                }
            }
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
                StartDrag(point, hit, InstrRegionType.Center, selection.Cast<InstrumentCore>().Where(item => item.ParentGroup == null || !selection.Contains(item.ParentGroup)));
            }
        }

        internal void OnMouseMove(ContainerWindow window, MouseEventArgs e)
        {
            if (Container == null)
            {
                return;
            }
            Point point = window.ToContent(e.Location);
            if (!dragging)
            {
                InstrRegionType corner = CanEdit ? HitHandle((SelectionList)Container.Selection, point, out _) : InstrRegionType.None;
                window.Cursor = corner == InstrRegionType.TopLeft || corner == InstrRegionType.BottomRight ? Cursors.SizeNWSE
                    : corner == InstrRegionType.TopRight || corner == InstrRegionType.BottomLeft ? Cursors.SizeNESW : Cursors.Default;
                return;
            }
            Size offset = new Size(point.X - dragStart.X, point.Y - dragStart.Y);
            Rectangle origin = dragOrigins[dragTarget];
            if (dragRegion == InstrRegionType.Center)
            {
                Rectangle target = Snap(Container, new Rectangle(origin.Location + offset, origin.Size), InstrRegionType.Center, InstrRegionType.None);
                Size applied = new Size(target.X - origin.X, target.Y - origin.Y);
                foreach (KeyValuePair<InstrumentCore, Rectangle> item in dragOrigins)
                {
                    item.Key.Position = new Rectangle(item.Value.Location + applied, item.Value.Size);
                }
            }
            else
            {
                dragTarget.Position = Snap(Container, Resize(origin, dragRegion, offset), dragRegion, InstrRegionType.None);
            }
            moved = moved || !offset.IsEmpty;
        }

        internal void OnMouseUp(ContainerWindow window, MouseEventArgs e)
        {
            if (dragging)
            {
                dragging = false;
                dragOrigins.Clear();
                dragTarget = null;
                Container?.EndChange();
            }
            if (moved)
            {
                moved = false;
                window.Invalidate();
            }
        }

        /// <summary>
        /// Snaps a rectangle through the container's snap component (the layout's grid), if it has one.
        /// </summary>
        internal static Rectangle Snap(InstrumentManager container, Rectangle rectangle, InstrRegionType region, InstrRegionType offset)
        {
            ISnapComponent snap = container?.Client?.Component<ISnapComponent>();
            if (snap == null)
            {
                return rectangle;
            }
            int x0 = rectangle.Left;
            int y0 = rectangle.Top;
            int x1 = rectangle.Right;
            int y1 = rectangle.Bottom;
            snap.GetSnapCoordinates(ref x0, ref y0, ref x1, ref y1, region, offset);
            return Rectangle.FromLTRB(x0, y0, x1, y1);
        }

        private static InstrRegionType HitHandle(SelectionList selection, Point point, out InstrumentCore owner)
        {
            foreach (InstrumentCore item in selection.Cast<InstrumentCore>().Where(item => item.ParentGroup == null))
            {
                Rectangle bounds = item is GroupInstrumentCore ? Rectangle.Inflate(item.Position, 4, 4) : item.Position;
                InstrRegionType corner = Near(point, bounds.Left, bounds.Top) ? InstrRegionType.TopLeft
                    : Near(point, bounds.Right, bounds.Top) ? InstrRegionType.TopRight
                    : Near(point, bounds.Left, bounds.Bottom) ? InstrRegionType.BottomLeft
                    : Near(point, bounds.Right, bounds.Bottom) ? InstrRegionType.BottomRight : InstrRegionType.None;
                if (corner != InstrRegionType.None)
                {
                    owner = item;
                    return corner;
                }
            }
            owner = null;
            return InstrRegionType.None;
        }

        private static bool Near(Point point, int x, int y)
        {
            return Math.Abs(point.X - x) <= HandleTolerance && Math.Abs(point.Y - y) <= HandleTolerance;
        }

        private static Rectangle Resize(Rectangle origin, InstrRegionType corner, Size offset)
        {
            int x0 = origin.Left;
            int y0 = origin.Top;
            int x1 = origin.Right;
            int y1 = origin.Bottom;
            if (corner == InstrRegionType.TopLeft || corner == InstrRegionType.BottomLeft)
            {
                x0 = Math.Min(x0 + offset.Width, x1 - 1);
            }
            else
            {
                x1 = Math.Max(x1 + offset.Width, x0 + 1);
            }
            if (corner == InstrRegionType.TopLeft || corner == InstrRegionType.TopRight)
            {
                y0 = Math.Min(y0 + offset.Height, y1 - 1);
            }
            else
            {
                y1 = Math.Max(y1 + offset.Height, y0 + 1);
            }
            return Rectangle.FromLTRB(x0, y0, x1, y1);
        }

        private void MoveSelection(Size step, InstrRegionType direction)
        {
            SelectionList selection = (SelectionList)Container.Selection;
            Container.BeginChange();
            try
            {
                foreach (InstrumentCore item in selection.Cast<InstrumentCore>().Where(item => item.ParentGroup == null || !selection.Contains(item.ParentGroup)))
                {
                    Rectangle position = item.Position;
                    Rectangle snapped = direction == InstrRegionType.None ? position : Snap(Container, position, InstrRegionType.Center, direction);
                    if (snapped == position)
                    {
                        position.Offset(step.Width, step.Height);
                        snapped = Snap(Container, position, InstrRegionType.Center, InstrRegionType.None);
                    }
                    item.Position = snapped;
                }
            }
            finally
            {
                Container.EndChange();
            }
        }

        private void StartDrag(Point point, InstrumentCore target, InstrRegionType region, IEnumerable<InstrumentCore> instruments)
        {
            dragOrigins.Clear();
            foreach (InstrumentCore instrument in instruments)
            {
                dragOrigins[instrument] = instrument.Position;
            }
            dragOrigins[target] = target.Position;
            dragTarget = target;
            dragRegion = region;
            dragStart = point;
            dragging = true;
            moved = false;
            Container.BeginChange();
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
