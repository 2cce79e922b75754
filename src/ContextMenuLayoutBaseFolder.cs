using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Represents the context menu of the layouts folder of an experiment in the explorer: creating and importing
    /// layouts and importing and exporting connections. Each item carries its command id in <see cref="ToolStripItem.Tag"/>.
    /// </summary>
    public class ContextMenuLayoutBaseFolder : ContextMenuStrip
    {
        /// <summary>
        /// The commands of the menu with the caption used when neither the command nor the configuration names them.
        /// </summary>
        private static readonly string[,] FolderCommands =
        {
            { "Layouter.ProjectExperiment.CreateNewLayout", "New Layout" },
            { "Layouter.ImportLayout", "Import Layout" },
            { "Layouter.ImportLinkedLayout", "Import Linked Layout" },
            { "Layouter.ImportConnections", "Import Connections" },
            { "Layouter.ExportConnections", "Export Connections" },
        };

        /// <summary>
        /// Initializes a new instance of the ContextMenuLayoutBaseFolder class.
        /// </summary>
        /// <param name="commandTarget">The target for executing commands associated with this menu.</param>
        public ContextMenuLayoutBaseFolder(ICommandTarget commandTarget)
        {
            // Set the command target before InitializeComponent. Building the items queries it for
            // captions and enabled state.
            this.CommandTarget = commandTarget;
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the target that executes the commands of the menu items.
        /// </summary>
        protected ICommandTarget CommandTarget { get; }

        /// <summary>
        /// Executes the command of a clicked item.
        /// </summary>
        protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
        {
            // The base call runs first so ItemClicked handlers see the click before the command
            // executes.
            base.OnItemClicked(e);
            // Items whose Tag is not a non-empty string run nothing.
            if (e.ClickedItem?.Tag is string commandId && !string.IsNullOrEmpty(commandId))
            {
                // Execute(false) runs the command, while Execute(true) is only the availability
                // check made when the items are built.
                this.CommandTarget?.GetCommand(commandId)?.Execute(false);
            }
        }

        /// <summary>
        /// Adds one item per command, named and enabled as the command is.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            for (int i = 0; i < FolderCommands.GetLength(0); i++)
            {
                string commandId = FolderCommands[i, 0];
                ICommand command = this.CommandTarget?.GetCommand(commandId);

                string text = command?.DisplayName;
                if (string.IsNullOrEmpty(text))
                {
                    text = Configuration.Instance?.GetCommandDisplayName(commandId);
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = FolderCommands[i, 1];
                }

                ToolStripMenuItem item = new ToolStripMenuItem
                {
                    Name = "toolStripMenuItem" + commandId.Substring(commandId.LastIndexOf('.') + 1),
                    Size = new Size(208, 22),
                    Text = text,
                    Tag = commandId,
                    Enabled = command != null && command.Execute(true),
                };

                if (i == 0)
                {
                    // creating a layout is the default action of the folder
                    item.Font = new Font(item.Font, FontStyle.Bold);
                }

                this.Items.Add(item);
            }

            this.Size = new Size(209, 114);
            this.ResumeLayout(false);
        }
    }
}
