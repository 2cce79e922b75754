// Stand-in for torneTec.Visualization (the instrument library): the instrument container of one layout. It holds
// the instruments (z-order, groups, unique ids), the selection and the container window, raises the container
// events, and saves its instruments to and loads them from a stream (connections go through a ConnectionSerializer
// client component).
using System.Drawing;
using System.Text;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization
{
    /// <summary>
    /// The instrument container of one layout.
    /// </summary>
    public partial class InstrumentManager : IInstrumentManager
    {
        private const int FormatMagic = 0x4D495344;
        private const int FormatVersion = 1;
        private readonly InstrumentList toplevel = new InstrumentList();
        private readonly SelectionList selection;
        private int nextUniqueId = 1;
        private int loading;

        /// <summary>
        /// Creates the container for <paramref name="owner"/> (the layout document).
        /// </summary>
        public InstrumentManager(object owner)
        {
            Owner = owner;
            selection = new SelectionList(this);
            ContainerWindow = new ContainerWindow(this);
            CommitState();
        }

        /// <summary>Raised when the container's content changed (its dirty state).</summary>
        public event ContainerDirtyStateEventHandler DirtyStateChanged;

        /// <summary>Raised for each instrument added to the container; the sender is the instrument.</summary>
        public event InstrumentCreatedEventHandler InstrumentCreated;

        /// <summary>Raised after instruments were pasted; the sender is the instrument.</summary>
        public event InstrumentCreatedEventHandler InstrumentCreationFinished;

        /// <summary>Raised before an instrument is deleted; the sender is the instrument.</summary>
        public event EventHandler StartDeleting;

        /// <summary>Raised when the selection changed; the sender is the container.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Raised when an instrument was connected to a variable; the sender is the instrument.</summary>
        public event ConnectionChangedEventHandler ConnectionAdded;

        /// <summary>Raised before a connection of an instrument is removed; the sender is the instrument.</summary>
        public event ConnectionChangedEventHandler ConnectionRemoving;

        /// <summary>Raised when a connection of an instrument became invalid; the sender is the instrument.</summary>
        public event ConnectionChangedEventHandler ConnectionInvalid;

        /// <summary>Gets the client components the container works with (modes, services), or null when detached.</summary>
        public IClientComponentCollection2 Client { get; private set; }

        /// <summary>Gets the window that shows the instruments.</summary>
        public ContainerWindow ContainerWindow { get; private set; }

        /// <summary>Gets the primary selected instrument, or null.</summary>
        public object MainItem
        {
            get { return selection.Count > 0 ? selection.GetItem(0) : null; }
        }

        /// <summary>Gets the owner the container was created for.</summary>
        public object Owner { get; }

        /// <summary>Gets the selection.</summary>
        public ISelectionList Selection
        {
            get { return selection; }
        }

        /// <summary>Gets the site set by the owner.</summary>
        public object Site { get; private set; }

        /// <summary>Gets the top-level instruments (first is bottom-most).</summary>
        public IInstrumentList ToplevelInstruments
        {
            get { return toplevel; }
        }

        /// <summary>Gets or sets whether changes are recorded for undo.</summary>
        public bool UseUndoStack { get; set; } = true;

        /// <summary>Gets whether the container is loading (no dirty notifications then).</summary>
        internal bool IsLoading
        {
            get { return loading > 0; }
        }

        /// <summary>
        /// Attaches the client components.
        /// </summary>
        public void AttachClient(IClientComponentCollection client)
        {
            Client = client as IClientComponentCollection2;
        }

        /// <summary>
        /// Saves a copy of the instruments to <paramref name="stream"/> (same format as <see cref="Save"/>).
        /// </summary>
        public void Copy(Stream stream)
        {
            Save(stream);
        }

        /// <summary>
        /// Creates an instrument of the type <paramref name="typeName"/> at <paramref name="position"/>, on top of
        /// its siblings, in the group <paramref name="parent"/> or at top level.
        /// </summary>
        public InstrumentCore CreateInstrument(string typeName, Rectangle position, IInstrumentCore parent = null)
        {
            InstrumentCore instrument = InstrumentFactory.Instance.Create(typeName);
            instrument.SetPositionSilently(position);
            AddInstrument(instrument, parent as GroupInstrumentCore, -1);
            InstrumentCreated?.Invoke(instrument, new InstrumentCreatedEventArgs(true));
            OnModified();
            return instrument;
        }

        /// <summary>
        /// Deletes the instruments (with their children).
        /// </summary>
        public void DeleteInstruments(IEnumerable<IInstrumentCore> instruments)
        {
            bool changed = false;
            foreach (InstrumentCore instrument in instruments.OfType<InstrumentCore>().ToList())
            {
                if (instrument.Container != this)
                {
                    continue;
                }
                RaiseStartDeleting(instrument);
                Instrument.RemoveFromSearchIndex(instrument);
                selection.RemoveSilently(instrument);
                ListOf(instrument.ParentGroup).Items.Remove(instrument);
                instrument.ParentGroup = null;
                Detach(instrument);
                changed = true;
            }
            if (changed)
            {
                selection.OnChanged();
                OnModified();
            }
        }

        /// <summary>
        /// Detaches the client components.
        /// </summary>
        public void DetachClient()
        {
            Client = null;
        }

        /// <summary>
        /// Finds the instrument with the unique id <paramref name="uniqueId"/> in <paramref name="instruments"/> and their children.
        /// </summary>
        public IInstrumentCore FindInstrument(IInstrumentList instruments, int uniqueId)
        {
            if (instruments != null)
            {
                foreach (InstrumentCore instrument in instruments)
                {
                    if (instrument.UniqueID == uniqueId)
                    {
                        return instrument;
                    }
                    IInstrumentCore child = FindInstrument(instrument.Childs, uniqueId);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an instrument by its path ("group/name") or, failing that, by its name anywhere in the container.
        /// </summary>
        public IInstrumentCore GetInstrument(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            List<InstrumentCore> all = AllInstruments().ToList();
            return all.FirstOrDefault(instrument => instrument.Path == name) ?? all.FirstOrDefault(instrument => instrument.Name == name);
        }

        /// <summary>
        /// Groups the instruments (which must have the same parent) into a new group at the place of the top-most of them.
        /// </summary>
        public IInstrumentCore GroupInstruments(InstrumentCore[] instruments)
        {
            List<InstrumentCore> members = (instruments ?? new InstrumentCore[0]).Where(instrument => instrument != null && instrument.Container == this).Distinct().ToList();
            if (members.Count == 0 || members.Any(instrument => instrument.ParentGroup != members[0].ParentGroup))
            {
                return null;
            }
            GroupInstrumentCore parent = members[0].ParentGroup;
            InstrumentList siblings = ListOf(parent);
            members = members.OrderBy(instrument => siblings.Items.IndexOf(instrument)).ToList();
            int index = siblings.Items.IndexOf(members[members.Count - 1]) - (members.Count - 1);
            GroupInstrumentCore group = new GroupInstrumentCore();
            foreach (InstrumentCore member in members)
            {
                siblings.Items.Remove(member);
                group.Children.Items.Add(member);
                member.ParentGroup = group;
            }
            AddInstrument(group, parent, index);
            group.SetNameSilently(string.Empty);
            InstrumentCreated?.Invoke(group, new InstrumentCreatedEventArgs(true));
            selection.SelectOnly(group);
            OnModified();
            return group;
        }

        /// <summary>
        /// Loads the instruments from a stored legacy layout; only streams are supported here.
        /// </summary>
        public void Load(object storage)
        {
            if (storage is Stream stream)
            {
                Load(stream, false);
                return;
            }
            throw new InstrumentListVersionNotSupportedException(0);
        }

        /// <summary>
        /// Replaces the instruments by those saved in <paramref name="stream"/>; the connections come from the
        /// <see cref="ConnectionSerializer"/> client component.
        /// </summary>
        public void Load(Stream stream, bool reload)
        {
            loading++;
            try
            {
                Clear();
                if (stream == null || (stream.CanSeek && stream.Position >= stream.Length))
                {
                    return;
                }
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    int magic = reader.ReadInt32();
                    int version = reader.ReadInt32();
                    if (magic != FormatMagic || version != FormatVersion)
                    {
                        throw new InstrumentListVersionNotSupportedException(version);
                    }
                    nextUniqueId = reader.ReadInt32();
                    ConnectionSerializer serializer = Client?.Component<ConnectionSerializer>();
                    List<InstrumentCore> loaded = ReadInstruments(reader, null, false);
                    foreach (InstrumentCore instrument in loaded)
                    {
                        ReadConnections(instrument, serializer);
                    }
                    foreach (InstrumentCore instrument in loaded)
                    {
                        InstrumentCreated?.Invoke(instrument, new InstrumentCreatedEventArgs(false));
                    }
                }
            }
            finally
            {
                loading--;
                CommitState();
                ContainerWindow?.Invalidate();
                toplevel.OnNavigatorContentChanged();
            }
        }

        /// <summary>
        /// Saves the instruments to <paramref name="stream"/>; the connections go to the <see cref="ConnectionSerializer"/> client component.
        /// </summary>
        public void Save(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(FormatMagic);
                writer.Write(FormatVersion);
                writer.Write(nextUniqueId);
                ConnectionSerializer serializer = Client?.Component<ConnectionSerializer>();
                WriteInstruments(writer, toplevel.Items, serializer, false);
            }
        }

        /// <summary>
        /// Sets the site of the container (the layout document's site), or null.
        /// </summary>
        public void SetSite(object site)
        {
            Site = site;
        }

        /// <summary>
        /// Removes all instruments and the window.
        /// </summary>
        public void ShutDown()
        {
            loading++;
            try
            {
                Clear();
            }
            finally
            {
                loading--;
            }
            if (ContainerWindow != null)
            {
                ContainerWindow.Parent = null;
                ContainerWindow.Dispose();
                ContainerWindow = null;
            }
        }

        /// <summary>
        /// Gets the current input mode (the UIP mode among the client components), or null.
        /// </summary>
        internal ModeBase Mode
        {
            get { return Client?.Component<IUserInputProcessor>() as ModeBase; }
        }

        internal IEnumerable<InstrumentCore> AllInstruments()
        {
            Stack<InstrumentCore> pending = new Stack<InstrumentCore>(toplevel.Items.AsEnumerable().Reverse());
            while (pending.Count > 0)
            {
                InstrumentCore instrument = pending.Pop();
                yield return instrument;
                if (instrument is GroupInstrumentCore group)
                {
                    foreach (InstrumentCore child in group.Children.Items.AsEnumerable().Reverse())
                    {
                        pending.Push(child);
                    }
                }
            }
        }

        internal InstrumentList ListOf(GroupInstrumentCore group)
        {
            return group == null ? toplevel : group.Children;
        }

        internal InstrumentCore HitTest(Point point)
        {
            for (int i = toplevel.Items.Count - 1; i >= 0; i--)
            {
                InstrumentCore instrument = toplevel.Items[i];
                if (instrument.Position.Contains(point))
                {
                    return instrument;
                }
            }
            return null;
        }

        internal void OnModified()
        {
            if (!IsLoading)
            {
                RecordChange();
                DirtyStateChanged?.Invoke(this, new ContainerDirtyStateEventArgs(true));
                ContainerWindow?.Invalidate();
                toplevel.OnNavigatorContentChanged();
            }
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            if (!IsLoading && !restoring)
            {
                // the owner shows the new selection (its properties) when its window is activated
                Client?.Component<IContainerWindowSite>()?.ActivateWindow();
            }
            ContainerWindow?.Invalidate();
            foreach (InstrumentCore instrument in AllInstruments())
            {
                instrument.NavigatorInfo.OnSelectionStateChanged();
            }
        }

        internal void RaiseConnectionAdded(InstrumentCore instrument, string propertyName, object variable)
        {
            ConnectionAdded?.Invoke(instrument, new ConnectionChangedEventArgs(instrument, propertyName, (variable as IVaVariableInfo)?.AutomationObject ?? variable));
            Instrument.OnConnectionChanged(instrument, variable, false);
        }

        internal void RaiseConnectionInvalid(InstrumentCore instrument, string propertyName, object variable)
        {
            ConnectionInvalid?.Invoke(instrument, new ConnectionChangedEventArgs(instrument, propertyName, variable));
        }

        internal void RaiseConnectionRemoving(InstrumentCore instrument, string propertyName, object variable)
        {
            Instrument.OnConnectionChanged(instrument, variable, true);
            ConnectionRemoving?.Invoke(instrument, new ConnectionChangedEventArgs(instrument, propertyName, (variable as IVaVariableInfo)?.AutomationObject ?? variable));
        }

        /// <summary>
        /// Serializes instruments (with their connections) for the clipboard.
        /// </summary>
        internal byte[] CopyToBuffer(IEnumerable<InstrumentCore> instruments)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(buffer, Encoding.UTF8, true))
                {
                    WriteInstruments(writer, instruments.ToList(), null, true);
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Creates the instruments of a clipboard buffer at top level, shifted by <paramref name="offset"/>, and selects them.
        /// </summary>
        internal List<InstrumentCore> PasteFromBuffer(byte[] data, Size offset, bool withConnections)
        {
            List<InstrumentCore> created;
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                created = ReadInstruments(reader, null, true);
            }
            BeginChange();
            try
            {
                PasteCreated(created, offset, withConnections);
            }
            finally
            {
                EndChange();
            }
            return created;
        }

        private void PasteCreated(List<InstrumentCore> created, Size offset, bool withConnections)
        {
            foreach (InstrumentCore instrument in created)
            {
                if (!withConnections)
                {
                    RemoveConnections(instrument);
                }
                Rectangle position = instrument.Position;
                position.Offset(offset.Width, offset.Height);
                instrument.Position = position;
                instrument.SetNameSilently(string.Empty);
                InstrumentCreated?.Invoke(instrument, new InstrumentCreatedEventArgs(false));
                InstrumentCreationFinished?.Invoke(instrument, new InstrumentCreatedEventArgs(false));
            }
            selection.SelectOnly(created.ToArray());
            OnModified();
        }

        internal void Ungroup(GroupInstrumentCore group)
        {
            if (group.Container != this)
            {
                return;
            }
            InstrumentList siblings = ListOf(group.ParentGroup);
            int index = siblings.Items.IndexOf(group);
            List<InstrumentCore> children = group.Children.Items.ToList();
            RaiseStartDeleting(group, false);
            selection.RemoveSilently(group);
            siblings.Items.RemoveAt(index);
            group.Children.Items.Clear();
            group.Container = null;
            foreach (InstrumentCore child in children)
            {
                child.ParentGroup = group.ParentGroup;
                siblings.Items.Insert(index++, child);
            }
            selection.SelectOnly(children.ToArray());
            OnModified();
        }

        private void AddInstrument(InstrumentCore instrument, GroupInstrumentCore parent, int index)
        {
            instrument.Container = this;
            if (instrument.UniqueID <= 0 || FindInstrument(toplevel, instrument.UniqueID) != null)
            {
                instrument.UniqueID = nextUniqueId++;
            }
            else if (instrument.UniqueID >= nextUniqueId)
            {
                nextUniqueId = instrument.UniqueID + 1;
            }
            instrument.ParentGroup = parent;
            InstrumentList list = ListOf(parent);
            if (index < 0 || index > list.Items.Count)
            {
                list.Items.Add(instrument);
            }
            else
            {
                list.Items.Insert(index, instrument);
            }
            if (instrument is GroupInstrumentCore group)
            {
                foreach (InstrumentCore child in group.Children.Items)
                {
                    child.Container = this;
                }
            }
        }

        private void Clear()
        {
            foreach (InstrumentCore instrument in toplevel.Items.ToList())
            {
                RaiseStartDeleting(instrument);
                Detach(instrument);
            }
            toplevel.Items.Clear();
            bool hadSelection = selection.Count > 0;
            selection.Clear();
            if (hadSelection)
            {
                selection.OnChanged();
            }
        }

        private void Detach(InstrumentCore instrument)
        {
            instrument.Container = null;
            if (instrument is GroupInstrumentCore group)
            {
                foreach (InstrumentCore child in group.Children.Items)
                {
                    Detach(child);
                }
            }
        }

        private void RaiseStartDeleting(InstrumentCore instrument, bool withChildren = true)
        {
            if (withChildren && instrument is GroupInstrumentCore group)
            {
                foreach (InstrumentCore child in group.Children.Items.ToList())
                {
                    RaiseStartDeleting(child);
                }
            }
            StartDeleting?.Invoke(instrument, EventArgs.Empty);
        }

        private List<InstrumentCore> ReadInstruments(BinaryReader reader, GroupInstrumentCore parent, bool withConnections)
        {
            List<InstrumentCore> result = new List<InstrumentCore>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                bool isGroup = reader.ReadBoolean();
                string typeName = reader.ReadString();
                string name = reader.ReadString();
                int uniqueId = reader.ReadInt32();
                Rectangle position = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                InstrumentCore instrument = isGroup ? new GroupInstrumentCore() : InstrumentFactory.Instance.Create(typeName);
                instrument.SetNameSilently(name);
                instrument.UniqueID = withConnections ? 0 : uniqueId;
                AddInstrument(instrument, parent, -1);
                if (isGroup)
                {
                    ReadInstruments(reader, (GroupInstrumentCore)instrument, withConnections);
                }
                else
                {
                    instrument.SetPositionSilently(position);
                    instrument.ReadData(reader);
                    if (withConnections && reader.ReadBoolean() && instrument is Instrument connectable)
                    {
                        connectable.ConnectionObject.Read(reader, ResolveVariable);
                    }
                }
                result.Add(instrument);
            }
            return result;
        }

        private static void RemoveConnections(InstrumentCore instrument)
        {
            if (instrument is Instrument connectable)
            {
                connectable.ConnectionObject.Clear();
            }
            foreach (InstrumentCore child in instrument.Childs.Cast<InstrumentCore>())
            {
                RemoveConnections(child);
            }
        }

        private void ReadConnections(InstrumentCore instrument, ConnectionSerializer serializer)
        {
            if (instrument is GroupInstrumentCore group)
            {
                foreach (InstrumentCore child in group.Children.Items)
                {
                    ReadConnections(child, serializer);
                }
            }
            else if (instrument is Instrument connectable && serializer != null && serializer.TryGet(instrument.UniqueID, out byte[] data))
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    connectable.ConnectionObject.Read(reader, ResolveVariable);
                }
            }
        }

        /// <summary>
        /// Creates the accessor through which an instrument accesses <paramref name="variable"/>; null without a variable access manager.
        /// </summary>
        internal IVaVariableAccessor CreateVariableAccessor(IVaVariableInfo variable)
        {
            IVaVariableAccessManager manager = Client?.Component<IVaVariableAccessManager>() ?? ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
            return manager?.CreateVariableAccessor(variable);
        }

        private IVaVariableInfo ResolveVariable(string identifier)
        {
            IVaVariableAccessManager manager = Client?.Component<IVaVariableAccessManager>() ?? ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
            try
            {
                return manager?.GetVariableInfo(identifier);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void WriteInstruments(BinaryWriter writer, IList<InstrumentCore> instruments, ConnectionSerializer serializer, bool withConnections)
        {
            writer.Write(instruments.Count);
            foreach (InstrumentCore instrument in instruments)
            {
                bool isGroup = instrument is GroupInstrumentCore;
                writer.Write(isGroup);
                writer.Write(instrument.TypeName);
                writer.Write(instrument.Name);
                writer.Write(instrument.UniqueID);
                Rectangle position = instrument.Position;
                writer.Write(position.X);
                writer.Write(position.Y);
                writer.Write(position.Width);
                writer.Write(position.Height);
                if (isGroup)
                {
                    WriteInstruments(writer, ((GroupInstrumentCore)instrument).Children.Items, serializer, withConnections);
                    continue;
                }
                instrument.WriteData(writer);
                Instrument connectable = instrument as Instrument;
                if (withConnections)
                {
                    writer.Write(connectable != null);
                    connectable?.ConnectionObject.Write(writer);
                }
                else if (serializer != null && connectable != null && connectable.ConnectionObject.HasConnections)
                {
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        using (BinaryWriter connectionWriter = new BinaryWriter(buffer, Encoding.UTF8, true))
                        {
                            connectable.ConnectionObject.Write(connectionWriter);
                        }
                        serializer.Set(instrument.UniqueID, buffer.ToArray());
                    }
                }
            }
        }

        private sealed class ContainerDirtyStateEventArgs : IContainerDirtyStateEventArgs
        {
            public ContainerDirtyStateEventArgs(bool isDirty)
            {
                IsDirty = isDirty;
            }

            public bool IsDirty { get; }
        }

        private sealed class InstrumentCreatedEventArgs : IInstrumentCreatedEventArgs
        {
            public InstrumentCreatedEventArgs(bool fireAutomationEvent)
            {
                FireAutomationEvent = fireAutomationEvent;
            }

            public bool FireAutomationEvent { get; }
        }
    }
}
