/*
 * Shows a group item's title as an editable label in the layout navigator. Each update refreshes
 * the text and tooltip from the group's title, and renaming uses the base label-edit text box.
 */
using System.Windows.Forms;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// NaviElementGroupText element.
    /// </summary>
    internal class NaviElementGroupText : NavigatorItemTextElement
    {
        #region Constructors

        /// <summary>
        /// Constructs a new NaviElementGroupText element.
        /// </summary>
        /// <param name="layoutNavigatorItem"></param>
        public NaviElementGroupText(LayoutNavigatorGroupItem layoutNavigatorItem)
            : base(layoutNavigatorItem.Title, string.Empty)
        {
            this.layoutNavigatorItem = layoutNavigatorItem;
            Parent = this.layoutNavigatorItem;
            // The label is hosted in the layout navigator control taken from the shared access
            // instance.
            ParentControl = LayoutNavigatorAccess.Instance.LayoutNavigator;
            AllowLabelEdit = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the content.
        /// </summary>
        public override void UpdateContent()
        {
            base.UpdateContent();
            Text = layoutNavigatorItem.Title;
            ToolTipText = layoutNavigatorItem.Title;
            // Groups are always shown enabled, unlike layout labels, whose state depends on an
            // open document.
            Enabled = true;
        }

        internal void StartEdit()
        {
            BeginEdit();
        }

        #endregion

        #region Protected

        /// <summary>
        /// Create LayoutNavigator Group Textbox.
        /// </summary>
        protected override TextBox CreateTextBox()
        {
            // Group names use the plain label-edit box, which has none of the layout box's name
            // checks.
            return new LabelEditTextBox();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The group reference is cleared after the base disposal, so the element no longer
            // keeps the group item referenced.
            layoutNavigatorItem = null;
        }
        #endregion

        #region Fields
        private LayoutNavigatorGroupItem layoutNavigatorItem;
        #endregion
    }
}
