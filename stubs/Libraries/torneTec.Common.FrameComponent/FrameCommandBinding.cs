// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): bindings of frame commands to
// a component's handlers; the frame asks a binding for the command state and executes it.
using System.Collections.ObjectModel;

namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// Arguments of the question for a command's state (enabled, checked).
    /// </summary>
    public class UpdateCommandStateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance for the command with the given id.
        /// </summary>
        public UpdateCommandStateEventArgs(string commandId)
        {
            CommandID = commandId;
        }

        /// <summary>The id of the command asked for.</summary>
        public string CommandID { get; }

        /// <summary>Whether the command can be executed.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Whether the command shows a check mark.</summary>
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// Binds a frame command to the handlers of a component.
    /// </summary>
    public class FrameCommandBinding
    {
        /// <summary>
        /// Initializes a new binding for the given command.
        /// </summary>
        public FrameCommandBinding(IFrameCommand command)
        {
            Command = command;
        }

        /// <summary>Raised when the frame executes the command.</summary>
        public event EventHandler Executed;

        /// <summary>Raised when the frame asks for the command's state.</summary>
        public event EventHandler<UpdateCommandStateEventArgs> UpdateCommandState;

        /// <summary>The bound command.</summary>
        public IFrameCommand Command { get; }

        /// <summary>The id of the bound command.</summary>
        public string CommandId => Command?.Id;

        /// <summary>
        /// Executes the command: raises <see cref="Executed"/>. Returns false when nobody handles it.
        /// </summary>
        public bool Execute()
        {
            EventHandler handler = Executed;
            if (handler == null)
            {
                return false;
            }

            handler(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Asks the component for the command's state: raises <see cref="UpdateCommandState"/>.
        /// Without a state handler a command is enabled when it can be executed.
        /// </summary>
        public UpdateCommandStateEventArgs QueryState()
        {
            var args = new UpdateCommandStateEventArgs(CommandId)
            {
                IsEnabled = Executed != null,
            };
            UpdateCommandState?.Invoke(this, args);
            return args;
        }
    }

    /// <summary>
    /// The command bindings of a component, a document window or a tool window.
    /// </summary>
    public class FrameCommandBindings : Collection<FrameCommandBinding>
    {
        /// <summary>
        /// Gets the binding of the command with the given id, or null.
        /// </summary>
        public FrameCommandBinding TryGetBinding(string commandId)
        {
            foreach (FrameCommandBinding binding in this)
            {
                if (binding != null && string.Equals(binding.CommandId, commandId, StringComparison.Ordinal))
                {
                    return binding;
                }
            }

            return null;
        }
    }
}
