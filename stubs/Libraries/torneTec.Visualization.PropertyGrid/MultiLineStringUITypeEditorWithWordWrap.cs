// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// the drop-down editor for long texts.
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Edits a string property in a multi-line text box with word wrap that drops down from the property grid.
    /// </summary>
    public class MultiLineStringUITypeEditorWithWordWrap : UITypeEditor
    {
        /// <summary>
        /// The editor drops down below the grid row.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// The drop-down can be resized.
        /// </summary>
        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the text in the drop-down text box and returns the edited text.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (!(provider?.GetService(typeof(IWindowsFormsEditorService)) is IWindowsFormsEditorService editorService))
            {
                return value;
            }

            using (TextBox textBox = new TextBox())
            {
                textBox.Multiline = true;
                textBox.WordWrap = true;
                textBox.AcceptsReturn = true;
                textBox.AcceptsTab = true;
                textBox.ScrollBars = ScrollBars.Vertical;
                textBox.Size = new Size(250, 120);
                textBox.Text = value as string ?? string.Empty;

                editorService.DropDownControl(textBox);
                return textBox.Text;
            }
        }
    }
}
