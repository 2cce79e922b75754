// Stand-in for torneTec.Common.UndoService (the XDesk frame's undo service): undo stacks of recorded actions and
// the commands that undo and redo on the active stack.
namespace torneTec.Common.UndoService
{
    /// <summary>
    /// An action that can be undone and redone.
    /// </summary>
    public interface IUndoAction
    {
        void Undo();

        void Redo();
    }

    /// <summary>
    /// A stack of undoable actions (one per document).
    /// </summary>
    public interface IUndoStack : IDisposable
    {
        /// <summary>Whether undo and redo work on this stack.</summary>
        bool IsActive { get; set; }

        /// <summary>Starts a group: the actions added until <see cref="StopRecording"/> are undone as one.</summary>
        void StartRecording(string undoText);

        /// <summary>Ends the group started by <see cref="StartRecording"/>.</summary>
        void StopRecording();

        /// <summary>Records an action that has been done; clears the redo stack.</summary>
        void Add(IUndoAction action);
    }

    /// <summary>
    /// Undo and redo on the active stack.
    /// </summary>
    public interface IUndoCommands
    {
        /// <summary>The number of entries that can be undone.</summary>
        int UndoStackSize { get; }

        /// <summary>The number of entries that can be redone.</summary>
        int RedoStackSize { get; }

        /// <summary>Undoes the given number of entries.</summary>
        void Undo(int count);

        /// <summary>Redoes the given number of entries.</summary>
        void Redo(int count);
    }

    /// <summary>
    /// The undo service: creates stacks and undoes and redoes on the active one.
    /// </summary>
    public interface IUndoManager
    {
        /// <summary>Undo and redo on the active stack.</summary>
        IUndoCommands Commands { get; }

        /// <summary>Creates a new, inactive stack.</summary>
        IUndoStack CreateStack();
    }
}
