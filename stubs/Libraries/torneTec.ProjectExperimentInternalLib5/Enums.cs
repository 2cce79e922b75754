// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the enumerations of
// navigator items, filters, update reasons and wizards.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// Flags of a navigator item (the value of <see cref="IDSNavigatorItem.Flags"/>).
    /// </summary>
    [Flags]
    public enum ItemFlags
    {
        /// <summary>The item cannot be renamed, moved or deleted.</summary>
        ITEM_FLAG_READONLY = 0x0001,

        /// <summary>The item's file is opened by the shell.</summary>
        ITEM_FLAG_SHELL = 0x0002,

        /// <summary>The item was created by a component (it keeps creation information).</summary>
        ITEM_FLAG_CREATIONINFO = 0x0004,

        /// <summary>The item's children are sorted by name.</summary>
        FLAG_SORT_BYNAME = 0x0008,

        /// <summary>The item's file lies in its <see cref="IDSNavigatorItem.StoragePath"/>.</summary>
        FLAG_STORAGE_PATH = 0x0010,

        /// <summary>The item's text is shown in the "not loaded" color.</summary>
        FLAG_COLOR_TEXT = 0x0020,

        /// <summary>The item's layout file is shared by several experiments.</summary>
        FLAG_DISK_LAY_SHARED = 0x0040,
    }

    /// <summary>
    /// The icon of a navigator item (the value of <see cref="IDSNavigatorItem6.Icon"/>).
    /// </summary>
    public enum ItemIcon
    {
        /// <summary>A folder.</summary>
        ITEM_ICON_FOLDER = 1,

        /// <summary>A layout file (the value the Layouter gives an unlocked layout again: LayouterExperimentAccess.LayoutIconId).</summary>
        ITMICON_XDESKLAYOUTER_FILE = 8,

        /// <summary>A shortcut to a file an instrument uses.</summary>
        INSTRUMENT_ICON_SHORTCUT = 3,
    }

    /// <summary>
    /// How <see cref="IDSExperiment.GetItem"/> and <see cref="IDSProject.GetItem"/> match the pattern item
    /// (0x45 = name, type and storage path).
    /// </summary>
    [Flags]
    public enum FilterFlags
    {
        /// <summary>Match the item's name (the file name).</summary>
        FLTR_GETFILE = 0x01,

        /// <summary>Compare names without regard to case.</summary>
        FLTR_SORT_BYNAME = 0x02,

        /// <summary>Match the item's type.</summary>
        FLTR_TYPE = 0x04,

        /// <summary>Match the item's storage path.</summary>
        FLTR_STORAGE_PATH = 0x40,
    }

    /// <summary>
    /// The modification state of a navigator item (the value of <see cref="IDSNavigatorItem.Modified"/>).
    /// </summary>
    public enum ModifyState
    {
        /// <summary>Not modified.</summary>
        MODIFY_STATE_NONE = 0,

        /// <summary>The item's file was modified.</summary>
        MODIFY_STATE_REAL = 1,

        /// <summary>The item's document is modified but not saved yet.</summary>
        MODIFY_STATE_VIRTUAL = 2,
    }

    /// <summary>
    /// The synchronization state image of a linked layout's navigator item.
    /// </summary>
    public enum DSLayoutState
    {
        /// <summary>The local layout and its linked source are the same.</summary>
        cDSLayoutNoChanges = 0,
    }

    /// <summary>
    /// Why a project, an experiment or an item is updated. Names that stand for the same reason share one value
    /// (experiment events use Create/Load/Close, project events Created/Opened/Closed).
    /// </summary>
    public enum UpdateReason
    {
        /// <summary>Created.</summary>
        Create = 1,

        /// <summary>Created; the same as <see cref="Create"/>.</summary>
        Created = Create,

        /// <summary>Loaded (opened, activated).</summary>
        Load = 2,

        /// <summary>Opened; the same as <see cref="Load"/>.</summary>
        Opened = Load,

        /// <summary>Closed.</summary>
        Close = 3,

        /// <summary>Closed; the same as <see cref="Close"/>.</summary>
        Closed = Close,

        /// <summary>Saved.</summary>
        Save = 4,

        /// <summary>Copied (renamed or duplicated).</summary>
        Copy = 5,
    }

    /// <summary>
    /// Where an item is added to or removed from.
    /// </summary>
    public enum ItemScope
    {
        /// <summary>An experiment.</summary>
        Experiment = 0,

        /// <summary>The project (shared by all experiments).</summary>
        Project = 1,
    }

    /// <summary>
    /// What a wizard is shown for.
    /// </summary>
    public enum WizardType
    {
        /// <summary>A new project.</summary>
        NewProject = 0,

        /// <summary>A new experiment.</summary>
        NewExperiment = 1,
    }

    /// <summary>
    /// What happened to a tree node of the navigator.
    /// </summary>
    public enum TreeExpandOptions
    {
        /// <summary>The node was collapsed.</summary>
        Collapse = 0,

        /// <summary>The node was expanded.</summary>
        Expand = 1,
    }
}
