using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using torneTec.Common.FrameComponent;
using torneTec.Common.Types.TreeView;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// The singleton manager for layout navigator tool window control access.
  /// </summary>
  /// <remarks>
  /// @since 5.6
  /// </remarks>
  internal sealed class LayoutNavigatorAccess : IDisposable, ILayouterComponent
  {
    /// <summary>
    /// The single instance subscribes to GroupAdded when it is created; Dispose does not
    /// unsubscribe.
    /// </summary>
    public static readonly LayoutNavigatorAccess Instance = new LayoutNavigatorAccess();
    private bool disposed;
    private LayoutNavigatorItems navigatorItems;
    private LayoutNavigatorToolWindow parent;
    private xNavigator toplevelNavigator;

    /// <summary>
    /// Gets or sets whether the navigator works compressed (several layouts are being opened at once).
    /// </summary>
    internal bool RunCompressed { get; set; }

    /// <summary>
    /// Writes a verbose trace message of the layout navigator.
    /// </summary>
    internal static void LayoutNavigatorVerbose(string message) => System.Diagnostics.Trace.WriteLine(message, "LayoutNavigator");

    /// <summary>
    /// Initializes a new instance of the <see cref="LayoutNavigatorAccess" /> class.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    private LayoutNavigatorAccess()
    {
      LayouterExperimentAccess.Instance.GroupAdded += new NavigatorItemHandler(this.GroupAdded);
    }

    #region ILayouterComponent Members

    /// <summary>
    /// The implementation of the <see cref="ILayouterComponent"/> interface is an owner of the layouter object.
    /// </summary>
    /// <remarks>
    /// The IXDeskLayouter instance contains all layouter view implementations.
    /// It usually was the object instance that has instantiated this implementation.
    /// @since 5.6
    /// </remarks>
    public IXDeskLayouter Owner { get; set; }

    #endregion ILayouterComponent Members

    /// <summary>
    /// Gets the command target implementation.
    /// </summary>
    /// <value>
    /// The command target object implementation.
    /// </value>
    /// <remarks>
    /// @since 5.6.3
    /// </remarks>
    internal ICommandTarget CommandTarget
    {
      get
      {
        ICommandTarget result = null;
        // Null until AddControlBar has created the tool window, and again after Dispose.
        if (this.parent != null)
        {
          result = this.parent;
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the wnd implementation of the instrument navigator.
    /// </summary>
    /// <value>
    /// The win control instance.
    /// </value>
    /// <remarks>
    /// @since 5.7
    /// </remarks>
    internal Control InstrumentNavigatorControl
    {
      get
      {
        Control result = null;

        if (this.toplevelNavigator != null)
        {
          result = this.toplevelNavigator.InstrumentNavigator;
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the instance of <see cref="InstrumentNavigator"/> in the root instance.
    /// </summary>
    /// <value>
    /// May be null.
    /// </value>
    /// <remarks>
    /// @since 5.7
    /// </remarks>
    internal InstrumentNavigator InstrumentNavigator
    {
      get
      {
        return this.toplevelNavigator?.InstrumentNavigator;
      }
    }

    /// <summary>
    /// Gets the instance of <see cref="LayoutNavigator"/> in the root instance.
    /// </summary>
    /// <value>
    /// May be null.
    /// </value>
    /// <remarks>
    /// @since 5.7
    /// </remarks>
    internal LayoutNavigator LayoutNavigatorInternal
    {
      get
      {
        return this.toplevelNavigator?.LayoutNavigator;
      }
    }

    /// <summary>
    /// Gets the instance of <see cref="LayoutNavigator"/> in the root instance.
    /// </summary>
    /// <value>
    /// May be null.
    /// </value>
    /// <remarks>
    /// @since 5.7
    /// </remarks>
    internal NavigatorTreeViewBase LayoutNavigator
    {
      get
      {
        NavigatorTreeViewBase result = null;

        if (this.toplevelNavigator != null)
        {
          result = this.toplevelNavigator.LayoutNavigator.TreeView;
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the navigator items selection
    /// </summary>
    /// <value>Or null if navigator is null</value>
    /// <remarks>
    /// @since 5.6.3
    /// </remarks>
    internal TreeViewItem[] Selection
    {
      get
      {
        TreeViewItem[] result = null;

        // Null when no layout navigator exists.
        if (this.toplevelNavigator?.LayoutNavigator != null)
        {
          result = this.toplevelNavigator.LayoutNavigator.TreeView.Selection;
        }

        return result;
      }
    }

    /// <summary>
    /// Add the XDesk Layouter Layout Navigator Toolwindow
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void AddControlBar(ref List<IToolWindow> list)
    {
      // Does nothing after Dispose. Each call builds a new navigator and tool window, replacing
      // the previous ones.
      if (!this.disposed)
      {
        this.Initialize();
        this.parent = new LayoutNavigatorToolWindow();
        this.parent.WindowContent = this.toplevelNavigator.LayoutNavigator;
        list.Add(this.parent);
      }
    }

    /// <summary>
    /// Connect layouter implementation.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void Connect()
    {
    }

    /// <summary>
    /// Disconnect layouter implementation.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void Disconnect()
    {
    }

    /// <summary>
    /// Disposing internal objects.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void Dispose()
    {
      // Set first so later AddControlBar calls are ignored.
      this.disposed = true;

      if (this.toplevelNavigator != null)
      {
        // Must run before the references are dropped, because RemoveAll reaches the tree through
        // toplevelNavigator.
        this.RemoveAll();

        this.toplevelNavigator.LayoutNavigator?.Dispose();
      }

      this.toplevelNavigator = null;
      this.navigatorItems = null;
      this.Owner = null;
      this.parent = null;
    }

    /// <summary>
    /// Adding new item to the navigator.
    /// </summary>
    /// <since>5.6.3</since>
    internal void Add(NavigatorInfoItem lniNew)
    {
      // Items already listed are skipped, so repeated calls don't duplicate tree nodes. New items
      // go to the top level and AttachParent moves them.
      if (Configuration.Instance.LayoutNavigatorSupported && this.navigatorItems.Find(lniNew) == null)
      {
        this.navigatorItems.Add(lniNew);
        this.toplevelNavigator.LayoutNavigator.TreeView.AddItem(lniNew, null);
      }

      // Else: Unsupported platform...
    }

    /// <summary>
    /// Adding/updating all layouts in the navigator.
    /// </summary>
    /// <since>5.6.3</since>
    internal void Add(LayoutDocument layDoc)
    {
      if (Configuration.Instance.LayoutNavigatorSupported)
      {
        // The title is the binding key, so a layout is found again only under its current title.
        string key = layDoc.Title;
        LayoutNavigatorLayoutItem lni = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(key);

        if (lni == null)
        {
          // Currently not referenced, check if we have it in the navigator...reference it and rename it
          lni = this.navigatorItems.Find(key) as LayoutNavigatorLayoutItem;
          // If the item is known to the navigator but not bound, it is bound and its name
          // refreshed instead of creating a second item.
          if (lni == null)
          {
            lni = new LayoutNavigatorLayoutItem();
            lni.Initialize(layDoc);
            this.Add(lni);
            VirtualObjectTracker.Instance.Bind(key, lni);
          }
          else
          {
            VirtualObjectTracker.Instance.Bind(key, lni);
            Instance.Update(layDoc);
          }
        }
        else
        {
          // Found reference ... Rename layout in the navigator
          Instance.Update(layDoc);
        }
      }
    }

    internal void AttachParent(LayoutNavigatorGroupItem lngi, NavigatorInfoItem lnli)
    {
      if (lnli != null && lngi != null)
      {
        // The node is detached from its current parent or the root list before being added under
        // the group.
        BaseTreeViewItem lnli_tvi = this.toplevelNavigator.LayoutNavigator.TreeView.Find(lnli);
        BaseTreeViewItem lngi_tvi = this.toplevelNavigator.LayoutNavigator.TreeView.Find(lngi);

        // Skipped when the node already is a direct child of the group.
        if (lngi_tvi != null && lnli_tvi != null && !lngi_tvi.Items.Contains(lnli_tvi))
        {
          if (lnli_tvi.Parent != null)
          {
            lnli_tvi.Parent.Items.Remove(lnli_tvi);
          }
          else
          {
            this.toplevelNavigator.LayoutNavigator.TreeView.Items.Remove(lnli_tvi);
          }

          lngi_tvi.Items.Add(lnli_tvi);
        }
      }

      // With no group the node moves to the top level. A node already there is removed and
      // re-added, which puts it last.
      if (lngi == null && lnli != null)
      {
        BaseTreeViewItem lnli_tvi = this.toplevelNavigator.LayoutNavigator.TreeView.Find(lnli);

        if (lnli_tvi != null)
        {
          if (lnli_tvi.Parent != null)
          {
            lnli_tvi.Parent.Items.Remove(lnli_tvi);
          }
          else
          {
            this.toplevelNavigator.LayoutNavigator.TreeView.Items.Remove(lnli_tvi);
          }

          this.toplevelNavigator.LayoutNavigator.TreeView.Items.Add(lnli_tvi);
        }
      }
    }

    /// <summary>
    /// Clearing Instruments Tree
    /// </summary>
    /// <since>7.3</since>
    internal void ClearInstrumentsTree()
    {
      // toplevelNavigator is dereferenced directly, so callers must ensure it is set.
      this.toplevelNavigator.InstrumentNavigator.Clear();
    }

    /// <summary>
    /// Removing Layout Navigator Item
    /// </summary>
    /// <since>6.3</since>>
    internal void Remove(INavigatorInfo navi)
    {
      // Without a navigator the whole call, argument included, is skipped; the tree refresh still
      // runs.
      this.toplevelNavigator?.LayoutNavigator?.TreeView.Find(this.LayoutNavigator.Items, navi)?.Remove();
      this.Update();
    }

    /// <summary>
    /// Removing all layouts known by the layout navigator.
    /// </summary>
    /// <since>5.6.3</since>
    internal void RemoveAll()
    {
      if (Configuration.Instance.LayoutNavigatorSupported)
      {
        if (this.toplevelNavigator?.LayoutNavigator?.TreeView.Root != null)
        {
          if (this.toplevelNavigator.LayoutNavigator.TreeView.Root.Children is LayoutNavigatorItems root)
          {
            // Location navigator items, Instruments: Do not delete (navi tree view is registered in managers)
            // but remove all locations and layouts and update the trees. The others (activity monitoring) are removed
            // during disconnecting...
            root.RemoveAll();
          }
        }

        // Order: root children first, then tree nodes, the instruments tree, and finally the item
        // list the root wraps.
        this.toplevelNavigator?.LayoutNavigator?.TreeView.ClearTree();
        this.ClearInstrumentsTree();
        this.navigatorItems?.RemoveAll();
      }
    }

    /// <summary>
    /// Updating a layout name in the navigator, when it changed.
    /// </summary>
    /// <since>5.6.3</since>
    internal void Update(LayoutDocument lay)
    {
      if (Configuration.Instance.LayoutNavigatorSupported && this.navigatorItems != null)
      {
        string key = lay.Title;
        LayoutNavigatorLayoutItem lni = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(key);
        // Only layouts already bound under their current title are refreshed; unknown ones are not
        // added here.
        if (lni != null)
        {
          lni.Update(lay.FileName, key);

          lni.OnContentChanged();
        }
      }
    }

    /// <summary>
    /// Update naviagtor.
    /// </summary>
    /// <remarks>
    /// @since 5.7
    /// </remarks>
    internal void Update()
    {
      if (Configuration.Instance.LayoutNavigatorSupported)
      {
        this.toplevelNavigator?.LayoutNavigator.TreeView.OnCollectionChanged();
      }
    }

    internal void UpdateInstrumentsTree()
    {
      this.toplevelNavigator.InstrumentNavigator.TreeView.OnCollectionChanged();
    }

    private void GroupAdded(torneTec.ProjectExperimentInternalLib5.IDSNavigatorItem6 item, string parentKey)
    {
      // Groups are keyed by their UniqueID string, so a group reported twice reuses the bound
      // item.
      string key = item.UniqueID.ToString();
      LayoutNavigatorGroupItem lgi = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(key);

      if (lgi == null)
      {
        lgi = new LayoutNavigatorGroupItem(key);
        lgi.Initialize(item.StoragePath, item.DisplayName);
        VirtualObjectTracker.Instance.Bind(key, lgi);
        if (!string.IsNullOrWhiteSpace(parentKey))
        {
          //Init error: Group item should be instantiated by parent
          this.Add(lgi);
        }
      }

      // Add ignores items already listed, so calling it again for an existing top-level group
      // changes nothing.
      if (string.IsNullOrWhiteSpace(parentKey))
      {
        // Top level
        this.Add(lgi);
      }
      else
      {
        // If the parent isn't bound, the group stays where it is, which is the top level for a new
        // group.
        if (VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(parentKey) is LayoutNavigatorGroupItem lgi_parent)
        {
          this.AttachParent(lgi_parent, lgi);
        }
      }
    }

    private void Initialize()
    {
      if (Configuration.Instance.LayoutNavigatorSupported)
      {
        // Runs only when the navigator is supported; otherwise toplevelNavigator and
        // navigatorItems stay null.
        this.toplevelNavigator = new xNavigator();
        this.navigatorItems = new LayoutNavigatorItems();

        // The root wraps navigatorItems, so the tree shows the same list Add fills.
        var root = new Visualization.Layouter.Navigator.LayoutCollectionRoot(this.navigatorItems);
        this.toplevelNavigator.SetRoot(root);
      }
    }
  }
}
