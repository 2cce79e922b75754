namespace torneTec.Visualization.Layouter
{
    using System;
    using System.Runtime.InteropServices.ComTypes;
    using torneTec.ProjectExperimentInternalLib5;

    /// <summary>
    /// A class that represents a in the Project Navigator.
    /// Each for each Layout document there is a navigator item to represent it.
    /// </summary>
    internal class ProjectNavigatorItem : IDSNavigatorItemEvents2, IDSNavigatorItemEvents, IDisposable
    {
        private IConnectionPoint connectionPoint;
        private int cookie;
        private IDSNavigatorItem6 navItem;

        public ProjectNavigatorItem(IDSNavigatorItem item)
        {
            // An item that is not an IDSNavigatorItem6 leaves navItem null, and Advise then
            // subscribes to nothing.
            this.navItem = item as IDSNavigatorItem6;

            this.Advise();
        }

        #region Properties
        /// <summary>
        /// Gets or sets the project navigator item.
        /// </summary>
        /// <value>
        /// The item.
        /// </value>
        public virtual IDSNavigatorItem6 Item
        {
            get
            {
                return this.navItem;
            }

            protected set
            {
                // The old item is unadvised first so that events from the previous item stop
                // arriving once the wrapper points at the new one.
                if (this.navItem != null)
                {
                    this.Unadvise();
                }

                this.navItem = value;
                this.Advise();
            }
        }

        /// <summary>
        /// While set, Parent changes are not mirrored into the layout navigator.
        /// </summary>
        internal bool IgnoreParentChanged { get; set; }

        /// <summary>
        /// Gets the layout used by this item.
        /// </summary>
        /// <value>The layout.</value>
        internal virtual LayoutDocument Layout
        {
            get
            {
                // The base class has no layout, so the selection and Modified handling below only
                // take effect in subclasses that override this.
                return null;
            }
        }

        /// <summary>
        /// This property determines, whether the layout document should be activated or not
        /// during a select operation of this navigator item. 
        /// This property is true per default. Use it to disable the activation
        /// of the document after a select operation. The flag is automatically
        /// reset to it's default value the when item is more or less select at once
        /// </summary>
        protected bool AllowActivate
        {
            // Rewritten on every selection event: true only when at most one item is selected.
            get;
            private set;
        }
        #endregion

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Event handler which will be called when an item of the Navigator has changed.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="property">The name of the changed property.</param>
        public void ItemChanged(IDSNavigatorItem item, string property)
        {
            // Root and file items are bound by file name without extension and get that name as
            // title; user groups are bound by UniqueID and get DisplayName as title. The early
            // return skips all other handling for this property.
            if (property == "DisplayName")
            {
                IDSNavigatorItem6 navigatorItem = item as IDSNavigatorItem6;
                if (navigatorItem != null)
                {
                    if (Configuration.Instance.LayoutNavigatorSupported)
                    {
                        switch (item.Type)
                        {
                            // Relevant for root, layouts, dataset
                            case (int)ItemType.ITM_ROOT:
                            case (int)ItemType.ITM_FILE:
                                {
                                    string key = System.IO.Path.GetFileNameWithoutExtension(item.Name);
                                    LayoutNavigatorLayoutItem lni = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(key);
                                    if (lni != null)
                                    {
                                        lni.Title = key;
                                        lni.OnContentChanged();
                                    }
                                }

                                break;

                            // Relevant for group items
                            case (int)ItemType.ITM_USER_GROUP:
                                {
                                    string key = navigatorItem.UniqueID.ToString();
                                    LayoutNavigatorGroupItem lni = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(key);
                                    if (lni != null)
                                    {
                                        lni.Title = navigatorItem.DisplayName;
                                        lni.OnContentChanged();
                                    }
                                }

                                break;
                        }
                    }
                }

                return;
            }

            // A real modification reported while the layout is dirty is set back to the virtual
            // modify state.
            if (property == "Modified" && item.Modified == (int)ModifyState.MODIFY_STATE_REAL)
            {
                LayoutDocument doc = this.Layout;
                if (doc != null && doc.Dirty)
                {
                    item.Modified = (int)ModifyState.MODIFY_STATE_VIRTUAL;
                }
            }

            // If item changes its location, we update our internal structure
            if (property == "Parent" && Configuration.Instance.LayoutNavigatorSupported && !this.IgnoreParentChanged)
            {
                if (item != null)
                {
                    // Layout items are looked up by display name without extension; if none is
                    // bound, the item is treated as a group bound by UniqueID. The casts to
                    // IDSNavigatorItem4 throw InvalidCastException for items without that
                    // interface.
                    LayoutNavigatorLayoutItem lniLayout = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(System.IO.Path.GetFileNameWithoutExtension(item.DisplayName));

                    if (lniLayout != null)
                    {
                        // A layout item that loses its parent keeps its current attachment,
                        // whereas a group is attached to a null parent.
                        if (item.Parent != null)
                        {
                            LayoutNavigatorGroupItem newParent = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(((IDSNavigatorItem4)item.Parent).UniqueID.ToString());
                            LayoutNavigatorAccess.Instance.AttachParent(newParent, lniLayout);
                        }
                    }
                    else
                    {
                        IDSNavigatorItem4 groupNavItem = (IDSNavigatorItem4)item;
                        string key = groupNavItem.UniqueID.ToString();
                        LayoutNavigatorGroupItem lniGroup = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(key);

                        if (lniGroup != null)
                        {
                            LayoutNavigatorGroupItem newParent = null;

                            if (item.Parent != null)
                            {
                                key = ((IDSNavigatorItem4)item.Parent).UniqueID.ToString();
                                newParent = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(key);
                            }

                            LayoutNavigatorAccess.Instance.AttachParent(newParent, lniGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler which will be called when an item of the Navigator has been selected.
        /// </summary>
        /// <param name="item">The selected item.</param>
        /// <param name="selectedCount">The number of selected items.</param>
        public void ItemSelected(IDSNavigatorItem item, int selectedCount)
        {
            this.AllowActivate = selectedCount <= 1;

            // A count of 0 means deselection, which removes the layout from GlobalLayoutSelection.
            if (selectedCount > 0)
            {
                this.ItemSelected();
            }
            else
            {
                this.ItemDeselected();
            }
        }

        void IDSNavigatorItemEvents2.ItemClicked(IDSNavigatorItem item, int firstSelection)
        {
            this.ItemClicked();
        }

        void IDSNavigatorItemEvents2.ItemExpanded(IDSNavigatorItem item, TreeExpandOptions expandAction)
        {
        }

        void IDSNavigatorItemEvents2.ItemVisible(IDSNavigatorItem item, int visible)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nulling navItem makes repeated Dispose calls no-ops.
            if (this.navItem != null)
            {
                this.Unadvise();
                this.navItem = null;
            }
        }

        /// <summary>
        /// Gets called when the item gets clicked.
        /// </summary>
        protected virtual void ItemClicked()
        { 
        }

        private void ItemDeselected()
        {
            if (this.Layout != null)
            {
                GlobalLayoutSelection.Instance.Remove(this.Layout);
            }
        }

        private void ItemSelected()
        {
            if (this.Layout != null)
            {
                GlobalLayoutSelection.Instance.Add(this.Layout);
            }
        }

        private void Advise()
        {
            if (this.navItem is IConnectionPointContainer cpc)
            {
                // Looks up the connection point for IDSNavigatorItemEvents; the cookie received
                // from Advise is required by Unadvise.
                Guid iidEvent = typeof(IDSNavigatorItemEvents).GUID;
                cpc.FindConnectionPoint(ref iidEvent, out this.connectionPoint);
            }

            this.connectionPoint?.Advise(this, out this.cookie);
        }

        private void Unadvise()
        {
            if (this.connectionPoint != null)
            {
                this.connectionPoint.Unadvise(this.cookie);
                // Cleared so that a second Unadvise does nothing and Advise can look up a fresh
                // connection point.
                this.connectionPoint = null;
            }
        }
    }
}
