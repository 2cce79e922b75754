using System.Drawing;
using torneTec.Common.Automation.Events;
using torneTec.Common.FrameComponent;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization.Layouter
{
    #region Delegates

    /// <summary>
    /// Handles a connection event of a layout: a variable connected to (or disconnected from) an instrument.
    /// </summary>
    /// <param name="lay">The layout.</param>
    /// <param name="instrument">The instrument.</param>
    /// <param name="connectionObject">The connection.</param>
    /// <param name="propertyName">The connected property of the instrument.</param>
    /// <param name="variable">The variable.</param>
    public delegate void ConnectionEventHandler(ILayoutDocument lay, object instrument, object connectionObject, string propertyName, object variable);

    /// <summary>
    /// Handles the export or import of a layout.
    /// </summary>
    /// <param name="lay">The layout.</param>
    /// <param name="path">The file the layout was exported to or imported from.</param>
    public delegate void DocumentExportEventHandler(ILayoutDocument lay, string path);

    /// <summary>
    /// Handles an event that passes a string (a title or a file name).
    /// </summary>
    /// <param name="value">The string.</param>
    public delegate void StringEventHandler(string value);

    /// <summary>
    /// Handles a change of a size (window or content size of a layout).
    /// </summary>
    /// <param name="size">The new size.</param>
    public delegate void SizeChangedDelegate(Size size);

    /// <summary>
    /// Handles the closing of a layout; the handler can cancel it.
    /// </summary>
    /// <param name="e">The closing arguments.</param>
    public delegate void DocumentClosingEventHandler(ILayoutDocumentClosingEventArgs e);

    #endregion

    /// <summary>
    /// A layout: a document window with instruments connected to variables.
    /// </summary>
    public interface ILayoutDocument
    {
        /// <summary>Gets the layout's commands.</summary>
        ICommandManager CommandManager { get; }

        /// <summary>Gets or sets whether the layout has unsaved changes.</summary>
        bool Dirty { get; set; }

        /// <summary>Gets the grid the instruments are arranged on.</summary>
        ILayoutGrid Grid { get; }

        /// <summary>Gets the instrument container of the layout.</summary>
        object InstrumentContainer { get; }

        /// <summary>Gets or sets whether the layout window is the active one.</summary>
        bool IsActive { get; set; }

        /// <summary>Gets whether the layout is linked with another layout file.</summary>
        bool IsLinked { get; }

        /// <summary>Gets whether the layout file is read-only.</summary>
        bool IsReadOnly { get; }

        /// <summary>Gets the automation information of the layout.</summary>
        IAutomationInfoProvider LayoutAutomationInfo { get; }

        /// <summary>Gets or sets whether the layout is locked against editing.</summary>
        bool Locked { get; set; }

        /// <summary>Gets the file name of the layout.</summary>
        string Name { get; }

        /// <summary>Gets the properties of the layout shown in the property grid.</summary>
        ILayoutProperties Properties { get; }

        /// <summary>Gets the script of the layout (the object automation passes in layout events).</summary>
        object Script { get; }

        /// <summary>Gets the data source switch of the layout's instruments.</summary>
        ISwitchDataSource SwitchDataSource { get; }

        /// <summary>Gets or sets the unique title of the layout.</summary>
        string Title { get; set; }

        /// <summary>Gets the unique id of the layout.</summary>
        string UUID { get; }

        /// <summary>Activates the layout window and shows it.</summary>
        void Activate();

        /// <summary>Closes the layout window.</summary>
        /// <param name="saveChanges">Whether changes are saved.</param>
        void Close(bool saveChanges);

        /// <summary>Loads the layout from a file.</summary>
        /// <param name="documentFile">The layout file.</param>
        /// <returns><c>true</c> if the layout was loaded.</returns>
        bool ReadDocumentFile(string documentFile);

        /// <summary>Removes the layout from the experiment.</summary>
        /// <param name="removeFromHardDisk">Whether the layout file is deleted too.</param>
        void Remove(bool removeFromHardDisk);

        /// <summary>Renames the layout.</summary>
        /// <param name="newName">The new name.</param>
        /// <returns><c>true</c> if the layout was renamed.</returns>
        bool SetName(string newName);

        /// <summary>Saves the layout.</summary>
        void Save();

        /// <summary>Saves the changes of the layout.</summary>
        /// <param name="saveBehavior">Whether to ask the user first.</param>
        /// <returns><c>true</c> if the layout was saved.</returns>
        bool SaveChanges(SaveBehavior saveBehavior);
    }

    /// <summary>
    /// The events of a layout.
    /// </summary>
    public interface ILayoutDocumentEvents
    {
        /// <summary>Occurs when the layout was closed.</summary>
        event DocumentEventHandler Closed;

        /// <summary>Occurs when the layout is about to be closed.</summary>
        event DocumentClosingEventHandler Closing;

        /// <summary>Occurs when the layout was exported.</summary>
        event DocumentExportEventHandler Exported;

        /// <summary>Occurs when the layout was opened.</summary>
        event DocumentEventHandler Opened;

        /// <summary>Occurs when the size of the layout window changed.</summary>
        event SizeChangedDelegate SizeChanged;

        /// <summary>Occurs when the content size of the layout changed.</summary>
        event SizeChangedDelegate ContentSizeChanged;

        /// <summary>Occurs when the title of the layout changed.</summary>
        event StringEventHandler TitleChanged;
    }

    /// <summary>
    /// The arguments of the closing event of a layout.
    /// </summary>
    public interface ILayoutDocumentClosingEventArgs
    {
        /// <summary>Gets or sets whether closing is cancelled.</summary>
        bool Cancel { get; set; }

        /// <summary>Gets the closing layout.</summary>
        ILayoutDocument Layout { get; }

        /// <summary>Gets or sets whether the user is asked to save changes.</summary>
        bool PromptDialog { get; set; }

        /// <summary>Gets or sets whether changes are saved.</summary>
        bool SaveChanges { get; set; }
    }

    /// <summary>
    /// The content size of a layout (the area the instruments may use).
    /// </summary>
    public interface ILayoutDocumentContentSize
    {
        /// <summary>Gets whether the layout is open (its instrument container exists).</summary>
        bool IsOpen { get; }

        /// <summary>Gets or sets whether the content size is fixed.</summary>
        bool Fixed { get; set; }

        /// <summary>Gets or sets the content size.</summary>
        Size Size { get; set; }
    }

    /// <summary>
    /// The grid of a layout.
    /// </summary>
    public interface ILayoutGrid
    {
        /// <summary>Gets or sets whether the grid is shown and instruments snap to it.</summary>
        bool Enabled { get; set; }

        /// <summary>Gets or sets the grid size.</summary>
        Size Size { get; set; }
    }

    /// <summary>
    /// The properties of a layout shown in the property grid.
    /// </summary>
    public interface ILayoutProperties
    {
        /// <summary>Gets or sets the layout name (renames the layout).</summary>
        string Name { get; set; }

        /// <summary>Gets or sets the background color.</summary>
        Color BackgroundColor { get; set; }

        /// <summary>Gets or sets the description.</summary>
        string Description { get; set; }

        /// <summary>Gets or sets whether the grid is switched on.</summary>
        bool GridEnabled { get; set; }

        /// <summary>Gets or sets the grid size.</summary>
        Size GridSize { get; set; }

        /// <summary>Gets or sets whether the layout is locked.</summary>
        bool Locked { get; set; }

        /// <summary>Gets or sets whether the selection helper (grabbers) is shown.</summary>
        bool SelectionHelperEnabled { get; set; }
    }

    /// <summary>
    /// The site of a layout that instruments ask for its visibility and version support.
    /// </summary>
    public interface ILayoutDocumentSite
    {
        /// <summary>Occurs when the visibility of the layout window changed.</summary>
        event System.EventHandler<VisibilityChangedEventArgs> VisibilityChanged;

        /// <summary>Gets whether the layout window is visible (not covered).</summary>
        bool Visible { get; }

        /// <summary>Checks whether an instrument list version is still supported.</summary>
        bool InstrumentListVersionSupported(int version);
    }
}
