// Stand-in for torneTec.Visualization.Automation.COMEvents (the COM event interfaces of the XDesk Visualization):
// the source interface through which COM clients receive the events of a layout.
namespace torneTec.Visualization.Automation.COMEvents
{
    /// <summary>
    /// The COM events of a layout for scripts.
    /// </summary>
    public interface IViLayoutDocumentScriptEvents
    {
        /// <summary>The layout is closing.</summary>
        void LayoutClosing(object sender);

        /// <summary>The size of the layout's content changed.</summary>
        void LayoutContentSizeChanged(object sender, int width, int height);

        /// <summary>The layout was opened.</summary>
        void LayoutOpened(object sender);

        /// <summary>The size of the layout changed.</summary>
        void LayoutSizeChanged(object sender, int width, int height);
    }
}
