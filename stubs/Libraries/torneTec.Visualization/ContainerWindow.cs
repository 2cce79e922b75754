// Stand-in for torneTec.Visualization (the instrument library): the window of an instrument container. A Windows
// Forms control that paints the layout background (through its PaintBackground event) and each instrument as a
// labelled rectangle, and hands mouse, keyboard, drag-and-drop and edit commands to the current input mode.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.FrameComponent;

namespace torneTec.Visualization
{
    /// <summary>
    /// Handles painting of the container background.
    /// </summary>
    public delegate void PaintBackgroundEventHandler(PaintEventArgs e);

    /// <summary>
    /// Events of a container window.
    /// </summary>
    public interface IContainerWindowEvents
    {
        /// <summary>Raised to paint the background before the instruments.</summary>
        event PaintBackgroundEventHandler PaintBackground;
    }

    /// <summary>
    /// Position, content size and scrolling of a container window.
    /// </summary>
    public interface IContainerWindowPosition2
    {
        /// <summary>Gets or sets the window's rectangle in its parent.</summary>
        Rectangle Position { get; set; }

        /// <summary>Gets the size of the content: the fixed content size, or the window's size.</summary>
        Size ContentSize { get; }

        /// <summary>Gets the manager of the fixed content size.</summary>
        ContainerContentSizeManager ContentSizeManager { get; }

        /// <summary>Gets the scroll manager.</summary>
        ScrollManager ScrollManager { get; }
    }

    /// <summary>
    /// The site through which a container window asks its owner to activate it.
    /// </summary>
    public interface IContainerWindowSite
    {
        /// <summary>Activates the window's document.</summary>
        void ActivateWindow();
    }

    /// <summary>
    /// The scroll position of a container window.
    /// </summary>
    public class ScrollManager
    {
        private readonly Control owner;

