// Stand-in for torneTec.Visualization.Automation.Internal (the internal automation interfaces of the XDesk
// Visualization): the script interfaces the automation layer calls once a call is on the user interface thread.
namespace torneTec.Visualization.Automation.Internal
{
    /// <summary>
    /// The script of a layout, called by the automation layer on the user interface thread.
    /// </summary>
    public interface ILayoutScriptInternal
    {
        /// <summary>Gets or sets the code of the script (setting it runs the code and throws if that fails).</summary>
        string Code { get; set; }

        /// <summary>Gets whether the script is attached to the layout.</summary>
        bool IsAttached { get; }

        /// <summary>Gets the last error of the script.</summary>
        string LastError { get; }

        /// <summary>Removes the code of the script.</summary>
        void Clear();

        /// <summary>Writes the code to a file.</summary>
        void Export(string path);

        /// <summary>Reads the code from a file.</summary>
        void Import(string path);

        /// <summary>Runs the code again.</summary>
        void Reload();
    }

    /// <summary>
    /// The event object of a layout's script, as the automation layer knows it.
    /// </summary>
    public interface ILayoutDocumentScriptInternal
    {
    }
}
