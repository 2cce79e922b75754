// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the nodes of a navigator tree
// (Windows Forms tree nodes) and their child lists.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// A node of a navigator tree with its list of child nodes.
    /// </summary>
    public abstract class BaseTreeViewItem : TreeNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTreeViewItem"/> class.
        /// </summary>
        protected BaseTreeViewItem()
        {
            this.Items = new TreeViewItemCollection(this, this.Nodes);
        }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public TreeViewItemCollection Items { get; }

        /// <summary>
        /// Gets the parent node, or null for a top-level node.
        /// </summary>
        public new BaseTreeViewItem Parent
        {
            get { return base.Parent as BaseTreeViewItem; }
        }

        /// <summary>
        /// Removes the node (with its children) from the tree.
        /// </summary>
        public new void Remove()
        {
            if (this.TreeView is NavigatorTreeViewBase tree)
            {
                tree.RemoveItem(this);
            }
            else
            {
                base.Remove();
            }
        }
    }

    /// <summary>
    /// The node of one <see cref="INavigatorInfo"/>: shows its elements and follows its notifications.
    /// </summary>
    public class TreeViewItem : BaseTreeViewItem, INavigatorInfoCallback, INavigatorInfosCallback
    {
        private INavigatorInfos children;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewItem"/> class.
        /// </summary>
        internal TreeViewItem(INavigatorInfo info)
        {
            this.Info = info;
            info.SetNotificationSink(this);
        }

        /// <summary>
        /// Gets the entry the node shows.
        /// </summary>
        public INavigatorInfo Info { get; }

        private NavigatorTreeViewBase Tree
        {
            get { return this.TreeView as NavigatorTreeViewBase; }
        }

        void INavigatorInfoCallback.OnContentChanged()
        {
            NavigatorTreeViewBase tree = this.Tree;
            if (tree != null && !tree.IsDisposed)
            {
                tree.RefreshItem(this, false);
                if (this.children != null)
                {
                    foreach (INavigatorInfo child in this.children.ToList())
                    {
                        child?.OnParentContentChanged();
                    }
                }

                tree.OnItemContentChanged(this);
            }
        }

        void INavigatorInfoCallback.OnChildContentChanged()
        {
            NavigatorTreeViewBase tree = this.Tree;
            if (tree != null && !tree.IsDisposed)
            {
                foreach (BaseTreeViewItem child in this.Items)
                {
                    tree.RefreshItem(child, true);
                }
            }
        }

        void INavigatorInfoCallback.OnSelectionStateChanged()
        {
            this.Tree?.OnInfoSelectionStateChanged(this);
        }

        void INavigatorInfoCallback.Select()
        {
            this.Tree?.SelectItem(this, false);
        }

        void INavigatorInfosCallback.OnChildRemoved(INavigatorInfo child)
        {
            NavigatorTreeViewBase tree = this.Tree;
            if (tree != null)
            {
                tree.Find(this.Items, child)?.Remove();
            }
        }

        /// <summary>
        /// Takes over text, image, tool tip and colours from the entry's elements.
        /// </summary>
        internal void UpdateContent(NavigatorTreeViewBase tree)
        {
            string text = string.Empty;
            string toolTip = null;
            bool enabled = true;
            Bitmap image = null;
            bool alert = false;

            foreach (INavigatorItemElement element in this.Info.Elements ?? [])
            {
                if (element == null)
                {
                    continue;
                }

                element.UpdateContent();
                if (element is NavigatorItemTextElement textElement)
                {
                    text = text.Length == 0 ? textElement.Text : text + " " + textElement.Text;
                    enabled &= textElement.Enabled;
                    textElement.NecessaryWidthCalculationRequired = false;
                }
                else if (element is NavigatorItemImageElement imageElement && image == null)
                {
                    image = imageElement.Image;
                    alert = imageElement.EnableAlertOverlay;
                }

                if (string.IsNullOrEmpty(toolTip) && !string.IsNullOrEmpty(element.ToolTipText))
                {
                    toolTip = element.ToolTipText;
                }
            }

            if (this.Text != text)
            {
                this.Text = text;
            }

            this.ToolTipText = toolTip ?? string.Empty;
            string imageKey = tree.GetImageKey(image, alert);
            this.ImageKey = imageKey;
            this.SelectedImageKey = imageKey;

            bool selected = tree.IsInSelection(this) && tree.SelectedNode != this;
            this.BackColor = selected ? SystemColors.Highlight : (this.Info.IsMatching ? Color.LightYellow : Color.Empty);
            this.ForeColor = selected ? SystemColors.HighlightText : (enabled ? Color.Empty : SystemColors.GrayText);
        }

        /// <summary>
        /// Registers the node for the entry's current child list and returns it.
        /// </summary>
        internal INavigatorInfos BindChildren()
        {
            INavigatorInfos current = this.Info.Children;
            if (current != null && !ReferenceEquals(current, this.children))
            {
                current.SetNotificationSink(this);
            }

            this.children = current;
            return current;
        }
    }

    /// <summary>
    /// The child nodes of a navigator tree or of one of its nodes.
    /// </summary>
    public class TreeViewItemCollection : IEnumerable<BaseTreeViewItem>
    {
        private readonly BaseTreeViewItem owner;
        private readonly TreeNodeCollection nodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewItemCollection"/> class.
        /// </summary>
        internal TreeViewItemCollection(BaseTreeViewItem owner, TreeNodeCollection nodes)
        {
            this.owner = owner;
            this.nodes = nodes;
        }

        /// <summary>
        /// Adds a node at the end, taking it away from where it was.
        /// </summary>
        public void Add(BaseTreeViewItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.TreeView != null || ((TreeNode)item).Parent != null)
            {
                item.Remove();
            }

            this.nodes.Add(item);
            if (item is TreeViewItem node)
            {
                INavigatorInfo parentInfo = (this.owner as TreeViewItem)?.Info;
                if (this.owner == null)
                {
                    parentInfo = (item.TreeView as NavigatorTreeViewBase)?.Root as INavigatorInfo;
                }

                node.Info.Parent = parentInfo;
            }

            (item.TreeView as NavigatorTreeViewBase)?.OnItemAdded(item);
        }

        /// <summary>
        /// Removes a node from this list.
        /// </summary>
        public void Remove(BaseTreeViewItem item)
        {
            if (this.Contains(item))
            {
                item.Remove();
            }
        }

        /// <summary>
        /// Gets whether the node is in this list.
        /// </summary>
        public bool Contains(BaseTreeViewItem item)
        {
            return item != null && this.nodes.Contains(item);
        }

        /// <inheritdoc/>
        public IEnumerator<BaseTreeViewItem> GetEnumerator()
        {
            return this.nodes.Cast<BaseTreeViewItem>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
