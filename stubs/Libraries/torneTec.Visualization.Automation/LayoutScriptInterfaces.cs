// Stand-in for torneTec.Visualization.Automation (the automation interfaces of the XDesk Visualization): the
// interfaces automation clients use for a layout's script and the events of a layout.
namespace torneTec.Visualization.Automation
{
    /// <summary>
    /// The Python script of a layout, as automation clients see it.
    /// </summary>
    public interface IViLayoutScript
    {
        /// <summary>Gets or sets the code of the script.</summary>
        string Code { get; set; }

        /// <summary>Gets whether the script is attached to the layout (its code runs).</summary>
        bool IsAttached { get; }

        /// <summary>Gets the last error of the script.</summary>
        string LastError { get; }

        /// <summary>Removes the code of the script.</summary>
        void Clear();

        /// <summary>Writes the code to a file.</summary>
        void Export(string Path);

        /// <summary>Reads the code from a file.</summary>
        void Import(string Path);

        /// <summary>Runs the code again.</summary>
        void Reload();
    }

    /// <summary>
    /// The object scripts use to receive the events of a layout.
    /// </summary>
    public interface IViLayoutDocumentScript
    {
    }

    /// <summary>
    /// Handles the LayoutClosing event of a layout.
    /// </summary>
    public delegate void ILayoutDocumentScriptEvents_LayoutClosing_EventHandler(object sender);

    /// <summary>
    /// Handles the LayoutContentSizeChanged event of a layout.
    /// </summary>
    public delegate void ILayoutDocumentScriptEvents_LayoutContentSizeChanged_EventHandler(object sender, int width, int height);

    /// <summary>
    /// Handles the LayoutOpened event of a layout.
    /// </summary>
    public delegate void ILayoutDocumentScriptEvents_LayoutOpened_EventHandler(object sender);

    /// <summary>
    /// Handles the LayoutSizeChanged event of a layout.
    /// </summary>
    public delegate void ILayoutDocumentScriptEvents_LayoutSizeChanged_EventHandler(object sender, int width, int height);

    /// <summary>
    /// The .NET events of a layout for scripts.
    /// </summary>
    public interface IViLayoutDocumentScriptEvents
    {
        /// <summary>The layout is closing.</summary>
        event ILayoutDocumentScriptEvents_LayoutClosing_EventHandler LayoutClosing;

        /// <summary>The size of the layout's content changed.</summary>
        event ILayoutDocumentScriptEvents_LayoutContentSizeChanged_EventHandler LayoutContentSizeChanged;

        /// <summary>The layout was opened.</summary>
        event ILayoutDocumentScriptEvents_LayoutOpened_EventHandler LayoutOpened;

        /// <summary>The size of the layout changed.</summary>
        event ILayoutDocumentScriptEvents_LayoutSizeChanged_EventHandler LayoutSizeChanged;
    }
}
