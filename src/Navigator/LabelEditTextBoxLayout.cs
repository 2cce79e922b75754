using System.Windows.Forms;
using torneTec.Visualization.Layouter;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Textbox for renaming layouts in the Layouter Navigator.
    /// </summary>
    internal sealed class LabelEditTextBoxLayout : LabelEditTextBox
    {
        #region Constructors

        /// <summary>
        /// Creates a LabelEditTextBoxLayout.
        /// </summary>
        public LabelEditTextBoxLayout()
        {
            // Layout names are limited to 32 characters.
            MaxLength = 32;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the System.Windows.Forms.Control.KeyPress event.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.KeyPressEventArgs that contains the event data.</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The check runs on the current text with the typed character appended. Enter is
            // excluded because the name is confirmed in WndProc.
            string text = this.Text + e.KeyChar.ToString();
            if(e.KeyChar != (char)Keys.Enter)
            {
                // Handled set to true drops the typed character when the text would be invalid.
                e.Handled = ShowError(text);
            }
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Override to handle paste msgs and user confirmed with 'Enter'.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            const int WM_KEYDOWN = 0x0100;
            const int WM_PASTE = 0x0302;

            if (m.Msg == WM_PASTE)
            {
                // The pasted text is checked on its own before it is inserted. If it is invalid,
                // the message is not passed on, so nothing is pasted.
                string pasteText = Clipboard.GetText();
                bool invalid = ShowError(pasteText);              
                if (invalid)
                {
                    return;
                }
            }
            else if (m.Msg == WM_KEYDOWN)
            {
                // Enter runs the stricter whole-name check against reserved names. The key is
                // passed on only for a valid name, so an invalid name keeps the box open.
                if (m.WParam.ToInt32() == (int)Keys.Enter)
                {
                    //check name again before closing the textbox
                    if(!ShowError(this.Text, true))
                    {
                        base.WndProc(ref m);
                    }
                    // This return keeps Enter from being passed to the base a second time.
                    return;
                }
            }
            base.WndProc(ref m);
        }
        #endregion

        #region Private

        /// <summary>
        /// Handles invalid input for layout names.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>True = invalid text, show error, false = no problem</returns>
        private bool ShowError(string text, bool confirmName = false)
        {
            bool invalid = false;
            // On confirm the whole name is checked against reserved names. While typing or
            // pasting, only single characters are checked.
            if (confirmName ? XDeskLayouterHelpers.ContainsInvalidCharacters(text) : XDeskLayouterHelpers.ContainsInvalidFilenameChars(text))
            {
                invalid = true;
                string errorMessage = string.Empty;
                if (confirmName)
                {
                    foreach(string invalidName in XDeskLayouterHelpers.InvalidLayoutNameStrings)
                    {
                        errorMessage += invalidName + " ";
                    }
                    // The error tip is anchored at the bottom centre of the box.
                    Error.ShowError(new System.Drawing.Point(Width / 2, Height), "A layout name can't consist of any of the following names: \n" + errorMessage);
                }
                else
                {
                    foreach (char invalidChar in XDeskLayouterHelpers.InvalidCharacters)
                    {
                        errorMessage += invalidChar.ToString() + " ";
                    }
                    Error.ShowError(new System.Drawing.Point(Width / 2, Height), "A layout name can't contain any of the following characters: \n" + errorMessage);
                }
            }
            else
            {
                // Valid input clears any error that is still shown.
                Error.ResetError();
            }
            return invalid;
        }
    #endregion
    }
}
