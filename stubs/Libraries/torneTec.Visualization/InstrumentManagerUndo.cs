// Stand-in for torneTec.Visualization (the instrument library): the undo recording of an instrument container. Each
// change of the instruments (create, delete, move, size, rename, z-order, group, paste) becomes one action on the
// undo stack the layout hands the container as a client component (IUndoStack); the action restores the
// instruments, their names, positions, order, groups and connections as they were before, or after.
using System.Drawing;
using System.Text;
using torneTec.Common.UndoService;

namespace torneTec.Visualization
{
    /// <summary>
    /// The instrument container of one layout: undo recording.
    /// </summary>
    public partial class InstrumentManager
    {
        private ContainerState committed;
        private int changeDepth;
        private bool restoring;

        /// <summary>
        /// Gets the undo stack changes are recorded on: the client component, when recording is on; or null.
        /// </summary>
        internal IUndoStack UndoStack
        {
            get { return UseUndoStack && !IsLoading ? Client?.Component<IUndoStack>() : null; }
        }

        /// <summary>
        /// Starts a change made of several steps: it is recorded as one undo action when <see cref="EndChange"/>
        /// ends the outermost change.
        /// </summary>
        internal void BeginChange()
        {
            changeDepth++;
        }

        /// <summary>
        /// Ends a change started by <see cref="BeginChange"/>.
        /// </summary>
        internal void EndChange()
        {
            if (changeDepth > 0 && --changeDepth == 0)
            {
                RecordChange();
            }
        }

        /// <summary>
        /// Activates the container's undo stack (its window got the focus), unless the layout is locked.
        /// </summary>
        internal void ActivateUndoStack()
        {
            IUndoStack stack = UndoStack;
            if (stack != null && !stack.IsActive && !(Mode is ILockedMode))
            {
                stack.IsActive = true;
            }
        }

        /// <summary>
        /// Takes the current instruments as the state the next change starts from (after loading).
        /// </summary>
        private void CommitState()
        {
            committed = ContainerState.Capture(toplevel);
        }

        /// <summary>
        /// Records the change since the last recorded state as an undo action (outside of a running change).
        /// </summary>
        private void RecordChange()
        {
            if (changeDepth > 0 || restoring || IsLoading)
            {
                return;
            }
            ContainerState before = committed;
            ContainerState after = ContainerState.Capture(toplevel);
            committed = after;
            IUndoStack stack = UndoStack;
            if (stack == null || before == null || before.Equals(after) || Mode is ILockedMode)
            {
                return;
            }
            if (!stack.IsActive)
            {
                stack.IsActive = true;
            }
            stack.Add(new ContainerChange(this, before, after));
        }

        /// <summary>
        /// Brings the instruments into <paramref name="state"/>: instruments missing there are deleted, those missing
        /// here come back (the same objects), names, positions, order and groups are set.
        /// </summary>
        private void Restore(ContainerState state)
        {
            restoring = true;
            try
            {
                List<InstrumentCore> before = AllInstruments().ToList();
                HashSet<InstrumentCore> after = new HashSet<InstrumentCore>(state.Instruments());
                foreach (InstrumentCore instrument in before.Where(item => !after.Contains(item)))
                {
                    RaiseStartDeleting(instrument, false);
                    selection.RemoveSilently(instrument);
                    instrument.Container = null;
                    instrument.ParentGroup = null;
                }
                state.Apply(this, toplevel, null);
                HashSet<InstrumentCore> existing = new HashSet<InstrumentCore>(before);
                foreach (InstrumentCore instrument in state.Instruments().Where(item => !existing.Contains(item)))
                {
                    InstrumentCreated?.Invoke(instrument, new InstrumentCreatedEventArgs(false));
                }
                committed = ContainerState.Capture(toplevel);
            }
            finally
            {
                restoring = false;
            }
            selection.OnChanged();
            DirtyStateChanged?.Invoke(this, new ContainerDirtyStateEventArgs(true));
            ContainerWindow?.Invalidate();
            toplevel.OnNavigatorContentChanged();
        }

        /// <summary>
        /// The instruments of a container at one moment: for each instrument of a list, in z-order, its name, its
        /// position and its connections, or (for a group) its children.
        /// </summary>
        private sealed class ContainerState
        {
            private readonly List<Node> nodes;

