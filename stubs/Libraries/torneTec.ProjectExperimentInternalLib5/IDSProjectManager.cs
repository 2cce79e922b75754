// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the project manager, its
// projects and experiments, and the events it raises to the sinks advised at it.
// The project manager is an IConnectionPointContainer (System.Runtime.InteropServices.ComTypes): a component finds
// the connection point of IDSProjectManagerEvents and advises its sink there (see DSConnectionPoint).
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// The frame's project manager.
    /// </summary>
    public interface IDSProjectManager
    {
        /// <summary>Creates a new navigator item, not yet added to a project or experiment.</summary>
        /// <returns>The item (an <see cref="IDSNavigatorItem7"/>).</returns>
        IDSNavigatorItem NewItem();

        /// <summary>Redraws the navigator views.</summary>
        void RefreshViews();

        /// <summary>Adds an icon for navigator items.</summary>
        /// <param name="icon">The icon handle (HICON).</param>
        /// <returns>The id to put into <see cref="IDSNavigatorItem6.Icon"/>.</returns>
        int AddIcon(object icon);
    }

    /// <summary>
    /// The project manager with overlay icons.
    /// </summary>
    public interface IDSProjectManager6 : IDSProjectManager
    {
        /// <summary>Adds an overlay icon for navigator items.</summary>
        /// <param name="icon">The icon handle (HICON).</param>
        /// <returns>The id to put into <see cref="IDSNavigatorItem7.OverlayImage"/>.</returns>
        int AddOverlayIcon(IntPtr icon);
    }

    /// <summary>
    /// A project: experiments and the items they share.
    /// </summary>
    public interface IDSProject
    {
        /// <summary>Gets the project's name.</summary>
        string Name { get; }

        /// <summary>Gets the root folder of the project.</summary>
        string ProjectRoot { get; }

        /// <summary>Adds an item to the project.</summary>
        /// <param name="item">The new item.</param>
        /// <param name="parent">The parent item.</param>
        void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent);

        /// <summary>Finds the item of the project that matches the pattern item.</summary>
        /// <param name="pattern">An item whose properties are matched as the filter says.</param>
        /// <param name="filter">A combination of <see cref="FilterFlags"/>.</param>
        /// <param name="reserved">Reserved; 0.</param>
        /// <returns>The item found, or null.</returns>
        IDSNavigatorItem GetItem(IDSNavigatorItem pattern, int filter, int reserved);
    }

    /// <summary>
    /// An experiment of a project.
    /// </summary>
    public interface IDSExperiment
    {
        /// <summary>Gets the experiment's name.</summary>
        string Name { get; }

        /// <summary>Gets a value (not 0) telling that the experiment is the active one.</summary>
        int Active { get; }

        /// <summary>Gets the project the experiment belongs to.</summary>
        IDSProject Project { get; }

        /// <summary>Gets the folder in which a component stores its files of a kind.</summary>
        /// <param name="componentName">The component's name.</param>
        /// <param name="extension">The extension of the files, e.g. ".lay".</param>
        /// <param name="reserved">Reserved; 0.</param>
        /// <returns>The folder.</returns>
        string GetStoragePath(string componentName, string extension, int reserved);

        /// <summary>
        /// Gets the root item of a component in this experiment: one folder item per component, the same object each
        /// time (callers compare it with ==), whichever extension is asked for.
        /// </summary>
        /// <param name="componentName">The component's name.</param>
        /// <param name="extension">The extension of the files the caller means (e.g. ".lay"); may be empty.</param>
        /// <returns>The root item.</returns>
        IDSNavigatorItem GetRootItem(string componentName, string extension);

        /// <summary>Adds an item to the experiment.</summary>
        /// <param name="item">The new item.</param>
        /// <param name="parent">The parent item.</param>
        void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent);

        /// <summary>Finds the item of the experiment that matches the pattern item.</summary>
        /// <param name="pattern">An item whose properties are matched as the filter says.</param>
        /// <param name="filter">A combination of <see cref="FilterFlags"/>.</param>
        /// <param name="reserved">Reserved; 0.</param>
        /// <returns>The item found, or null.</returns>
        IDSNavigatorItem GetItem(IDSNavigatorItem pattern, int filter, int reserved);

        /// <summary>Tells whether a file belongs to the experiment.</summary>
        /// <param name="fileName">The full path of the file.</param>
        /// <returns>Not 0 if the experiment contains the file.</returns>
        int Contains(string fileName);
    }

    /// <summary>
    /// The events of the project manager (the sink advised at its connection point).
    /// </summary>
    [System.Runtime.InteropServices.Guid("E9B9185A-4EA3-415E-8CF4-8011F5C1E5B8")]
    public interface IDSProjectManagerEvents
    {
        /// <summary>A project is about to be updated.</summary>
        void ProjectUpdating(IDSProject project, UpdateReason reason);

        /// <summary>A project was updated.</summary>
        void ProjectUpdated(IDSProject project, UpdateReason reason);

        /// <summary>An experiment is about to be updated.</summary>
        void ExperimentUpdating(IDSExperiment experiment, UpdateReason reason);

        /// <summary>An experiment was updated.</summary>
        void ExperimentUpdated(IDSExperiment experiment, UpdateReason reason);

        /// <summary>An item is about to be added.</summary>
        void ItemAdding(IDSNavigatorItem item, ItemScope scopeAddingInto);

        /// <summary>An item was added.</summary>
        void ItemAdded(IDSNavigatorItem item);

        /// <summary>An item is about to be removed.</summary>
        void ItemRemoving(IDSNavigatorItem item, int fileWillBeDeleted);

        /// <summary>An item was removed.</summary>
        void ItemRemoved(IDSNavigatorItem item, ItemScope scopeRemovedFrom, int fileWillBeDeleted);

        /// <summary>An item is about to be updated.</summary>
        void ItemUpdating(IDSNavigatorItem item, UpdateReason reason);

        /// <summary>An item was updated.</summary>
        void ItemUpdated(IDSNavigatorItem item, UpdateReason reason);

        /// <summary>The navigator got the focus.</summary>
        void GainFocus(NavigatorItems selectedItems, int newCookie);

        /// <summary>The navigator lost the focus.</summary>
        void LoseFocus(NavigatorItems selectedItems, int newCookie);

        /// <summary>The project root folder is about to change.</summary>
        void ProjectRootUpdating();

        /// <summary>The project root folder changed.</summary>
        void ProjectRootUpdated();
    }

    /// <summary>
    /// The further events of the project manager: backups and finished actions.
    /// </summary>
    public interface IDSProjectManagerEvents4 : IDSProjectManagerEvents
    {
        /// <summary>A project is about to be opened from a backup archive.</summary>
        void ProjectOpeningFromBackup(string projectName, string fullArchivePath);

        /// <summary>A project was opened from a backup archive.</summary>
        void ProjectOpenedFromBackup(IDSProject project, string fullArchivePath);

        /// <summary>The active project is about to be backed up.</summary>
        void ActiveProjectBackingUp(string fullArchivePath);

        /// <summary>The active project was backed up.</summary>
        void ActiveProjectBackedUp(string fullArchivePath);

        /// <summary>An action on a project finished (called once per turn).</summary>
        /// <returns>The sink's result for this turn.</returns>
        int ProjectActionFinished(IDSProject project, UpdateReason reason, int turn);

        /// <summary>An action on an experiment finished (called once per turn).</summary>
        /// <returns>The sink's result for this turn.</returns>
        int ExperimentActionFinished(IDSExperiment experiment, UpdateReason reason, int turn);
    }
}
