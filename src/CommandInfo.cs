namespace torneTec.Visualization.Layouter
{
    /// <summary>
    ///     This structure holds the available command informations for a given command path, or for subsequent (sub)commands,
    ///     e.g. all child commands, or everything matching a filter criteria that was passed into GetCommandInfoFor.
    /// </summary>
    internal struct CommandInfo
    {
        /// <summary>
        /// isChecked defaults to false, so callers describing non-toggle commands can omit it. All
        /// values are read-only after construction.
        /// </summary>
        public CommandInfo(string command, string caption, bool isEnabled, bool isChecked = false)
        {
            this.Command = command;
            this.Caption = caption;
            this.IsEnabled = isEnabled;
            this.IsChecked = isChecked;
        }

        #region Properties

        public string Caption { get; }

        public string Command { get; }

        public bool IsChecked { get; }

        public bool IsEnabled { get; }

        #endregion
    }
}
