// Stand-in for torneTec.Common.Automation.Editor (the XDesk frame's Python script editor): a plain text editor
// dialog for a script's code, which OK runs in the owner's context to check it.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.PythonInterpreter;

namespace torneTec.Common.Automation.Editor
{
    /// <summary>
    /// Shows a script's Python code in a dialog with a text box, OK and Cancel.
    /// </summary>
    public class VisualizationPythonExecutionEditor : IPythonExecutionEditor
    {
        /// <inheritdoc />
        public bool ShowDialog(IPythonExecutionEditorContext context, ref string code)
        {
            using (Form form = new Form())
            using (TextBox textBox = new TextBox())
            using (Button okButton = new Button())
            using (Button cancelButton = new Button())
            {
                form.Text = "Python Editor";
                form.ClientSize = new Size(640, 480);
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;

                textBox.Multiline = true;
                textBox.AcceptsReturn = true;
                textBox.AcceptsTab = true;
                textBox.WordWrap = false;
                textBox.ScrollBars = ScrollBars.Both;
                textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
                textBox.Bounds = new Rectangle(8, 8, 624, 424);
                textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                textBox.Text = (code ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

                okButton.Text = "OK";
                okButton.DialogResult = DialogResult.OK;
                okButton.Bounds = new Rectangle(464, 444, 80, 28);
                okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                cancelButton.Text = "Cancel";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.Bounds = new Rectangle(552, 444, 80, 28);
                cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                form.Controls.AddRange(new Control[] { textBox, okButton, cancelButton });
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.FormClosing += (sender, e) =>
                {
                    // OK keeps the dialog open while the code does not run in the owner's context
                    if (form.DialogResult == DialogResult.OK && !context.ExecuteCode(textBox.Text, out string errorText))
                    {
                        MessageBox.Show(form, errorText, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                    }
                };

                if (form.ShowDialog() == DialogResult.OK)
                {
                    code = textBox.Text;
                    return true;
                }

                return false;
            }
        }
    }
}
