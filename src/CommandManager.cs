/*
 * Keeps the layouter commands and ties each to the frame: Add creates a frame command for the id,
 * wraps it in a binding whose Executed and UpdateCommandState events go to the command, and
 * registers the binding. Commands are then looked up by id, and toggle commands receive their
 * checked-state callback afterwards.
 */
using System.Collections.Generic;
using torneTec.Common.FrameComponent;

namespace torneTec.Visualization.Layouter
{
    internal class CommandManager : ICommandManager
    {
        private readonly List<Command> commandList;
        private readonly FrameCommandBindings commandBindings;
        private readonly CommandCreateDelegate commandCreateMethod;

        public CommandManager(CommandCreateDelegate commandCreateMethod, FrameCommandBindings bindings)
        {
            this.commandBindings = bindings;
            this.commandCreateMethod = commandCreateMethod;
            this.commandList = new List<Command>();
        }

        public void Add(Command cmd)
        {
            // List.Contains uses object equality, which Command does not override, so only the
            // very same instance is rejected.
            if (this.commandList.Contains(cmd))
            {
                throw new System.InvalidOperationException("The given Command " + cmd + " already exists in CommandManager");
            }

            var cmdObject = this.commandCreateMethod.Invoke(cmd.Id);
            cmdObject.Caption = cmd.DisplayName;
            cmdObject.Description = cmd.DisplayName;
            var cmdBinding = new FrameCommandBinding(cmdObject);
            cmdBinding.Executed += cmd.FrameCommandExecuted;
            cmdBinding.UpdateCommandState += cmd.FrameCommandUpdateCommandState;
            this.commandBindings.Add(cmdBinding);
            this.commandList.Add(cmd);
        }



        public ICommand GetCommand(string id)
        {
            ICommand result = null;
            // The loop stops at the first match, so the earliest added command with that id wins;
            // null when none matches.
            for (var idx = 0; idx < this.commandList.Count && result == null; idx++)
            {
                if (this.commandList[idx].Id == id)
                {
                    result = this.commandList[idx];
                }
            }

            return result;
        }

        public void RemoveCommands()
        {
            // Only the local list is cleared; bindings already added to commandBindings are not
            // touched here.
            this.commandList.Clear();
        }

        internal void ConfigureToggleCommand(string item, GetCheckedDelegate checkedMethod)
        {
            // The callback is set once: a later call for the same id, or a call for an unknown id,
            // changes nothing.
            if (this.GetCommand(item) is Command command && command.GetCheckedMethod == null)
            {
                command.GetCheckedMethod = checkedMethod;
            }
        }
    }
}
