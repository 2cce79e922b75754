// Stand-in for torneTec.Common.Types.TreeView (the XDesk frame's tree view types).
// src/ imports the namespace beside torneTec.Visualization.Navigator, which holds the tree node types
// (BaseTreeViewItem, TreeViewItem) the navigator files use; this type only makes the namespace exist.
namespace torneTec.Common.Types.TreeView
{
    /// <summary>
    /// Marks the namespace of the frame's tree view types (imported only).
    /// </summary>
    public static class TreeViewNamespace
    {
    }
}
