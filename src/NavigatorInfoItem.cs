/*
 * Provides the shared base for layout navigator entries: title and file path, visual elements,
 * parent link, selection flag, search, and notification forwarding. Initialize sets path and title
 * once, then has the subclass create its elements, and every title change pushes new content into
 * those elements. Navigator callbacks update the Selected flag and are passed on to the sink set
 * through SetNotificationSink. Drag-and-drop defaults refuse drops. Disposal removes the item from
 * its parent or the navigator before releasing elements, callback and the one-item list used for
 * dragging.
 */
using System;
using System.IO;
using System.Collections.Generic;

using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Layouter.Navigator;

using System.Windows.Forms;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Base class of all items of the LayoutNavigator
    /// </summary>
    internal abstract class NavigatorInfoItem : INavigatorInfo
                                                , INavigatorInfoRoot
                                                , System.Windows.Forms.IDropTarget
                                                , INavigatorInfoCallback
                                                , ITopLevelNavigatorInfo
                                                , ISearchFullText
                                                , ISearchFullText2
                                                , IDisposable
    {
        #region member

        /// <summary>
        /// Only group items are kept as parent; the Parent setter stores null for any other type.
        /// </summary>
        private LayoutNavigatorGroupItem? parent;
        private string title;
        /// <summary>
        /// One-item list reused by DragDataProvider; set to null on disposal.
        /// </summary>
        private LayoutNavigatorItems navigatorItems = new LayoutNavigatorItems();
        private DragDataProviderLayoutNavigator? dragDataProvider = null;

        #endregion member

        #region properties

        public abstract INavigatorCommand[] Commands
        {
            get;
        }

        protected List<INavigatorItemElement> ItemElements
        {
            get;
        } = [];

        /// <summary>
        /// The drag data provider. The Provider is used for drag and drop.
        /// </summary>
        public IDragDataProvider DragDataProvider
        {
            get
            {
                // Each read empties the list and puts this item back in, so the provider, created
                // once over that same list, always carries just this item. After disposal the list
                // is gone and the stored provider, also null by then, is returned.
                if (this.navigatorItems != null)
                {
                    this.navigatorItems.RemoveAll();
                    this.navigatorItems.Add(this);

                    if (this.dragDataProvider == null)
                    {
                        this.dragDataProvider = new DragDataProviderLayoutNavigator(this.navigatorItems);
                    }
                }
                return this.dragDataProvider;
            }
        }

        public INavigatorItemElement[] Elements
        {
            get
            {
                INavigatorItemElement[]? naviElements = null;
                if (this.ItemElements != null)
                {
                    // Returns a copy, so callers iterating it are not affected by later changes to
                    // ItemElements.
                    naviElements = this.ItemElements.ToArray();
                }
                return naviElements;
            }
        }

        public bool ExpandCollapseOnDoubleClick
        {
            get
            {
                return true;
            }
        }

        public virtual INavigatorInfos? Children
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Indicate if this item is just deselecting from a multi selection 
        /// </summary>
        public bool IgnoreDeselect
        {
            get;
            set;
        }

        /// <summary>
        /// Indicating that this item refer to the active layout
        /// </summary>
        public virtual bool IsActive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicating if one of the children has an event.
        /// </summary>
        public bool IsAlert
        {
            get
            {
                // True as soon as any non-null child reports an alert; an item without children
                // never alerts.
                bool hasAlert = false;
                if (this.Children != null)
                {
                    foreach (var child in this.Children)
                    {
                        if (child != null && child.IsAlert)
                        {
                            hasAlert = true;
                            break;
                        }
                    }
                }
                return hasAlert;
            }
        }

        /// <summary>
        /// Indicate if the layout name is in edit or not.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                bool res = false;
                // Stops at the first text element that is editing.
                for (int i = 0; i < this.ItemElements.Count && !res; i++)
                {
                    NavigatorItemTextElement? textElement = this.ItemElements[i] as NavigatorItemTextElement;
                    if (textElement != null)
                    {
                        res = textElement.IsEditing;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Indicate, that this item is matching all search criteria.
        /// </summary>
        public virtual bool IsMatching
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Indicating that this item is selected in navigator
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicating that this item is representing a valid file
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checks the disk on every read, so a deleted or moved file makes the item
                // invalid; a null or empty path gives false.
                return File.Exists(this.FullPath);
            }
        }

        /// <summary>
        /// The parent
        /// </summary>
        public INavigatorInfo? Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value as LayoutNavigatorGroupItem;
            }
        }

        /// <summary>
        /// Show the children in the detail navigator.
        /// </summary>
        /// <value>true -> children will be shown in the detail navigator.
        /// false -> children will be not shown in the detail navigator. The children may show up in the detail navigator after a some other items is selected.</value>
        public virtual bool ShowChildrenInDetailNavigator
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShowInTopLevelNavigator
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Internal access to the navigator callback
        /// </summary>
        internal INavigatorInfoCallback? NavigatorCallback
        {
            get;
            private set;
        }

        internal string FullPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        internal string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                // Every title change pushes the new text into the elements; before
                // AddNavigatorItemElements has run there are none to update.
                this.title = value;
                this.UpdateElements();
            }
        }

        protected bool Initialized
        {
            get;
            set;
        }

        protected bool Selected
        {
            get;
            set;
        }

        #endregion properties

        #region methods

        #region INavigatorInfo
        /// <summary>
        /// Add the item to the current selection of items.
        /// </summary>
        public void AddToSelection()
        {
            // Goes through the virtual Select, so a subclass override such as layout activation
            // also runs here.
            this.Select();
        }

        /// <summary>
        /// Deselect the item
        /// </summary>
        public void Deselect()
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Runs the same teardown as the protected overload and skips finalization.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion INavigatorInfo

        #region INavigatorInfoCallback

        /// <summary>
        /// The content of some childrens changed, but only for informational purposes.
        /// </summary>
        public void OnChildContentChanged()
        {
        }

        #endregion INavigatorInfoCallback

        #region IDropTarget

        public virtual void OnDragDrop(DragEventArgs e)
        {
            // The base item refuses drops by setting no effect; subclasses override these handlers
            // to accept them.
            e.Effect = DragDropEffects.None;
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public virtual void OnDragLeave(EventArgs e)
        {
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        #endregion IDropTarget

        /// <summary>
        /// Reacts on key presses
        /// </summary>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Reacts on doubleclicks
        /// </summary>
        public virtual void OnMouseDoubleClick()
        {
        }

        /// <summary>
        /// The content of a parent has changed.
        /// </summary>
        public void OnParentContentChanged()
        {
            // A parent's change is passed on as a content change of this item.
            if (this.NavigatorCallback != null)
            {
                this.NavigatorCallback.OnContentChanged();
            }
        }

        public bool Search(string searchPhrase)
        {
            return this.Search(searchPhrase, false);
        }

        public bool Search(string searchPattern, bool withRegularExpressions)
        {
            bool result = false;

            // Checks text elements in order and stops at the first match; layout text elements are
            // searched by their SearchText, other text elements by their Text.
            for (int i = 0; i < this.ItemElements.Count && !result; i++)
            {
                NavigatorItemTextElement? textElement = this.ItemElements[i] as NavigatorItemTextElement;
                if (textElement != null)
                {
                    NaviElementLayoutText? layoutTextElement = textElement as NaviElementLayoutText;
                    if (layoutTextElement != null)
                    {
                        result = SearchHelper.Search(layoutTextElement.SearchText, searchPattern, withRegularExpressions, true);
                    }
                    else
                    {
                        result = SearchHelper.Search(textElement.Text, searchPattern, withRegularExpressions, true);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Select the item
        /// </summary>
        public virtual void Select()
        {
            if (this.Selected == false)
            {
                this.Selected = true;
            }
        }

        /// <summary>
        /// Set the navigator callback
        /// </summary>
        public void SetNotificationSink(INavigatorInfoCallback? sink)
        {
            this.NavigatorCallback = sink;
        }

        void INavigatorInfoCallback.OnContentChanged()
        {
            if (this.NavigatorCallback != null)
            {
                this.NavigatorCallback.OnContentChanged();
            }
        }

        void INavigatorInfoCallback.OnSelectionStateChanged()
        {
            // A selection change reported from the navigator clears this item's own flag before
            // the sink is told.
            this.Selected = false;
            if (this.NavigatorCallback != null)
            {
                this.NavigatorCallback.OnSelectionStateChanged();
            }
        }

        void INavigatorInfoCallback.Select()
        {
            // Selecting through the callback sets the flag and forwards to the sink if one is set.
            this.Selected = true;
            this.NavigatorCallback?.Select();
        }

        internal virtual void Initialize(string path, string newTitle)
        {
            // Only the first call does anything, so later calls keep the first path and title. The
            // title is set before the elements exist, so its UpdateElements has nothing to update
            // until AddNavigatorItemElements runs.
            if (this.Initialized == false)
            {
                this.FullPath = Path.Combine(path, newTitle);
                this.Title = Path.GetFileNameWithoutExtension(newTitle);
                this.AddNavigatorItemElements();
                this.Initialized = true;
            }
        }

        internal void OnContentChanged()
        {
            if (this.NavigatorCallback != null)
            {
                this.NavigatorCallback.OnContentChanged();
            }
        }

        internal virtual void RemoveFromNavigator(bool removeFromObjectTracker = false)
        {
            // Top-level items are removed through the navigator access object; items with a parent
            // are removed by that group.
            if (this.Parent == null)
            {
                LayoutNavigatorAccess.Instance.Remove(this);
            }
            else
            {
                this.parent.RemoveItem(this);
            }
        }

        internal void UpdateElements()
        {
            // Asks each element to refresh its content from this item.
            foreach (INavigatorItemElement element in this.Elements)
            {
                element.UpdateContent();
            }
        }

        protected internal virtual void BeginEdit()
        {
        }

        protected abstract void AddNavigatorItemElements();

        protected virtual void Dispose(bool disposing)
        {
            // The item first leaves the navigator or its parent, then drops its elements and
            // callback. Emptying the drag list also triggers a navigator update, and the provider
            // is released last. These steps run whether or not disposing is true.
            this.RemoveFromNavigator();

            if (this.ItemElements != null)
            {
                this.ItemElements.Clear();
            }

            this.NavigatorCallback = null;
            if (this.navigatorItems != null)
            {
                this.navigatorItems.RemoveAll();
                this.navigatorItems = null;
            }
            this.dragDataProvider = null;
        }

        #endregion methods
    }
}