        internal ScrollManager(Control owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets the scroll offset (the content point shown at the window's top left corner).</summary>
        public Point ScrollOffset { get; private set; }

        /// <summary>Scrolls to the content point (<paramref name="x"/>, <paramref name="y"/>); negative values become 0.</summary>
        public void SetScrollValue(int x, int y)
        {
            Point value = new Point(Math.Max(0, x), Math.Max(0, y));
            if (value != ScrollOffset)
            {
                ScrollOffset = value;
                owner.Invalidate();
            }
        }
    }

    /// <summary>
    /// The overlay that shows selection frames; invalidation can be suspended during bulk selection.
    /// </summary>
    public class TransparentWindow
    {
        private readonly Control owner;
        private bool allowInvalidate = true;

        internal TransparentWindow(Control owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets whether selection changes repaint the window at once.</summary>
        public bool AllowInvalidate
        {
            get
            {
                return allowInvalidate;
            }
            set
            {
                allowInvalidate = value;
            }
        }

        /// <summary>Repaints the selection frames.</summary>
        public void UpdateRegions()
        {
            owner.Invalidate();
        }
    }

    /// <summary>
    /// The window of an instrument container.
    /// </summary>
    public class ContainerWindow : Control, IContainerWindowPosition2, IContainerWindowEvents, IMessageProcessing
    {
        private readonly InstrumentManager manager;

        internal ContainerWindow(InstrumentManager manager)
        {
            this.manager = manager;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            AllowDrop = true;
            TabStop = true;
            ScrollManager = new ScrollManager(this);
            TransparentWindow = new TransparentWindow(this);
            ContentSizeManager = new ContainerContentSizeManager(this);
        }

        /// <summary>Raised to paint the background before the instruments.</summary>
        public event PaintBackgroundEventHandler PaintBackground;

        /// <summary>Gets the size of the content: the fixed content size, or the window's size.</summary>
        public Size ContentSize
        {
            get { return ContentSizeManager.ContentSizeFixed ? ContentSizeManager.ContentSize : ClientSize; }
        }

        /// <summary>Gets the manager of the fixed content size.</summary>
        public ContainerContentSizeManager ContentSizeManager { get; }

        /// <summary>Gets the filter for messages of the window; none is needed here.</summary>
        public IMessageFilter MessageFilter
        {
            get { return null; }
        }

        /// <summary>Gets or sets the window's rectangle in its parent.</summary>
        public Rectangle Position
        {
            get { return Bounds; }
            set { Bounds = value; }
        }

        /// <summary>Gets the scroll manager.</summary>
        public ScrollManager ScrollManager { get; }

        /// <summary>Gets the overlay of the selection frames.</summary>
        public TransparentWindow TransparentWindow { get; }

        /// <summary>
        /// Shows the window in <paramref name="parent"/>.
        /// </summary>
        public void Create(Control parent)
        {
            if (parent != null && Parent != parent)
            {
                parent.Controls.Add(this);
            }
            Visible = true;
        }

        /// <summary>
        /// Executes an edit command (cut, copy, paste, delete, select all) on the selection.
        /// </summary>
        public bool HandleCommandMessage(string command)
        {
            ModeBase mode = manager.Mode;
            return mode != null ? mode.HandleCommand(command) : ModeBase.HandleCommand(manager, command, false);
        }

        /// <summary>
        /// Repaints the window.
        /// </summary>
        public void InvalidateWindow()
        {
            Invalidate();
        }

        /// <summary>
        /// Processes a window message forwarded by the document window.
        /// </summary>
        public void OnWindowMessage(ref Message msg)
        {
        }

        /// <summary>Forwards drag-and-drop to the input mode.</summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            manager.Mode?.OnDragDrop(this, drgevent);
        }

        /// <summary>Forwards drag-and-drop to the input mode.</summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            if (manager.Mode != null)
            {
                manager.Mode.OnDragOver(this, drgevent);
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>Makes the container's undo stack the one undo and redo work on.</summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            manager.ActivateUndoStack();
        }

        /// <summary>Takes the arrow keys (they move the selection) instead of moving the focus.</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        /// <summary>Forwards keys to the input mode.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            manager.Mode?.OnKeyDown(this, e);
        }

        /// <summary>Forwards mouse input to the input mode.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            manager.Client?.Component<IContainerWindowSite>()?.ActivateWindow();
            manager.Mode?.OnMouseDown(this, e);
        }

        /// <summary>Forwards mouse input to the input mode.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            manager.Mode?.OnMouseMove(this, e);
        }

        /// <summary>Forwards mouse input to the input mode.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            manager.Mode?.OnMouseUp(this, e);
        }

        /// <summary>Paints the background and the instruments.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (PaintBackground != null)
            {
                PaintBackground(e);
            }
            else
            {
                e.Graphics.Clear(Color.White);
            }
            bool highlight = ServiceProvider.Instance.GetService<RedBorderInfo>()?.Checked ?? false;
            SelectionList selection = (SelectionList)manager.Selection;
            foreach (InstrumentCore instrument in manager.ToplevelInstruments)
            {
                instrument.Draw(e.Graphics, ScrollManager.ScrollOffset, selection.Contains(instrument), highlight);
            }
            foreach (InstrumentCore instrument in manager.AllInstruments().Where(item => item.ParentGroup != null && selection.Contains(item)))
            {
                Rectangle bounds = instrument.Position;
                bounds.Offset(-ScrollManager.ScrollOffset.X, -ScrollManager.ScrollOffset.Y);
                using (Pen pen = new Pen(Color.RoyalBlue) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                {
                    e.Graphics.DrawRectangle(pen, Rectangle.Inflate(bounds, 2, 2));
                }
            }
        }

        /// <summary>Translates a window point into content coordinates.</summary>
        internal Point ToContent(Point windowPoint)
        {
            return new Point(windowPoint.X + ScrollManager.ScrollOffset.X, windowPoint.Y + ScrollManager.ScrollOffset.Y);
        }
    }
}
