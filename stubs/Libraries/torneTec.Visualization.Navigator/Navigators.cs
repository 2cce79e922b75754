// Stand-in for torneTec.Visualization.Navigator (the instrument library's navigator): the navigator controls, the
// top-level navigator (Layout Navigator) and the detail navigator (Instrument Navigator), and xNavigator, which
// couples them: the detail navigator shows the children of the entry selected in the top-level navigator.
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// The top-level navigator control: a tree of the root's entries.
    /// </summary>
    public class LayoutNavigator : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutNavigator"/> class.
        /// </summary>
        public LayoutNavigator()
        {
            this.TreeView = new NavigatorTreeViewBase(false);
            this.Controls.Add(this.TreeView);
        }

        /// <summary>
        /// Gets the tree.
        /// </summary>
        public NavigatorTreeViewBase TreeView { get; }
    }

    /// <summary>
    /// The detail navigator control: a tree of the children of one entry.
    /// </summary>
    public class InstrumentNavigator : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentNavigator"/> class.
        /// </summary>
        public InstrumentNavigator()
        {
            this.TreeView = new NavigatorTreeViewBase(true);
            this.Controls.Add(this.TreeView);
        }

        /// <summary>
        /// Gets the tree.
        /// </summary>
        public NavigatorTreeViewBase TreeView { get; }

        /// <summary>
        /// Gets the entry whose children are shown, or null.
        /// </summary>
        internal INavigatorInfo Owner { get; private set; }

        /// <summary>
        /// Shows nothing.
        /// </summary>
        public void Clear()
        {
            this.Owner = null;
            this.TreeView.SetRoot(null);
        }

        /// <summary>
        /// Shows the children of an entry.
        /// </summary>
        internal void Show(INavigatorInfo owner)
        {
            this.Owner = owner;
            this.TreeView.SetRoot(owner as INavigatorInfoRoot ?? new InfoRoot(owner));
        }

        private sealed class InfoRoot : INavigatorInfoRoot
        {
            private readonly INavigatorInfo info;

            public InfoRoot(INavigatorInfo info)
            {
                this.info = info;
            }

            public INavigatorInfos Children
            {
                get { return this.info?.Children; }
            }
        }
    }

    /// <summary>
    /// A top-level navigator and its detail navigator.
    /// </summary>
    public class xNavigator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="xNavigator"/> class.
        /// </summary>
        public xNavigator()
        {
            this.LayoutNavigator = new LayoutNavigator();
            this.InstrumentNavigator = new InstrumentNavigator();
            this.LayoutNavigator.TreeView.SelectionChanged += this.TopLevel_SelectionChanged;
            this.LayoutNavigator.TreeView.ItemContentChanged += this.TopLevel_ItemContentChanged;
        }

        /// <summary>
        /// Gets the top-level navigator.
        /// </summary>
        public LayoutNavigator LayoutNavigator { get; }

        /// <summary>
        /// Gets the detail navigator.
        /// </summary>
        public InstrumentNavigator InstrumentNavigator { get; }

        /// <summary>
        /// Sets the root whose entries the top-level navigator shows.
        /// </summary>
        public void SetRoot(INavigatorInfoRoot root)
        {
            this.InstrumentNavigator.Clear();
            this.LayoutNavigator.TreeView.SetRoot(root);
        }

        private void TopLevel_SelectionChanged(object sender, EventArgs e)
        {
            TreeViewItem[] selection = this.LayoutNavigator.TreeView.Selection;
            if (selection.Length != 1)
            {
                return;
            }

            INavigatorInfo info = selection[0].Info;
            bool showsDetail = info is not ITopLevelNavigatorInfo topLevel || topLevel.ShowChildrenInDetailNavigator;
            if (showsDetail && !ReferenceEquals(info, this.InstrumentNavigator.Owner) && !this.InstrumentNavigator.IsDisposed)
            {
                this.InstrumentNavigator.Show(info);
            }
        }

        private void TopLevel_ItemContentChanged(object sender, TreeViewEventArgs e)
        {
            if (e.Node is TreeViewItem item && ReferenceEquals(item.Info, this.InstrumentNavigator.Owner) && !this.InstrumentNavigator.IsDisposed)
            {
                this.InstrumentNavigator.TreeView.OnCollectionChanged();
            }
        }
    }
}
