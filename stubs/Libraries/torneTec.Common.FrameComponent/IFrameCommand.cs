// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): a command of the frame.
namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// A command the frame shows in its menus; the frame keeps one per id.
    /// </summary>
    public interface IFrameCommand
    {
        /// <summary>The command id, e.g. "Layouter.SaveLayout".</summary>
        string Id { get; }

        string Caption { get; set; }

        string Description { get; set; }

        /// <summary>The tool tip shown for the command's buttons.</summary>
        string Tooltip { get; set; }

        string HelpID { get; set; }

        /// <summary>Whether the command's menu entries show a check mark.</summary>
        bool IsCheckable { get; set; }

        System.Drawing.Image Image { get; }

        void AddIcon(System.Drawing.Image image);
    }

    /// <summary>
    /// Hands out the frame's commands by id (the frame creates a command on first request).
    /// </summary>
    public interface IFrameCommandManager
    {
        /// <summary>Gets the command with the given id, creating it when it does not exist yet.</summary>
        IFrameCommand GetCommand(string id);
    }
}
