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

        string HelpID { get; set; }

        System.Drawing.Image Image { get; }

        void AddIcon(System.Drawing.Image image);
    }
}
