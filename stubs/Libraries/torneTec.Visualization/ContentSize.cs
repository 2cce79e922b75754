// Stand-in for torneTec.Visualization (the instrument library): the fixed content size of a layout (a frame the
// instruments are arranged in), shown as an expandable option in the property grid.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization
{
    /// <summary>
    /// Handles a change of the content size.
    /// </summary>
    public delegate void ContentSizeChangedEventHandler(Size oldSize, Size newSize);

    /// <summary>
    /// Keeps whether the content size is fixed and which size it has.
    /// </summary>
    public class ContentSizeManager
    {
        private bool contentSizeFixed;
        private Size contentSize = new Size(800, 600);

        /// <summary>Raised after the effective content size changed.</summary>
        public event ContentSizeChangedEventHandler ContentSizeChanged;

        /// <summary>Gets or sets the fixed content size.</summary>
        public Size ContentSize
        {
            get
            {
                return contentSize;
            }
            set
            {
                if (value != contentSize)
                {
                    Size old = contentSize;
                    contentSize = value;
                    OnChanged(old, value);
                }
            }
        }

        /// <summary>Gets or sets whether the content size is fixed.</summary>
        public bool ContentSizeFixed
        {
            get
            {
                return contentSizeFixed;
            }
            set
            {
                if (value != contentSizeFixed)
                {
                    contentSizeFixed = value;
                    OnChanged(contentSize, contentSize);
                }
            }
        }

        /// <summary>Raises <see cref="ContentSizeChanged"/>.</summary>
        protected virtual void OnChanged(Size oldSize, Size newSize)
        {
            ContentSizeChanged?.Invoke(oldSize, newSize);
        }
    }

    /// <summary>
    /// The content size manager of a container window; draws the content frame.
    /// </summary>
    public class ContainerContentSizeManager : ContentSizeManager
    {
        private readonly Control window;

        internal ContainerContentSizeManager(Control window)
        {
            this.window = window;
            ContentSizeOptions = new ContentSizeOptions(this);
        }

        /// <summary>Gets the options object shown in the property grid.</summary>
        public ContentSizeOptions ContentSizeOptions { get; }

        /// <summary>
        /// Draws the frame of the fixed content size.
        /// </summary>
        public void Draw(PaintEventArgs e)
        {
            Point offset = (window as ContainerWindow)?.ScrollManager.ScrollOffset ?? Point.Empty;
            using (Pen pen = new Pen(Color.DarkGray) { DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot })
            {
                e.Graphics.DrawRectangle(pen, -offset.X, -offset.Y, ContentSize.Width, ContentSize.Height);
            }
        }

        /// <summary>Repaints the window and raises the change notification.</summary>
        protected override void OnChanged(Size oldSize, Size newSize)
        {
            window?.Invalidate();
            base.OnChanged(oldSize, newSize);
        }
    }

    /// <summary>
    /// The content size options of a layout.
    /// </summary>
    public interface IContentSizeOptions
    {
        /// <summary>Gets the manager the options belong to.</summary>
        ContainerContentSizeManager ContentSizeManager { get; }
    }

    /// <summary>
    /// The content size options of a layout, as shown in the property grid.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ContentSizeOptions : IContentSizeOptions
    {
        /// <summary>
        /// Creates the options of <paramref name="manager"/>.
        /// </summary>
        public ContentSizeOptions(ContainerContentSizeManager manager)
        {
            ContentSizeManager = manager;
        }

        /// <summary>Gets the manager the options belong to.</summary>
        [Browsable(false)]
        public ContainerContentSizeManager ContentSizeManager { get; }

        /// <summary>Gets or sets whether the content size is fixed.</summary>
        public bool Fixed
        {
            get { return ContentSizeManager.ContentSizeFixed; }
            set { ContentSizeManager.ContentSizeFixed = value; }
        }

        /// <summary>Gets or sets the fixed content size.</summary>
        public Size Size
        {
            get { return ContentSizeManager.ContentSize; }
            set { ContentSizeManager.ContentSize = value; }
        }

        /// <summary>Describes the options.</summary>
        public override string ToString()
        {
            return Fixed ? Size.Width + " x " + Size.Height : "not fixed";
        }
    }
}
