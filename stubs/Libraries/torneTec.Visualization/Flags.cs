// Stand-in for torneTec.Visualization (the instrument library): process-wide switches of the library.
namespace torneTec.Visualization
{
    /// <summary>
    /// Marks a scope as running on behalf of automation (no dialogs then). It sets the frame's flag
    /// (<see cref="torneTec.Common.Automation.AutomationFlag"/>) for the scope, so both names tell the same.
    /// </summary>
    public sealed class AutomationFlag : IDisposable
    {
        private readonly torneTec.Common.Automation.AutomationFlag scope;

        /// <summary>
        /// Sets the flag to <paramref name="automated"/> until the instance is disposed.
        /// </summary>
        public AutomationFlag(bool automated)
        {
            scope = new torneTec.Common.Automation.AutomationFlag(automated);
        }

        /// <summary>
        /// Gets whether the current call comes from automation.
        /// </summary>
        public static bool IsAutomated
        {
            get { return torneTec.Common.Automation.AutomationFlag.IsAutomated; }
        }

        /// <summary>
        /// Restores the value the flag had before this instance was created.
        /// </summary>
        public void Dispose()
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Feature level of the visualization (full editing or view only).
    /// </summary>
    public static class VisualizationFeatures
    {
        /// <summary>
        /// Gets or sets whether the full (editing) feature set is licensed; true by default.
        /// </summary>
        public static bool Full { get; set; } = true;
    }
}
