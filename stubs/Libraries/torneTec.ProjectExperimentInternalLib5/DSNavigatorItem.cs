// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): a navigator item kept in
// memory. It is the same object for its whole life (callers compare items with ==), keeps its children, and calls
// the IDSNavigatorItemEvents sinks advised at it when a property changes or the navigator selects or clicks it.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A navigator item held in memory.
    /// </summary>
    public class DSNavigatorItem : DSConnectionPointContainer, IDSNavigatorItem7
    {
        private readonly List<DSNavigatorItem> children = new List<DSNavigatorItem>();
        private int type;
        private string name = string.Empty;
        private string displayName = string.Empty;
        private string componentName = string.Empty;
        private string storagePath = string.Empty;
        private int modified;
        private int flags;
        private string externalSourcePath = string.Empty;
        private int icon;
        private string infoText = string.Empty;
        private int dependencyOrderPosition;
        private DSLayoutState stateImage;
        private int activated;
        private int overlayImage = -1;

        /// <summary>Initializes a new instance of the <see cref="DSNavigatorItem"/> class.</summary>
        /// <param name="uniqueId">The id of the item, unique in its project manager.</param>
        public DSNavigatorItem(int uniqueId)
            : base(typeof(IDSNavigatorItemEvents))
        {
            this.UniqueID = uniqueId;
        }

        /// <inheritdoc/>
        public int UniqueID { get; }

        /// <inheritdoc/>
        public IDSNavigatorItem Parent => this.ParentItem;

        /// <summary>Gets the parent item.</summary>
        public DSNavigatorItem ParentItem { get; private set; }

        /// <summary>Gets the children, in their order.</summary>
        public IReadOnlyList<DSNavigatorItem> Children => this.children;

        /// <inheritdoc/>
        public int Type { get => this.type; set => this.Set(ref this.type, value, nameof(this.Type)); }

        /// <inheritdoc/>
        public string Name { get => this.name; set => this.Set(ref this.name, value, nameof(this.Name)); }

        /// <inheritdoc/>
        public string DisplayName { get => this.displayName; set => this.Set(ref this.displayName, value, nameof(this.DisplayName)); }

        /// <inheritdoc/>
        public string ComponentName { get => this.componentName; set => this.Set(ref this.componentName, value, nameof(this.ComponentName)); }

        /// <inheritdoc/>
        public string StoragePath { get => this.storagePath; set => this.Set(ref this.storagePath, value, nameof(this.StoragePath)); }

        /// <inheritdoc/>
        public int Modified { get => this.modified; set => this.Set(ref this.modified, value, nameof(this.Modified)); }

        /// <inheritdoc/>
        public int Flags { get => this.flags; set => this.Set(ref this.flags, value, nameof(this.Flags)); }

        /// <inheritdoc/>
        public string ExternalSourcePath { get => this.externalSourcePath; set => this.Set(ref this.externalSourcePath, value, nameof(this.ExternalSourcePath)); }

        /// <inheritdoc/>
        public int Icon { get => this.icon; set => this.Set(ref this.icon, value, nameof(this.Icon)); }

        /// <inheritdoc/>
        public string InfoText { get => this.infoText; set => this.Set(ref this.infoText, value, nameof(this.InfoText)); }

        /// <inheritdoc/>
        public int DependencyOrderPosition { get => this.dependencyOrderPosition; set => this.Set(ref this.dependencyOrderPosition, value, nameof(this.DependencyOrderPosition)); }

        /// <inheritdoc/>
        public DSLayoutState StateImage { get => this.stateImage; set => this.Set(ref this.stateImage, value, nameof(this.StateImage)); }

        /// <inheritdoc/>
        public int OverlayImage { get => this.overlayImage; set => this.Set(ref this.overlayImage, value, nameof(this.OverlayImage)); }

        /// <summary>Gets or sets a value (not 0) telling that the item is active (its experiment is the active one).</summary>
        public int Activated { get => this.activated; set => this.Set(ref this.activated, value, nameof(this.Activated)); }

        /// <inheritdoc/>
        public NavigatorItems GetChildren()
        {
            return new NavigatorItems(this.children);
        }

        /// <summary>Appends a child; it leaves its former parent.</summary>
        /// <param name="child">The child.</param>
        public void AddChild(DSNavigatorItem child)
        {
            child.ParentItem?.children.Remove(child);
            this.children.Add(child);
            child.ParentItem = this;
            child.RaiseItemChanged(nameof(this.Parent));
        }

        /// <summary>Removes a child; it has no parent afterwards.</summary>
        /// <param name="child">The child.</param>
        /// <returns>True if the item was a child.</returns>
        public bool RemoveChild(DSNavigatorItem child)
        {
            if (!this.children.Remove(child))
            {
                return false;
            }

            child.ParentItem = null;
            return true;
        }

        /// <inheritdoc/>
        public void MoveTo(IDSNavigatorItem newParent, int flags)
        {
            if (newParent is DSNavigatorItem parent && parent != this.ParentItem)
            {
                parent.AddChild(this);
            }
        }

        /// <summary>Occurs after the item was removed (by <see cref="Remove"/> or <see cref="RemoveExtended"/>); the
        /// argument is the flags of RemoveExtended (0 for Remove).</summary>
        public event Action<DSNavigatorItem, int> Removed;

        /// <inheritdoc/>
        public void Remove()
        {
            this.RemoveExtended(0);
        }

        /// <inheritdoc/>
        public void RemoveExtended(int flags)
        {
            this.ParentItem?.RemoveChild(this);
            if ((flags & 1) != 0 && !string.IsNullOrEmpty(this.Name))
            {
                string file = Path.Combine(this.StoragePath ?? string.Empty, this.Name);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            this.Removed?.Invoke(this, flags);
        }

        /// <inheritdoc/>
        public void UpdateExternalLink()
        {
            this.RaiseItemChanged(nameof(this.ExternalSourcePath));
        }

        /// <summary>The navigator selected or deselected the item: calls the sinks' ItemSelected.</summary>
        /// <param name="selectedCount">The number of selected items; 0 when the item was deselected.</param>
        public void RaiseItemSelected(int selectedCount)
        {
            foreach (IDSNavigatorItemEvents sink in this.GetSinks<IDSNavigatorItemEvents>(typeof(IDSNavigatorItemEvents)))
            {
                sink.ItemSelected(this, selectedCount);
            }
        }

        /// <summary>The navigator's user clicked the item: calls the sinks' ItemClicked.</summary>
        /// <param name="firstSelection">Not 0 if the click selected the item.</param>
        public void RaiseItemClicked(int firstSelection)
        {
            foreach (IDSNavigatorItemEvents2 sink in this.GetSinks<IDSNavigatorItemEvents2>(typeof(IDSNavigatorItemEvents)))
            {
                sink.ItemClicked(this, firstSelection);
            }
        }

        /// <summary>Calls the sinks' ItemChanged.</summary>
        /// <param name="property">The name of the changed property.</param>
        protected void RaiseItemChanged(string property)
        {
            foreach (IDSNavigatorItemEvents sink in this.GetSinks<IDSNavigatorItemEvents>(typeof(IDSNavigatorItemEvents)))
            {
                sink.ItemChanged(this, property);
            }
        }

        private void Set<T>(ref T field, T value, string property)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.RaiseItemChanged(property);
            }
        }
    }
}
