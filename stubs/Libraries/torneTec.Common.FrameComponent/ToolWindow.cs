// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): tool windows and their sites;
// the frame stand-in implements the site.
using System.Drawing;

namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// A tool window of a component; the frame hosts its content in a dockable window.
    /// </summary>
    public interface IToolWindow
    {
        /// <summary>The caption of the tool window.</summary>
        string Caption { get; }

        /// <summary>The image of the tool window.</summary>
        Image Image { get; }

        /// <summary>The help id of the tool window.</summary>
        int HelpId { get; }

        /// <summary>The content the frame places into the tool window (a control).</summary>
        object WindowContent { get; }

        /// <summary>The tool window's command bindings, or null.</summary>
        FrameCommandBindings Commands { get; }

        /// <summary>Hands the tool window its site.</summary>
        void SetSite(IToolWindowSite site);
    }

    /// <summary>
    /// The frame's site of a tool window.
    /// </summary>
    public interface IToolWindowSite : IWindowSite, IFrameCommandManager
    {
    }
}
