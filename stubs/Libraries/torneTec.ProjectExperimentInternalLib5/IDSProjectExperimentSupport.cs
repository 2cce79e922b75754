// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the interfaces a component
// hands to the project manager so that it can put items into the navigator, give them commands and store its
// project and experiment information.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A component's support of projects and experiments: its navigator items, their commands and its information
    /// in the project and experiment files.
    /// </summary>
    [System.Runtime.InteropServices.Guid("629B4CA2-1A16-4AB3-9ACE-AF13AB8EEBA5")]
    public interface IDSProjectExperimentSupport
    {
        /// <summary>Tells whether the component handles a file dropped or added below an item.</summary>
        /// <returns>Not 0 if the component handles the file.</returns>
        int CanHandleFile(string fileName, IDSNavigatorItem parentItem);

        /// <summary>An item of the component is inserted into the navigator.</summary>
        /// <returns>Not 0 if the component accepted the item.</returns>
        int InsertItem(IDSNavigatorItem item, IDSNavigatorItem parentItem, int flags);

        /// <summary>An item of the component is removed from the navigator.</summary>
        /// <returns>Not 0 if the component released the item.</returns>
        int RemoveItem(IDSNavigatorItem item);

        /// <summary>An item of the component is updated.</summary>
        /// <returns>Not 0 if the component updated the item.</returns>
        int UpdateItem(IDSNavigatorItem item);

        /// <summary>Executes a command of an item's context menu.</summary>
        void Command(IDSNavigatorItem item, string commandId);

        /// <summary>Gets the context-menu commands of an item.</summary>
        /// <param name="item">The item.</param>
        /// <param name="commands">The captions.</param>
        /// <param name="ids">The command ids, one per caption.</param>
        /// <param name="keys">The shortcut keys, one per caption (0 for none).</param>
        /// <param name="defaultValue">The id of the default command (shown bold, run on double-click).</param>
        void ProvideCommands(IDSNavigatorItem item, out IStrings commands, out IStrings ids, out ILongs keys, out string defaultValue);

        /// <summary>Gets a service of the component for an item (e.g. a file provider).</summary>
        /// <returns>The service object, or null.</returns>
        object GetService(ref Guid guid, IDSNavigatorItem item);

        /// <summary>Gets the wizard pages the component adds for a purpose.</summary>
        void ProvideWizardPages(WizardType purpose, out IUnknowns objects, out ILongs priorities);

        /// <summary>Gets the files an item depends on implicitly.</summary>
        /// <returns>The full paths, or null.</returns>
        IStrings QueryImplicitlyDependentFiles(IDSNavigatorItem item);

        /// <summary>Reads the component's section of the project file.</summary>
        void ReadProjectInformation(IDSSerialize stream);

        /// <summary>Writes the component's section of the project file.</summary>
        void SaveProjectInformation(IDSSerialize stream);

        /// <summary>Reads the component's section of the experiment file.</summary>
        void ReadExperimentInformation(IDSSerialize stream);

        /// <summary>Writes the component's section of the experiment file.</summary>
        void SaveExperimentInformation(IDSSerialize stream);
    }

    /// <summary>
    /// A component's support of projects and experiments with commands on several items, reports and linked files.
    /// </summary>
    public interface IDSProjectExperimentSupport6 : IDSProjectExperimentSupport
    {
        /// <summary>Activates (shows) the item with the given name.</summary>
        void ActivateItemByName(string itemName);

        /// <summary>Executes a command on several selected items.</summary>
        void CommandMultipleItems(IUnknowns items, string commandId);

        /// <summary>Gets the context-menu commands common to several selected items.</summary>
        void ProvideCommandsMultipleItems(IUnknowns items, out IStrings commands, out IStrings ids, out ILongs keys, out string defaultValue);

        /// <summary>Gets the report contents the component offers.</summary>
        void GetReportContentProviders(out IStrings displayNames, out IStrings settings);

        /// <summary>Shows the settings of a report content.</summary>
        /// <returns>The new settings, or null if cancelled.</returns>
        string EditReportSettings(string displayName);

        /// <summary>Writes a report content.</summary>
        void CreateReport(string displayName, IDSReportCollector reportStream);

        /// <summary>Gets the keys of the component's open documents ("component|key").</summary>
        string[] GetOpenDocumentKeys();

        /// <summary>Lets the component write a file to disk so that another program can use it.</summary>
        /// <returns>0 on success.</returns>
        int ReleaseFileForExternalUse(string fileName);

        /// <summary>The file of an item changed on disk (e.g. its linked source); the component reloads it.</summary>
        void ReloadItemData(IDSNavigatorItem item);

        /// <summary>The component writes the data of an item to its file.</summary>
        void SaveItemData(IDSNavigatorItem item);
    }

    /// <summary>
    /// The services a component offers to the project manager for its experiments. The project manager asks for it by
    /// its GUID (see XDeskLayouter.GetInterface); it has no member the component's code calls.
    /// </summary>
    [System.Runtime.InteropServices.Guid("96316912-C126-4DFE-9FD3-54778822B828")]
    public interface IDSProjectExperimentServices
    {
    }

    /// <summary>
    /// Collects the contents of a report.
    /// </summary>
    public interface IDSReportCollector
    {
    }

    /// <summary>
    /// The local (per user) settings of the active experiment.
    /// </summary>
    public interface IDSLocalExperimentSettings
    {
        /// <summary>Gets the settings stream, positioned at its root section.</summary>
        IDSSerialize Stream { get; }
    }
}
