using System.Collections.Generic;
using Image = System.Drawing.Image;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// A command of the Layouter: executed with the parameters in <see cref="CommandParams"/>.
    /// </summary>
    public interface ICommand
    {
        /// <summary>Gets whether the command can be executed now.</summary>
        bool Active { get; }

        /// <summary>Gets whether a toggle command is switched on.</summary>
        bool Checked { get; }

        /// <summary>Gets the parameters the next execution uses; callers add them before and clear them after.</summary>
        List<object> CommandParams { get; }

        /// <summary>Gets the caption of the command.</summary>
        string DisplayName { get; }

        /// <summary>Gets the icon of the command, or <c>null</c>.</summary>
        Image Icon { get; }

        /// <summary>Gets the command id, e.g. "Layouter.SaveLayout".</summary>
        string Id { get; }

        /// <summary>Gets whether the command toggles a state.</summary>
        bool IsToogleCommand { get; }

        /// <summary>
        /// Executes the command, or only asks whether it can be executed.
        /// </summary>
        /// <param name="update"><c>true</c> to ask whether the command is enabled; <c>false</c> (default) to execute it.</param>
        /// <returns>The result of the command or of the query.</returns>
        bool Execute(bool update = false);
    }

    /// <summary>
    /// An object that supplies commands by id.
    /// </summary>
    public interface ICommandTarget
    {
        /// <summary>
        /// Returns the command with the given id, or <c>null</c>.
        /// </summary>
        /// <param name="id">The command id.</param>
        ICommand GetCommand(string id);
    }

    /// <summary>
    /// Holds the commands of a layout, a tool window or the component.
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Returns the command with the given id, or <c>null</c>.
        /// </summary>
        /// <param name="id">The command id.</param>
        ICommand GetCommand(string id);

        /// <summary>
        /// Removes all commands.
        /// </summary>
        void RemoveCommands();
    }
}
