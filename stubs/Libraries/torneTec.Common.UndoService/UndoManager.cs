// Stand-in for torneTec.Common.UndoService (the XDesk frame's undo service): the undo manager and its stacks.
namespace torneTec.Common.UndoService
{
    /// <summary>
    /// The undo service: keeps its stacks; undo and redo work on the stack activated last.
    /// </summary>
    public class UndoManager : IUndoManager, IUndoCommands
    {
        private readonly List<UndoStack> activeStacks = new List<UndoStack>();

        /// <inheritdoc/>
        public IUndoCommands Commands => this;

        /// <summary>The stack undo and redo work on, or null.</summary>
        public IUndoStack ActiveStack => activeStacks.Count == 0 ? null : activeStacks[activeStacks.Count - 1];

        /// <inheritdoc/>
        public int UndoStackSize => (ActiveStack as UndoStack)?.UndoCount ?? 0;

        /// <inheritdoc/>
        public int RedoStackSize => (ActiveStack as UndoStack)?.RedoCount ?? 0;

        /// <inheritdoc/>
        public IUndoStack CreateStack()
        {
            return new UndoStack(this);
        }

        /// <inheritdoc/>
        public void Undo(int count)
        {
            (ActiveStack as UndoStack)?.Undo(count);
        }

        /// <inheritdoc/>
        public void Redo(int count)
        {
            (ActiveStack as UndoStack)?.Redo(count);
        }

        internal void SetActive(UndoStack stack, bool active)
        {
            activeStacks.Remove(stack);
            if (active)
            {
                activeStacks.Add(stack);
            }
        }
    }

    /// <summary>
    /// A stack of undoable entries; an entry is one action or the group of actions recorded between
    /// <see cref="StartRecording"/> and <see cref="StopRecording"/>.
    /// </summary>
    public class UndoStack : IUndoStack
    {
        private readonly UndoManager manager;
        private readonly List<Entry> undoEntries = new List<Entry>();
        private readonly List<Entry> redoEntries = new List<Entry>();
        private Entry recording;
        private int recordingDepth;
        private bool replaying;
        private bool isActive;

        internal UndoStack(UndoManager manager)
        {
            this.manager = manager;
        }

        /// <summary>The number of entries that can be undone.</summary>
        public int UndoCount => undoEntries.Count;

        /// <summary>The number of entries that can be redone.</summary>
        public int RedoCount => redoEntries.Count;

        /// <inheritdoc/>
        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                manager?.SetActive(this, value);
            }
        }

        /// <inheritdoc/>
        public void StartRecording(string undoText)
        {
            if (recordingDepth++ == 0)
            {
                recording = new Entry();
            }
        }

        /// <inheritdoc/>
        public void StopRecording()
        {
            if (recordingDepth == 0)
            {
                return;
            }

            if (--recordingDepth == 0)
            {
                Entry entry = recording;
                recording = null;
                if (entry.Actions.Count > 0)
                {
                    Push(entry);
                }
            }
        }

        /// <inheritdoc/>
        public void Add(IUndoAction action)
        {
            if (action == null || replaying)
            {
                return;
            }

            if (recording != null)
            {
                recording.Actions.Add(action);
            }
            else
            {
                var entry = new Entry();
                entry.Actions.Add(action);
                Push(entry);
            }
        }

        /// <summary>Undoes the given number of entries (the actions of an entry in reverse order).</summary>
        public void Undo(int count)
        {
            Replay(undoEntries, redoEntries, count, undo: true);
        }

        /// <summary>Redoes the given number of entries.</summary>
        public void Redo(int count)
        {
            Replay(redoEntries, undoEntries, count, undo: false);
        }

        /// <summary>Deactivates the stack and drops its entries.</summary>
        public void Dispose()
        {
            IsActive = false;
            undoEntries.Clear();
            redoEntries.Clear();
            recording = null;
            recordingDepth = 0;
        }

        private void Push(Entry entry)
        {
            undoEntries.Add(entry);
            redoEntries.Clear();
        }

        private void Replay(List<Entry> from, List<Entry> to, int count, bool undo)
        {
            replaying = true;
            try
            {
                for (int i = 0; i < count && from.Count > 0; i++)
                {
                    Entry entry = from[from.Count - 1];
                    from.RemoveAt(from.Count - 1);
                    if (undo)
                    {
                        for (int a = entry.Actions.Count - 1; a >= 0; a--)
                        {
                            entry.Actions[a].Undo();
                        }
                    }
                    else
                    {
                        foreach (IUndoAction action in entry.Actions)
                        {
                            action.Redo();
                        }
                    }

                    to.Add(entry);
                }
            }
            finally
            {
                replaying = false;
            }
        }

        private sealed class Entry
        {
            public List<IUndoAction> Actions { get; } = new List<IUndoAction>();
        }
    }
}
