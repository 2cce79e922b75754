// Stand-in for the XDesk frame program: the frame's command table (one IFrameCommand per id, created on first
// request) and its predefined document commands.
using System.Drawing;
using torneTec.Common.FrameComponent;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// A command of the frame: id, texts, check mark and image.
    /// </summary>
    public sealed class FrameCommand : IFrameCommand
    {
        /// <summary>Initializes a new command with the given id.</summary>
        public FrameCommand(string id)
        {
            Id = id;
        }

        /// <inheritdoc/>
        public string Id { get; }

        /// <inheritdoc/>
        public string Caption { get; set; }

        /// <inheritdoc/>
        public string Description { get; set; }

        /// <inheritdoc/>
        public string Tooltip { get; set; }

        /// <inheritdoc/>
        public string HelpID { get; set; }

        /// <inheritdoc/>
        public bool IsCheckable { get; set; }

        /// <inheritdoc/>
        public Image Image { get; private set; }

        /// <inheritdoc/>
        public void AddIcon(Image image)
        {
            Image = image;
        }

        /// <summary>The text shown in menus: the caption, else the last part of the id.</summary>
        public string MenuText => string.IsNullOrWhiteSpace(Caption) ? Id.Substring(Id.LastIndexOf('.') + 1) : Caption;
    }

    /// <summary>
    /// The frame's commands by id, in the order they were first requested.
    /// </summary>
    public sealed class FrameCommandTable : IFrameCommandManager, IPredefinedCommands
    {
        /// <summary>The id of the frame's "close document" command.</summary>
        public const string DocumentCloseId = "Application.Command.DocumentClose";

        /// <summary>The id of the frame's "save document" command.</summary>
        public const string DocumentSaveId = "Application.Command.DocumentSave";

        /// <summary>The id of the frame's "save all documents" command.</summary>
        public const string SaveAllId = "32775";

        private readonly Dictionary<string, FrameCommand> commands = new Dictionary<string, FrameCommand>(StringComparer.Ordinal);
        private readonly List<FrameCommand> order = new List<FrameCommand>();

        /// <summary>Initializes the table with the frame's own commands.</summary>
        public FrameCommandTable()
        {
            ((FrameCommand)GetCommand(DocumentCloseId)).Caption = "Close";
            ((FrameCommand)GetCommand(DocumentSaveId)).Caption = "Save";
            ((FrameCommand)GetCommand(SaveAllId)).Caption = "Save All";
        }

        /// <summary>All commands, in the order they were created.</summary>
        public IReadOnlyList<FrameCommand> Commands => order;

        /// <inheritdoc/>
        public IFrameCommand DocumentClose => GetCommand(DocumentCloseId);

        /// <inheritdoc/>
        public IFrameCommand DocumentSave => GetCommand(DocumentSaveId);

        /// <inheritdoc/>
        public IFrameCommand GetCommand(string id)
        {
            if (!commands.TryGetValue(id, out FrameCommand command))
            {
                command = new FrameCommand(id);
                commands.Add(id, command);
                order.Add(command);
            }

            return command;
        }

        /// <summary>Gets the command with the given id, or null when nobody asked for it.</summary>
        public FrameCommand Find(string id)
        {
            return commands.TryGetValue(id, out FrameCommand command) ? command : null;
        }
    }
}
