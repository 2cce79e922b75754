// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the text and image elements a
// navigator node shows, with label editing of text elements.
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// Raised before an edited label text is taken over; set <paramref name="cancel"/> to keep the old text.
    /// </summary>
    public delegate void TextChangedEventHandler(string text, ref bool cancel);

    /// <summary>
    /// One visible part of a navigator node.
    /// </summary>
    public interface INavigatorItemElement
    {
        /// <summary>
        /// Gets the tool tip text.
        /// </summary>
        string ToolTipText { get; }

        /// <summary>
        /// Brings the element's content up to date.
        /// </summary>
        void UpdateContent();
    }

    /// <summary>
    /// A text shown in a navigator node; may be edited in place.
    /// </summary>
    public class NavigatorItemTextElement : INavigatorItemElement, IDisposable
    {
        private string text;
        private TextBox editBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatorItemTextElement"/> class.
        /// </summary>
        public NavigatorItemTextElement(string text, string toolTipText)
        {
            this.text = text ?? string.Empty;
            this.ToolTipText = toolTipText;
            this.Enabled = true;
        }

        /// <summary>
        /// Raised when an edited text is about to be taken over.
        /// </summary>
        public event TextChangedEventHandler TextChanging;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public virtual string Text
        {
            get { return this.text; }
            set { this.text = value ?? string.Empty; }
        }

        /// <summary>
        /// Gets or sets the tool tip text.
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Gets or sets whether the text is shown enabled (else greyed).
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets whether the text may be edited in place.
        /// </summary>
        public bool AllowLabelEdit { get; set; }

        /// <summary>
        /// Gets or sets the entry the element belongs to.
        /// </summary>
        public INavigatorInfo Parent { get; set; }

        /// <summary>
        /// Gets or sets the control the element is shown in (the navigator tree).
        /// </summary>
        public Control ParentControl { get; set; }

        /// <summary>
        /// Gets whether the text is being edited.
        /// </summary>
        public bool IsEditing
        {
            get { return this.editBox != null; }
        }

        /// <summary>
        /// Gets or sets whether the text's width changed since the navigator last laid the node out.
        /// </summary>
        public bool NecessaryWidthCalculationRequired { get; set; }

        /// <summary>
        /// Brings the content up to date; derived elements read their owner here.
        /// </summary>
        public virtual void UpdateContent()
        {
        }

        /// <summary>
        /// Releases the edit box.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts editing the text in place, in a text box over the node.
        /// </summary>
        protected void BeginEdit()
        {
            if (!this.AllowLabelEdit || this.editBox != null || this.ParentControl == null || this.ParentControl.IsDisposed)
            {
                return;
            }

            Rectangle bounds = new Rectangle(0, 0, this.ParentControl.ClientSize.Width, 20);
            if (this.ParentControl is NavigatorTreeViewBase tree && tree.GetItemBounds(this.Parent) is Rectangle nodeBounds)
            {
                bounds = new Rectangle(nodeBounds.X, nodeBounds.Y, Math.Max(nodeBounds.Width + 40, 120), nodeBounds.Height + 4);
            }

            TextBox box = this.CreateTextBox() ?? new TextBox();
            box.Text = this.text;
            box.Bounds = bounds;
            box.KeyDown += this.EditBox_KeyDown;
            box.LostFocus += this.EditBox_LostFocus;
            this.editBox = box;
            this.ParentControl.Controls.Add(box);
            box.Focus();
            box.SelectAll();
        }

        /// <summary>
        /// Creates the text box used for editing.
        /// </summary>
        protected virtual TextBox CreateTextBox()
        {
            return new TextBox();
        }

        /// <summary>
        /// Ends editing without taking the text over.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.EndEdit(false);
            }
        }

        private void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                this.EndEdit(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                this.EndEdit(false);
            }
        }

        private void EditBox_LostFocus(object sender, EventArgs e)
        {
            this.EndEdit(true);
        }

        private void EndEdit(bool commit)
        {
            TextBox box = this.editBox;
            if (box == null)
            {
                return;
            }

            this.editBox = null;
            string newText = box.Text;
            box.KeyDown -= this.EditBox_KeyDown;
            box.LostFocus -= this.EditBox_LostFocus;
            Control parentControl = box.Parent;
            parentControl?.Controls.Remove(box);
            box.Dispose();

            if (commit && newText != this.text)
            {
                bool cancel = false;
                this.TextChanging?.Invoke(newText, ref cancel);
                if (!cancel)
                {
                    this.Text = newText;
                    this.NecessaryWidthCalculationRequired = true;
                }
            }

            if (this.ParentControl is NavigatorTreeViewBase tree && !tree.IsDisposed)
            {
                tree.RefreshItem(this.Parent);
                tree.Focus();
            }
        }
    }

    /// <summary>
    /// An image shown in a navigator node.
    /// </summary>
    public class NavigatorItemImageElement : INavigatorItemElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatorItemImageElement"/> class.
        /// </summary>
        public NavigatorItemImageElement(Bitmap image, string toolTipText)
        {
            this.Image = image;
            this.ToolTipText = toolTipText;
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Bitmap Image { get; set; }

        /// <summary>
        /// Gets or sets the tool tip text.
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Gets or sets whether an alert mark is drawn over the image.
        /// </summary>
        public bool EnableAlertOverlay { get; set; }

        /// <summary>
        /// Brings the content up to date; derived elements read their owner here.
        /// </summary>
        public virtual void UpdateContent()
        {
        }
    }
}
