namespace torneTec.Visualization.Layouter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using torneTec.ProjectExperimentInternalLib5;
    using torneTec.Visualization;

    /// <summary>
    /// Provides methods to access the project navigator of MAPort and ControlDesk.
    /// </summary>
    public class ProjectNavigatorAccess : Connections.IProjectNavigatorAccess
    {
        /// <summary>
        /// Tracked wrappers keyed by the UniqueID of their navigator item; AddItemToList keeps at
        /// most one wrapper per ID.
        /// </summary>
        private readonly Dictionary<int, ProjectNavigatorItem> itemList;

        /// <summary>
        /// Only reachable through Instance. Every group the active experiment reports through
        /// GroupAdded is wrapped and tracked by ExperimentGroupAdded.
        /// </summary>
        private ProjectNavigatorAccess()
        {
            this.itemList = new Dictionary<int, ProjectNavigatorItem>();
            this.UnusedNavigatorItems = new List<IDSNavigatorItem>();

            LayouterExperimentAccess.Instance.GroupAdded += new NavigatorItemHandler(this.ExperimentGroupAdded);
        }

        #region Properties

        /// <summary>
        /// The number of items in the project navigator
        /// </summary>
        public int ItemCount
        {
            get { return this.itemList.Count; }
        }

        /// <summary>
        /// The group item where the next layout documents should inserted on doubleclick.
        /// </summary>
        internal IDSNavigatorItem CommandParent { get; set; }

        internal bool IgnoreNotify { get; set; }

        internal List<IDSNavigatorItem> UnusedNavigatorItems { get; }

        /// <summary>
        /// Returns a copy of the values, so callers can walk it while entries are added to or
        /// removed from itemList without invalidating the enumeration.
        /// </summary>
        private List<ProjectNavigatorItem> Items
        {
            get
            {
                ProjectNavigatorItem[] tempArray = new ProjectNavigatorItem[this.itemList.Values.Count];
                this.itemList.Values.CopyTo(tempArray, 0);
                return new List<ProjectNavigatorItem>(tempArray);
            }
        }

        /// <summary>
        /// The group item where the next layout documents should inserted.
        /// </summary>
        private IDSNavigatorItem ParentItem
        {
            // Uses CommandParent only when it belongs to this component and is a vehicle or user
            // group. Otherwise it falls back to the component's root item in the active
            // experiment, and returns null when no experiment is active.
            get
            {
                IDSNavigatorItem value = null;
                IDSNavigatorItem parentItem = this.CommandParent;

                // check, if parent item exists and is my group
                if (parentItem != null
                    && (parentItem.ComponentName == XDeskLayouterHelpers.ComponentName)
                    && ((parentItem.Type == (int)ItemType.ITM_VEHICLE_GRP) || (parentItem.Type == (int)ItemType.ITM_USER_GROUP)))
                {
                    value = parentItem;
                }

                // in all other cases we take my root group
                if (value == null)
                {
                    // get the root item of this plug-in
                    IDSExperiment experiment = LayouterExperimentAccess.Instance.ActiveExperiment;
                    if (experiment != null)
                    {
                        value = experiment.GetRootItem(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension);
                    }
                }

                return value;
            }
        }

        #endregion

        /// <summary>
        /// The instance of the ProjectNavigatorAccess.
        /// </summary>
        public static readonly ProjectNavigatorAccess Instance = new ProjectNavigatorAccess();

        #region Methods

        /// <summary>
        /// Tests if there is any item with a given name in the project navigator.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <returns>True if an item with the given name exists, false otherwise.</returns>
        public bool ItemWithNameExists(string name)
        {
            foreach (ProjectNavigatorItem item in this.Items)
            {
                // Appends ".lay" to the name and compares case-sensitively against DisplayName.
                // Contains instead uses the configured DocumentExtension, ignores case and matches
                // Name.
                if (item.Item != null && item.Item.DisplayName.Equals(name + ".lay"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes all items with the key.
        /// </summary>
        public void RemoveAll()
        {
            // Each wrapper is disposed before the dictionary is cleared so that its event
            // connection is released; Dispose does not modify itemList, so iterating Values here
            // is valid.
            if (this.itemList != null)
            {
                foreach (ProjectNavigatorItem item in this.itemList.Values)
                {
                    item.Dispose();
                }

                this.itemList.Clear();
            }

            this.UnusedNavigatorItems?.Clear();
        }

        /// <summary>
        /// Removes the item with the key.
        /// </summary>
        /// <param name="id">Unique ID of the item.</param>
        public void RemoveItem(int id)
        {
            // Only drops the entry; the removed wrapper is not disposed here.
            if (Configuration.Instance.NavigatorSupported)
            {
                this.itemList.Remove(id);
            }
        }

        /// <summary>
        /// Adds a new and initialized NavigatorItem for a file to the Project Navigator.
        /// </summary>
        /// <param name="path">The path of the added item.</param>
        /// <param name="flags">The flags of the item.</param>
        /// <param name="type">The type of the item.</param>
        /// <param name="iconType">The icon of the item.</param>
        /// <param name="overlayIcon">The overlay icon.</param>
        /// <param name="parent">The parent object.</param>
        internal void AddFile(string path, ItemFlags flags, ItemType type, int iconType, int overlayIcon = (-1), IDSNavigatorItem parent = null)
        {
            // Nothing is added when the navigator is unsupported or NewItem does not yield an
            // IDSNavigatorItem7. A parent of null means the component's root item in the active
            // experiment.
            if (Configuration.Instance.NavigatorSupported)
            {
                // get active experiment
                IDSExperiment experiment = LayouterExperimentAccess.Instance.ActiveExperiment;

                // create the item
                IDSNavigatorItem7 item = ServiceProvider.Instance.GetService<IDSProjectManager>().NewItem() as IDSNavigatorItem7;
                if (item != null)
                {
                    // initialize the item
                    item.ComponentName = XDeskLayouterHelpers.ComponentName;
                    item.Name = path;
                    item.DisplayName = Path.GetFileName(path);
                    item.InfoText = path;
                    item.Type = (int)type;
                    item.Flags = (int)flags;
                    item.Icon = iconType;

                    // The default of -1 (any negative value) leaves the item's overlay image
                    // untouched.
                    if (overlayIcon > -1)
                    {
                        item.OverlayImage = overlayIcon;
                    }

                    // set the parent if no parent is provided
                    if (parent == null)
                    {
                        parent = experiment.GetRootItem(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension);
                    }

                    // add document
                    experiment.AddItem(item, parent);
                }
            }
        }

        /// <summary>
        /// Adds a layout document the the Project Navigator. If it is already part of the navigator, it's data will be updated. Else
        /// a new ProjectNavigatorLayoutItem will be created.
        /// </summary>
        /// <param name="lay">The layout document.</param>
        internal void AddFile(LayoutDocument lay)
        {
            // Where the document ends up depends on DocumentAction.OpenDocument: Experiment
            // searches and inserts in the experiment, Default in the physical project, and any
            // other value adds nothing. The freshly created item first serves as a search template
            // and is only inserted when no matching file item exists.
            if (Configuration.Instance.NavigatorSupported)
            {
                // create the item
                IDSNavigatorItem6 item = this.CreateItem();
                if (item != null)
                {
                    // get active experiment
                    IDSExperiment experiment = LayouterExperimentAccess.Instance.ActiveExperiment;

                    // initialize the item
                    item.ComponentName = XDeskLayouterHelpers.ComponentName;
                    item.Name = lay.FileName;
                    item.DisplayName = Path.GetFileName(lay.FileName);
                    item.InfoText = lay.FileName;
                    item.Type = (int)ItemType.ITM_FILE;
                    item.Icon = (int)ItemIcon.ITMICON_XDESKLAYOUTER_FILE;
                    item.Flags = (int)ItemFlags.FLAG_SORT_BYNAME | (int)ItemFlags.FLAG_STORAGE_PATH;

                    if (lay.IsLinked)
                    {
                        item.ExternalSourcePath = lay.LinkedLayoutFilename;
                    }

                    ItemLocation itemLocation = Configuration.Instance.DocumentAction.OpenDocument;
                    if (itemLocation == ItemLocation.Experiment)
                    {
                        // look up the document in the experiment
                        IDSNavigatorItem6 physLayout = experiment.GetItem(item, (int)FilterFlags.FLTR_GETFILE, 0) as IDSNavigatorItem6;
                        if (physLayout != null)
                        {
                            // try to find the corresponding LayoutDocument
                            ProjectNavigatorLayoutItem pni = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Path.GetFileNameWithoutExtension(physLayout.Name));

                            // LayoutDocument found
                            if (pni != null)
                            {
                                // bind the Layout to the new Layout object of the navigator item
                                pni.Initialize();

                                // An already bound wrapper is reinitialized and is only tracked
                                // when the found item's ID is not yet in itemList.
                                if (!this.itemList.ContainsKey(physLayout.UniqueID))
                                {
                                    // add the new arranged layout to our list
                                    this.AddItemToList(pni);
                                }
                            }

                            // LayoutDocument not found
                            else
                            {
                                // navigator item already exists?
                                if (!this.itemList.ContainsKey(physLayout.UniqueID))
                                {
                                    // Wraps the existing navigator item, not the template, so
                                    // events come from the item the navigator actually shows.
                                    pni = new ProjectNavigatorLayoutItem(lay, physLayout);

                                    // add the new arranged layout to our list
                                    this.AddItemToList(pni);
                                }
                            }
                        }
                        else
                        {
                            // create a new ProjectNavigatorItem
                            ProjectNavigatorLayoutItem pni = new ProjectNavigatorLayoutItem(lay, item);

                            // add the new arranged layout to our list
                            this.AddItemToList(pni);

                            // insert the Documents in the experiment
                            experiment.AddItem(pni.Item, this.ParentItem);
                        }
                    }
                    else if (itemLocation == ItemLocation.Default)
                    {
                        // look up the document in the physical project
                        IDSNavigatorItem6 physLayout = experiment.Project.GetItem(item, (int)FilterFlags.FLTR_GETFILE, 0) as IDSNavigatorItem6;
                        if (physLayout != null)
                        {
                            // An ID that is already tracked only rebinds an existing wrapper; no
                            // second wrapper is created.
                            if (!this.itemList.ContainsKey(physLayout.UniqueID))
                            {
                                // create a new ProjectNavigatorItem
                                ProjectNavigatorLayoutItem pni = new ProjectNavigatorLayoutItem(lay, physLayout);

                                // add the new arranged layout to our list
                                this.AddItemToList(pni);
                            }
                            else
                            {
                                // try to find the corresponding LayoutDocument
                                ProjectNavigatorLayoutItem pni = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Path.GetFileNameWithoutExtension(physLayout.Name));
                                if (pni != null)
                                {
                                    // bind the Layout to the new Layout object of the navigator item
                                    pni.Initialize();
                                }
                            }
                        }
                        else
                        {
                            // create a new ProjectNavigatorItem
                            ProjectNavigatorLayoutItem pni = new ProjectNavigatorLayoutItem(lay, item);

                            // add the new arranged layout to our list
                            this.AddItemToList(pni);

                            // insert the Documents in the physical project
                            experiment.Project.AddItem(pni.Item, experiment.GetRootItem(pni.Item.ComponentName, Configuration.Instance.DocumentExtension));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new item to the list of project navigator items.
        /// </summary>
        /// <param name="pni">The item to add.</param>
        internal void AddItemToList(ProjectNavigatorItem pni)
        {
            if (Configuration.Instance.NavigatorSupported)
            {
                // Keyed by the UniqueID of the wrapped item. An existing entry with the same ID is
                // replaced, so the last wrapper wins, and the replaced wrapper is not disposed
                // here.
                int id = pni.Item.UniqueID;

                if (!this.itemList.ContainsKey(id))
                {
                    this.itemList.Add(id, pni);
                }
                else
                {
                    this.itemList.Remove(id);
                    this.itemList.Add(id, pni);
                }
            }
        }

        /// <summary>
        /// Determines whether the project navigator contains an item with the given name.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <returns>True if an item was found, false otherwise.</returns>
        internal bool Contains(string name)
        {
            bool value = false;

            if (Configuration.Instance.NavigatorSupported && this.itemList != null)
            {
                // The extension is replaced by the configured DocumentExtension before matching,
                // e.g. "Main.txt" becomes "Main" followed by that extension.
                name = Path.GetFileNameWithoutExtension(name);
                name += Configuration.Instance.DocumentExtension;
                value = this.GetItems(name).Count > 0;

                if (!value)
                {
                    // Items that are not tracked as wrappers are also checked, using the same
                    // case-insensitive comparison.
                    foreach (IDSNavigatorItem item in this.UnusedNavigatorItems)
                    {
                        if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            value = true;
                            break;
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Creates a new navigator item.
        /// </summary>
        /// <returns>The new navigator item.</returns>
        internal IDSNavigatorItem6 CreateItem()
        {
            // Null when the navigator is unsupported or NewItem does not return an
            // IDSNavigatorItem6.
            IDSNavigatorItem6 navItem = null;

            if (Configuration.Instance.NavigatorSupported)
            {
                navItem = ServiceProvider.Instance.GetService<IDSProjectManager>().NewItem() as IDSNavigatorItem6;
            }

            return navItem;
        }

        /// <summary>
        /// Retrieves the item matching the specified filter.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="flags">Item flags.</param>
        /// <param name="type">Item type.</param>
        /// <returns>The item.</returns>
        internal IDSNavigatorItem GetItem(string itemName, ItemFlags flags, ItemType type)
        {
            // The new item is only a filter template; the result is whatever the active
            // experiment's GetItem returns. When the navigator is unsupported, the null from
            // CreateItem is returned unchanged.
            IDSNavigatorItem navItem = this.CreateItem();

            if (Configuration.Instance.NavigatorSupported)
            {
                navItem.Flags = (int)flags;
                navItem.Type = (int)type;
                navItem.Name = itemName;
                navItem = LayouterExperimentAccess.Instance.ActiveExperiment.GetItem(navItem, (int)FilterFlags.FLTR_GETFILE | (int)FilterFlags.FLTR_SORT_BYNAME, 0);
            }

            return navItem;
        }

        /// <summary>
        /// Retrieves the project navigator item with the given ID.
        /// </summary>
        /// <param name="itemId">The item ID.</param>
        /// <returns>The found item, null otherwise.</returns>
        internal ProjectNavigatorItem GetItem(int itemId)
        {
            ProjectNavigatorItem value = null;

            if (Configuration.Instance.NavigatorSupported)
            {
                // TryGetValue leaves value null for an unknown ID.
                this.itemList.TryGetValue(itemId, out value);
            }

            return value;
        }

        /// <summary>
        /// Retrieves the item matching the specified filter.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>A collection of all matching items.</returns>
        private List<ProjectNavigatorItem> GetItems(string name)
        {
            List<ProjectNavigatorItem> items = new List<ProjectNavigatorItem>();

            if (Configuration.Instance.NavigatorSupported)
            {
                foreach (ProjectNavigatorItem item in this.Items)
                {
                    // Exact name match ignoring case; several wrappers can match because only the
                    // ID is unique.
                    if (string.Equals(item.Item.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Fires whenever a new group will be added to the project navigator
        /// </summary>
        /// <param name="item">A new navigator item</param>
        /// <param name="parentKey">The parent key.</param>
        private void ExperimentGroupAdded(IDSNavigatorItem6 item, string parentKey)
        {
            if (Configuration.Instance.NavigatorSupported)
            {
                ProjectNavigatorItem pani = new ProjectNavigatorItem(item);
                // The binding key is the UniqueID as a string, which is the key
                // ProjectNavigatorItem.ItemChanged uses to look up group items.
                VirtualObjectTracker.Instance.Bind(item.UniqueID.ToString(), pani);
                this.AddItemToList(pani);
            }
        }
        #endregion
    }
}
