// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the navigator entries of the
// instruments of a layout, which the Instrument Navigator shows (a layout's instrument list offers them through
// INavigatorInfosAccess). Selecting an entry selects the instrument in its layout and the other way round.
using System.Collections;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// The navigator entry of one instrument: its name, its children (for a group) and its selection in the layout.
    /// </summary>
    internal sealed class InstrumentNavigatorInfo : INavigatorInfo
    {
        private readonly InstrumentCore instrument;
        private readonly NavigatorItemTextElement text = new NavigatorItemTextElement(string.Empty, string.Empty);
        private INavigatorInfoCallback sink;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentNavigatorInfo"/> class.
        /// </summary>
        public InstrumentNavigatorInfo(InstrumentCore instrument)
        {
            this.instrument = instrument;
        }

        /// <summary>
        /// Gets the instrument's name (its type when it has none); the tool tip is its path and type.
        /// </summary>
        public INavigatorItemElement[] Elements
        {
            get
            {
                this.text.Text = this.instrument.Name.Length > 0 ? this.instrument.Name : this.instrument.TypeName;
                this.text.ToolTipText = this.instrument.Path + " (" + this.instrument.TypeName + ")";
                return new INavigatorItemElement[] { this.text };
            }
        }

        /// <summary>
        /// Gets the entries of a group's children, or null for a plain instrument.
        /// </summary>
        public INavigatorInfos Children
        {
            get { return (this.instrument as GroupInstrumentCore)?.Children.NavigatorInfos; }
        }

        /// <summary>
        /// Gets no commands.
        /// </summary>
        public INavigatorCommand[] Commands
        {
            get { return new INavigatorCommand[0]; }
        }

        /// <inheritdoc/>
        public INavigatorInfo Parent { get; set; }

        /// <summary>
        /// Gets no drag data provider.
        /// </summary>
        public IDragDataProvider DragDataProvider
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public bool ExpandCollapseOnDoubleClick
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public bool IgnoreDeselect { get; set; }

        /// <summary>
        /// Gets whether the instrument still belongs to a container.
        /// </summary>
        public bool IsActive
        {
            get { return this.instrument.Container != null; }
        }

        /// <summary>
        /// Gets whether a connection of the instrument (or of a child) has a missing variable.
        /// </summary>
        public bool IsAlert
        {
            get { return this.instrument.HasMissingConnections(); }
        }

        /// <inheritdoc/>
        public bool IsEditing
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public bool IsMatching { get; set; }

        /// <summary>
        /// Gets whether the instrument is selected in its layout.
        /// </summary>
        public bool IsSelected
        {
            get { return this.Selection?.Contains(this.instrument) == true; }
        }

        private SelectionList Selection
        {
            get { return this.instrument.Container?.Selection as SelectionList; }
        }

        /// <summary>
        /// Adds the instrument to the selection of its layout.
        /// </summary>
        public void AddToSelection()
        {
            this.Selection?.Add(this.instrument);
        }

        /// <summary>
        /// Removes the instrument from the selection of its layout.
        /// </summary>
        public void Deselect()
        {
            this.Selection?.Remove(this.instrument);
        }

        /// <summary>
        /// Selects the instrument alone in its layout.
        /// </summary>
        public void Select()
        {
            this.Selection?.SelectOnly(this.instrument);
        }

        /// <inheritdoc/>
        public void SetNotificationSink(INavigatorInfoCallback sink)
        {
            this.sink = sink;
        }

        /// <inheritdoc/>
        public void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <inheritdoc/>
        public void OnMouseDoubleClick()
        {
        }

        /// <inheritdoc/>
        public void OnParentContentChanged()
        {
        }

        /// <summary>
        /// Tells the navigator that the instrument's selection in the layout changed.
        /// </summary>
        internal void OnSelectionStateChanged()
        {
            this.sink?.OnSelectionStateChanged();
        }
    }

    /// <summary>
    /// The navigator entries of an instrument list, in the list's order.
    /// </summary>
    internal sealed class InstrumentNavigatorInfos : INavigatorInfos
    {
        private readonly InstrumentList list;
        private INavigatorInfosCallback sink;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentNavigatorInfos"/> class.
        /// </summary>
        public InstrumentNavigatorInfos(InstrumentList list)
        {
            this.list = list;
        }

        /// <inheritdoc/>
        public int Count
        {
            get { return this.list.Count; }
        }

        /// <inheritdoc/>
        public bool Expanded { get; set; }

        /// <inheritdoc/>
        public INavigatorInfo this[int index]
        {
            get { return this.list.Items[index].NavigatorInfo; }
        }

        /// <inheritdoc/>
        public void SetNotificationSink(INavigatorInfosCallback sink)
        {
            this.sink = sink;
        }

        /// <inheritdoc/>
        public IEnumerator<INavigatorInfo> GetEnumerator()
        {
            return this.list.Items.Select(instrument => (INavigatorInfo)instrument.NavigatorInfo).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Brings the navigator that shows the list up to date after instruments were added, removed or changed.
        /// </summary>
        internal void OnContentChanged()
        {
            if (this.sink is NavigatorTreeViewBase tree)
            {
                if (!tree.IsDisposed)
                {
                    tree.OnCollectionChanged();
                }
            }
            else
            {
                (this.sink as INavigatorInfoCallback)?.OnContentChanged();
            }
        }
    }
}
