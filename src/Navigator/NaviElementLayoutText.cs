/*
 * Shows a layout's title as an editable label in the layout navigator and appends a status suffix
 * for read-only, unsaved or invalid layouts. The Text getter adds the suffix to the stored title,
 * while SearchText returns the title alone. Each time the suffix is built, it is compared with the
 * last one, and a width recalculation is requested when it has changed. Renaming uses the layout
 * text box, which checks names for invalid input.
 */
using System;
using System.Windows.Forms;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// LayoutNavigator layout text for both XDesk layouts (without the attached string).
    /// </summary>
    internal sealed class NaviElementLayoutText : NavigatorItemTextElement
    {
        #region Constructors

        /// <summary>
        /// Constructs a new NaviElementLayoutText element.
        /// </summary>
        public NaviElementLayoutText(LayoutNavigatorLayoutItem layoutNavigatorItem) : base(layoutNavigatorItem.Title, string.Empty)
        {
            this.layoutNavigatorItem = layoutNavigatorItem;
            Parent = this.layoutNavigatorItem;
            ParentControl = LayoutNavigatorAccess.Instance.LayoutNavigator;
            AllowLabelEdit = true;
            // Content is filled once at construction, so the label shows its title, tooltip and
            // enabled state before the first refresh.
            UpdateContent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Adds the attached string to the text. It specifies the layout status.
        /// </summary>
        public override string Text { get { return base.Text + GetLayoutTextAttachments(); } }

        /// <summary>
        /// Gets the text that is visible.
        /// </summary>
        internal string SearchText
        {
            // Returns the stored title without the status suffix, so a search matches the layout
            // name only.
            get { return base.Text; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates the content of the text.
        /// </summary>
        public override void UpdateContent()
        {
            base.UpdateContent();
            string text = Text;
            // Labels start disabled and are enabled only when the item has an open document.
            Enabled = false;
            if (layoutNavigatorItem is not null)
            {
                text = layoutNavigatorItem.Title;
                ToolTipText = layoutNavigatorItem.Title;
                LayoutDocument doc = layoutNavigatorItem.LayoutDocument;
                Enabled = doc is not null && doc.IsOpen;
            }
            // Stores only the title; the suffix is added each time Text is read.
            Text = text;
        }

        internal void StartEdit()
        {
            BeginEdit();
        }
        #endregion

        #region Protected

        /// <summary>
        /// Create LayoutNavigatorLayout textbox.
        /// </summary>
        protected override TextBox CreateTextBox()
        {
            // The layout text box checks characters while the user types and pastes, and checks
            // the complete name on Enter.
            return new LabelEditTextBoxLayout();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            layoutNavigatorItem = null;
        }

        #endregion

        #region Fields
        private LayoutNavigatorLayoutItem layoutNavigatorItem;
        /// <summary>
        /// The last suffix returned, kept so that a change in label width can be detected.
        /// </summary>
        private string attachedString;
        #endregion


        #region Private

        /// <summary>
        /// Generates the layout text attachment.
        /// </summary>
        /// <returns></returns>
        private string GetLayoutTextAttachments()
        {
            string result = string.Empty;

            if (layoutNavigatorItem is not null)
            {
                // Example: a valid read-only layout with unsaved changes gives the bracketed
                // read-only text followed by '*'. A valid editable layout with changes gives just
                // '*'. An invalid or missing item gives the bracketed invalid text.
                if (layoutNavigatorItem.IsValid)
                {
                    if (layoutNavigatorItem.LayoutDocument is not null)
                    {
                        if (layoutNavigatorItem.LayoutDocument.IsReadOnly)
                        {
                            result = " [" + Properties.Resources.ReadOnlyLayout_Text + "]";
                        }
                        if (layoutNavigatorItem.LayoutDocument.Dirty)
                        {
                            result += "*";
                        }
                    }
                }
                else
                {
                    result = " [" + Properties.Resources.InvalidLayout_Text + "]";
                }
            }
            else
            {
                result = " [" + Properties.Resources.InvalidLayout_Text + "]";
            }
            if (!string.Equals(attachedString, result))
            {
                // A changed suffix alters the label's length, so its width must be measured again.
                NecessaryWidthCalculationRequired = true;
                attachedString = result;
            }
            return result;
        }
        #endregion

    }
}
