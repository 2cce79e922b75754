namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The commands of the layout navigator tool window: they work on the selected layouts through the component's commands.
    /// </summary>
    partial class LayoutNavigatorToolWindow
    {
        /// <summary>
        /// Creates the command manager of the tool window and binds its commands to the tool window's frame commands.
        /// </summary>
        private void AddLayoutNavigatorCommands()
        {
            // Does nothing until both the site and the bindings exist. SetSite creates the
            // bindings before calling this.
            if (this.ToolWindowSite == null || this.frameCommandBindings == null)
            {
                return;
            }

            this.commandManager = new CommandManager(this.ToolWindowSite.GetCommand, this.frameCommandBindings);
            this.commandManager.Add(new Command("Layouter.ToggleLockLayout", this.OnToggleLockedMode, this.OnUpdateToggleLockedMode, null));
            this.commandManager.Add(new Command("Layouter.ExportLayout", this.OnExportLayout, this.OnUpdateExportLayout, null));
            this.commandManager.Add(new Command("Layouter.ExportConnectionsLayout", this.OnExportConnections, this.OnUpdateExportConnections, null));
            // Shown as checked when any selected layout is locked. A null selection counts as
            // unchecked.
            this.commandManager.ConfigureToggleCommand(
                "Layouter.ToggleLockLayout",
                () => LayoutNavigatorAccess.Instance.Selection?.Any(s => (s.Info as LayoutNavigatorLayoutItem)?.LayoutDocument?.Locked == true) == true);
        }

        /// <summary>
        /// Executes the component's command with the given id.
        /// </summary>
        /// <param name="id">The command id.</param>
        /// <returns>The result of the command; <c>false</c> if the component has no such command.</returns>
        private bool OnCommand(string id)
        {
            bool result = false;
            ICommand command = this.GetComponentCommand(id);
            if (command != null)
            {
                // False means run the command; OnUpdateCommand passes true to ask whether it can
                // run. The navigator is refreshed after every run, whatever the result.
                result = command.Execute(false);
                LayoutNavigatorAccess.Instance.Update();
            }

            return result;
        }

        /// <summary>
        /// Asks the component's command with the given id whether it can be executed.
        /// </summary>
        /// <param name="id">The command id.</param>
        /// <returns><c>true</c> if the command is enabled.</returns>
        private bool OnUpdateCommand(string id)
        {
            ICommand command = this.GetComponentCommand(id);
            // A missing component command counts as disabled.
            return command != null && command.Execute(true);
        }

        private ICommand GetComponentCommand(string id)
        {
            // Null when the owner is not an XDeskLayouter or has no command target.
            return (LayoutNavigatorAccess.Instance.Owner as XDeskLayouter)?.CommandTarget?.GetCommand(id);
        }
    }
}
