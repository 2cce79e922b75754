// Stand-in for torneTec.Common.DataTypes (the XDesk frame's common data types): the navigator item types and flags
// as components name them. The values are those of the project manager (torneTec.ProjectExperimentInternalLib5
// ItemType and ItemFlags), because they are compared with and stored in IDSNavigatorItem.Type and .Flags.
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Common.DataTypes
{
    /// <summary>
    /// The type of a navigator item, as stored in IDSNavigatorItem.Type.
    /// </summary>
    public enum NavigatorItemType
    {
        /// <summary>A folder (e.g. a component's root folder).</summary>
        Folder = ItemType.ITEM_TYPE_FOLDER,

        /// <summary>A plain file of a component, e.g. its connection file.</summary>
        ConnectionFile = ItemType.ITEM_TYPE_FILE,

        /// <summary>A layout file (a component's document).</summary>
        LayoutFile = ItemType.ITM_FILE,

        /// <summary>A group the user created.</summary>
        Group = ItemType.ITM_USER_GROUP,

        /// <summary>A locked layout file.</summary>
        LockedLayoutFile = 8,
    }

    /// <summary>
    /// Flags of a navigator item, as stored in IDSNavigatorItem.Flags.
    /// </summary>
    [Flags]
    public enum NavigatorItemFlags
    {
        /// <summary>The item cannot be renamed, moved or deleted.</summary>
        ReadOnly = ItemFlags.ITEM_FLAG_READONLY,

        /// <summary>The item may be pasted into another experiment.</summary>
        Pasteable = 0x0100,

        /// <summary>The item is a connection file.</summary>
        ConnectionFile = 0x0200,
    }
}
