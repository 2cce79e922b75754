using System;
using System.Collections.Generic;
using System.Windows.Forms;

using torneTec.Common.Types.TreeView;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using torneTec.Visualization.Layouter.Navigator;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// A navigator item at the root level
  /// </summary>
  /// <remarks>
  /// This class represents a group item which is a node in the root level.
  /// @since 7.7
  /// </remarks>
  internal class LayoutNavigatorGroupItem : LayoutNavigatorItem, ISearchCriterionGroupName
  {
    private readonly LayoutNavigatorGroupItems childs = new LayoutNavigatorGroupItems();
    private readonly string itemKey;
    private NaviElementGroupText naviTextElement;

    /// <summary>
    /// One parameter constructor
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    public LayoutNavigatorGroupItem(string itemKey)
    {
      this.itemKey = itemKey;
    }

    public override INavigatorInfos Children
    {
      get { return this.childs; }
    }

    /// <summary>
    /// Retrieve the node object's context menu.
    /// </summary>
    /// <remarks>
    /// May be null if no context menu is available.
    /// @since 7.3
    /// </remarks>
    public override INavigatorCommand[] Commands
    {
      get
      {
        List<INavigatorCommand> items = new List<INavigatorCommand>();

        // Separator entries don't become commands; the next created command gets a separator
        // before it. For example, [A, Layouter.ItemSeparator, B] gives A, then B with a separator
        // before it.
        List<string> commandList = Configuration.Instance.NavigatorGroupCommands;
        if (commandList != null && items.Count == 0)
        {
          for (int i = 0; i < commandList.Count; i++)
          {
            string commandId = commandList[i];

            if (commandList[i] == "Layouter.ItemSeparator")
            {
              // Do not create predefined separators.
              continue;
            }

            var command = new LayoutNavigatorCommand();
            // Only the entry directly before is checked. Two separators in a row give one
            // separator, and a separator followed by a command that fails Initialize is lost.
            if (command.Initialize(this, commandId))
            {
              // If it is the first item in the context menu (also doesnt matter whether or not within the original ctx menu or a customer added one), dont add a seperator
              if (i > 0 && commandList[i - 1] == "Layouter.ItemSeparator")
              {
                command.SetContextMenuSeperatorBefore(true);
              }

              items.Add(command);
            }
            else
            {
              // Commands that fail Initialize are disposed and left out.
              command.Dispose();
            }
          }
        }

        return items.ToArray();
      }
    }

    /// <summary>
    /// Get active state.
    /// Defines whether or not this item can be selected
    /// </summary>
    /// <returns>True if enabled else false.</returns>
    public override bool IsActive
    {
      get
      {
        // Group items are always selectable.
        return true;
      }
    }

    /// <summary>
    /// Get whether or not a detail view will be used.
    /// </summary>
    /// <returns>True if a detail view will be used, else false.</returns>
    public override bool ShowChildrenInDetailNavigator
    {
      get
      {
        return false;
      }
    }

    internal override string Key
    {
      get
      {
        return this.itemKey;
      }
    }

    public override void OnDragDrop(DragEventArgs e)
    {
      if (VisualizationFeatures.Full)
      {
        var formats = e.Data.GetFormats();
        // Only the first data format is checked; drops carrying other data are ignored.
        if (formats.Length != 0 && formats[0].Equals(ClipboardDataFormats.LayoutNavigatorData))
        {
          var items = e.Data.GetData(ClipboardDataFormats.LayoutNavigatorData) as List<NavigatorInfoItem>;
          if (items != null && items.Count > 0)
          {
            BaseTreeViewItem node = LayoutNavigatorAccess.Instance.LayoutNavigator.Find(LayoutNavigatorAccess.Instance.LayoutNavigator.Items, this);
            if (node != null)
            {
              foreach (var dragedItem in items)
              {
                if (dragedItem is LayoutNavigatorItem item)
                {
                  BaseTreeViewItem itemNode = LayoutNavigatorAccess.Instance.LayoutNavigator.Find(LayoutNavigatorAccess.Instance.LayoutNavigator.Items, item);
                  // Skips this group itself, a dragged item that has this group as a direct child,
                  // and items already directly under this group.
                  if (itemNode != null && itemNode != node && !itemNode.Items.Contains(node) && itemNode.Parent != node)
                  {
                    // The node leaves its old place before being added under this group.
                    itemNode.Remove();
                    node.Items.Add(itemNode);

                    // Action in Project Navigator: MoveTo
                    var srcNaviInfoItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorItem>(item.Key);
                    // The project item moves only when both the source and this group are bound;
                    // otherwise only the layout tree changes.
                    var destNaviInfoItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorItem>(this.itemKey);
                    if (srcNaviInfoItem != null && destNaviInfoItem != null)
                    {
                      // The layout tree already shows the move. These flags are raised just around
                      // MoveTo so its change notifications are ignored.
                      srcNaviInfoItem.IgnoreParentChanged = true;
                      ProjectNavigatorAccess.Instance.IgnoreNotify = true;
                      srcNaviInfoItem.Item.MoveTo(destNaviInfoItem.Item, 0);
                      ProjectNavigatorAccess.Instance.IgnoreNotify = false;
                      srcNaviInfoItem.IgnoreParentChanged = false;
                    }
                  }
                }
              }
            }

            // Update instrument navigator
            ServiceProvider.Instance.GetService<IDSProjectManager>()?.RefreshViews();
          }
        }
      }
    }

    public override void OnDragEnter(DragEventArgs e)
    {
      if (VisualizationFeatures.Full)
      {
        var formats = e.Data.GetFormats();
        if (formats.Length != 0 && formats[0].Equals(ClipboardDataFormats.LayoutNavigatorData))
        {
          // Other formats leave the effect unchanged.
          e.Effect = DragDropEffects.Move;
        }
      }
    }

    public override void OnDragLeave(EventArgs e)
    {
    }

    public override void OnDragOver(DragEventArgs e)
    {
    }

    bool ISearchCriterionGroupName.Search(string searchPhrase, bool regularExpression)
    {
      return this.Search(searchPhrase, regularExpression);
    }

    /// <summary>
    /// Initialize method
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    internal override void Initialize(string path, string newTitle)
    {
      // Later calls are ignored, so the navigator elements are added only once.
      if (!this.Initialized)
      {
        this.FullPath = path;
        this.Title = newTitle;
        this.AddNavigatorItemElements();

        this.Initialized = true;
      }
    }

    /// <summary>
    /// Remove the child item
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    internal void RemoveItem(NavigatorInfoItem item)
    {
      // The removed item's callback is still notified after removal.
      this.childs.Remove(item);
      item.NavigatorCallback.OnContentChanged();
    }

    /// <summary>
    /// Start editing the item name inside the navigator.
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    protected internal override void BeginEdit()
    {
      this.naviTextElement?.StartEdit();
    }

    /// <summary>
    /// Create navigator elements.
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    protected override void AddNavigatorItemElements()
    {
      this.naviTextElement = new NaviElementGroupText(this);
      this.naviTextElement.TextChanging += new TextChangedEventHandler(this.NaviItem_TextChanging);
      this.ItemElements.Add(new NavigatorItemImageElement(Properties.Resources.NaviGroupImage, this.Title));
      this.ItemElements.Add(this.naviTextElement);
    }

    private void NaviItem_TextChanging(string text, ref bool cancel)
    {
      var node = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorItem>(this.itemKey);
      if (node != null)
      {
        // A rename applies only when a project item is bound to this key; then both the project
        // display name and Title take the text. cancel is never set.
        node.Item.DisplayName = Title = text;
        this.OnContentChanged();
      }
    }
  }
}
