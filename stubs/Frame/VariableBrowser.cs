// Stand-in for the XDesk frame program: the Variable Browser tool window. A tree of the variable access manager's
// platforms with their variables (by path) and its recorded data items; dragging variables hands their serialization
// paths to the layouts as variable information, and the instrument library selects the variables of instruments in
// it (IVariableBrowser). Ctrl+click adds a variable to the selection.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// The frame's variable browser.
    /// </summary>
    public sealed class VariableBrowser : TreeView, IVariableBrowser
    {
        private readonly List<TreeNode> selection = new List<TreeNode>();

        /// <summary>Initializes the empty browser.</summary>
        public VariableBrowser()
        {
            Dock = DockStyle.Fill;
        }

        /// <summary>Shows the platforms with their variables and the recorded data items of the manager.</summary>
        public void ShowVariables(VaVariableAccessManager manager)
        {
            BeginUpdate();
            selection.Clear();
            Nodes.Clear();
            foreach (VaVariableInfo variable in manager.Variables)
            {
                string[] parts = (variable.DeviceDisplayName + "/" + variable.Path).Split('/');
                TreeNodeCollection level = Nodes;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    level = (level[parts[i]] ?? level.Add(parts[i], parts[i])).Nodes;
                }

                level.Add(variable.CurrentVariableSerializationPath, parts[parts.Length - 1]).Tag = variable;
            }

            foreach (string item in manager.RecordedDataItemNames)
            {
                Nodes.Add(item, item);
            }

            ExpandAll();
            EndUpdate();
        }

        /// <inheritdoc/>
        public void SelectVariables(IEnumerable<IVaVariableInfo> variables)
        {
            Select(variables.OfType<IVariablePathSerialization>()
                .SelectMany(variable => Nodes.Find(variable.CurrentVariableSerializationPath, true)).ToList());
        }

        /// <inheritdoc/>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            // the browser shows its own (multiple) selection
            e.Cancel = true;
        }

        /// <inheritdoc/>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Node.Tag != null)
            {
                Select(ModifierKeys == Keys.Control ? selection.Union(new[] { e.Node }).ToList() : new List<TreeNode> { e.Node });
            }
        }

        /// <inheritdoc/>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            TreeNode node = (TreeNode)e.Item;
            if (node.Tag != null)
            {
                IEnumerable<TreeNode> dragged = selection.Contains(node) ? selection : new[] { node };
                string paths = string.Join(Environment.NewLine, dragged.Select(item => item.Name));
                DoDragDrop(new DataObject(ClipboardDataFormats.VariableInformation, paths), DragDropEffects.Copy);
            }
        }

        private void Select(List<TreeNode> nodes)
        {
            foreach (TreeNode node in selection)
            {
                node.BackColor = Color.Empty;
                node.ForeColor = Color.Empty;
            }

            selection.Clear();
            selection.AddRange(nodes);
            foreach (TreeNode node in selection)
            {
                node.BackColor = SystemColors.Highlight;
                node.ForeColor = SystemColors.HighlightText;
                node.EnsureVisible();
            }
        }
    }
}