            private ContainerState(List<Node> nodes)
            {
                this.nodes = nodes;
            }

            public static ContainerState Capture(InstrumentList list)
            {
                return new ContainerState(CaptureNodes(list));
            }

            public IEnumerable<InstrumentCore> Instruments()
            {
                return Flatten(nodes);
            }

            public void Apply(InstrumentManager container, InstrumentList list, GroupInstrumentCore parent)
            {
                Apply(container, nodes, list, parent);
            }

            public override bool Equals(object obj)
            {
                return obj is ContainerState other && SameNodes(nodes, other.nodes);
            }

            public override int GetHashCode()
            {
                return nodes.Count;
            }

            private static void Apply(InstrumentManager container, List<Node> nodes, InstrumentList list, GroupInstrumentCore parent)
            {
                list.Items.Clear();
                foreach (Node node in nodes)
                {
                    InstrumentCore instrument = node.Instrument;
                    instrument.Container = container;
                    instrument.ParentGroup = parent;
                    instrument.SetNameSilently(node.Name);
                    list.Items.Add(instrument);
                    if (instrument is GroupInstrumentCore group)
                    {
                        Apply(container, node.Children, group.Children, group);
                    }
                    else
                    {
                        instrument.SetPositionSilently(node.Position);
                        if (instrument is Instrument connectable && !SameBytes(node.Connections, ConnectionsOf(connectable)))
                        {
                            using (BinaryReader reader = new BinaryReader(new MemoryStream(node.Connections), Encoding.UTF8))
                            {
                                connectable.ConnectionObject.Read(reader, container.ResolveVariable);
                            }
                        }
                    }
                }
            }

            private static List<Node> CaptureNodes(InstrumentList list)
            {
                return list.Items.Select(instrument => new Node
                {
                    Instrument = instrument,
                    Name = instrument.Name,
                    Position = instrument is GroupInstrumentCore ? Rectangle.Empty : instrument.Position,
                    Children = instrument is GroupInstrumentCore group ? CaptureNodes(group.Children) : null,
                    Connections = instrument is Instrument connectable ? ConnectionsOf(connectable) : null,
                }).ToList();
            }

            private static byte[] ConnectionsOf(Instrument instrument)
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(buffer, Encoding.UTF8, true))
                    {
                        instrument.ConnectionObject.Write(writer);
                    }
                    return buffer.ToArray();
                }
            }

            private static bool SameBytes(byte[] a, byte[] b)
            {
                return a == null || b == null ? a == b : a.SequenceEqual(b);
            }

            private static IEnumerable<InstrumentCore> Flatten(List<Node> nodes)
            {
                foreach (Node node in nodes)
                {
                    yield return node.Instrument;
                    if (node.Children != null)
                    {
                        foreach (InstrumentCore child in Flatten(node.Children))
                        {
                            yield return child;
                        }
                    }
                }
            }

            private static bool SameNodes(List<Node> a, List<Node> b)
            {
                if (a == null || b == null)
                {
                    return a == b;
                }
                if (a.Count != b.Count)
                {
                    return false;
                }
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i].Instrument != b[i].Instrument || a[i].Name != b[i].Name || a[i].Position != b[i].Position || !SameNodes(a[i].Children, b[i].Children) || !SameBytes(a[i].Connections, b[i].Connections))
                    {
                        return false;
                    }
                }
                return true;
            }

            private sealed class Node
            {
                public InstrumentCore Instrument;
                public string Name;
                public Rectangle Position;
                public List<Node> Children;
                public byte[] Connections;
            }
        }

        /// <summary>
        /// One recorded change of the instruments: undo restores the state before, redo the state after.
        /// </summary>
        private sealed class ContainerChange : IUndoAction
        {
            private readonly InstrumentManager container;
            private readonly ContainerState before;
            private readonly ContainerState after;

            public ContainerChange(InstrumentManager container, ContainerState before, ContainerState after)
            {
                this.container = container;
                this.before = before;
                this.after = after;
            }

            public void Undo()
            {
                container.Restore(before);
            }

            public void Redo()
            {
                container.Restore(after);
            }
        }
    }
}
