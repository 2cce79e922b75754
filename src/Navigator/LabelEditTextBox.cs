using System.Windows.Forms;


namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Base Textbox for label editing in the Experiment Navigator.
    /// </summary>
    internal class LabelEditTextBox : TextBox
    {

        #region Constructors

        /// <summary>
        /// Creates a LabelEditTextBox.
        /// </summary>
        public LabelEditTextBox()
        {
            // The error provider is bound to this box, so error tips are placed relative to it.
            Error = new ErrorProviderItem(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the error provider of this text box.
        /// </summary>
        protected ErrorProviderItem Error { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the System.Windows.Forms.Control.PreviewKeyDown event.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PreviewKeyDownEventArgs that contains the event data.</param>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Every key is marked as an input key, so Enter and similar keys reach the text box
            // and its WndProc. Otherwise the hosting control would take them first.
            e.IsInputKey = true;
            base.OnPreviewKeyDown(e);
        }
        #endregion
    }
}
