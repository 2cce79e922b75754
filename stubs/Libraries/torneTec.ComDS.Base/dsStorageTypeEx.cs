// Stand-in for torneTec.ComDS.Base (the XDesk frame's COM base library): the storage categories that
// IDSNavigatorItem6.RemoveExtended removes together with an item.
// The categories are int constants (not an enum) because RemoveExtended takes an int: LayoutDocumentManager passes
// dsStorageTypeEx.dsStorageTypeExCategoryFile, XDeskLayouterCommands passes "removeContent ? 1 : 0".
namespace torneTec.ComDS.Base
{
    /// <summary>
    /// What is removed together with a navigator item (flags for IDSNavigatorItem6.RemoveExtended).
    /// </summary>
    public static class dsStorageTypeEx
    {
        /// <summary>Only the item is removed; its file stays on disk.</summary>
        public const int dsStorageTypeExCategoryNone = 0;

        /// <summary>The item's file is deleted as well.</summary>
        public const int dsStorageTypeExCategoryFile = 1;
    }
}
