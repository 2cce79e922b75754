/*
 * Holds an ordered list of navigator items and exposes it read-only through the navigator list
 * interface: count, indexer and enumeration. Internal methods add, find and remove entries. Lookup
 * by title walks the tree depth first, descending into any child list of this same type. Removing
 * or clearing entries asks the shared navigator access object to refresh. Removal also reports to
 * the registered notification sink and moves the removed item's children up into this list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Represents the <see cref="INavigatorInfo"/> list of the <see cref="LayoutNavigator"/>.
    /// </summary>
    class LayoutNavigatorItems : INavigatorInfos
    {
        #region fields

        /// <summary>
        /// Backing store in insertion order; Add keeps null entries out of it.
        /// </summary>
        private readonly List<NavigatorInfoItem> layoutNavigatorItems;

        /// <summary>
        /// Sink set through SetNotificationSink; Remove reports each removed item to it.
        /// </summary>
        private INavigatorInfosCallback callback = null;

        #endregion fields

        #region constructors

        public LayoutNavigatorItems()
        {
            this.layoutNavigatorItems = new List<NavigatorInfoItem>();
        }

        #endregion constructors

        #region properties

        #region INavigatorInfos

        public int Count
        {
            get
            {
                return this.layoutNavigatorItems.Count;
            }
        }

        public bool Expanded { get; set; }

        /// <summary>
        /// Indexes straight into the list, so an index outside 0..Count-1 throws as List does.
        /// </summary>
        public INavigatorInfo this[int index]
        {
            get
            {
                return this.layoutNavigatorItems[index];
            }
        }

        #endregion INavigatorInfos

        #endregion properties

        #region methods

        public IEnumerator<INavigatorInfo> GetEnumerator()
        {
            return this.layoutNavigatorItems.GetEnumerator();
        }

        public void SetNotificationSink(INavigatorInfosCallback sink)
        {
            this.callback = sink;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.layoutNavigatorItems.GetEnumerator();
        }

        internal void Add(NavigatorInfoItem navigatorItem)
        {
            if (navigatorItem != null)
            {
                this.layoutNavigatorItems.Add(navigatorItem);
            }
        }

        /// <summary>
        /// Returns the stored entry that the list's equality check matches with id, or null when
        /// there is none; with the default reference equality this is id itself.
        /// </summary>
        internal NavigatorInfoItem Find(NavigatorInfoItem id)
        {
            NavigatorInfoItem found = null;

            if (this.layoutNavigatorItems.Contains(id))
            {
                int index = this.layoutNavigatorItems.IndexOf(id);
                if (index != -1)
                {
                    found = this.layoutNavigatorItems[index];
                }
            }

            return found;
        }

        /// <summary>
        /// Depth-first search for the first entry whose Title equals itemName exactly
        /// (case-sensitive string ==). For each entry that does not match, its Children are
        /// searched when they are a list of this type, and the first hit anywhere ends the walk.
        /// </summary>
        internal NavigatorInfoItem Find(string itemName)
        {
            NavigatorInfoItem foundItem = null;
            foreach (var item in this.layoutNavigatorItems)
            {
                if (item.Title == itemName)
                {
                    foundItem = item;
                    break;
                }
                else
                {
                    LayoutNavigatorItems? childItems = item.Children as LayoutNavigatorItems;
                    if (childItems != null)
                    {
                        foundItem = childItems.Find(itemName);
                        if (foundItem != null)
                        {
                            break;
                        }
                    }
                }
            }
            return foundItem;
        }

        internal void Remove(NavigatorInfoItem item)
        {
            this.layoutNavigatorItems.Remove(item);

            this.callback.OnChildRemoved(item);
            // Children of the removed item are appended to this list; Add drops any child that is
            // not a NavigatorInfoItem.
            if (item.Children != null)
            {
                foreach (var child in item.Children)
                {
                    Add(child as NavigatorInfoItem);
                }
            }
            LayoutNavigatorAccess.Instance.Update();
        }

        internal void RemoveAll()
        {
            this.layoutNavigatorItems.Clear();
            LayoutNavigatorAccess.Instance.Update();
        }

        #endregion methods
    }
}
