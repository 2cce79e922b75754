// Stand-in for torneTec.Common (the XDesk frame's common library): the frame's single-line edit dialog (used to
// rename things), with its input validation.
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Common
{
    /// <summary>
    /// A modal dialog that edits one line of text and accepts it only when it is valid.
    /// </summary>
    public class DSCSingleLineEditDialogWrapper
    {
        private readonly List<string> invalidStrings = new List<string>();
        private ValidationTypes validation = ValidationTypes.None;

        /// <summary>
        /// The kinds of character validation.
        /// </summary>
        public enum ValidationTypes
        {
            /// <summary>Any character is allowed.</summary>
            None,

            /// <summary>Only letters, digits, blanks, '_' and '-' are allowed.</summary>
            NoSpecial,
        }

        /// <summary>The caption of the dialog window.</summary>
        public string Caption { get; set; } = string.Empty;

        /// <summary>The text above the edit field.</summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>The edited text: the initial text before, the user's text after <see cref="ShowDialog"/>.</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>The minimal length of a valid text.</summary>
        public int MinTextLength { get; set; }

        /// <summary>The maximal length of a valid text.</summary>
        public int MaxTextLength { get; set; } = int.MaxValue;

        /// <summary>
        /// Switches the character validation on.
        /// </summary>
        public void EnableValidation(ValidationTypes validationType)
        {
            validation = validationType;
        }

        /// <summary>
        /// Adds a text that is not accepted (compared without regard to case), e.g. a name in use.
        /// </summary>
        public void AddValidationString(string invalidString)
        {
            if (invalidString != null)
            {
                invalidStrings.Add(invalidString);
            }
        }

        /// <summary>
        /// Checks the given text; returns null when it is valid, otherwise the reason.
        /// </summary>
        private string Validate(string text)
        {
            text ??= string.Empty;
            if (text.Length < MinTextLength)
            {
                return $"The text must have at least {MinTextLength} characters.";
            }

            if (text.Length > MaxTextLength)
            {
                return $"The text must not have more than {MaxTextLength} characters.";
            }

            if (validation == ValidationTypes.NoSpecial)
            {
                foreach (char c in text)
                {
                    if (!char.IsLetterOrDigit(c) && c != ' ' && c != '_' && c != '-')
                    {
                        return $"The character '{c}' is not allowed.";
                    }
                }
            }

            if (invalidStrings.Exists(s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase)))
            {
                return $"'{text}' is already in use.";
            }

            return null;
        }

        /// <summary>
        /// Shows the dialog; on OK, <see cref="Text"/> holds the user's valid text.
        /// </summary>
        public DialogResult ShowDialog()
        {
            using (var form = new Form())
            using (var description = new Label())
            using (var edit = new TextBox())
            using (var hint = new Label())
            using (var ok = new Button())
            using (var cancel = new Button())
            {
                form.Text = Caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(360, 130);

                description.Text = Description;
                description.SetBounds(10, 10, 340, 20);
                edit.Text = Text;
                edit.SetBounds(10, 34, 340, 22);
                hint.ForeColor = Color.DarkRed;
                hint.SetBounds(10, 62, 340, 20);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(194, 94, 75, 25);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(275, 94, 75, 25);

                void Check()
                {
                    string reason = Validate(edit.Text);
                    hint.Text = reason ?? string.Empty;
                    ok.Enabled = reason == null;
                }

                edit.TextChanged += (sender, e) => Check();
                Check();

                form.Controls.AddRange(new Control[] { description, edit, hint, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Text = edit.Text;
                }

                return result;
            }
        }
    }
}
