/*
 * Shows a context menu with one Variables item, which InitializeComponent creates, sizes and adds;
 * the ampersand makes V its access key.
 */
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    internal class ContextMenuInstrument : ContextMenuStrip
    {
        public ContextMenuInstrument()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.toolStripMenuVariables = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // toolStripMenuVariables
            // 
            this.toolStripMenuVariables.Name = "toolStripMenuVariables";
            this.toolStripMenuVariables.Size = new System.Drawing.Size(136, 22);
            this.toolStripMenuVariables.Text = "&Variables";
            // 
            // ContextMenuInstrument
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuVariables});
            this.Size = new System.Drawing.Size(137, 26);
            this.ResumeLayout(false);

        }
        private ToolStripMenuItem toolStripMenuVariables;
    }
}
