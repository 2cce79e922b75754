// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the navigator tree, a Windows
// Forms tree view whose nodes show INavigatorInfo entries, with selection, context menu commands, shortcut keys,
// label editing, drag and drop, and updates when the entries report changes.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// The tree of a navigator (top-level navigator or detail navigator).
    /// </summary>
    public class NavigatorTreeViewBase : TreeView, INavigatorInfosCallback
    {
        private const string NoImageKey = "";

        private readonly bool detailNavigator;
        private readonly List<TreeViewItem> selection = [];
        private readonly Dictionary<Bitmap, string> imageKeys = [];
        private readonly Dictionary<string, Bitmap> alertImages = [];
        private ContextMenuStrip contextMenu;
        private bool mirroringSelection;
        private bool suppressInfoNotification;
        private TreeNode doubleClickNode;
        private IDropTarget dropTarget;
        private DragDropEffects dropEffect;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatorTreeViewBase"/> class.
        /// </summary>
        /// <param name="detailNavigator">True for a detail navigator: it shows the whole child tree of its root and
        /// follows the root's lists exactly; false for a top-level navigator, whose node structure is set by
        /// <see cref="AddItem"/> and moves of <see cref="BaseTreeViewItem"/>s.</param>
        internal NavigatorTreeViewBase(bool detailNavigator)
        {
            this.detailNavigator = detailNavigator;
            this.Items = new TreeViewItemCollection(null, this.Nodes);
            this.HideSelection = false;
            this.AllowDrop = true;
            this.LabelEdit = false;
            this.ShowNodeToolTips = true;
            this.Dock = DockStyle.Fill;
            this.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            this.ImageList.Images.Add(NoImageKey, new Bitmap(16, 16));
        }

        /// <summary>
        /// Raised when the selected nodes changed.
        /// </summary>
        internal event EventHandler SelectionChanged;

        /// <summary>
        /// Raised when an entry reported that its content changed.
        /// </summary>
        internal event EventHandler<TreeViewEventArgs> ItemContentChanged;

        /// <summary>
        /// Gets the top-level nodes.
        /// </summary>
        public TreeViewItemCollection Items { get; }

        /// <summary>
        /// Gets the root whose children the tree shows.
        /// </summary>
        public INavigatorInfoRoot Root { get; private set; }

        /// <summary>
        /// Gets the selected nodes.
        /// </summary>
        public TreeViewItem[] Selection
        {
            get { return this.selection.ToArray(); }
        }

        /// <summary>
        /// Adds a node for an entry under a node (or at the top level when <paramref name="parent"/> is null) and
        /// returns it; an entry that already has a node keeps it.
        /// </summary>
        public TreeViewItem AddItem(INavigatorInfo info, BaseTreeViewItem parent)
        {
            if (info == null)
            {
                return null;
            }

            if (this.Find(info) is TreeViewItem existing)
            {
                return existing;
            }

            TreeViewItem item = new TreeViewItem(info);
            (parent?.Items ?? this.Items).Add(item);
            return item;
        }

        /// <summary>
        /// Finds the node of an entry anywhere in the tree.
        /// </summary>
        public BaseTreeViewItem Find(INavigatorInfo info)
        {
            return this.Find(this.Items, info);
        }

        /// <summary>
        /// Finds the node of an entry in a list of nodes and below.
        /// </summary>
        public BaseTreeViewItem Find(TreeViewItemCollection items, INavigatorInfo info)
        {
            if (items == null || info == null)
            {
                return null;
            }

            foreach (BaseTreeViewItem item in items)
            {
                if (item is TreeViewItem node && ReferenceEquals(node.Info, info))
                {
                    return item;
                }

                BaseTreeViewItem found = this.Find(item.Items, info);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes all nodes.
        /// </summary>
        public void ClearTree()
        {
            this.mirroringSelection = true;
            try
            {
                this.Nodes.Clear();
            }
            finally
            {
                this.mirroringSelection = false;
            }

            bool hadSelection = this.selection.Count > 0;
            this.selection.Clear();
            if (hadSelection)
            {
                this.SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Brings all nodes up to date with their entries (texts, images, children).
        /// </summary>
        public void OnCollectionChanged()
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.BeginUpdate();
            try
            {
                if (this.detailNavigator)
                {
                    this.SynchronizeChildren(null, this.Items, this.Root?.Children, true);
                }

                foreach (BaseTreeViewItem item in this.Items)
                {
                    this.RefreshItem(item, true);
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }

        void INavigatorInfosCallback.OnChildRemoved(INavigatorInfo child)
        {
            this.Find(child)?.Remove();
        }

        /// <summary>
        /// Shows the children of a root (replacing all nodes).
        /// </summary>
        internal void SetRoot(INavigatorInfoRoot root)
        {
            this.ClearTree();
            this.Root = root;
            this.BeginUpdate();
            try
            {
                this.SynchronizeChildren(null, this.Items, root?.Children, this.detailNavigator);
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Gets the bounds of an entry's node (made visible first), or null.
        /// </summary>
        internal Rectangle? GetItemBounds(INavigatorInfo info)
        {
            BaseTreeViewItem item = this.Find(info);
            if (item == null)
            {
                return null;
            }

            item.EnsureVisible();
            return item.Bounds;
        }

        /// <summary>
        /// Brings the node of an entry up to date.
        /// </summary>
        internal void RefreshItem(INavigatorInfo info)
        {
            BaseTreeViewItem item = this.Find(info);
            if (item != null)
            {
                this.RefreshItem(item, false);
            }
        }

        /// <summary>
        /// Brings a node (and, if asked, its subtree) up to date.
        /// </summary>
        internal void RefreshItem(BaseTreeViewItem item, bool recursive)
        {
            if (item is TreeViewItem node)
            {
                node.UpdateContent(this);
                if (this.ShowsChildren(node))
                {
                    INavigatorInfos infos = node.BindChildren();
                    this.SynchronizeChildren(node, node.Items, infos, this.detailNavigator);
                    if (infos != null && infos.Expanded && !node.IsExpanded && node.Nodes.Count > 0)
                    {
                        node.Expand();
                    }
                }
            }

            if (recursive)
            {
                foreach (BaseTreeViewItem child in item.Items)
                {
                    this.RefreshItem(child, true);
                }
            }
        }

        /// <summary>
        /// Called by a node when its entry reported a content change.
        /// </summary>
        internal void OnItemContentChanged(TreeViewItem item)
        {
            this.ItemContentChanged?.Invoke(this, new TreeViewEventArgs(item));
        }

        /// <summary>
        /// Called when a node was added to the tree.
        /// </summary>
        internal void OnItemAdded(BaseTreeViewItem item)
        {
            this.RefreshItem(item, true);
        }

        /// <summary>
        /// Removes a node from the tree (the tree view's own reselection is not passed on to the entries) and drops it
        /// and its subtree from the selection.
        /// </summary>
        internal void RemoveItem(BaseTreeViewItem item)
        {
            int removed;
            this.mirroringSelection = true;
            try
            {
                ((TreeNode)item).Remove();
                removed = this.selection.RemoveAll(selected => selected == item || IsBelow(selected, item));
                if (this.SelectedNode != null && !this.selection.Contains(this.SelectedNode as TreeViewItem))
                {
                    this.SelectedNode = this.selection.FirstOrDefault();
                }
            }
            finally
            {
                this.mirroringSelection = false;
            }

            if (removed > 0)
            {
                this.SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets whether a node is selected.
        /// </summary>
        internal bool IsInSelection(TreeViewItem item)
        {
            return this.selection.Contains(item);
        }

        /// <summary>
        /// Selects a node alone; <paramref name="notifyInfo"/> tells whether its entry is told.
        /// </summary>
        internal void SelectItem(TreeViewItem item, bool notifyInfo)
        {
            if (item == null || item.TreeView != this)
            {
                return;
            }

            this.suppressInfoNotification = !notifyInfo;
            try
            {
                if (this.SelectedNode != item)
                {
                    this.SelectedNode = item;
                }
                else
                {
                    this.ChangeSelection(item, false, notifyInfo);
                }
            }
            finally
            {
                this.suppressInfoNotification = false;
            }

            item.EnsureVisible();
        }

        /// <summary>
        /// Follows an entry's own selection state (e.g. an instrument selected in its layout).
        /// </summary>
        internal void OnInfoSelectionStateChanged(TreeViewItem item)
        {
            bool selected = item.Info.IsSelected;
            if (selected == this.selection.Contains(item))
            {
                return;
            }

            this.mirroringSelection = true;
            try
            {
                if (selected)
                {
                    this.selection.Add(item);
                    if (this.SelectedNode == null || !this.selection.Contains(this.SelectedNode as TreeViewItem))
                    {
                        this.SelectedNode = item;
                    }
                }
                else
                {
                    this.selection.Remove(item);
                    if (this.SelectedNode == item)
                    {
                        this.SelectedNode = this.selection.FirstOrDefault();
                    }
                }
            }
            finally
            {
                this.mirroringSelection = false;
            }

            this.RecolorSelection([item]);
            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the image list key of an image (with an alert mark if asked), adding it on first use.
        /// </summary>
        internal string GetImageKey(Bitmap image, bool alert)
        {
            if (image == null)
            {
                return NoImageKey;
            }

            if (!this.imageKeys.TryGetValue(image, out string key))
            {
                key = "image" + this.imageKeys.Count;
                this.imageKeys.Add(image, key);
                this.ImageList.Images.Add(key, new Bitmap(image, this.ImageList.ImageSize));
            }

            if (!alert)
            {
                return key;
            }

            string alertKey = key + "!";
            if (!this.alertImages.ContainsKey(alertKey))
            {
                Bitmap marked = new Bitmap(image, this.ImageList.ImageSize);
                using (Graphics g = Graphics.FromImage(marked))
                {
                    g.FillEllipse(Brushes.Red, marked.Width - 7, marked.Height - 7, 6, 6);
                }

                this.alertImages.Add(alertKey, marked);
                this.ImageList.Images.Add(alertKey, marked);
            }

            return alertKey;
        }

        /// <inheritdoc/>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (this.mirroringSelection || e.Node is not TreeViewItem item || item.TreeView != this)
            {
                return;
            }

            bool add = e.Action != TreeViewAction.Unknown
                && (Control.ModifierKeys & Keys.Control) == Keys.Control
                && this.selection.Count > 0;
            this.ChangeSelection(item, add, !this.suppressInfoNotification);
        }

        /// <inheritdoc/>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Node is not TreeViewItem item)
            {
                return;
            }

            if (e.Button == MouseButtons.Right)
            {
                if (!this.selection.Contains(item))
                {
                    this.SelectedNode = item;
                }

                this.ShowContextMenu(item, e.Location);
            }
            else if (e.Button == MouseButtons.Left && this.SelectedNode == item && this.selection.Count > 1
                && (Control.ModifierKeys & Keys.Control) != Keys.Control)
            {
                this.ChangeSelection(item, false, true);
            }
        }

        /// <inheritdoc/>
        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left && e.Node is TreeViewItem item)
            {
                item.Info.OnMouseDoubleClick();
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.doubleClickNode = e.Clicks == 2 ? this.GetNodeAt(e.Location) : null;
            base.OnMouseDown(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.doubleClickNode = null;
        }

        /// <inheritdoc/>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            this.CancelDoubleClickToggle(e);
            base.OnBeforeExpand(e);
        }

        /// <inheritdoc/>
        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            this.CancelDoubleClickToggle(e);
            base.OnBeforeCollapse(e);
        }

        /// <inheritdoc/>
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            if (e.Node is TreeViewItem item && item.Info.Children != null)
            {
                item.Info.Children.Expanded = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            if (e.Node is TreeViewItem item && item.Info.Children != null)
            {
                item.Info.Children.Expanded = false;
            }
        }

        /// <inheritdoc/>
        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Enter || base.IsInputKey(keyData);
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.SelectedNode is TreeViewItem item && !item.Info.IsEditing)
            {
                item.Info.OnKeyDown(e);
                if (!e.Handled)
                {
                    this.RunShortcut(item, e);
                }

                if (!e.Handled && item.Info is INavigatorCopySupport copySupport)
                {
                    if (e.KeyData == (Keys.Control | Keys.C) && copySupport.IsCopyPossible)
                    {
                        copySupport.Copy();
                        e.Handled = true;
                    }
                    else if (e.KeyData == (Keys.Control | Keys.X) && copySupport.IsCutPossible)
                    {
                        copySupport.Cut();
                        e.Handled = true;
                    }
                }
            }

            base.OnKeyDown(e);
        }

        /// <inheritdoc/>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (e.Item is not TreeViewItem item || item.Info.IsEditing)
            {
                return;
            }

            List<TreeViewItem> dragged = this.selection.Contains(item) ? this.selection.ToList() : [item];
            DataObject data = DragDataBuilder.Build(dragged.Select(node => node.Info.DragDataProvider));
            if (data != null)
            {
                this.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            }
        }

        /// <inheritdoc/>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            this.dropTarget = this.GetDropTarget(drgevent);
            drgevent.Effect = DragDropEffects.None;
            this.dropTarget?.OnDragEnter(drgevent);
            this.dropEffect = drgevent.Effect;
        }

        /// <inheritdoc/>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            IDropTarget target = this.GetDropTarget(drgevent);
            if (target != this.dropTarget)
            {
                this.dropTarget?.OnDragLeave(EventArgs.Empty);
                this.dropTarget = target;
                drgevent.Effect = DragDropEffects.None;
                target?.OnDragEnter(drgevent);
                this.dropEffect = drgevent.Effect;
            }

            drgevent.Effect = this.dropEffect;
            if (target != null)
            {
                target.OnDragOver(drgevent);
                this.dropEffect = drgevent.Effect;
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <inheritdoc/>
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            this.dropTarget?.OnDragLeave(e);
            this.dropTarget = null;
        }

        /// <inheritdoc/>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            IDropTarget target = this.GetDropTarget(drgevent);
            this.dropTarget = null;
            target?.OnDragDrop(drgevent);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            ImageList images = disposing ? this.ImageList : null;
            base.Dispose(disposing);

            if (disposing)
            {
                this.contextMenu?.Dispose();
                this.contextMenu = null;
                images?.Dispose();
                foreach (Bitmap marked in this.alertImages.Values)
                {
                    marked.Dispose();
                }

                this.alertImages.Clear();
                this.imageKeys.Clear();
            }
        }

        private static bool IsBelow(TreeNode node, TreeNode ancestor)
        {
            for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsHidden(INavigatorCommand command)
        {
            return command is INavigatorCommandVisibility visibility && visibility.Visibility == CommandVisibility.Visibility_Never;
        }

        private bool ShowsChildren(TreeViewItem item)
        {
            return this.detailNavigator || !(item.Info is ITopLevelNavigatorInfo topLevel && topLevel.ShowChildrenInDetailNavigator);
        }

        private bool IsShownHere(INavigatorInfo info)
        {
            return this.detailNavigator || !(info is ITopLevelNavigatorInfo topLevel) || topLevel.ShowInTopLevelNavigator;
        }

        /// <summary>
        /// Adds nodes for entries of a list that have none; with <paramref name="exact"/> also removes nodes whose
        /// entries left the list (a top-level navigator keeps nodes the plug-in moved there).
        /// </summary>
        private void SynchronizeChildren(TreeViewItem owner, TreeViewItemCollection items, INavigatorInfos infos, bool exact)
        {
            if (owner == null && infos != null)
            {
                infos.SetNotificationSink(this);
            }

            List<INavigatorInfo> list = infos?.Where(info => info != null).ToList() ?? [];
            if (exact)
            {
                foreach (BaseTreeViewItem item in items)
                {
                    if (item is TreeViewItem node && !list.Contains(node.Info))
                    {
                        item.Remove();
                    }
                }
            }

            foreach (INavigatorInfo info in list)
            {
                bool present = exact ? items.Any(item => item is TreeViewItem node && ReferenceEquals(node.Info, info)) : this.Find(info) != null;
                if (!present && this.IsShownHere(info))
                {
                    items.Add(new TreeViewItem(info));
                }
            }

            if (exact)
            {
                this.KeepOrder(owner, items, list);
            }
        }

        /// <summary>
        /// Puts the nodes of a list in the order of their entries (e.g. the instruments' z-order after a change).
        /// </summary>
        private void KeepOrder(TreeViewItem owner, TreeViewItemCollection items, List<INavigatorInfo> list)
        {
            List<TreeNode> current = items.OfType<TreeViewItem>().Cast<TreeNode>().ToList();
            List<TreeNode> ordered = current.OrderBy(node => list.IndexOf(((TreeViewItem)node).Info)).ToList();
            if (current.SequenceEqual(ordered))
            {
                return;
            }

            TreeNodeCollection nodes = owner != null ? owner.Nodes : this.Nodes;
            TreeNode selected = this.SelectedNode;
            this.mirroringSelection = true;
            try
            {
                foreach (TreeNode node in ordered)
                {
                    bool expanded = node.IsExpanded;
                    node.Remove();
                    nodes.Add(node);
                    if (expanded)
                    {
                        node.Expand();
                    }
                }

                if (selected != null && selected.TreeView == this)
                {
                    this.SelectedNode = selected;
                }
            }
            finally
            {
                this.mirroringSelection = false;
            }
        }

        private void ChangeSelection(TreeViewItem item, bool add, bool notify)
        {
            List<TreeViewItem> previous = this.selection.ToList();
            if (add)
            {
                if (!this.selection.Contains(item))
                {
                    this.selection.Add(item);
                }
            }
            else
            {
                this.selection.Clear();
                this.selection.Add(item);
            }

            this.RecolorSelection(previous.Concat(this.selection));

            if (notify)
            {
                foreach (TreeViewItem left in previous.Where(p => !this.selection.Contains(p)))
                {
                    if (!left.Info.IgnoreDeselect)
                    {
                        left.Info.Deselect();
                    }
                }

                if (add && this.selection.Count > 1)
                {
                    INavigatorInfo parentInfo = (item.Parent as TreeViewItem)?.Info ?? this.Root as INavigatorInfo;
                    if (parentInfo is INavigatorMultipleSelectionSupport multiple)
                    {
                        INavigatorInfo[] siblings = this.selection.Where(s => s.Parent == item.Parent).Select(s => s.Info).ToArray();
                        multiple.SelectRange(siblings);
                    }
                    else
                    {
                        item.Info.AddToSelection();
                    }
                }
                else
                {
                    item.Info.Select();
                }
            }

            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RecolorSelection(IEnumerable<TreeViewItem> items)
        {
            foreach (TreeViewItem item in items.Distinct().ToList())
            {
                if (item.TreeView == this)
                {
                    item.UpdateContent(this);
                }
            }
        }

        private IDropTarget GetDropTarget(DragEventArgs e)
        {
            TreeNode node = this.GetNodeAt(this.PointToClient(new Point(e.X, e.Y)));
            if (node is TreeViewItem item)
            {
                return item.Info as IDropTarget;
            }

            return this.Root as IDropTarget;
        }

        private void CancelDoubleClickToggle(TreeViewCancelEventArgs e)
        {
            if (e.Node != null && e.Node == this.doubleClickNode && e.Node is TreeViewItem item && !item.Info.ExpandCollapseOnDoubleClick)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Collects the commands that run on the given nodes: all commands of a single node; for several nodes, the
        /// multi-selection commands of the first node that every other node has a compatible command for.
        /// </summary>
        private List<List<INavigatorCommand>> CollectCommands(List<TreeViewItem> items)
        {
            List<List<INavigatorCommand>> result = [];
            if (items.Count == 0)
            {
                return result;
            }

            INavigatorCommand[] first = items[0].Info.Commands ?? [];
            if (items.Count == 1)
            {
                result.AddRange(first.Where(c => c != null).Select(c => new List<INavigatorCommand> { c }));
                return result;
            }

            List<INavigatorCommand[]> others = items.Skip(1).Select(i => i.Info.Commands ?? []).ToList();
            foreach (INavigatorCommand command in first)
            {
                if (command == null || command.SupportedMultiSelectionMode != MultiSelectionMode.All)
                {
                    continue;
                }

                List<INavigatorCommand> group = [command];
                foreach (INavigatorCommand[] commands in others)
                {
                    INavigatorCommand match = commands.FirstOrDefault(c => c != null && command.IsCompatible(c));
                    if (match == null)
                    {
                        group = null;
                        break;
                    }

                    group.Add(match);
                }

                if (group != null)
                {
                    result.Add(group);
                }
            }

            return result;
        }

        private void RunShortcut(TreeViewItem item, KeyEventArgs e)
        {
            List<TreeViewItem> items = this.selection.Contains(item) ? this.selection.ToList() : [item];
            foreach (List<INavigatorCommand> group in this.CollectCommands(items))
            {
                if (group[0].ShortCut != Keys.None && group[0].ShortCut == e.KeyData && group[0].Enabled)
                {
                    Execute(group, items);
                    e.Handled = true;
                    return;
                }
            }
        }

        private static void Execute(List<INavigatorCommand> group, List<TreeViewItem> items)
        {
            NavigatorCommandContext context = new NavigatorCommandContext(items.Select(i => i.Info).ToArray());
            foreach (INavigatorCommand command in group)
            {
                if (command == group[0] || command.Enabled)
                {
                    command.Execute(context);
                }
            }
        }

        private void ShowContextMenu(TreeViewItem item, Point location)
        {
            List<TreeViewItem> items = this.selection.Contains(item) ? this.selection.ToList() : [item];
            this.contextMenu?.Dispose();
            this.contextMenu = new ContextMenuStrip();
            foreach (List<INavigatorCommand> group in this.CollectCommands(items))
            {
                AddMenuItem(this.contextMenu.Items, group[0], () => Execute(group, items), items);
            }

            if (this.contextMenu.Items.Count > 0)
            {
                this.contextMenu.Show(this, location);
            }
        }

        private static void AddMenuItem(ToolStripItemCollection menuItems, INavigatorCommand command, Action execute, List<TreeViewItem> items)
        {
            if (IsHidden(command))
            {
                return;
            }

            if (command.HasContextMenuSeperatorBefore && menuItems.Count > 0 && menuItems[menuItems.Count - 1] is not ToolStripSeparator)
            {
                menuItems.Add(new ToolStripSeparator());
            }

            ToolStripMenuItem menuItem = new ToolStripMenuItem(command.DisplayName, command.Icon)
            {
                Enabled = command.Enabled,
                Checked = command.Checked,
            };
            if (command.ShortCut != Keys.None)
            {
                menuItem.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(command.ShortCut);
            }

            if (command.Commands != null && command.Commands.Count > 0)
            {
                foreach (INavigatorCommand subCommand in command.Commands)
                {
                    if (subCommand != null)
                    {
                        INavigatorCommand target = subCommand;
                        AddMenuItem(menuItem.DropDownItems, subCommand, () => Execute([target], items), items);
                    }
                }
            }
            else
            {
                menuItem.Click += (sender, e) => execute();
            }

            menuItems.Add(menuItem);
        }
    }
}
