// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the commands an entry offers
// in the navigator's context menu and through their shortcut keys.
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// Which selections a command can run on.
    /// </summary>
    public enum MultiSelectionMode
    {
        /// <summary>Only on a single selected entry.</summary>
        None = 0,

        /// <summary>On every selected entry that offers a compatible command.</summary>
        All = 1,
    }

    /// <summary>
    /// Where a command is shown.
    /// </summary>
    public enum CommandVisibility
    {
        /// <summary>Shown in the context menu.</summary>
        Visibility_Always = 0,

        /// <summary>Not shown in the context menu (reachable through its shortcut key only).</summary>
        Visibility_Never = 1,
    }

    /// <summary>
    /// The selection a navigator command runs on.
    /// </summary>
    public class NavigatorCommandContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatorCommandContext"/> class.
        /// </summary>
        public NavigatorCommandContext(INavigatorInfo[] items)
        {
            this.Items = items ?? [];
        }

        /// <summary>
        /// Gets the selected entries.
        /// </summary>
        public INavigatorInfo[] Items { get; }
    }

    /// <summary>
    /// A command of a navigator entry.
    /// </summary>
    public interface INavigatorCommand
    {
        /// <summary>
        /// Gets the menu text.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets whether the command can run now.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Gets whether the command is shown checked.
        /// </summary>
        bool Checked { get; }

        /// <summary>
        /// Gets whether a separator comes before the command in the context menu.
        /// </summary>
        bool HasContextMenuSeperatorBefore { get; }

        /// <summary>
        /// Gets the menu image, or null.
        /// </summary>
        Bitmap Icon { get; }

        /// <summary>
        /// Gets the shortcut key, or <see cref="Keys.None"/>.
        /// </summary>
        Keys ShortCut { get; }

        /// <summary>
        /// Gets on which selections the command runs.
        /// </summary>
        MultiSelectionMode SupportedMultiSelectionMode { get; }

        /// <summary>
        /// Gets the sub-commands, or null.
        /// </summary>
        IList<INavigatorCommand> Commands { get; }

        /// <summary>
        /// Runs the command.
        /// </summary>
        void Execute(NavigatorCommandContext context);

        /// <summary>
        /// Gets whether another entry's command does the same (to run both on a multiple selection).
        /// </summary>
        bool IsCompatible(INavigatorCommand command);
    }

    /// <summary>
    /// Gives a command's visibility in the context menu.
    /// </summary>
    public interface INavigatorCommandVisibility
    {
        /// <summary>
        /// Gets where the command is shown.
        /// </summary>
        CommandVisibility Visibility { get; }
    }

    /// <summary>
    /// Base class of navigator commands with plain defaults.
    /// </summary>
    public abstract class NavigatorCommandBase : INavigatorCommand
    {
        /// <inheritdoc/>
        public abstract string DisplayName { get; }

        /// <inheritdoc/>
        public virtual bool Enabled
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public virtual bool Checked
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public virtual bool HasContextMenuSeperatorBefore
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public virtual Bitmap Icon
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public virtual Keys ShortCut
        {
            get { return Keys.None; }
        }

        /// <inheritdoc/>
        public virtual MultiSelectionMode SupportedMultiSelectionMode
        {
            get { return MultiSelectionMode.None; }
        }

        /// <inheritdoc/>
        public IList<INavigatorCommand> Commands { get; protected set; }

        /// <inheritdoc/>
        public abstract void Execute(NavigatorCommandContext context);

        /// <summary>
        /// Gets whether another command is of the same kind and name.
        /// </summary>
        public virtual bool IsCompatible(INavigatorCommand command)
        {
            return command != null && command.GetType() == this.GetType() && command.DisplayName == this.DisplayName;
        }
    }
}
