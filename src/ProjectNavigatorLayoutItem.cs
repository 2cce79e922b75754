namespace torneTec.Visualization.Layouter
{
    using System;
    using torneTec.ProjectExperimentInternalLib5;

    /// <summary>
    /// A class that represents a in the Project Navigator.
    /// Each for each Layout document there is a navigator item to represent it.
    /// </summary>
    internal class ProjectNavigatorLayoutItem : ProjectNavigatorItem
    {
        /// <summary>
        /// Once set, the Layout getter stops looking the document up in the tracker, so a disposed
        /// item never binds to a document again.
        /// </summary>
        private bool disposed;
        private LayoutDocument layDoc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectNavigatorLayoutItem"/> class.
        /// </summary>
        /// <param name="lay">The layout document.</param>
        /// <param name="item">The navigator item.</param>
        public ProjectNavigatorLayoutItem(LayoutDocument lay, IDSNavigatorItem6 item)
            : base(item)
        {
            // activate peering
            string layoutKey = lay.Title;
            // The item and the document are bound under the same key, the title, so either can be
            // found from it. The Layout getter later looks the document up by the item name
            // without its extension.
            VirtualObjectTracker.Instance.Bind(layoutKey, this);
            VirtualObjectTracker.Instance.Bind(layoutKey, lay);

            // set the linked layout name of the layout doc
            lay.LinkedLayoutFilename = item.ExternalSourcePath;

            // register for layout doc events
            lay.Opened += new DocumentEventHandler(this.LayoutDocument_Opened);
            // ReleaseLayout removes these three handlers, so any handler added here must also be
            // removed there.
            lay.Closed += new DocumentEventHandler(this.LayoutDocument_Closed);
            lay.TitleChanged += new StringEventHandler(this.LayoutDocument_TitleChanged);

            // update properties
            this.LayoutDocument_TitleChanged(layoutKey);

            // update icon
            if (lay.Locked)
            {
                // The icon is only switched to the locked one here and never switched back.
                item.Icon = LayouterExperimentAccess.Instance.LockedLayoutIconId;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectNavigatorLayoutItem"/> class.
        /// When initialized this way, the initialize method must be called finally to
        /// create the corresponding LayoutDocument object.
        /// </summary>
        /// <param name="key">The key under which the document can later be found.</param>
        /// <param name="item">The navigator item.</param>
        public ProjectNavigatorLayoutItem(string key, IDSNavigatorItem4 item)
            : base(item)
        {
            // activate peering
            VirtualObjectTracker.Instance.Bind(key, this);

            // updates the item's color
            this.UpdateColors();
        }

        #region Properties

        /// <summary>
        /// Determines whether the object is a shared one.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is shared; otherwise, <c>false</c>.
        /// </value>
        public bool IsShared
        {
            get
            {
                // True only if all bits of FLAG_DISK_LAY_SHARED are set. A null Item gives false.
                return this.Item != null && (this.Item.Flags & (int)ItemFlags.FLAG_DISK_LAY_SHARED) == (int)ItemFlags.FLAG_DISK_LAY_SHARED;
            }
        }

        /// <summary>
        /// Gets or sets the project navigator item.
        /// </summary>
        /// <value>
        /// The item.
        /// </value>
        public override IDSNavigatorItem6 Item
        {
            get
            {
                return base.Item;
            }
            
            protected set
            {
                if (this.Item != value)
                {
                    base.Item = value;
                }
            }
        }

        /// <summary>
        /// Gets the layout used by this item.
        /// </summary>
        /// <value>The layout.</value>
        internal override LayoutDocument Layout
        {
            get 
            {
                // Lazy lookup, retried on every access while the result stays null. The key is the
                // item name without its extension, e.g. "A.ext" gives "A".
                if (this.layDoc == null && !this.disposed)
                {
                    string key = System.IO.Path.GetFileNameWithoutExtension(this.Item.Name);
                    this.layDoc = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(key);
                }

                return this.layDoc;
            }
        }
        #endregion
        
        /// <summary>
        /// Initializes the item after the Layout document was created.
        /// </summary>
        internal void Initialize()
        {
            // If no document is bound under the key yet, nothing is subscribed and this call has
            // no effect.
            if (this.Layout != null)
            {
                string layoutKey = this.Layout.Title;
                this.Layout.LinkedLayoutFilename = this.Item.ExternalSourcePath;

                // register for layout doc events
                this.Layout.Opened += new DocumentEventHandler(this.LayoutDocument_Opened);
                this.Layout.Closed += new DocumentEventHandler(this.LayoutDocument_Closed);
                this.Layout.TitleChanged += new StringEventHandler(this.LayoutDocument_TitleChanged);

                // update properties
                this.LayoutDocument_TitleChanged(layoutKey);

                // if already open, update my state
                if (this.Layout.IsOpen)
                {
                    // The Opened event may have fired before the handlers were attached, so the
                    // handler is called directly. This sets layDoc, the unused list and the
                    // colors.
                    this.LayoutDocument_Opened(this.Layout);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Set before the Layout call below, so only an already cached document is released
                // and no new lookup is made.
                this.disposed = true;
                this.ReleaseLayout(this.Layout);
            }

            // Runs on every call, including repeated Dispose calls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the display colors of the project navigator item.
        /// </summary>
        private void UpdateColors()
        {
            LayoutDocument lay = this.Layout;

            if (lay != null)
            {
                if (!lay.IsOpen)
                {
                    // A closed or missing document gets the text color flag; an open one has it
                    // cleared.
                    this.Item.Flags = this.Item.Flags | (int)ItemFlags.FLAG_COLOR_TEXT;
                }
                else
                {
                    this.Item.Flags = this.Item.Flags & ~((int)ItemFlags.FLAG_COLOR_TEXT);
                }
            }
            else
            {
                this.Item.Flags = this.Item.Flags | (int)ItemFlags.FLAG_COLOR_TEXT;
            }
        }

        /// <summary>
        /// Gets called when the layout document gets closed.
        /// </summary>
        /// <param name="lay">The layout document.</param>
        private void LayoutDocument_Closed(ILayoutDocument lay)
        {
            // add this item to the unused items list
            ProjectNavigatorAccess.Instance.UnusedNavigatorItems.Add(this.Item);

            // remove the navigator item
            ProjectNavigatorAccess.Instance.RemoveItem(this.Item.UniqueID);

            // update item colors
            this.UpdateColors();

            // release the layout
            this.ReleaseLayout(lay as LayoutDocument);
        }

        /// <summary>
        /// Gets called when the layout document gets opened.
        /// </summary>
        /// <param name="lay">The layout document.</param>
        private void LayoutDocument_Opened(ILayoutDocument lay)
        {
            // The result is null if lay is not a LayoutDocument. The getter then looks the
            // document up again on its next use.
            this.layDoc = lay as LayoutDocument;

            // remove this item from the unused items list
            ProjectNavigatorAccess.Instance.UnusedNavigatorItems.Remove(this.Item);

            // update item colors
            this.UpdateColors();
        }

        /// <summary>
        /// Gets called when the title of the layout document changes.
        /// </summary>
        /// <param name="value">The new title.</param>
        private void LayoutDocument_TitleChanged(string value)
        {
            LayoutDocument lay = this.Layout;

            if (lay != null)
            {
                // Name is also the source of the key the Layout getter looks up, so changing it
                // changes which document is found. DisplayName keeps the extension.
                this.Item.Name = XDeskLayouterHelpers.GetFileName(lay.FileName);
                this.Item.DisplayName = System.IO.Path.GetFileName(lay.FileName);
                this.Item.StoragePath = lay.FileLocation;
            }
        }

        /// <summary>
        /// Removes all event handlers from the layout document.
        /// </summary>
        /// <param name="lay">The layout document.</param>
        private void ReleaseLayout(LayoutDocument lay)
        {
            // remove all event handlers from doc
            if (lay != null)
            {
                // Removal works with new delegate instances because delegates compare equal by
                // target and method.
                lay.Opened -= new DocumentEventHandler(this.LayoutDocument_Opened);
                lay.Closed -= new DocumentEventHandler(this.LayoutDocument_Closed);
                lay.TitleChanged -= new StringEventHandler(this.LayoutDocument_TitleChanged);
            }

            // Cleared even when lay is null, so the next Layout access looks the document up again
            // unless disposed.
            this.layDoc = null;
        }
    }
}
