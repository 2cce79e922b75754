/*
 * Hosts one layout as a Windows Forms control that owns an instrument manager and its container
 * window, the current interaction mode (Uip), a set of client components through which instruments
 * reach services, and the layout's commands. Initialize wires these in the constructor; SetSite
 * binds a frame window site and registers commands, CreateWindow shows the container, and
 * CloseInternal with UnInitialize tears them down. ReadDocumentFile passes a file through Load to
 * a version-specific reader of BinaryFormatter fields, which Save writes in the same order ahead
 * of the instrument data. Connections travel in a separate ConnectionFile stream keyed by the
 * title and attached as a ConnectionSerializer only during load or save.
 */
using System;
using System.Collections.Generic;    
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using torneTec.Common;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Events;
using torneTec.Common.FrameComponent;
using torneTec.Common.InterfaceDefinitions.ExperimentServices;
using torneTec.Common.Keyboard;
using torneTec.Common.MessageHandler;
using torneTec.Common.Serialization;
using torneTec.Common.Types.Utilities;
using torneTec.Common.UndoService;
using torneTec.ControlDesk.VariableAccessManager;
using torneTec.Common.VariableAccessLib;
using torneTec.Common.Visualization.Layouter;
using torneTec.ProjectExperiment;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter.Dialogs;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.UIAutomation;
using LayouterResources = torneTec.Visualization.Layouter.Properties.Resources;
namespace torneTec.Visualization.Layouter
{
    public partial class LayoutDocument : Control, IDocumentWindow, IWindow, ILayoutDocument, ILayoutDocumentEvents,
        ILayoutDocumentContentSize, ICommandTarget, IMessageProcessing, IMessageFilter,
        ILayoutContext, IGlobalSearchLayout
    {
        /// <summary>
        /// Win32 message through which accessibility clients ask a window for its automation
        /// object; WndProc answers it only when the request targets the UI Automation root.
        /// </summary>
        private const int WM_GETOBJECT = 0x003D;
        /// <summary>
        /// Win32 key-down message id; HandleMessage hands only messages with this id to the global
        /// shortcut handler, all others are reported as not handled.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        /// <summary>
        /// UI Automation root object id as it arrives in the message LParam; only WM_GETOBJECT
        /// requests carrying exactly this value get the LayoutDocumentProvider.
        /// </summary>
        private const long UiaRootObjectId = -25;

        /// <summary>
        /// Brush that paints the layout background; the BackgroundColor setter and the loaders keep
        /// it in step with backgroundColor, LayoutDocument_PaintBackground uses it and UnInitialize
        /// disposes it.
        /// </summary>
        private Brush backgroundBrush;
        private Color backgroundColor;
        /// <summary>
        /// Per-document command table, built by AddLayoutCommands during SetSite and released in
        /// UnInitialize; GetCommand and CommandManager return null while it is null.
        /// </summary>
        private CommandManager commandManager;
        private ContainerWindowSite containerWindowSite;
        private ContextMenuProvider contextMenuProvider;
        private string fileName;
        private LayoutGrid grid;
        /// <summary>
        /// Taken from the current Uip mode in InitializeUipMode and cleared together with it; the
        /// cut, copy, paste and delete enabled states ask it what is allowed, and report false
        /// while it is null.
        /// </summary>
        private IInstrumentationProcessControl instrumentationProcessControl;
        private InstrumentRelatedFileManager instrumentRelatedFileManager;
        /// <summary>
        /// Backing field of Dirty; several paths write it directly to change the state without the
        /// site, navigator and experiment notifications that the Dirty setter sends.
        /// </summary>
        private bool isDirty;
        private bool isLocked;
        /// <summary>
        /// Exists only when automation is supported and CreateAutomationInfoProvider has run;
        /// CloseInternal closes its event source, disposes it and sets it back to null.
        /// </summary>
        private LayoutAutomationInfoProvider layoutAutomationInfoProvider;
        private LayoutProperties layoutProperties;
        /// <summary>
        /// Created lazily by the Provider property on the first UI Automation root request and set
        /// back to null by CloseInternal.
        /// </summary>
        private LayoutDocumentProvider provider;
        private SnapComponent snapComponent;
        private string title;
        /// <summary>
        /// Site handed to the instrument manager at the end of Initialize; SetSite passes it the
        /// frame window site as well, and UnInitialize disposes it.
        /// </summary>
        private LayoutDocumentSite layoutDocumentSite;
        /// <summary>
        /// Set on the first disposing call so that repeated Dispose calls close the layout at most
        /// once.
        /// </summary>
        private bool isLayoutDisposed;
        /// <summary>
        /// Passed to the CurrentKeyboardContextProvider that Initialize registers as a client
        /// component.
        /// </summary>
        private readonly LayouterKeyboardContext keyboardContextOld = new LayouterKeyboardContext();
        /// <summary>
        /// Starts as an empty string so Save always has a string to serialize even when no
        /// description was ever set.
        /// </summary>
        private string description = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        public LayoutDocument()
        {
            // All components are created and wired here, so a new document is fully set up but not
            // yet open; IsOpen only becomes true in CreateWindow.
            Initialize();
        }
        /// <summary>
        /// Triggered when a document is closed.
        /// </summary>
        public event DocumentEventHandler Closed;
        /// <summary>
        /// Triggered when a document is about to be closed.
        /// </summary>
        public event DocumentClosingEventHandler Closing;
        /// <summary>
        /// called after document export
        /// </summary>
        public event DocumentExportEventHandler Exported;
        /// <summary>
        /// Triggered when a document is opened.
        /// </summary>
        public event DocumentEventHandler Opened;
        /// <summary>
        /// Triggered when the window size changed
        /// </summary>
        public event SizeChangedDelegate SizeChanged;
        /// <summary>
        /// Triggered when the content size of the window changed
        /// </summary>
        public event SizeChangedDelegate ContentSizeChanged;
        /// <summary>
        /// Triggered when the title of the window changed
        /// </summary>
        public event StringEventHandler TitleChanged;
        /// <summary>
        /// Raised by the FileName setter with the previous file name, after the new name has been
        /// stored.
        /// </summary>
        internal event DocumentStringEventHandler FileNameChanged;
        /// <summary>
        /// These three connection events re-raise the instrument manager's connection events with
        /// this document prepended, and only when both the sender and the event arguments are
        /// non-null.
        /// </summary>
        internal event ConnectionEventHandler ConnectionAdded;
        internal event ConnectionEventHandler ConnectionDeleting;
        internal event ConnectionEventHandler ConnectionInvalid;
        #region Properties
        /// <summary>
        /// Gets the Command Manager.
        /// </summary>
        public ICommandManager CommandManager
        {
            get
            {
                // Null before SetSite has run and again after UnInitialize.
                return commandManager;
            }
        }
        /// <summary>
        /// Gets the commands.
        /// </summary>
        public FrameCommandBindings Commands { get; private set; }
        /// <summary>
        /// Static list of command ids; all of them except Layouter.InsertInstrument are registered
        /// on each document by AddLayoutCommands.
        /// </summary>
        internal static string[] DocumentCommands { get; } = new string[]
        {
            "Layouter.Instruments.SendToBack",
            "Layouter.Instruments.BringToFront",
            "Layouter.Instruments.MoveUp",
            "Layouter.Instruments.MoveDown",
            "Layouter.DeleteInvalidConnections",
            "Layouter.InsertInstrument",
            "Visualization.UipBase.ViewProperties",
            "Layouter.ToggleGrid",
            "Layouter.ExportLayout",
            "Layouter.ActivateLayout",
            "Layouter.ToggleLockLayout",
            "Layouter.CreateLayoutCopy",
            "Layouter.CreatePyhtonReference",
            "Layouter.CloseLayout",
            "Layouter.SwitchDataSource",
            "Layouter.Synchronize",
        };
        /// <summary>
        /// Gets or sets the dirty state.
        /// </summary>
        public bool Dirty
        {
            get { return isDirty; }
            set
            {
                // Only a real change is processed, and only while the document is open; before
                // CreateWindow or after closing the value is ignored and isDirty keeps its old
                // value.
                if (isDirty != value && IsOpen == true)
                {
                    // Clearing the flag is always allowed, but setting it requires the full
                    // feature set, so in a restricted edition this setter never marks a layout
                    // dirty.
                    if (value == false || VisualizationFeatures.Full)
                    {
                        isDirty = value;
                        // The frame window site shows the modified marker only when a site has
                        // been set.
                        if (WindowSite != null)
                        {
                            WindowSite.IsModified = value;
                        }
                        // The project navigator item is looked up by title and gets Modified 1 or
                        // 0; marking the layout dirty also marks the active experiment dirty,
                        // while clearing it leaves the experiment alone.
                        if (Configuration.Instance.NavigatorSupported == true)
                        {
                            ProjectNavigatorLayoutItem element = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Title);
                            if (element != null && element.Item != null)
                            {
                                element.Item.Modified = value ? 1 : 0;
                            }
                            if (value == true)
                            {
                                LayouterExperimentAccess.Instance.SetDirty(LayouterExperimentAccess.Instance.ActiveExperiment);
                            }
                        }
                        // The layout navigator item for this title refreshes its elements and
                        // content so it reflects the new state.
                        if (Configuration.Instance.LayoutNavigatorSupported == true)
                        {
                            LayoutNavigatorLayoutItem item = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(Title);
                            if (item != null)
                            {
                                item.UpdateElements();
                                item.OnContentChanged();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets the grid to arrange instruments in the windows.
        /// </summary>
        public ILayoutGrid Grid
        {
            get
            {
                return grid;
            }
        }
        /// <summary>
        /// Gets the icon of the document.
        /// </summary>
        public Icon Icon
        {
            get
            {
                return LayouterResources.LayoutIcon;
            }
        }
        /// <summary>
        /// Gets the instrument container.
        /// </summary>
        public object InstrumentContainer
        {
            get
            {
                return InstrumentContainerInternal;
            }
        }
        /// <summary>
        /// Gets whether the document window is active.
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Gets, whether the layout is linked with another layout file.
        /// </summary>
        public bool IsLinked
        {
            get
            {
                return string.IsNullOrWhiteSpace(LinkedLayoutFilename) == false;
            }
        }
        /// <summary>
        /// Gets, whether the layout is opened as read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return File.Exists(fileName) && File.GetAttributes(fileName).HasFlag(FileAttributes.ReadOnly);
            }
        }
        /// <summary>
        /// Gets the keyboard context of the document window.
        /// </summary>
        public torneTec.Common.FrameComponent.IKeyboardContext KeyboardContext
        {
            get
            {
                return GetKeyboardContext();
            }
        }
        /// <summary>
        /// Gets the automation information.
        /// </summary>
        public IAutomationInfoProvider LayoutAutomationInfo
        {
            get
            {
                return layoutAutomationInfoProvider;
            }
        }
        /// <summary>
        /// Gets or sets the locking state of the layout.
        /// </summary>
        public bool Locked
        {
            get { return isLocked; }
            set
            {
                // Assigning the current value does nothing, so no mode switch, dirty marking or
                // icon update happens.
                if (value != isLocked)
                {
                    // switch Uip mode if required
                    if (isLocked)
                    {
                        // isLocked still holds the old state here: true means the layout is being
                        // unlocked, so the default editing mode is installed and undo recording is
                        // switched back on.
                        InitializeUipMode(Configuration.Instance.DefaultUIPMode as ModeBase);
                        if (UndoStack != null)
                        {
                            UndoStack.IsActive = true;
                        }
                    }
                    else
                    {
                        // Locking installs the configured locked mode and switches undo recording
                        // off; a configured mode that is not a ModeBase leaves the current mode in
                        // place.
                        InitializeUipMode(Configuration.Instance.LockedLayoutMode as ModeBase);
                        if (UndoStack != null)
                        {
                            UndoStack.IsActive = false;
                        }
                    }

                    // Dirty is set before isLocked changes; it only has an effect while the
                    // document is open and, because it sets true, only with the full feature set.
                    Dirty = true;
                    isLocked = value;
                    // The property grid is notified after the field holds the new value, so it
                    // reads the updated state.
                    UpdatePGridProperty("Locked");

                    // Icons change only when the site has a workbook tab; the frame site, the tab,
                    // the project navigator item and the layout navigator item all receive the
                    // locked or the normal icon.
                    if (WindowSite?.WorkbookTab != null)
                    {
                        ProjectNavigatorLayoutItem item = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Title);
                        LayoutNavigatorLayoutItem layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(Title);
                        if (isLocked == true)
                        {
                            (WindowSite as IIconHolder).AddIcon(LayouterResources.LockedLayoutModeImage);
                            (WindowSite.WorkbookTab as IIconHolder).AddIcon(LayouterResources.LockedLayoutModeImage);

                            if (item != null)
                            {
                                item.Item.Icon = LayouterExperimentAccess.Instance.LockedLayoutIconId;
                            }
                            if (layoutItem != null)
                            {
                                layoutItem.Icon = LayouterResources.LockedLayoutModeImage;
                                layoutItem.UpdateElements();
                                layoutItem.OnContentChanged();
                            }
                        }
                        else
                        {
                            (WindowSite as IIconHolder).AddIcon(Icon);
                            (WindowSite.WorkbookTab as IIconHolder).AddIcon(Icon);

                            if (item != null)
                            {
                                item.Item.Icon = LayouterExperimentAccess.Instance.LayoutIconId;
                            }
                            if (layoutItem != null)
                            {
                                layoutItem.Icon = LayouterResources.LayoutImage;
                                layoutItem.UpdateElements();
                                layoutItem.OnContentChanged();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets the layout properties.
        /// </summary>
        public ILayoutProperties Properties
        {
            get
            {
                return layoutProperties;
            }
        }
        /// <summary>
        /// Gets the switch data source.
        /// </summary>
        public ISwitchDataSource SwitchDataSource { get; private set; }
        string ILayoutContext.Name
        {
            get { return Title; }
        }
        /// <summary>
        /// Gets or sets the unique title. The title must be unique between all windows,
        /// because it is used by automation as object name.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                // Assigning an equal title does nothing, so no tracker, connection or event work
                // is done.
                if (title != value)
                {
                    // A first assignment, when the old title is blank, only stores the value:
                    // there is no tracker key, unique-id entry or connection stream under an old
                    // name to move yet.
                    bool wasEmpty = string.IsNullOrWhiteSpace(title);

                    // The tracker key and the unique-id string are moved from the old to the new
                    // title; while SuppressTitleChanges is set all of this bookkeeping is skipped.
                    if(wasEmpty == false && XDeskLayouterHelpers.SuppressTitleChanges == false)
                    {
                        VirtualObjectTracker.Instance.UpdateKey(title, value);
                        LayoutUniqueIDAgent.Instance.UpdateString(UniqueID, value, title);

                        // Try to update the title for possible used connection streams
                        ConnectionFile file = ConnectionFileProvider.Instance.GetConnectionFile(this, ItemLocation.Experiment);
                        // Connection streams are stored under the layout title, so a stream found
                        // under the old name is removed, renamed and added back; without a
                        // connection file or stream nothing is moved.
                        ConnectionStream stream = file?.GetConnectionStream(title, false);
                        if (stream != null)
                        {
                            file.RemoveConnectionStream(title);
                            stream.Name = value;
                            file.Add(stream);
                        }
                    }

                    // The field is assigned before the notifications below, so every handler
                    // already sees the new title.
                    title = value;

                    if (wasEmpty == false && XDeskLayouterHelpers.SuppressTitleChanges == false)
                    {
                        // Automation listeners hear of the rename only for real renames, not for
                        // the first assignment.
                        layoutAutomationInfoProvider?.OnEventSourceNameChanged();
                    }
                    if (WindowSite != null)
                    {
                        // The window caption follows the title whenever a site is attached.
                        WindowSite.Caption = value;
                    }
                    // TitleChanged fires on every change, including the first assignment of a
                    // blank title.
                    TitleChanged?.Invoke(title);

                    // The property grid's Name entry is refreshed only for real renames outside
                    // suppression.
                    if (wasEmpty == false && XDeskLayouterHelpers.SuppressTitleChanges == false)
                    {
                        UpdatePGridProperty("Name");
                    }
                }
            }
        }
        #endregion
        #region IMessageProcessing
        /// <summary>
        /// Executes the command with the given Id.
        /// </summary>
        public bool HandleCommandMessage(string command)
        {
            // Returns false when the instrument manager or its container window is absent;
            // otherwise the container window decides whether it handled the command.
            bool result = false;
            if (InstrumentContainerInternal?.ContainerWindow != null)
            {
                result = InstrumentContainerInternal.ContainerWindow.HandleCommandMessage(command);
            }
            return result;
        }
        /// <summary>
        /// Handle window messages of the container window
        /// </summary>
        public void OnWindowMessage(ref Message msg)
        {
            InstrumentContainerInternal?.ContainerWindow?.OnWindowMessage(ref msg);
        }
        #endregion
        #region IMessageFilter
        /// <summary>
        /// Prefilter the specified message
        /// </summary>
        public void PreFilterMessage(Message msg, ref bool terminate)
        {
            // Adapter for the frame's filter interface: the Windows Forms overload's result
            // becomes the terminate flag.
            terminate = PreFilterMessage(ref msg);
        }
        /// <summary>
        /// Prefilter the specified message
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // Delegates to the container window's message filter; when any object in that chain is
            // null the result is false, so the message continues normally.
            return InstrumentContainerInternal?.ContainerWindow?.MessageFilter?.PreFilterMessage(ref m) ?? false;
        }
        /// <summary>
        /// OnKeyDown etc. doesn't process IM specific keys
        /// </summary>
        public bool HandleMessage(Message m)
        {
            // Key-down messages are offered to the global shortcut handler; the result tells
            // whether a shortcut consumed the key, and every other message returns false.
            return m.Msg == WM_KEYDOWN && GlobalShortcuts.Instance.HandleGlobalShortcuts(m);
        }
        #endregion
        #region ILayoutDocument
        /// <summary>
        /// Activates the document window and displays it.
        /// </summary>
        public void Activate()
        {
            // Skipped while the document is closed, while the experiment is loading, and while
            // several documents are being opened or closed at once; during such batch operations
            // no layout is activated through this method.
            if (IsOpen && !LayouterExperimentAccess.Instance.IsLoading && !XDeskLayouterHelpers.ClosingMultipleDocuments && !XDeskLayouterHelpers.OpeningMultipleDocuments)
            {
                if (WindowSite != null)
                {
                    if (!WindowSite.IsActive || !IsActive)
                    {
                        if (!WindowSite.IsActive)
                        {
                            // Focus taking is turned off only for this activation and restored
                            // afterwards, so the site is brought forward without moving keyboard
                            // focus.
                            WindowSite.FocusOnActivating = false;
                            WindowSite.Activate();
                            WindowSite.FocusOnActivating = true;
                        }

                        // IsActive is set even when only the document flag was stale and the site
                        // was already active.
                        IsActive = true;
                    }
                }
                // The property grid objects are refreshed on every accepted call, even when
                // nothing needed activating.
                UpdatePGridObjects(false);
            }
        }
        /// <summary>
        /// Closes the document window.
        /// </summary>
        /// <param name="saveChanges">Changes are saved if this is true.</param>
        public void Close(bool saveChanges)
        {
            if (IsOpen == true)
            {
                // Listeners hear the deactivation before CloseInternal runs, and CloseInternal can
                // still be cancelled by a Closing handler or by the save prompt.
                InternalLayoutEvents.FireDocumentDeactivating(this);
                CloseInternal(saveChanges);
            }
        }
        /// <summary>
        /// Initializes the LayoutScript.
        /// </summary>
        public void InitializeLayoutScript(bool createLayoutScript = true,
            bool initializeWithBeginInvoke = false)
        {
            // A script is only created when asked for and none exists yet; an existing script is
            // reused and initialized again.
            if (createLayoutScript && LayoutScript == null)
            {
                LayoutScript = new LayoutScript();
            }
            if (LayoutScript != null && InstrumentContainerInternal != null)
            {
                // With initializeWithBeginInvoke the initialization is queued on the container
                // window's message loop and runs later; with a null container window nothing is
                // queued at all.
                if(initializeWithBeginInvoke)
                {
                    InstrumentContainerInternal.ContainerWindow?.BeginInvoke(
                        new Action<LayoutDocument>(LayoutScript.Initialize), this);
                }
                else
                {
                    LayoutScript.Initialize(this);
                }
            }
        }
        /// <summary>
        /// Loads a layout from the specified file. 
        /// </summary>
        /// <param name="documentFile">Specifies the file, from which the layout is to be loaded.</param>
        /// <returns>A value indicates if the file was loaded successfully.</returns>
        public bool ReadDocumentFile(string documentFile)
        {
            bool result = false;
            // A missing file is reported through the message handler and gives false; an existing
            // one is loaded with reload off, and the import flag comes from
            // ImportLayoutWithoutExperiment.
            if (File.Exists(documentFile))
            {
                result = ReadDocumentFile(documentFile, false, XDeskLayouterHelpers.ImportLayoutWithoutExperiment);
            }
            else
            {
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(string.Format(LayouterResources.THE_FILE_DOES_NOT_EXIST, documentFile)));
            }
            return result;
        }
        /// <summary>
        /// Removes a layout from the project.
        /// If the removeFromHardDisk parameter is true, then the layout is also removed from the hard disk.
        /// </summary>
        /// <param name="removeFromHardDisk">Remove layout file</param>
        public void Remove(bool removeFromHardDisk)
        {
            // Only in the full feature set; the removal itself is carried out by the layouter's
            // RemoveLayout command, and nothing happens if that command is not found.
            if (VisualizationFeatures.Full)
            {
                ICommand command = ((XDeskLayouter)LayouterExperimentAccess.Instance.Owner).CommandTarget.GetCommand("Layouter.RemoveLayout");
                if (command != null)
                {
                    // The command takes the title and the hard-disk flag as parameters; the shared
                    // parameter list is cleared afterwards so the next caller starts with an empty
                    // list.
                    command.CommandParams.Add(Title);
                    command.CommandParams.Add(removeFromHardDisk);
                    command.Execute(false);
                    command.CommandParams.Clear();
                }
            }
        }
        /// <summary>
        /// Save changes in document.
        /// </summary>
        public void Save()
        {
            SaveChanges(SaveBehavior.SaveChanges);
        }
        /// <summary>
        /// Save changes in document
        /// </summary>
        /// <param name="saveBehavior">Save behavior in document</param>
        /// <returns>True if saving was successful</returns>
        public bool SaveChanges(SaveBehavior saveBehavior)
        {
            // The dialog result is discarded here; callers that must notice a cancelled prompt use
            // the internal overload with the ref result.
            DialogResult result = DialogResult.None;
            return SaveChanges(saveBehavior, ref result,true);
        }
        /// <summary>
        /// Sets the document window site for the document.
        /// </summary>
        public void SetSite(IDocumentWindowSite site)
        {
            // Subscribes to the site's activation, deactivation and destruction; DestroyWindow
            // removes exactly these three handlers again.
            WindowSite = site;
            WindowSite.Activated += DocumentWindowSite_Activated;
            WindowSite.DeactivatingDocument += new EventHandler<EventArgs>(this.DocumentWindowSite_Deactivating);
            WindowSite.Destroying += DocumentWindowSite_Destroying;
            WindowSite.UpdateCommandState = new Func<UpdateCommandStateEventArgs, bool>(DocumentWindowSite_UpdateCommandState);

            // Automation asks for the content lazily; the lambda yields null while no automation
            // provider exists.
            WindowSite.GetAutomationContent = () => { return layoutAutomationInfoProvider?.AutomationParent; };

            // The frame bindings are added to Commands first, because AddLayoutCommands builds the
            // CommandManager on that same collection.
            AddFrameCommandBindings(site);
            AddLayoutCommands(WindowSite);

            WindowSite.HandleCommand = new Func<string, bool>(DocumentWindowSite_HandleCommand);

            // The workbook tab menu is rebuilt by WorkbookTab_MenuOpening each time it opens.
            WindowSite.WorkbookTab.MenuOpening += WorkbookTab_MenuOpening;

            // support for context help F1
            WindowSite.HelpRequested += new EventHandler<HelpRequestedEventArgs>(DocumentWindowSite_HelpRequested);
            // "-1" is the starting help id; DocumentWindowSite_HelpRequested replaces it for each
            // request based on the selection.
            WindowSite.HelpID = "-1";

            // The inner document site receives the frame site too, if it still exists.
            layoutDocumentSite?.SetWindowSite(site);
        }
        /// <summary>
        /// update property of windows property grid
        ///<param name="propertyName">the property to be updated</param>
        /// </summary>
        public void UpdatePGridProperty(string propertyName)
        {
            // Raises a property-change notification on the LayoutProperties object shown in the
            // property grid; layoutProperties is null after UnInitialize.
            layoutProperties.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// Renames the layout to the new name.
        /// </summary>
        /// <param name="newName">The new name the layout should get.</param>
        bool ILayoutDocument.SetName(string newName)
        {
            bool result = false;

            if (VisualizationFeatures.Full)
            {
                ICommand command = ((XDeskLayouter)LayouterExperimentAccess.Instance.Owner).CommandTarget.GetCommand("Layouter.RenameLayout");
                if (command != null)
                {
                    try
                    {
                        // The shared parameter list is cleared before use in case an earlier
                        // caller left entries, then filled with the old and the new title.
                        command.CommandParams.Clear();
                        command.CommandParams.Add(Title);
                        command.CommandParams.Add(newName);
                        result = command.Execute(false);
                    }
                    catch (System.ArgumentException ex)
                    {
                        // A rejected name is swallowed for interactive use and returns false, but
                        // under automation it is rethrown; ExceptionDispatchInfo keeps the
                        // original stack trace.
                        if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
                        {
                            ExceptionDispatchInfo.Capture(ex).Throw();
                        }
                    }
                    finally
                    {
                        // The finally block clears the parameters whether the rename succeeded,
                        // failed or threw.
                        command.CommandParams.Clear();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// object passed by automation in layout events
        /// </summary>
        object ILayoutDocument.Script
        {
            get
            {
                // The script is created and initialized on first access, so automation always
                // receives a script object.
                if (LayoutScript == null)
                {
                    LayoutScript = new LayoutScript();
                    LayoutScript.Initialize(this);
                    return LayoutScript;
                }
                return LayoutScript;
            }
        }
        #endregion
        #region ILayoutDocument
        /// <summary>
        /// The automation name is the file path, not the title that ILayoutContext.Name and the
        /// tracker use.
        /// </summary>
        string ILayoutDocument.Name
        {
            get { return fileName; }
        }
        #endregion
        /// <summary>
        /// The layout version.
        /// </summary>
        private readonly int version = 23;
        /// <summary>
        /// Uniqueness for automation
        /// </summary>
        public int UniqueID { get; set; } = -1;
        internal Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                if (backgroundColor != value)
                {
                    // The old brush is disposed before its replacement is created, so only one
                    // background brush is alive at a time.
                    if (backgroundBrush != null)
                    {
                        backgroundBrush.Dispose();
                    }
                    backgroundBrush = new SolidBrush(value);

                    backgroundColor = value;

                    // Repainting is only requested while the document is open and its container
                    // window exists.
                    if (IsOpen == true)
                    {
                        InstrumentContainerInternal?.ContainerWindow?.Invalidate();
                    }

                    // A color change marks the layout dirty and refreshes the BackgroundColor grid
                    // entry; the loaders bypass this by writing the field.
                    Dirty = true;
                    UpdatePGridProperty("BackgroundColor");
                }
            }
        }

        internal string Description
        {
            get
            {
                return description;
            }
            set
            {
                // Null is ignored; other values pass through Limit(30000) first, and only a result
                // that differs from the stored description marks the layout dirty.
                if (value != null)
                {
                    string newDescription = value.Limit(30000);
                    if (description != newDescription)
                    {
                        description = newDescription;
                        Dirty = true;
                        UpdatePGridProperty("Description");
                    }
                }
            }
        }
        internal ClientComponentCollection ClientComponents { get; private set; }
        internal LayoutDocumentStore DocumentStore { get; private set; }
        internal string FileLocation
        {
            get
            {
                // Directory part of fileName; Path.GetDirectoryName returns null for a null name.
                return Path.GetDirectoryName(fileName);
            }
        }
        internal string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName != value)
                {
                    string oldFileName = fileName;
                    // The file on disk is moved only when both names are non-blank and the old
                    // file exists; File.Move throws if the target already exists, and then neither
                    // the field nor the event changes.
                    if (!string.IsNullOrWhiteSpace(fileName) && !string.IsNullOrWhiteSpace(value) && File.Exists(fileName))
                    {
                        File.Move(fileName, value);
                    }
                    fileName = value;
                    // Subscribers receive the old name, which is null or blank on the first
                    // assignment.
                    FileNameChanged?.Invoke(this, oldFileName);
                }
            }
        }
        internal InstrumentManager InstrumentContainerInternal { get; private set; }
        internal bool IsNew { get; set; }
        /// <summary>
        /// True between CreateWindow and the end of closing; many setters check it before sending
        /// notifications.
        /// </summary>
        internal bool IsOpen { get; private set; }

        internal LayoutScript LayoutScript { get; set; }

        /// <summary>
        /// IsLinked is true when this holds non-blank text; OverwriteLocalLayout resolves a
        /// relative value against the layout storage path.
        /// </summary>
        internal string LinkedLayoutFilename { get; set; }

        internal string OldFileName { get; set; }
        /// <summary>
        /// Proxy for the window site's read-only flag: false without a site, and a value set
        /// without a site is dropped. Unlike IsReadOnly it does not look at file attributes.
        /// </summary>
        internal bool ReadOnly
        {
            get
            {
                bool result = false;
                if(WindowSite != null)
                {
                    result = WindowSite.IsReadOnly;
                }
                return result;
            }
            set
            {
                if(WindowSite != null)
                {
                    WindowSite.IsReadOnly = value;
                }
            }
        }
        internal object ScriptEvents { get; private set; }
        /// <summary>
        /// Reads through the container window without null checks, so it can only be used while the
        /// instrument manager and its container window exist.
        /// </summary>
        internal Point ScrollOffset
        {
            get { return InstrumentContainerInternal.ContainerWindow.ScrollManager.ScrollOffset; }
        }
        /// <summary>
        /// Current interaction mode; replaced by InitializeUipMode and cleared by
        /// UnInitializeUipMode.
        /// </summary>
        internal ModeBase Uip { get; private set; }
        internal IUndoStack UndoStack { get; private set; }
        /// <summary>
        /// Represents the unique identifier for the InstrumentViewObject.
        /// </summary>
        internal string UniqueKey
        {
            get
            {
                // For example a UUID of "abc" and UniqueID 7 give "abc/7"; reading this creates a
                // UUID if none exists yet.
                return UUID + "/" + UniqueID;
            }
        }

        string uuidString = string.Empty;
        /// <summary>
        /// UUID for export cases
        /// </summary>
        public string UUID
        {
            get
            {
                // Generated on first read, so a layout loaded without a stored UUID gets a new one
                // that Save writes out; the loaders overwrite it through the private setter.
                if (string.IsNullOrEmpty(uuidString))
                {
                    uuidString = Guid.NewGuid().ToString();
                }
                return uuidString;
            }
            private set
            {
                uuidString = value;
            }
        }
        internal IDocumentWindowSite WindowSite { get; private set; }

        #region IWindow
        /// <summary>
        /// Gets the window handle. Is here obsolate!
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                // Reading Control.Handle creates the native window if it does not exist yet.
                return Handle;
            }
        }

        /// <summary>
        /// Gets the window content
        /// </summary>
        /// <value>The window content.</value>
        public object WindowContent
        {
            get
            {
                return this;
            }
        }

        #endregion

        private LayoutDocumentProvider Provider
        {
            // The UI Automation provider is created on first use and then reused until
            // CloseInternal drops it.
            get { return provider ?? (provider = new LayoutDocumentProvider(this)); }
        }

        #region IGlobalSearchLayout
        /// <summary>
        /// Storage for the search indexer's cancellation source and task; the code here only keeps
        /// the values.
        /// </summary>
        CancellationTokenSource IGlobalSearchLayout.AddToGlobalSearchIndexCancellationTokenSource { get; set; }
        Task IGlobalSearchLayout.AddToGlobalSearchIndexTask { get; set; }         
        /// <summary>
        /// for IGlobalSearchLayout
        /// </summary>
        string IGlobalSearchLayout.LayoutName
        {
            get { return Title; }
        }
        /// <summary>
        /// for IGlobalSearchLayout
        /// add all top-level instruments of this layout which support IGlobalSearchInstrument to LayoutInstrumentExtractor
        /// </summary>
        /// <returns>instruments which will be added by LayoutHandlerGlobalSearch to the index</returns>
        IEnumerable<IGlobalSearchInstrument> IGlobalSearchLayout.GetAllInstruments()
        {
            List<IGlobalSearchInstrument> instruments = new List<IGlobalSearchInstrument>();

            // Only top-level instruments are looked at; children of groups are not walked here,
            // and instruments that do not implement IGlobalSearchInstrument are skipped.
            foreach (InstrumentCore toplevelInstr in InstrumentContainerInternal.ToplevelInstruments)
            {
                IGlobalSearchInstrument gsInstrument = toplevelInstr as IGlobalSearchInstrument;

                if (gsInstrument != null)
                {
                    instruments.Add(gsInstrument);
                }
            }
            return instruments;
        }
        #endregion // IGlobalSearchLayout

        #region ILayoutDocumentContentSize
        bool ILayoutDocumentContentSize.Fixed
        {
            get
            {
                // False when the container window or its content size manager is absent.
                bool result = false;
                IContainerWindowPosition2 position = InstrumentContainerInternal?.ContainerWindow;
                if (position?.ContentSizeManager != null)
                {
                    result = position.ContentSizeManager.ContentSizeFixed;
                }
                return result;
            }
            set
            {
                IContainerWindowPosition2 position = InstrumentContainerInternal?.ContainerWindow;
                // Nothing happens when the value is unchanged or no content size manager exists.
                if (position?.ContentSizeManager != null && position.ContentSizeManager.ContentSizeFixed != value)
                {
                    position.ContentSizeManager.ContentSizeFixed = value;
                    // The repainted area is one pixel wider and taller than the content, e.g. 800
                    // x 600 repaints 801 x 601, so whatever is drawn on the boundary row and
                    // column is redrawn too.
                    InstrumentContainerInternal.ContainerWindow.Invalidate(new Rectangle(0, 0, position.ContentSize.Width + 1, position.ContentSize.Height + 1));
                    UpdatePGridProperty("ContentSize");
                }
            }
        }
        Size ILayoutDocumentContentSize.Size
        {
            get
            {
                // Size.Empty when no container window exists.
                Size result = Size.Empty;
                IContainerWindowPosition2 position = InstrumentContainerInternal?.ContainerWindow;
                if (position != null)
                {
                    result = position.ContentSize;
                }
                return result;
            }
            set
            {
                IContainerWindowPosition2 position = InstrumentContainerInternal?.ContainerWindow;
                // A set is dropped when no content size manager exists; otherwise the grid's
                // ContentSize entry is refreshed.
                if (position?.ContentSizeManager != null)
                {
                    position.ContentSizeManager.ContentSize = value;
                    UpdatePGridProperty("ContentSize");
                }
            }
        }
        #endregion

        #region ICommandTarget
        /// <summary>
        /// Gets the command with the given Id.
        /// </summary>
        public ICommand GetCommand(string id)
        {
            ICommand command = null;
            // Null before SetSite built the command manager and after UnInitialize released it.
            if (commandManager != null)
            {
                command = commandManager.GetCommand(id);
            }
            return command;
        }
        #endregion

        internal void CloseInternal(bool saveChanges = false)
        {
            bool cancel = false;
            bool promptDialog = true;
            // Closing handlers may cancel, turn the save prompt off, or change whether changes are
            // saved; without handlers the prompt stays on and saveChanges keeps the caller's
            // value.
            if (Closing != null)
            {
                ILayoutDocumentClosingEventArgs closingArgs = new LayoutDocumentClosingEventArgs(this, false, true, saveChanges);
                Closing(closingArgs);
                cancel = closingArgs.Cancel;
                promptDialog = closingArgs.PromptDialog;
                saveChanges = closingArgs.SaveChanges;
            }
            if (!cancel)
            {
                // Interactive closing saves through SaveChanges, prompting when promptDialog is
                // set; choosing Cancel in the prompt aborts the whole close.
                if (!torneTec.Common.Automation.AutomationFlag.IsAutomated)
                {
                    if (saveChanges)
                    {
                        DialogResult dialogResult = DialogResult.None;
                        SaveChanges(promptDialog ? SaveBehavior.Prompt : SaveBehavior.SaveChanges, ref dialogResult, true);
                        if (dialogResult == DialogResult.Cancel)
                        {
                            cancel = true;
                        }
                    }
                }
                else if (saveChanges && isDirty)
                {
                    // Under automation no dialog appears: a dirty layout is saved directly when
                    // saveChanges asks for it, and a clean one is left alone.
                    Save();
                }
            }
            if (!cancel)
            {
                LayoutConnectionModificationNotifier notifier = null;
                // A connection-modification notifier is created only outside batch closing; it
                // ends after Closed has fired.
                if (!XDeskLayouterHelpers.ClosingMultipleDocuments)
                {
                    notifier = new LayoutConnectionModificationNotifier(ConnectionModificationType.Close);
                }
                // Window placement is stored with the local file settings unless the whole
                // experiment is closing or the site has no placement.
                if (!LayouterExperimentAccess.Instance.IsClosing)
                {
                    if (WindowSite?.Placement != null)
                    {
                        LayouterExperimentAccess.Instance.SaveLocalFileSettings(this);
                    }
                }
                if (Configuration.Instance.PlatformMappingSupported)
                {
                    PlatformMapping.Instance.RemoveLayout(Title);
                }
                // The mode is removed from the client components here, because UnInitialize clears
                // and nulls that collection before UnInitializeUipMode runs.
                ClientComponents.Remove(Uip);
                if (Configuration.Instance.LayoutNavigatorSupported)
                {
                    LayoutNavigatorAccess.Instance.Update(this);
                    LayoutNavigatorAccess.Instance.ClearInstrumentsTree();
                }
                // Teardown runs components and events first, then the mode, then the frame window;
                // each later step expects the earlier ones to have run.
                UnInitialize();
                UnInitializeUipMode();
                DestroyWindow();
                if (layoutAutomationInfoProvider != null)
                {
                    // The automation event source is closed unless the experiment is removing the
                    // layout; the provider is disposed and released in both cases.
                    if (!LayouterExperimentAccess.Instance.IsRemoving)
                    {
                        layoutAutomationInfoProvider.CloseEventSource();
                    }
                    layoutAutomationInfoProvider.Dispose();
                    layoutAutomationInfoProvider = null;
                }
                // IsOpen is already false after UnInitialize; it is set again before the store is
                // disposed and Closed fires.
                IsOpen = false;
                if (DocumentStore != null)
                {
                    DocumentStore.Dispose();
                    DocumentStore = null;
                }
                provider = null;
                // The tracker binding is removed under the current title before Closed fires, so
                // handlers no longer find this document by title.
                VirtualObjectTracker.Instance.RemoveBinding(Title, this);
                Closed?.Invoke(this);
                if (!XDeskLayouterHelpers.ClosingMultipleDocuments)
                {
                    notifier?.End();
                }
                // The layout is also taken out of the global search index.
                GlobalSearchAdapter.Instance.RemoveFromIndex(this);
            }
        }

        internal void CreateAutomationInfoProvider()
        {
            // Created and registered once; later calls do nothing while a provider exists or when
            // automation is not supported.
            if (Configuration.Instance.AutomationSupported && layoutAutomationInfoProvider == null)
            {
                layoutAutomationInfoProvider = new LayoutAutomationInfoProvider(this);
                layoutAutomationInfoProvider.Register();
            }
        }

        internal void CreateWindow()
        {
            // Opening twice is ignored, and nothing opens without a container window.
            if (!IsOpen)
            {
                if (InstrumentContainerInternal?.ContainerWindow != null)
                {
                    if (Parent != null)
                    {
                        // The control takes its parent's size first so the container window is
                        // positioned at full size.
                        Size = Parent.Size;
                    }
                    // Each opened document gets its own undo stack when the undo service exists,
                    // registered as a client component.
                    if (Configuration.Instance.UndoManagerSupported && UndoStackManager.Instance.Service != null)
                    {
                        UndoStack = UndoStackManager.Instance.Service.CreateStack();
                        ClientComponents.AddComponent(UndoStack);
                    }
                    IContainerWindowPosition2 position = InstrumentContainerInternal.ContainerWindow;
                    if (position != null)
                    {
                        position.Position = new Rectangle(0, 0, Width, Height);
                    }
                    // IsOpen becomes true only after Create, so Dirty and the other guarded
                    // setters stay inert while the window is being created.
                    InstrumentContainerInternal.ContainerWindow.Create(this);
                    IsOpen = true;
                    Visible = true;
                    Opened?.Invoke(this);
                }
            }
        }

        internal void EndUndo()
        {
            // Pairs with StartUndo; both do nothing when no undo stack exists.
            UndoStack?.StopRecording();
        }

        internal bool LockedModeEnabled()
        {
            // Method form of Locked, used as the checked-state callback of the lock toggle
            // command.
            return Locked;
        }

        internal void RemoveConnections()
        {
            // Does nothing when no document store exists.
            DocumentStore?.RemoveConnectionStream();
        }

        internal bool Save(Stream writeStream, Stream connectionStream = null, bool temporaryConnections = false)
        {
            bool result = false;
            // A null stream writes nothing and returns false.
            if (writeStream != null)
            {
                // The values below form the layout header; LoadVersion9 reads them back in exactly
                // this order, so the two must be changed together.
                IFormatter formatter = new BinaryFormatter();
                // The format version comes first so Load can choose a reader before anything else
                // is read.
                formatter.Serialize(writeStream, version);
                // The grid-support flag precedes the grid, and the grid is written only when
                // supported; the loader reads the flag to learn whether a grid follows.
                formatter.Serialize(writeStream, Configuration.Instance.GridSupported);
                if (Configuration.Instance.GridSupported)
                {
                    formatter.Serialize(writeStream, grid);
                }
                formatter.Serialize(writeStream, BackgroundColor);
                formatter.Serialize(writeStream, Locked);
                formatter.Serialize(writeStream, description);
                formatter.Serialize(writeStream, layoutProperties.SelectionHelperEnabled);
                formatter.Serialize(writeStream, ((ILayoutDocumentContentSize)this).Fixed);
                formatter.Serialize(writeStream, ((ILayoutDocumentContentSize)this).Size);
                // The scroll offset is read through the container window without null checks.
                formatter.Serialize(writeStream, InstrumentContainerInternal.ContainerWindow.ScrollManager.ScrollOffset);
                formatter.Serialize(writeStream, UniqueID);
                // The flag tells the loader whether a serialized LayoutScript follows.
                bool hasLayoutScript = LayoutScript != null;
                formatter.Serialize(writeStream, hasLayoutScript);
                if (hasLayoutScript)
                {
                    formatter.Serialize(writeStream, LayoutScript);
                }
                // The UUID closes the header; the loaders read it inside a try and rewind when it
                // cannot be read.
                formatter.Serialize(writeStream, UUID);
                // With an explicit connection stream, as for copies and exports, the instruments
                // are written through InstrumentContainerInternal.Copy and the serializer is a
                // client component only for that call.
                if (connectionStream != null)
                {
                    MultiAccessStream multiAccessStream = new MultiAccessStream(writeStream);
                    ConnectionSerializer serializer = new ConnectionSerializer(connectionStream);
                    ClientComponents.AddComponent(serializer);
                    InstrumentContainerInternal.Copy(multiAccessStream);
                    ClientComponents.Remove(serializer);
                    serializer.Flush();
                }
                else
                {
                    // Otherwise the experiment connection file is opened for writing;
                    // temporaryConnections takes an empty stream instead of the one named after
                    // the title.
                    ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(this, ItemLocation.Experiment);
                    connectionFile.Open(true, ItemLocation.Experiment);
                    ConnectionStream stream = temporaryConnections ? connectionFile.GetEmptyConnectionStream() : connectionFile.GetConnectionStreamWrite(Title);
                    MultiAccessStream multiAccessStream = new MultiAccessStream(writeStream);
                    // Without a connection stream the instruments are still saved, just with no
                    // serializer attached.
                    if (stream != null)
                    {
                        ConnectionSerializer serializer = new ConnectionSerializer(stream.Stream);
                        ClientComponents.AddComponent(serializer);
                        result = SaveInstrumentContainer(multiAccessStream);
                        ClientComponents.Remove(serializer);
                        serializer.Flush();
                    }
                    else
                    {
                        result = SaveInstrumentContainer(multiAccessStream);
                    }
                    // The connection file is saved to disk only for non-temporary saves.
                    if (!temporaryConnections)
                    {
                        connectionFile.Save(fileName, DocumentStore);
                    }
                }
            }
            return result;
        }

        internal bool SaveChanges(SaveBehavior saveBehavior, ref DialogResult result, bool displaySaveMessage)
        {
            bool saved = false;
            // In a restricted feature set nothing is saved and false is returned.
            if (VisualizationFeatures.Full)
            {
                // A store is created on demand for documents that were never read from a file.
                if (DocumentStore == null)
                {
                    DocumentStore = new LayoutDocumentStore(fileName);
                }
                // Non-prompt behaviors write only a dirty layout; a clean layout returns false
                // even though nothing is lost.
                if (saveBehavior != SaveBehavior.Prompt)
                {
                    // Only SaveChangesSilent and SaveChanges write; any other non-prompt value
                    // does nothing.
                    if ((saveBehavior == SaveBehavior.SaveChangesSilent || saveBehavior == SaveBehavior.SaveChanges) && Dirty)
                    {
                        saved = SaveChangesInternal(displaySaveMessage);
                    }
                }
                else if (Dirty)
                {
                    // The prompt appears only for dirty layouts; its answer goes back through
                    // result, which CloseInternal checks for Cancel.
                    result = MessageBoxHelpers.QueryFileSave(this);
                    if (result == DialogResult.Yes)
                    {
                        // A read-only file cannot be overwritten, so Yes leads to a Save As dialog
                        // and the layout is written to the chosen path through CopyTo, while the
                        // document keeps its own file name.
                        if (IsReadOnly)
                        {
                            SaveFileDialog saveFileDialog = new SaveFileDialog
                            {
                                OverwritePrompt = true,
                                Title = "Save As",
                                Filter = "Layout files (*.lay)|*.lay",
                                FilterIndex = 1,
                                DefaultExt = ".lay",
                                FileName = Title + ".lay"
                            };
                            // Cancelling that dialog leaves result at Cancel and saved false.
                            result = saveFileDialog.ShowDialog();
                            if (result == DialogResult.OK)
                            {
                                CopyTo(saveFileDialog.FileName, true);
                                saved = true;
                            }
                        }
                        else
                        {
                            saved = SaveChangesInternal(displaySaveMessage);
                        }
                    }
                    else if (result == DialogResult.No)
                    {
                        // No counts as handled: saved is true although nothing was written.
                        saved = true;
                    }
                }
            }
            return saved;
        }

        internal void SetDirtyInternal()
        {
            // Sets the flag without touching the window site, navigators or property grid.
            isDirty = true;
        }

        internal void StartUndo(string undoText)
        {
            UndoStack?.StartRecording(undoText);
        }

        internal void OverwriteLocalLayout()
        {
            // Only an open layout that references another layout file is replaced; otherwise
            // nothing happens.
            if (IsOpen && IsLinked)
            {
                try
                {
                    // The notifier, if the service exists, brackets the whole replacement.
                    IConnectionModificationNotifier notifier = ServiceProvider.Instance.GetService<IConnectionModificationNotifier>();
                    notifier?.StartConnectionModification(ConnectionModificationType.Synchronize);
                    // A relative link is combined with the layout storage path and normalized,
                    // e.g. "shared\a.lay" becomes a full path inside that folder.
                    string linkedFile = LinkedLayoutFilename;
                    if (!Path.IsPathRooted(LinkedLayoutFilename))
                    {
                        linkedFile = Path.Combine(LayouterExperimentAccess.Instance.LayoutStoragePath, linkedFile);
                        linkedFile = Path.GetFullPath(linkedFile);
                    }
                    MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutImporting(linkedFile, FileName));
                    // Undo use by the instrument manager is off while the layout is replaced and
                    // switched back on after the reload.
                    InstrumentContainerInternal.UseUndoStack = false;
                    // The local file is replaced by a copy of the linked file, and the copy's
                    // read-only attribute is cleared so later saves can write it.
                    File.Delete(FileName);
                    File.Copy(linkedFile, FileName, true);
                    File.SetAttributes(FileName, File.GetAttributes(FileName) & ~FileAttributes.ReadOnly);
                    // The layout is unlocked and this layout's connection file removed before the
                    // copied file is read again with reload set and without import.
                    Locked = false;
                    ConnectionFileProvider.Instance.RemoveConnectionFile(this, Configuration.Instance.ConnectionFileLocation);
                    ReadDocumentFile(FileName, true, false);
                    // SaveChanges writes only dirty layouts, so Dirty is forced on before Save and
                    // cleared afterwards.
                    Dirty = true;
                    Save();
                    Dirty = false;
                    if (Configuration.Instance.LayoutNavigatorSupported)
                    {
                        LayoutNavigatorLayoutItem layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(Title);
                        if (layoutItem?.NavigatorCallback != null)
                        {
                            layoutItem.NavigatorCallback.OnSelectionStateChanged();
                            layoutItem.NavigatorCallback.OnContentChanged();
                            layoutItem.NavigatorCallback.Select();
                        }
                    }
                    InstrumentContainerInternal.UseUndoStack = true;
                    MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                    notifier?.EndConnectionModification(ConnectionModificationType.Load);
                }
                catch (Exception ex)
                {
                    // Failures are reported and then rethrown: under automation through
                    // ExceptionDispatchInfo, otherwise with a plain throw.
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                    if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
                    {
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                    throw;
                }
            }
        }

        internal void RegisterAutomationEvents()
        {
            // The automation provider becomes a client component only when automation is supported
            // and a provider exists.
            if (Configuration.Instance.AutomationSupported && LayoutAutomationInfo != null)
            {
                ClientComponents.AddComponent(LayoutAutomationInfo);
            }
        }

        internal void RestoreEvents()
        {
            Stream eventsStream = DocumentStore?.GetLayoutEventsStream();
            // Runs only when the document store has a non-empty events stream and the event helper
            // service exists; handlers are recreated beneath the automation parent.
            if (eventsStream != null && eventsStream.Length > 0)
            {
                IEventHandlerSerializationHelper eventHelper = ServiceProvider.Instance.GetService<IEventHandlerSerializationHelper>();
                if (eventHelper != null)
                {
                    IEventSourceInformation source = LayoutAutomationInfo.AutomationParent as IEventSourceInformation;
                    RestoreEventSource(eventHelper, source, eventsStream);
                }
            }
        }

        protected internal IVaVariableAccessManager GetVariableAccessManager()
        {
            // The cast yields null when the configured manager does not implement
            // IVaVariableAccessManager.
            return Configuration.Instance.VariableAccessManagerLayout(this) as IVaVariableAccessManager;
        }

        protected internal void OnLayoutScriptAttachedStateChanged()
        {
            // Refreshes the Script entry of the property grid when a script is attached or
            // detached.
            UpdatePGridProperty("Script");
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls skip the close; a still-open layout is closed without
            // saving.
            if (disposing && !isLayoutDisposed)
            {
                isLayoutDisposed = true;
                if (IsOpen)
                {
                    Close(false);
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The container window is kept filling the control, but only while it is visible.
            if (InstrumentContainerInternal?.ContainerWindow != null && InstrumentContainerInternal.ContainerWindow.Visible)
            {
                IContainerWindowPosition2 position = InstrumentContainerInternal.ContainerWindow;
                if (position != null)
                {
                    position.Position = new Rectangle(0, 0, Width, Height);
                }
            }
            // SizeChanged is raised only when an automation provider exists.
            if (layoutAutomationInfoProvider != null)
            {
                SizeChanged?.Invoke(Size);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_GETOBJECT)
            {
                // Only root requests are answered with this document's provider; base.WndProc
                // still runs afterwards for every message.
                if (m.LParam.ToInt64() == UiaRootObjectId)
                {
                    m.Result = NativeMethods.UiaReturnRawElementProvider(m.HWnd, m.WParam, m.LParam, Provider);
                }
            }
            base.WndProc(ref m);
        }

        private void ContentSizeManager_ContentSizeChanged(Size oldSize, Size newSize)
        {
            // ContentSizeChanged is raised only when an automation provider exists, and carries
            // only the new size.
            if (layoutAutomationInfoProvider != null)
            {
                ContentSizeChanged?.Invoke(newSize);
            }
        }

        private torneTec.Common.FrameComponent.IKeyboardContext GetKeyboardContext()
        {
            // No context is returned without focus or while the mode's context menu is open.
            if (!ContainsFocus)
            {
                return null;
            }
            if (Uip.IsContextMenuOpen)
            {
                return null;
            }
            Stack<string> contextIds = new Stack<string>();
            torneTec.Common.Keyboard.IKeyboardContext context = null;
            // With a selection and no move-and-resize mode, the first selected instrument's
            // context is the leaf; otherwise the mode's context. A first item that is not an
            // InstrumentCore leaves the leaf null and the result null.
            if (InstrumentContainerInternal.Selection.Count >= 1 && !Uip.MoveAndResizeModeEnabled)
            {
                InstrumentCore instrument = InstrumentContainerInternal.Selection.GetItem(0) as InstrumentCore;
                if (instrument != null)
                {
                    context = instrument.KeyboardContext;
                }
            }
            else
            {
                context = Uip.Context;
            }
            // The loop climbs from leaf to root pushing ids, so the root ends on top of the stack;
            // e.g. a leaf "Plot" under "Layout" pushes Plot, then Layout.
            while (context != null)
            {
                string contextId;
                context.GetContextID(out contextId);
                contextIds.Push(contextId);
                context.GetParent(out context);
            }
            if (contextIds.Count > 0)
            {
                // The root id creates the frame context and each further pop adds a child, giving
                // Layout and then Plot in that example.
                torneTec.Common.FrameComponent.IKeyboardContext keyboardContext = WindowSite.CreateKeyboardContext(contextIds.Pop());
                while (contextIds.Count > 0)
                {
                    keyboardContext = keyboardContext.CreateChild(contextIds.Pop());
                }
                return keyboardContext;
            }
            return null;
        }

        private void AddClientComponents()
        {
            // Optional components are added only when they exist or are supported; the rest are
            // always registered, in this order.
            if (layoutProperties != null)
            {
                ClientComponents.AddComponent(layoutProperties);
            }
            if (snapComponent != null)
            {
                ClientComponents.AddComponent(snapComponent);
            }
            if (Configuration.Instance.InstrumentSelectorSupported)
            {
                ClientComponents.AddComponent(InstrumentSelectorAccess.Instance.InstrumentSelector);
            }
            ClientComponents.AddComponent(ServiceProvider.Instance.ServiceInterface);
            ClientComponents.AddComponent(GetVariableAccessManager());
            ClientComponents.AddComponent(contextMenuProvider);
            ClientComponents.AddComponent(containerWindowSite);
            ClientComponents.AddComponent(instrumentRelatedFileManager);
            ClientComponents.AddComponent(XDeskLayouterErrorManager.Instance.VisualizationErrorManager);
            if (Configuration.Instance.ProjectExperimentSupported)
            {
                ClientComponents.AddComponent(new EnvironmentInfo());
            }
            ClientComponents.AddComponent(MessageHandlerAccess.Instance);
            ClientComponents.AddComponent(new LayoutStateProvider());
        }

        private void AddEventSource(IEventHandlerSerializationHelper eventHelper, IEventSourceInformation source, Stream stream)
        {
            // Sources are serialized into a memory stream first because their count is only known
            // after the walk but must precede them in the output.
            Stream sourceStream = new MemoryStream();
            int sources = 0;
            SerializeEventSource(eventHelper, source, sourceStream, ref sources);
            BinaryFormatter formatter = new BinaryFormatter();
            // Output layout: a version object, the source count, then the sources;
            // RestoreEventSource reads it in that order.
            formatter.Serialize(stream, new EventSourceSerializationVersion());
            formatter.Serialize(stream, sources);
            // The temporary stream is rewound so CopyTo starts at its beginning.
            sourceStream.Position = 0;
            sourceStream.CopyTo(stream);
        }

        private void AddFrameCommandBindings(IDocumentWindowSite site)
        {
            // The close binding is built but only added when Commands exists.
            FrameCommandBinding binding = new FrameCommandBinding(site.PredefinedCommands.DocumentClose);
            binding.Executed += CloseCommand_Executed;
            if (Commands != null)
            {
                Commands.Add(binding);
                // The save binding is added unless the configuration hides the save action; its
                // enabled state follows Dirty.
                if (Configuration.Instance.DocumentAction.SaveDocument != ItemLocation.Hidden)
                {
                    binding = new FrameCommandBinding(site.PredefinedCommands.DocumentSave);
                    binding.Executed += SaveCommand_Executed;
                    binding.UpdateCommandState += SaveCommandUpdate_Executed;
                    Commands.Add(binding);
                }
            }
        }

        private void AddLayoutCommands(IDocumentWindowSite documentWindowSite)
        {
            // Commands are looked up through the site's GetCommand and joined with the frame
            // bindings in Commands; each entry pairs an execute handler with an update handler
            // that decides the enabled state.
            commandManager = new CommandManager(documentWindowSite.GetCommand, Commands);
            commandManager.Add(new Command("Layouter.Instruments.BringToFront", OnBringToFront, OnUpdateBringToFront, null));
            commandManager.Add(new Command("Layouter.Instruments.SendToBack", OnSendToBack, OnUpdateSendToBack, null));
            commandManager.Add(new Command("Layouter.Instruments.MoveUp", OnInstrumentsMoveUp, OnUpdateInstrumentsMoveUp, null));
            commandManager.Add(new Command("Layouter.Instruments.MoveDown", OnInstrumentsMoveDown, OnUpdateInstrumentsMoveDown, null));
            commandManager.Add(new Command("Layouter.DeleteInvalidConnections", OnDeleteInvalidConnections, OnUpdateDeleteInvalidConnections, null));
            commandManager.Add(new Command("Visualization.UipBase.EditCut", OnSelectionCut, OnUpdateSelectionCut, null));
            commandManager.Add(new Command("Visualization.UipBase.EditCopy", OnSelectionCopy, OnUpdateSelectionCopy, null));
            commandManager.Add(new Command("Visualization.UipBase.EditPaste", OnSelectionPaste, OnUpdateSelectionPaste, null));
            commandManager.Add(new Command("Layouter.SelectionDelete", OnSelectionDelete, OnUpdateSelectionDelete, null));
            commandManager.Add(new Command("Layouter.SelectionAll", OnSelectAll, OnUpdateSelectAll, null));
            commandManager.Add(new Command("Visualization.UipBase.ViewProperties", OnViewProperties, OnUpdateViewProperties, LayouterResources.DISPLAYNAME_CommandProperties));
            commandManager.Add(new Command("Layouter.ToggleGrid", OnToggleGrid, OnUpdateToggleGrid, null));
            commandManager.Add(new Command("Layouter.ExportLayout", OnExportLayout, OnUpdateExportLayout, LayouterResources.DISPLAYNAME_CommandExportLayout));
            commandManager.Add(new Command("Layouter.ActivateLayout", OnActivateLayout, OnUpdateActivateLayout, LayouterResources.DISPLAYNAME_CommandActivateLayout));
            commandManager.Add(new Command("Layouter.ToggleLockLayout", OnLockedLayoutMode, OnUpdateLockedLayoutMode, Configuration.Instance.GetCommandDisplayName("Layouter.ToggleLockLayout")));
            commandManager.Add(new Command("Layouter.SaveLayout", OnSaveLayout, OnUpdateSaveLayout, LayouterResources.DISPLAYNAME_SaveLayout));
            commandManager.Add(new Command("Layouter.CreateLayoutCopy", OnCreateLayoutCopy, OnUpdateCreateLayoutCopy, LayouterResources.DISPLAYNAME_CommandCreateLayoutCopy));
            commandManager.Add(new Command("Layouter.CreatePyhtonReference", OnCreatePythonReference, OnUpdateCreatePythonReference, LayouterResources.DISPLAYNAME_CommandCreatePythonReference));
            commandManager.Add(new Command("Layouter.CloseLayout", OnCloseLayout, OnUpdateCloseLayout, LayouterResources.DISPLAYNAME_CommandCloseLayout));
            commandManager.Add(new Command("Layouter.SwitchDataSource", OnShowSwitchDataSource, OnUpdateShowSwitchDataSource, LayouterResources.DISPLAYNAME_CommandSwitchDataSource));
            commandManager.Add(new Command("Layouter.Synchronize", OnSynchronizeLayout, OnUpdateSynchronizeLayout, Configuration.Instance.GetCommandDisplayName("Layouter.Synchronize")));
            commandManager.Add(new Command("Layouter.ExportConnectionsLayout", OnExportConnectionsLayout, OnUpdateExportConnectionsLayout, null));
            commandManager.Add(new Command("Layouter.ResolvePlatforms", OnResolvePlatformsLayout, OnUpdateResolvePlatformsLayout, null));
            // The grid toggle takes its checked state from the grid only when grids are supported,
            // since grid is null otherwise.
            if (Configuration.Instance.GridSupported)
            {
                commandManager.ConfigureToggleCommand("Layouter.ToggleGrid", grid.GetCheckedState);
            }
            // The lock toggle shows as checked while the layout is locked.
            commandManager.ConfigureToggleCommand("Layouter.ToggleLockLayout", LockedModeEnabled);
        }

        private void AdviseToEvents()
        {
            // UnAdviseFromEvents removes these handlers when the document is torn down.
            IContainerWindowEvents containerEvents = InstrumentContainerInternal.ContainerWindow;
            if (containerEvents != null)
            {
                containerEvents.PaintBackground += LayoutDocument_PaintBackground;
            }
            InstrumentContainerInternal.DirtyStateChanged += InstrumentContainer_DirtyStateChanged;
            InstrumentContainerInternal.InstrumentCreated += InstrumentContainer_InstrumentCreated;
            InstrumentContainerInternal.InstrumentCreationFinished += InstrumentContainer_InstrumentCreationFinished;
            InstrumentContainerInternal.StartDeleting += InstrumentContainer_StartDeleting;
            InstrumentContainerInternal.SelectionChanged += InstrumentContainer_SelectionChanged;
            InstrumentContainerInternal.ConnectionAdded += InstrumentContainer_ConnectionAdded;
            InstrumentContainerInternal.ConnectionRemoving += InstrumentContainer_ConnectionRemoving;
            InstrumentContainerInternal.ConnectionInvalid += InstrumentContainer_ConnectionInvalid;
            // Grid handlers are added only for an existing grid; the loaders unhook and re-hook
            // them when they replace the grid.
            if (grid != null)
            {
                grid.EnabledStateChanged += Grid_EnabledStateChanged;
                grid.SizeChanged += Grid_SizeChanged;
            }
        }

        private bool CheckConnectionFileWritable(out string error)
        {
            bool result = true;
            error = string.Empty;
            try
            {
                // Any exception from the check becomes the error text and a false result; when no
                // connection file exists the check counts as passed.
                ConnectionFileProvider.Instance.GetConnectionFile(this, ItemLocation.Experiment)?.CheckWritable();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = false;
            }
            return result;
        }

        private bool CheckLayoutWritable(out string error)
        {
            bool result = true;
            error = string.Empty;
            try
            {
                // Opening read-write with OpenOrCreate probes write access and creates an empty
                // file if none exists; other readers may share the file while it is briefly open.
                File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read).Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = false;
            }
            return result;
        }

        private void CreateAutomationEventHandler(IEventHandlerSerializationHelper eventHelper, int key, EventsDeserializationHelper info, IEventSourceInformation source, int version)
        {
            // Depth-first search for the child whose last UniqueKey element equals key.
            if (source.Children != null)
            {
                foreach (IEventSourceInformation child in source.Children)
                {
                    int[] uniqueKey = child.UniqueKey;
                    // Only the last element of the key is compared, the same element
                    // SerializeEventSource writes.
                    if (uniqueKey[uniqueKey.Length - 1] == key)
                    {
                        try
                        {
                            // Version 1 streams pass "2.7" and later versions pass "3.6" to the
                            // helper.
                            eventHelper.CreateEventHandlerEx(child, info.Name, info.ParameterNames, info.Body, info.Enabled, info.Context, version < 2 ? "2.7" : "3.6");
                            // Return leaves only the current level; a caller higher up continues
                            // with its remaining children.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A handler that cannot be created is reported and skipped.
                            MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                            return;
                        }
                    }
                    // A child's subtree is searched before its next sibling.
                    CreateAutomationEventHandler(eventHelper, key, info, child, version);
                }
            }
        }

        private string CreateUniqueInstrumentName(IInstrumentList instrumentList, InstrumentCore baseInstrument, string baseName)
        {
            // counter counts siblings that carry exactly baseName; suffix becomes one more than
            // the highest numeric "_n" suffix seen.
            int counter = 0;
            int suffix = 0;
            string uniqueName = baseName;
            foreach (InstrumentCore instrument in instrumentList)
            {
                // The instrument being renamed is skipped, so it never clashes with itself.
                if (instrument != baseInstrument && instrument.Name.StartsWith(baseName))
                {
                    string name = instrument.Name;
                    if (name == baseName)
                    {
                        counter++;
                    }
                    else if (name.StartsWith(baseName) && name[baseName.Length] == '_')
                    {
                        // name is longer than baseName here and has '_' next, so the rest is
                        // parsed; a non-numeric rest such as "_x" makes Convert throw and is
                        // ignored.
                        try
                        {
                            int number = Convert.ToInt32(name.Substring(baseName.Length + 1));
                            if (number >= suffix)
                            {
                                suffix = number + 1;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Example: siblings "Plot" and "Plot_3" with baseName "Plot" give counter 1 and suffix
            // 4, so "Plot_4"; with only "Plot" present it is "Plot_1". Without a sibling carrying
            // the exact base name the name is kept.
            if (counter > 0)
            {
                uniqueName = baseName + "_" + Math.Max(counter, suffix);
            }
            return uniqueName;
        }

        private void CurrentUIPMode_DataDropped(IDataObject data, ref bool result)
        {
            List<string> formats = new List<string>(data.GetFormats());
            // Drops of instrument selections are left alone; only the variable formats listed
            // below are handled here.
            if (!formats.Contains(ClipboardDataFormats.InstrumentSelectionReference))
            {
                if (formats.Contains(ClipboardDataFormats.VariableInformation) || formats.Contains(ClipboardDataFormats.VariableDescription) || formats.Contains(ClipboardDataFormats.MeasurementVariableInformation) || formats.Contains(ClipboardDataFormats.MeasurementVariableDescription))
                {
                    List<object> variables = new List<object>();
                    IVaVariableAccessManager variableAccessManager = Configuration.Instance.VariableAccessManagerLayout(this) as IVaVariableAccessManager;
                    if (variableAccessManager != null)
                    {
                        // Each dropped variable is passed on as its automation object.
                        IVaVariableInfos variableInfos = variableAccessManager.GetVariableDataObject(data)?.VariableInfos;
                        if (variableInfos != null)
                        {
                            for (int i = 0; i < variableInfos.Count; i++)
                            {
                                variables.Add(variableInfos.Item(i).AutomationObject);
                            }
                        }
                        // Automation handlers receive the variables and can mark the event
                        // handled; that flag becomes the drop result. Without a variable access
                        // manager result is left unchanged.
                        IEventResult eventResult = new EventResult();
                        InternalLayoutEvents.FireVariablesDropped(this, variables.ToArray(), eventResult.AutomationObject);
                        result = eventResult.Handled;
                    }
                }
            }
        }

        private void DestroyWindow()
        {
            if (WindowSite != null)
            {
                // The window is destroyed before the handlers are removed; HandleCommand is
                // cleared and the site dropped so later calls see no site.
                WindowSite.DestroyWindow();
                WindowSite.Activated -= DocumentWindowSite_Activated;
                WindowSite.DeactivatingDocument -= DocumentWindowSite_Deactivating;
                WindowSite.Destroying -= DocumentWindowSite_Destroying;
                WindowSite.HandleCommand = null;
                WindowSite = null;
            }
        }

        private void DisplayLoadMessage(string fileLoad)
        {
            // The load message is suppressed for imports without an experiment.
            if (!XDeskLayouterHelpers.ImportLayoutWithoutExperiment)
            {
                MessageHandlerAccess.Instance.SubmitMessage(new InfoFileLoad(fileLoad));
            }
        }

        private void DocumentWindowSite_Activated(object sender, EventArgs e)
        {
            // Activation is announced only for an open layout outside experiment loading; the
            // property grid is refreshed in every case.
            if (IsOpen && !LayouterExperimentAccess.Instance.IsLoading)
            {
                InternalLayoutEvents.FireDocumentActivated(this);
            }
            UpdatePGridObjects(false);
        }

        private void DocumentWindowSite_Deactivating(object sender, EventArgs e)
        {
            InternalLayoutEvents.FireDocumentDeactivating(this);
        }

        private void DocumentWindowSite_Destroying(object sender, EventArgs e)
        {
            // Placement is saved while the window still exists, unless the experiment is closing;
            // CloseInternal does the same for its own close.
            if (IsOpen && !LayouterExperimentAccess.Instance.IsClosing)
            {
                if (WindowSite?.Placement != null)
                {
                    LayouterExperimentAccess.Instance.SaveLocalFileSettings(this);
                }
            }
        }

        private bool DocumentWindowSite_HandleCommand(string commandId)
        {
            switch (commandId)
            {
                // Undo and redo act only when their stack holds entries but always report the
                // command as handled.
                case "Visualization.UipBase.Undo":
                    if (UndoStackManager.Instance?.Service?.Commands?.UndoStackSize > 0)
                    {
                        UndoStackManager.Instance.Service.Commands.Undo(1);
                    }
                    return true;
                case "Visualization.UipBase.Redo":
                    if (UndoStackManager.Instance?.Service?.Commands?.RedoStackSize > 0)
                    {
                        UndoStackManager.Instance.Service.Commands.Redo(1);
                    }
                    return true;
                // Application edit commands are mapped to the layouter ones, which fall through to
                // the default case; e.g. Application.Command.EditCopy ends in
                // HandleCommandMessage("Visualization.UipBase.EditCopy").
                case "Application.Command.EditCopy":
                    return DocumentWindowSite_HandleCommand("Visualization.UipBase.EditCopy");
                case "Application.Command.EditCut":
                    return DocumentWindowSite_HandleCommand("Visualization.UipBase.EditCut");
                case "Application.Command.EditPaste":
                    return DocumentWindowSite_HandleCommand("Visualization.UipBase.EditPaste");
                default:
                    return HandleCommandMessage(commandId);
            }
        }

        private void DocumentWindowSite_HelpRequested(object sender, HelpRequestedEventArgs e)
        {
            // An empty selection gives "34187"; otherwise the id starts at "-1" and the loop looks
            // at each selected instrument's HelpIDAttribute.
            ISelectionList selection = InstrumentContainerInternal?.Selection;
            if (selection != null && selection.Count > 0)
            {
                e.HelpID = "-1";
                for (int i = 0; i < InstrumentContainerInternal.Selection.Count; i++)
                {
                    object[] attributes = InstrumentContainerInternal.Selection.GetItem(i).GetType().GetCustomAttributes(typeof(HelpIDAttribute), true);
                    if (attributes.Length != 0)
                    {
                        HelpIDAttribute helpIdAttribute = attributes[0] as HelpIDAttribute;
                        // The first attribute found sets the id and matching ones keep it; e.g.
                        // ids 100 and 100 give "100", while 100 then 200 sets "34186" and stops.
                        // Types without the attribute are skipped, and if none has one "-1" stays.
                        if (helpIdAttribute != null && (e.HelpID == "-1" || e.HelpID == helpIdAttribute.HelpID.ToString()))
                        {
                            e.HelpID = helpIdAttribute.HelpID.ToString();
                            continue;
                        }
                        e.HelpID = "34186";
                        return;
                    }
                }
                return;
            }
            e.HelpID = "34187";
        }

        private bool DocumentWindowSite_UpdateCommandState(UpdateCommandStateEventArgs arg)
        {
            // Returns true only for the three edit commands answered here; their enabled state
            // comes from the mode's process control and is false without one.
            switch (arg.CommandID)
            {
                case "Application.Command.EditPaste":
                    arg.IsEnabled = instrumentationProcessControl?.IsPasteAllowed() ?? false;
                    return true;
                case "Application.Command.EditCut":
                    arg.IsEnabled = instrumentationProcessControl?.IsCutAllowed() ?? false;
                    return true;
                case "Application.Command.EditCopy":
                    arg.IsEnabled = instrumentationProcessControl?.IsCopyAllowed() ?? false;
                    return true;
                default:
                    return false;
            }
        }

        private void Grid_EnabledStateChanged(bool enabledState)
        {
            // Grid changes repaint and mark the layout dirty only while it is open with a
            // container window; the grid entry GridEnabled is refreshed.
            if (IsOpen)
            {
                if (InstrumentContainerInternal?.ContainerWindow != null)
                {
                    InstrumentContainerInternal.ContainerWindow.Invalidate();
                    Dirty = true;
                    UpdatePGridProperty("GridEnabled");
                }
            }
        }

        private void Grid_SizeChanged(Size gridSize)
        {
            // Same rule as for enabling: repaint, dirty marking and the GridSizeWrapper grid entry
            // only while open.
            if (IsOpen)
            {
                if (InstrumentContainerInternal?.ContainerWindow != null)
                {
                    InstrumentContainerInternal.ContainerWindow.Invalidate();
                    Dirty = true;
                    UpdatePGridProperty("GridSizeWrapper");
                }
            }
        }

        private void InitializeUipMode(ModeBase mode)
        {
            // A null mode, e.g. a configured value that is not a ModeBase, leaves the current mode
            // in place.
            if (mode != null)
            {
                // The grabber setting is carried over from the old mode; the first mode starts
                // with it on.
                bool grabberEnabled = true;
                if (Uip != null)
                {
                    grabberEnabled = Uip.GrabberEnabled;
                }
                // The old mode is fully detached before the new one receives the container and the
                // drop handlers.
                UnInitializeUipMode();
                Uip = mode;
                Uip.Container = InstrumentContainerInternal;
                Uip.InapplicableVarInfosDropped += UIPMode_InapplicableVarInfosDropped;
                Uip.DataDropped += CurrentUIPMode_DataDropped;
                // The process control for cut, copy, paste and delete checks always comes from the
                // current mode.
                instrumentationProcessControl = Uip.InstrumentationProcessControl;
                ClientComponents.AddComponent(Uip);
                Uip.GrabberEnabled = grabberEnabled;
            }
        }

        private void Instrument_NameChanged(object sender, EventArgs e)
        {
            // Renames are only made unique while the document is open.
            if (IsOpen)
            {
                InstrumentCore instrument = sender as InstrumentCore;
                if (instrument != null)
                {
                    string name = instrument.Name;
                    // Siblings are the parent's children, or the top-level list for top-level
                    // instruments.
                    IInstrumentList siblings = instrument.Parent != null ? instrument.Parent.Childs : InstrumentContainerInternal.ToplevelInstruments;
                    string uniqueName = CreateUniqueInstrumentName(siblings, instrument, name);
                    // The rename raises NameChanged again, but then the new name is already unique
                    // and nothing further changes.
                    if (uniqueName != name)
                    {
                        instrument.Name = uniqueName;
                    }
                }
            }
        }

        private void InstrumentContainer_ConnectionAdded(object sender, IConnectionChangedEventArgs e)
        {
            // Nothing is forwarded without subscribers, sender or arguments.
            if (ConnectionAdded != null && sender != null && e != null)
            {
                ConnectionAdded(this, sender, e.AutomationObject, e.PropertyName, e.Variable);
            }
        }

        private void InstrumentContainer_ConnectionInvalid(object sender, IConnectionChangedEventArgs e)
        {
            if (ConnectionInvalid != null && sender != null && e != null)
            {
                ConnectionInvalid(this, sender, e.AutomationObject, e.PropertyName, e.Variable);
            }
        }

        private void InstrumentContainer_ConnectionRemoving(object sender, IConnectionChangedEventArgs e)
        {
            if (ConnectionDeleting != null && sender != null && e != null)
            {
                ConnectionDeleting(this, sender, e.AutomationObject, e.PropertyName, e.Variable);
            }
        }

        private void InstrumentContainer_DirtyStateChanged(object sender, IContainerDirtyStateEventArgs e)
        {
            // Goes through the Dirty setter, so changes in the container reach the window site and
            // navigators.
            Dirty = e.IsDirty;
        }

        private void InstrumentContainer_InstrumentCreated(object sender, IInstrumentCreatedEventArgs e)
        {
            InstrumentCore instrument = sender as InstrumentCore;
            if (instrument != null)
            {
                // NameChanged is watched so every later rename is made unique;
                // InstrumentContainer_StartDeleting removes the handler.
                instrument.NameChanged += Instrument_NameChanged;
                // Only an empty, non-null name is filled: with the type's display name when
                // attributes exist, else "Group" for group instruments.
                if (instrument.Name != null)
                {
                    if (instrument.InstrumentAttributes != null)
                    {
                        if (string.IsNullOrEmpty(instrument.Name))
                        {
                            instrument.Name = instrument.InstrumentAttributes.DisplayName;
                        }
                    }
                    else if (instrument is IGroupInstrumentCore && string.IsNullOrEmpty(instrument.Name))
                    {
                        instrument.Name = "Group";
                    }
                }
            }
            if (e.FireAutomationEvent)
            {
                InternalLayoutEvents.FireInstrumentCreated(sender);
            }
        }

        private void InstrumentContainer_InstrumentCreationFinished(object sender, IInstrumentCreatedEventArgs e)
        {
            // Fires the created event unconditionally, unlike
            // InstrumentContainer_InstrumentCreated, which checks FireAutomationEvent.
            InternalLayoutEvents.FireInstrumentCreated(sender);
        }

        private void InstrumentContainer_SelectionChanged(object sender, EventArgs e)
        {
            InternalLayoutEvents.FireInstrumentSelectionChanged(sender);
            // When the layouter's AutoSelectVariablesInVariableBrowser command is checked and the
            // selection is not empty, the selected instruments are passed to
            // Uip.SelectInVarBrowser.
            ICommand command = ((XDeskLayouter)LayouterExperimentAccess.Instance.Owner).CommandTarget.GetCommand("Layouter.AutoSelectVariablesInVariableBrowser");
            if (command != null && command.Checked && InstrumentContainerInternal.Selection.Count > 0)
            {
                List<InstrumentCore> selectedInstruments = new List<InstrumentCore>();
                foreach (InstrumentCore instrument in InstrumentContainerInternal.Selection)
                {
                    selectedInstruments.Add(instrument);
                }
                Uip.SelectInVarBrowser(selectedInstruments);
            }
        }

        private void InstrumentContainer_StartDeleting(object sender, EventArgs e)
        {
            InstrumentCore instrument = sender as InstrumentCore;
            if (instrument != null)
            {
                // The rename handler is removed before deletion is announced.
                instrument.NameChanged -= Instrument_NameChanged;
            }
            InternalLayoutEvents.FireInstrumentDeleting(sender);
        }

        private void LayoutDocument_PaintBackground(PaintEventArgs e)
        {
            // Paints only while layoutProperties exists, that is before UnInitialize.
            if (layoutProperties != null)
            {
                // The clip region is filled first, then the grid is drawn, then the fixed content
                // size is drawn on top.
                e.Graphics.FillRectangle(backgroundBrush, Rectangle.Round(e.Graphics.ClipBounds));
                if (Configuration.Instance.GridSupported)
                {
                    grid?.Draw(e, this);
                }
                ContentSizeOptions contentSize = layoutProperties.ContentSize;
                ContainerContentSizeManager contentSizeManager = contentSize?.ContentSizeManager;
                if (contentSizeManager != null && contentSizeManager.ContentSizeFixed)
                {
                    contentSize.ContentSizeManager.Draw(e);
                }
            }
        }

        private bool Load(Stream readStream, bool reload)
        {
            bool result = false;
            if (readStream != null)
            {
                // All reads go through KnownTypesBinder.LayoutFile for type resolution.
                IFormatter formatter = new BinaryFormatter { Binder = KnownTypesBinder.LayoutFile };
                try
                {
                    // The first value is the format version that Save wrote.
                    int layoutVersion = (int)formatter.Deserialize(readStream);
                    switch (layoutVersion)
                    {
                        // Versions 19 to 23 share the current header layout.
                        case 19:
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                            result = LoadVersion9(readStream, reload);
                            break;
                        // 17 and 18 are read by the same reader but marked dirty through the
                        // field, so the next save writes them as version 23.
                        case 17:
                        case 18:
                            result = LoadVersion9(readStream, reload);
                            isDirty = true;
                            break;
                        // 15 and 16 use LoadVersion8, which reads no description, and are marked
                        // dirty too.
                        case 15:
                        case 16:
                            result = LoadVersion8(readStream, reload);
                            isDirty = true;
                            break;
                        // Newer or older versions are reported and give false.
                        default:
                            if (layoutVersion > version)
                            {
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutLoad(title));
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException("Layout is newer than the current Version"));
                            }
                            else
                            {
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutLoad(title));
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutTooOld(title));
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading becomes an error message unless failed creation
                    // is configured not to count as an error; the result stays false either way.
                    if (!XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError)
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutLoad(title));
                    }
                }
            }
            return result;
        }

        private bool LoadVersion9(Stream readStream, bool reload)
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = KnownTypesBinder.LayoutFile };
            // The old grid is unhooked first so events from a replaced grid no longer reach this
            // document.
            if (grid != null)
            {
                grid.EnabledStateChanged -= Grid_EnabledStateChanged;
                grid.SizeChanged -= Grid_SizeChanged;
                grid = null;
            }
            // The flag tells whether a grid follows; it is read even when grids are unsupported to
            // keep the stream position right, and the grid is then dropped again.
            if ((bool)formatter.Deserialize(readStream))
            {
                grid = (LayoutGrid)formatter.Deserialize(readStream);
                grid.EnabledStateChanged += Grid_EnabledStateChanged;
                grid.SizeChanged += Grid_SizeChanged;
                if (!Configuration.Instance.GridSupported)
                {
                    grid.EnabledStateChanged -= Grid_EnabledStateChanged;
                    grid.SizeChanged -= Grid_SizeChanged;
                    grid = null;
                }
            }
            else if (Configuration.Instance.GridSupported)
            {
                // A file without a grid gets the configured default grid when grids are supported.
                grid = new LayoutGrid(Configuration.Instance.GridSize) { Enabled = Configuration.Instance.GridEnabled };
                grid.EnabledStateChanged += Grid_EnabledStateChanged;
                grid.SizeChanged += Grid_SizeChanged;
            }
            // The color goes into the field directly, bypassing the setter's dirty marking.
            backgroundColor = (Color)formatter.Deserialize(readStream);
            if (backgroundBrush != null)
            {
                backgroundBrush.Dispose();
                backgroundBrush = new SolidBrush(backgroundColor);
            }
            // The lock state is held back and applied at the end, after the instruments are
            // loaded.
            bool locked = (bool)formatter.Deserialize(readStream);
            description = (string)formatter.Deserialize(readStream);
            // The content size values go through the ILayoutDocumentContentSize setters, which do
            // nothing without a content size manager.
            layoutProperties.SelectionHelperEnabled = (bool)formatter.Deserialize(readStream);
            ((ILayoutDocumentContentSize)this).Fixed = (bool)formatter.Deserialize(readStream);
            ((ILayoutDocumentContentSize)this).Size = (Size)formatter.Deserialize(readStream);
            // The scroll offset is applied through the scroll manager.
            Point scrollOffset = (Point)formatter.Deserialize(readStream);
            InstrumentContainerInternal.ContainerWindow.ScrollManager.SetScrollValue(scrollOffset.X, scrollOffset.Y);
            UniqueID = (int)formatter.Deserialize(readStream);
            // A stored script is initialized right away.
            if ((bool)formatter.Deserialize(readStream))
            {
                LayoutScript = (LayoutScript)formatter.Deserialize(readStream);
                LayoutScript.Initialize(this);
            }
            // Files without a UUID field: the failed read is rewound so the instrument data is
            // read from the right offset.
            long position = readStream.Position;
            try
            {
                UUID = (string)formatter.Deserialize(readStream);
            }
            catch (Exception)
            {
                readStream.Position = position;
            }
            // An import without an experiment reads connections from the document location,
            // otherwise from the experiment.
            ItemLocation location = XDeskLayouterHelpers.ImportLayoutWithoutExperiment ? ItemLocation.Document : ItemLocation.Experiment;
            ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(this, location);
            connectionFile.Open(false, ItemLocation.Experiment);
            // The stream is looked up under the title, which ReadDocumentFile has just set.
            ConnectionStream connectionStream = connectionFile.GetConnectionStream(Title, true);
            MultiAccessStream multiAccessStream = new MultiAccessStream(readStream);
            // A serializer is attached only for non-empty connection data; the instruments load
            // from the same stream either way.
            if (connectionStream?.Stream != null && connectionStream.Stream.Length != 0)
            {
                ConnectionSerializer serializer = new ConnectionSerializer(connectionStream.Stream);
                ClientComponents.AddComponent(serializer);
                InstrumentContainerInternal.Load(multiAccessStream, reload);
                ClientComponents.Remove(serializer);
            }
            else
            {
                InstrumentContainerInternal.Load(multiAccessStream, reload);
            }
            multiAccessStream.Dispose();
            // After such an import the document-location connection file is discarded unless the
            // configuration keeps connections with the document.
            if (location == ItemLocation.Document && Configuration.Instance.ConnectionFileLocation != ItemLocation.Document)
            {
                ConnectionFileProvider.Instance.RemoveConnectionFile(this, location);
            }
            // Assigning runs the Locked setter, which switches mode only when the value differs.
            Locked = locked;
            // Only layouts read by this reader are added to the global search index.
            GlobalSearchAdapter.Instance.AddToIndex(this);
            return true;
        }

        private bool LoadVersion8(Stream readStream, bool reload)
        {
            // Same sequence as LoadVersion9, except that no description is read and the layout is
            // not added to the search index.
            BinaryFormatter formatter = new BinaryFormatter { Binder = KnownTypesBinder.LayoutFile };
            if (grid != null)
            {
                grid.EnabledStateChanged -= Grid_EnabledStateChanged;
                grid.SizeChanged -= Grid_SizeChanged;
                grid = null;
            }
            if ((bool)formatter.Deserialize(readStream))
            {
                grid = (LayoutGrid)formatter.Deserialize(readStream);
                grid.EnabledStateChanged += Grid_EnabledStateChanged;
                grid.SizeChanged += Grid_SizeChanged;
                if (!Configuration.Instance.GridSupported)
                {
                    grid.EnabledStateChanged -= Grid_EnabledStateChanged;
                    grid.SizeChanged -= Grid_SizeChanged;
                    grid = null;
                }
            }
            else if (Configuration.Instance.GridSupported)
            {
                grid = new LayoutGrid(Configuration.Instance.GridSize) { Enabled = Configuration.Instance.GridEnabled };
                grid.EnabledStateChanged += Grid_EnabledStateChanged;
                grid.SizeChanged += Grid_SizeChanged;
            }
            backgroundColor = (Color)formatter.Deserialize(readStream);
            if (backgroundBrush != null)
            {
                backgroundBrush.Dispose();
                backgroundBrush = new SolidBrush(backgroundColor);
            }
            // These versions have no description field, so the selection helper flag follows
            // directly.
            bool locked = (bool)formatter.Deserialize(readStream);
            layoutProperties.SelectionHelperEnabled = (bool)formatter.Deserialize(readStream);
            ((ILayoutDocumentContentSize)this).Fixed = (bool)formatter.Deserialize(readStream);
            ((ILayoutDocumentContentSize)this).Size = (Size)formatter.Deserialize(readStream);
            Point scrollOffset = (Point)formatter.Deserialize(readStream);
            InstrumentContainerInternal.ContainerWindow.ScrollManager.SetScrollValue(scrollOffset.X, scrollOffset.Y);
            UniqueID = (int)formatter.Deserialize(readStream);
            if ((bool)formatter.Deserialize(readStream))
            {
                LayoutScript = (LayoutScript)formatter.Deserialize(readStream);
                LayoutScript.Initialize(this);
            }
            long position = readStream.Position;
            try
            {
                UUID = (string)formatter.Deserialize(readStream);
            }
            catch (Exception)
            {
                readStream.Position = position;
            }
            ItemLocation location = XDeskLayouterHelpers.ImportLayoutWithoutExperiment ? ItemLocation.Document : ItemLocation.Experiment;
            ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(this, location);
            connectionFile.Open(false, ItemLocation.Experiment);
            ConnectionStream connectionStream = connectionFile.GetConnectionStream(Title, true);
            MultiAccessStream multiAccessStream = new MultiAccessStream(readStream);
            if (connectionStream?.Stream != null && connectionStream.Stream.Length != 0)
            {
                ConnectionSerializer serializer = new ConnectionSerializer(connectionStream.Stream);
                ClientComponents.AddComponent(serializer);
                InstrumentContainerInternal.Load(multiAccessStream, reload);
                ClientComponents.Remove(serializer);
            }
            else
            {
                InstrumentContainerInternal.Load(multiAccessStream, reload);
            }
            multiAccessStream.Dispose();
            if (location == ItemLocation.Document && Configuration.Instance.ConnectionFileLocation != ItemLocation.Document)
            {
                ConnectionFileProvider.Instance.RemoveConnectionFile(this, location);
            }
            Locked = locked;
            return true;
        }

        private void PrepareLayoutAutomationEventsStream()
        {
            // Writes all event handlers of the automation tree into the store's events stream;
            // exports call it before CopyTo and clear it with RemoveLayoutAutomationEventsStream
            // afterwards.
            if (DocumentStore != null)
            {
                IEventHandlerSerializationHelper eventHelper = ServiceProvider.Instance.GetService<IEventHandlerSerializationHelper>();
                if (eventHelper != null)
                {
                    IEventSourceInformation source = LayoutAutomationInfo.AutomationParent as IEventSourceInformation;
                    Stream eventsStream = DocumentStore.GetLayoutEventsStream();
                    AddEventSource(eventHelper, source, eventsStream);
                }
            }
        }

        private void RemoveLayoutAutomationEventsStream()
        {
            // Truncates the events stream to zero length after an export.
            DocumentStore?.GetLayoutEventsStream().SetLength(0);
        }

        private void RemoveLayoutCommands()
        {
            // Removes every command this document registered.
            commandManager.RemoveCommands();
        }

        private void RestoreEventSource(IEventHandlerSerializationHelper eventHelper, IEventSourceInformation source, Stream stream)
        {
            if (source != null)
            {
                EventSourceSerializationVersion sourceVersion = null;
                // The position is kept so a stream without a version object can be rewound and
                // read in the legacy format.
                long position = stream.Position;
                BinaryFormatter formatter = new BinaryFormatter { Binder = KnownTypesBinder.LayoutFile };
                try
                {
                    // A failed read leaves sourceVersion null.
                    sourceVersion = (EventSourceSerializationVersion)formatter.Deserialize(stream);
                }
                catch (Exception)
                {
                }
                if (sourceVersion == null)
                {
                    stream.Position = position;
                    RestoreEventSource_NoVersion(eventHelper, source, stream);
                    return;
                }
                // Versions 1 and 2: per source a key and a handler count, then the handlers;
                // CreateAutomationEventHandler finds the target by key. Other version numbers
                // restore nothing.
                if (sourceVersion.Version == 1 || sourceVersion.Version == 2)
                {
                    int sourceCount = (int)formatter.Deserialize(stream);
                    for (int sourceIndex = 0; sourceIndex < sourceCount; sourceIndex++)
                    {
                        int key = (int)formatter.Deserialize(stream);
                        int handlerCount = (int)formatter.Deserialize(stream);
                        for (int handlerIndex = 0; handlerIndex < handlerCount; handlerIndex++)
                        {
                            EventsDeserializationHelper info = new EventsDeserializationHelper();
                            info.LoadFromStream(stream);
                            CreateAutomationEventHandler(eventHelper, key, info, source, sourceVersion.Version);
                        }
                    }
                }
            }
        }

        private void RestoreEventSource_NoVersion(IEventHandlerSerializationHelper eventHelper, IEventSourceInformation source, Stream stream)
        {
            if (source != null)
            {
                // The legacy format has no keys: children are read before their parent,
                // depth-first, so the data must follow the same tree walk.
                if (source.Children != null)
                {
                    foreach (IEventSourceInformation child in source.Children)
                    {
                        RestoreEventSource_NoVersion(eventHelper, child, stream);
                    }
                }
                BinaryFormatter formatter = new BinaryFormatter { Binder = KnownTypesBinder.LayoutFile };
                // Each node reads a handler count only while data remains; once the stream is
                // exhausted the remaining nodes get no handlers.
                if (stream.Position != stream.Length)
                {
                    int handlerCount = (int)formatter.Deserialize(stream);
                    for (int i = 0; i < handlerCount; i++)
                    {
                        try
                        {
                            EventsDeserializationHelper info = new EventsDeserializationHelper();
                            info.LoadFromStream(stream);
                            // Legacy handlers are always created with "2.7".
                            eventHelper.CreateEventHandlerEx(source, info.Name, info.ParameterNames, info.Body, info.Enabled, info.Context, "2.7");
                        }
                        catch (Exception ex)
                        {
                            // A failing handler is reported and the loop goes on with the next
                            // one.
                            MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                        }
                    }
                }
            }
        }

        private bool SaveChangesInternal(bool displaySaveMessage)
        {
            // The save message is shown before any check, and its finish message appears on both
            // success and failure.
            if (displaySaveMessage)
            {
                MessageHandlerAccess.Instance.AddMessage(new InfoFileSave(fileName), null);
            }
            string connectionError = string.Empty;
            string layoutError;
            // The layout file is probed first; if it is not writable nothing is saved and the
            // error is reported.
            bool layoutSaveFailed = !CheckLayoutWritable(out layoutError);
            bool connectionSaveFailed = false;
            if (!layoutSaveFailed)
            {
                // A new layout skips the connection file check.
                if (!IsNew)
                {
                    connectionSaveFailed = !CheckConnectionFileWritable(out connectionError);
                }
                // The document store writes the layout; IsNew is cleared even when this fails.
                layoutSaveFailed = !DocumentStore.Save(this);
                IsNew = false;
                ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(this, ItemLocation.Experiment);
                if (!connectionSaveFailed)
                {
                    // A stream under the empty name is dropped when the layout save failed;
                    // otherwise it replaces the stream under the title and is then removed from
                    // the empty name.
                    if (connectionFile != null)
                    {
                        if (layoutSaveFailed)
                        {
                            connectionFile.RemoveConnectionStream(string.Empty);
                        }
                        else
                        {
                            ConnectionStream connectionStream = connectionFile.GetConnectionStream(string.Empty, true);
                            if (connectionStream != null)
                            {
                                connectionFile.ReplaceConnectionStream(connectionStream, Title);
                                connectionFile.RemoveConnectionStream(string.Empty);
                            }
                            connectionFile.Save(fileName, DocumentStore);
                            // When connections live with the document, the store is saved a second
                            // time after the connection file.
                            if (Configuration.Instance.ConnectionFileLocation == ItemLocation.Document)
                            {
                                DocumentStore.Save(this);
                            }
                        }
                    }
                }
                else
                {
                    // An unwritable connection file drops the pending stream and reports the error
                    // under a parent message.
                    connectionFile?.RemoveConnectionStream(string.Empty);
                    IMessage parentMessage = MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentSave());
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorConnectionSave(Title), parentMessage);
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(connectionError), parentMessage);
                }
                if (displaySaveMessage)
                {
                    MessageHandlerAccess.Instance.AddFinishMessage(new InfoActionFinished());
                }
                // isDirty is set to the opposite of the wanted state so the Dirty assignment
                // differs and runs the setter's notifications: success gives isDirty true then
                // Dirty = false, failure false then Dirty = true.
                isDirty = !(layoutSaveFailed | connectionSaveFailed);
                Dirty = !isDirty;
                // After a successful save of a linked layout the navigator item's external source
                // path is set to the link.
                if (IsLinked && !Dirty)
                {
                    ProjectNavigatorLayoutItem item = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Title);
                    if (item != null && !string.Equals(LinkedLayoutFilename, item.Item.ExternalSourcePath))
                    {
                        item.Item.ExternalSourcePath = LinkedLayoutFilename;
                    }
                }
            }
            else
            {
                // An unwritable layout file is reported with its path and the system message.
                IMessage parentMessage = MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutSave(fileName));
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(layoutError), parentMessage);
                if (displaySaveMessage)
                {
                    MessageHandlerAccess.Instance.AddFinishMessage(new InfoActionFinished());
                }
            }
            return !(layoutSaveFailed | connectionSaveFailed);
        }

        private void SaveCommand_Executed(object sender, EventArgs e)
        {
            // The frame save command writes only a dirty layout.
            if (Dirty)
            {
                Save();
            }
        }

        private void SaveCommandUpdate_Executed(object sender, UpdateCommandStateEventArgs e)
        {
            // The frame save command is enabled only while the layout is dirty.
            e.IsEnabled = Dirty;
        }

        private bool SaveInstrumentContainer(MultiAccessStream stream)
        {
            bool result = true;
            try
            {
                // Exceptions from the instrument manager become messages and a false result.
                InstrumentContainerInternal.Save(stream);
            }
            catch (Exception ex)
            {
                result = false;
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentSave());
            }
            return result;
        }

        private void SerializeEventSource(IEventHandlerSerializationHelper eventHelper, IEventSourceInformation source, Stream stream, ref int sources)
        {
            if (source != null)
            {
                // Only sources with handlers are written and counted; the key is the last element
                // of UniqueKey, as CreateAutomationEventHandler expects.
                IEventHandlerSerializationInformation[] handlers = eventHelper.GetEventHandlers(source);
                if (handlers != null && handlers.Length > 0)
                {
                    sources++;
                    BinaryFormatter formatter = new BinaryFormatter();
                    int[] uniqueKey = source.UniqueKey;
                    formatter.Serialize(stream, uniqueKey[uniqueKey.Length - 1]);
                    formatter.Serialize(stream, handlers.Length);
                    foreach (IEventHandlerSerializationInformation handler in handlers)
                    {
                        // Handler fields go out in this order;
                        // EventsDeserializationHelper.LoadFromStream reads them on restore.
                        formatter.Serialize(stream, handler.Body);
                        formatter.Serialize(stream, handler.Context);
                        formatter.Serialize(stream, handler.Enabled);
                        formatter.Serialize(stream, handler.Name);
                        formatter.Serialize(stream, handler.ParameterNames);
                    }
                }
                // Children are walked after the node itself.
                if (source.Children != null)
                {
                    foreach (IEventSourceInformation child in source.Children)
                    {
                        SerializeEventSource(eventHelper, child, stream, ref sources);
                    }
                }
            }
        }

        private void UIPMode_InapplicableVarInfosDropped(IVaVariableInfos variableInfos)
        {
            // Variables that no instrument here accepts go to the layout management service after
            // this layout is activated; without the service nothing happens.
            ILayoutManagementServices layoutManagementServices = ServiceProvider.Instance.GetService<ILayoutManagementServices>();
            if (layoutManagementServices != null)
            {
                Activate();
                layoutManagementServices.VisualizeVariables(variableInfos);
            }
        }

        private void UnAdviseFromEvents()
        {
            // Removes the handlers added by AdviseToEvents.
            IContainerWindowEvents containerEvents = InstrumentContainerInternal.ContainerWindow;
            if (containerEvents != null)
            {
                containerEvents.PaintBackground -= LayoutDocument_PaintBackground;
            }
            InstrumentContainerInternal.InstrumentCreated -= InstrumentContainer_InstrumentCreated;
            InstrumentContainerInternal.StartDeleting -= InstrumentContainer_StartDeleting;
            InstrumentContainerInternal.SelectionChanged -= InstrumentContainer_SelectionChanged;
            InstrumentContainerInternal.DirtyStateChanged -= InstrumentContainer_DirtyStateChanged;
            InstrumentContainerInternal.ConnectionAdded -= InstrumentContainer_ConnectionAdded;
            InstrumentContainerInternal.ConnectionRemoving -= InstrumentContainer_ConnectionRemoving;
            InstrumentContainerInternal.ConnectionInvalid -= InstrumentContainer_ConnectionInvalid;
            if (grid != null)
            {
                grid.EnabledStateChanged -= Grid_EnabledStateChanged;
                grid.SizeChanged -= Grid_SizeChanged;
            }
        }

        private void UnInitialize()
        {
            // The property grid entry, commands, message filter and event handlers go first; then
            // the instrument manager is detached and shut down inside an Unload notification.
            RemovePGridObject();
            RemoveLayoutCommands();
            Application.RemoveMessageFilter(this);
            UnAdviseFromEvents();
            if (InstrumentContainerInternal != null)
            {
                LayoutConnectionModificationNotifier notifier = new LayoutConnectionModificationNotifier(ConnectionModificationType.Unload);
                InstrumentContainerInternal.SetSite(null);
                InstrumentContainerInternal.DetachClient();
                InstrumentContainerInternal.ShutDown();
                InstrumentContainerInternal = null;
                notifier.End();
            }
            if (backgroundBrush != null)
            {
                backgroundBrush.Dispose();
                backgroundBrush = null;
            }
            // Dirty = false still runs the setter's notifications, since IsOpen is only cleared at
            // the end of this method.
            Dirty = false;
            ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(this, ItemLocation.Experiment);
            // A connection file kept with the document is closed and removed; experiment-level
            // files stay.
            if (connectionFile != null && Configuration.Instance.ConnectionFileLocation == ItemLocation.Document)
            {
                connectionFile.Close();
                ConnectionFileProvider.Instance.RemoveConnectionFile(this, ItemLocation.Experiment);
            }
            if (commandManager != null)
            {
                commandManager.RemoveCommands();
                commandManager = null;
            }
            // The undo stack is disposed only when undo is supported.
            if (Configuration.Instance.UndoManagerSupported && UndoStack != null)
            {
                UndoStack.Dispose();
                UndoStack = null;
            }
            // The client collection is cleared and nulled; UnInitializeUipMode checks for null
            // when it runs afterwards.
            if (ClientComponents != null)
            {
                ClientComponents.Clear();
                ClientComponents = null;
            }
            if (containerWindowSite != null)
            {
                containerWindowSite.SetLayout(null);
                containerWindowSite.Dispose();
                containerWindowSite = null;
            }
            if (layoutDocumentSite != null)
            {
                layoutDocumentSite.Dispose();
                layoutDocumentSite = null;
            }
            layoutProperties = null;
            if (snapComponent != null)
            {
                snapComponent.Dispose();
                snapComponent = null;
            }
            // The grid is disabled before it is released.
            if (grid != null)
            {
                grid.Enabled = false;
                grid = null;
            }
            contextMenuProvider = null;
            if (instrumentRelatedFileManager != null)
            {
                instrumentRelatedFileManager.Dispose();
                instrumentRelatedFileManager = null;
            }
            // Releases the frame bindings and resets the state flags.
            Commands = null;
            IsActive = false;
            IsOpen = false;
        }

        private void UnInitializeUipMode()
        {
            // Detaches the mode from the client components, the drop handlers and the container.
            if (Uip != null)
            {
                if (ClientComponents != null && Uip != null)
                {
                    ClientComponents.Remove(Uip);
                }
                Uip.InapplicableVarInfosDropped -= UIPMode_InapplicableVarInfosDropped;
                Uip.DataDropped -= CurrentUIPMode_DataDropped;
                Uip.Container = null;
                Uip = null;
                instrumentationProcessControl = null;
            }
        }

        private void WorkbookTab_MenuOpening(object sender, EventArgs e)
        {
            // The tab menu is rebuilt on each opening from the configured entries; an empty or
            // null list leaves the menu as it is.
            List<string> menuEntries = Configuration.Instance.GetDocumentTabContextMenuEntries();
            if (menuEntries != null && menuEntries.Count > 0)
            {
                IWorkbookTab workbookTab = sender as IWorkbookTab;
                if (workbookTab != null)
                {
                    workbookTab.ClearMenuItems();
                    foreach (string menuEntry in menuEntries)
                    {
                        // The switch-data-source entry becomes a submenu of the mode's data
                        // sources, or nothing when none exist.
                        if (menuEntry == "Layouter.SwitchDataSource")
                        {
                            List<ISwitchDataSourceItem> dataSources = Uip.SwitchDataSourceProvider?.DataSources;
                            if (dataSources != null && dataSources.Count > 0)
                            {
                                IMenuItems subMenu = workbookTab.MenuItems.AddSubmenu(Configuration.Instance.GetCommandDisplayName(menuEntry), false);
                                string commandPrefix = "Layouter.SwitchDataSource";
                                for (int i = 0; i < dataSources.Count; i++)
                                {
                                    ISwitchDataSourceItem dataSource = dataSources[i];
                                    List<ISwitchDataSourceItem> children = dataSource.Children;
                                    if (children != null && children.Count > 0)
                                    {
                                        IMenuItems childMenu = subMenu.AddSubmenu(dataSource.Name, false);
                                        for (int j = 0; j < dataSource.Children.Count; j++)
                                        {
                                            ISwitchDataSourceItem child = dataSource.Children[j];
                                            if (child != null)
                                            {
                                                // Child ids append the source and child index, e.g.
                                                // the first child of the second source is
                                                // "Layouter.SwitchDataSource1.0"; each is created as
                                                // a command before its button is added.
                                                CommandInfo commandInfo = new CommandInfo(commandPrefix + i + "." + j, child.Name, true, false);
                                                LayouterExperimentAccess.Instance.CreateCommand(commandInfo);
                                                IMenuButton childButton = childMenu.AddButton(commandPrefix + i + "." + j);
                                                childButton.Visible = true;
                                                childButton.Caption = child.Name;
                                                childButton.Executed += child.SwitchTo;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A source without children becomes a button with the
                                        // prefix plus its index, e.g.
                                        // "Layouter.SwitchDataSource0".
                                        IMenuButton button = subMenu.AddButton(commandPrefix + i);
                                        button.Visible = true;
                                        button.Caption = dataSource.Name;
                                        button.Executed += dataSource.SwitchTo;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other entries are added as frame commands; the properties command
                            // gets true as the second argument.
                            IFrameCommand frameCommand = WindowSite.GetCommand(menuEntry);
                            workbookTab.MenuItems.AddCommand(frameCommand, menuEntry == "Visualization.UipBase.ViewProperties");
                        }
                    }
                }
            }
        }

        private void CloseCommand_Executed(object sender, EventArgs e)
        {
            // The frame close command closes with saving on, so a dirty layout is prompted for.
            Close(true);
        }

        private bool CopyTo(string filename, bool silentOverwrite = true)
        {
            bool result = false;
            if (VisualizationFeatures.Full)
            {
                // Relative names are resolved under the layout storage path.
                if (!Path.IsPathRooted(filename))
                {
                    filename = Path.Combine(LayouterExperimentAccess.Instance.LayoutStoragePath, filename);
                    filename = Path.GetFullPath(filename);
                }
                // Only a non-silent copy asks before overwriting; answering No returns false.
                if (File.Exists(filename) && !silentOverwrite && MessageBoxHelpers.QueryOverwriteFile(filename) == DialogResult.No)
                {
                    return false;
                }
                // File.Delete does nothing when the file does not exist.
                File.Delete(filename);
                // A fresh store for the target receives header, instruments and connections
                // through Save with a connection stream, so the experiment connection file is not
                // written.
                LayoutDocumentStore documentStore = new LayoutDocumentStore(filename);
                Stream writeStream = documentStore.GetWriteStream();
                documentStore.GetLayoutConnectionStreamWrite();
                Save(writeStream, documentStore.GetLayoutConnectionStreamWrite(), false);
                // Event handlers are copied from this document's events stream when it has one;
                // exports fill it beforehand.
                Stream eventsStream = DocumentStore?.GetLayoutEventsStream();
                if (eventsStream != null)
                {
                    eventsStream.CopyTo(documentStore.GetLayoutEventsStream());
                }
                // The result comes from the new store's Export.
                result = documentStore.Export();
            }
            return result;
        }

        private bool ReadDocumentFile(string documentFile, bool reload, bool import)
        {
            bool result = false;
            // The file manager is offered as a service while the file is read.
            ServiceProvider.Instance.AddService<IInstrumentRelatedFileManager>(instrumentRelatedFileManager);
            string targetFile = documentFile;
            // An import copies into the experiment: the target is the experiment storage path plus
            // the source file name.
            if (import)
            {
                targetFile = Path.Combine(LayouterExperimentAccess.Instance.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0), Path.GetFileNameWithoutExtension(documentFile) + Configuration.Instance.DocumentExtension);
                string layoutName = Path.GetFileNameWithoutExtension(documentFile);
                // On a clash the name gets _1, _2 and so on until the document manager accepts the
                // title; e.g. "Engine" becomes "Engine_1" when "Engine" exists.
                if (ProjectNavigatorAccess.Instance.Contains(layoutName + Configuration.Instance.DocumentExtension) || File.Exists(targetFile))
                {
                    int index = 0;
                    string uniqueName = layoutName;
                    while (!((LayoutDocumentManager)LayouterExperimentAccess.Instance.Owner.DocumentManager).IsTitleUnique(uniqueName))
                    {
                        index++;
                        uniqueName = layoutName + "_" + index;
                    }
                    layoutName = uniqueName;
                    targetFile = Path.Combine(LayouterExperimentAccess.Instance.GetDocumentPath(Configuration.Instance.DocumentExtension), layoutName + Configuration.Instance.DocumentExtension);
                    Title = layoutName;
                }
            }
            if (DocumentStore == null)
            {
                DocumentStore = new LayoutDocumentStore(documentFile);
            }
            // A null read stream is reported as a layout that is too old.
            Stream readStream = DocumentStore.GetReadStream(reload);
            if (readStream != null)
            {
                // The title comes from the target file, so an import uses the new name and its
                // connection streams are found under it.
                Title = XDeskLayouterHelpers.ExtractLayoutTitle(targetFile);
                DisplayLoadMessage(targetFile);
                // FileName first points at the source file and raises FileNameChanged.
                FileName = documentFile;
                try
                {
                    if (Configuration.Instance.PlatformMappingSupported)
                    {
                        PlatformMapping.Instance.StartMissingPlatformRecording(Title);
                    }
                    result = Load(readStream, reload);
                }
                catch (Exception ex)
                {
                    // Rethrown with the original stack; the finally block still ends platform
                    // recording.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
                finally
                {
                    if (Configuration.Instance.PlatformMappingSupported)
                    {
                        PlatformMapping.Instance.EndMissingPlatformRecording();
                    }
                }
                if (result)
                {
                    // On success the field is set directly, with no move or event; when the target
                    // differs from the source the store is pointed at it and the layout marked
                    // dirty, so the next save writes there.
                    fileName = targetFile;
                    OldFileName = targetFile;
                    if (targetFile != documentFile)
                    {
                        DocumentStore.FileName = targetFile;
                        isDirty = true;
                    }
                }
            }
            else
            {
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutTooOld(documentFile));
            }
            ServiceProvider.Instance.RemoveService<IInstrumentRelatedFileManager>();
            return result;
        }

        private void Initialize()
        {
            isDirty = false;
            IsActive = false;
            IsOpen = false;
            // The properties, sites, instrument manager and client collection exist before events
            // are advised and components attached.
            layoutProperties = new LayoutProperties(this);
            layoutDocumentSite = new LayoutDocumentSite();
            InstrumentContainerInternal = new InstrumentManager(this);
            containerWindowSite = new ContainerWindowSite();
            Commands = new FrameCommandBindings();
            contextMenuProvider = new ContextMenuProvider(this);
            ClientComponents = new ClientComponentCollection();
            ScriptEvents = new LayoutDocumentScript(this);
            SwitchDataSource = new SwitchDataSource(this);
            IInstrumentationProperties instrumentationProperties = ServiceAccess.GetService<IInstrumentationProperties>();
            if (instrumentationProperties != null)
            {
                // Background color comes from the instrumentation properties, the custom color
                // when enabled; without that service the default Color is used.
                backgroundColor = instrumentationProperties.UseCustomBackgroundColor ? instrumentationProperties.CustomBackgroundColor : instrumentationProperties.InitialBackgroundColor;
            }
            backgroundBrush = new SolidBrush(backgroundColor);
            instrumentRelatedFileManager = new InstrumentRelatedFileManager(this);
            if (Configuration.Instance.GridSupported)
            {
                grid = new LayoutGrid(Configuration.Instance.GridSize) { Enabled = Configuration.Instance.GridEnabled };
            }
            // The snap component exists only together with a grid.
            if (grid != null)
            {
                snapComponent = new SnapComponent(this);
            }
            AdviseToEvents();
            // The client collection is attached to the manager before components are added to it.
            InstrumentContainerInternal.AttachClient(ClientComponents);
            AddClientComponents();
            containerWindowSite.SetLayout(this);
            // Every document filters application messages until UnInitialize removes the filter.
            Application.AddMessageFilter(this);
            // Starts in the default mode; Locked switches it later.
            InitializeUipMode(Configuration.Instance.DefaultUIPMode as ModeBase);
            ICurrentKeyboardContextProvider keyboardContextProvider = new CurrentKeyboardContextProvider(ClientComponents, keyboardContextOld);
            ClientComponents.AddComponent(keyboardContextProvider);
            // FireInitialized runs after all components, including the mode and keyboard provider,
            // are registered.
            ClientComponents.FireInitialized();
            // The instrument manager gets its site last.
            InstrumentContainerInternal.SetSite(layoutDocumentSite);
            IContainerWindowPosition2 position = InstrumentContainerInternal?.ContainerWindow;
            if (position != null)
            {
                // Content size changes are forwarded to automation through
                // ContentSizeManager_ContentSizeChanged.
                position.ContentSizeManager.ContentSizeChanged += ContentSizeManager_ContentSizeChanged;
            }
        }

        #region Commands
        private bool OnSaveLayout(List<object> paramList)
        {
            bool result = false;
            // Saves only a dirty layout in the full feature set and returns whether it tried.
            if (isDirty && VisualizationFeatures.Full)
            {
                result = true;
                Save();
            }
            return result;
        }

        private bool OnUpdateSaveLayout(List<object> paramList)
        {
            // Enabled only for a dirty layout in the full feature set.
            return isDirty && VisualizationFeatures.Full;
        }

        private bool OnExportConnectionsLayout(List<object> paramList)
        {
            bool result = false;
            if (VisualizationFeatures.Full)
            {
                string exportFile = string.Empty;
                // Under automation the path is the single string parameter, and anything else
                // leaves it empty so nothing is exported; interactively a save dialog asks for it.
                if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
                {
                    if (paramList != null && paramList.Count == 1)
                    {
                        exportFile = paramList[0] as string;
                    }
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog
                    {
                        Title = LayouterResources.CAPTION_ExportConnections_Dialog,
                        AddExtension = false,
                        AutoUpgradeEnabled = true,
                        FileName = Title
                    };
                    saveFileDialog.AddExtension = true;
                    // The filter shows only files with the connection file extension.
                    saveFileDialog.Filter = "Connection File (*" + ConnectionFileStrings.ConnectionFileExtension + ") | *" + ConnectionFileStrings.ConnectionFileExtension;
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        exportFile = saveFileDialog.FileName;
                    }
                }
                // A blank path, such as a cancelled dialog, skips the export and returns false.
                if (!string.IsNullOrWhiteSpace(exportFile))
                {
                    ConnectionFileExporter exporter = new ConnectionFileExporter();
                    try
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new InfoConnectionExporting(exportFile));
                        exporter.Initialize(exportFile);
                        result = exporter.Export(this);
                        MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                    }
                    catch (Exception ex)
                    {
                        // On failure the caller's parameter list is cleared and the error
                        // reported; under automation the exception is rethrown.
                        paramList?.Clear();
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                        if (AutomationFlag.IsAutomated)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // The exporter is disposed in every case.
                        exporter.Dispose();
                    }
                }
            }
            return result;
        }

        private bool OnUpdateExportConnectionsLayout(List<object> paramList)
        {
            return VisualizationFeatures.Full;
        }

        private bool OnSynchronizeLayout(List<object> paramList)
        {
            // No parameters gives false; one opens the synchronize dialog for that layout; with
            // two the second names the action, OverwriteLocalLayout or OverwriteReferencedLayout,
            // and other names return false.
            if (paramList == null || paramList.Count == 0)
            {
                return false;
            }
            if (paramList.Count == 1)
            {
                ShowSynchronizeDialog(paramList[0] as ILayoutDocument);
            }
            else if (paramList.Count == 2)
            {
                string action = paramList[1] as string;
                if (action != null)
                {
                    SynchronizeDialogViewModel viewModel = new SynchronizeDialogViewModel(paramList[0] as ILayoutDocument);
                    if (viewModel != null)
                    {
                        if (action.Equals("OverwriteLocalLayout"))
                        {
                            viewModel.OverwriteLocalLayout();
                        }
                        else if (action.Equals("OverwriteReferencedLayout"))
                        {
                            viewModel.OverwriteReferencedLayout();
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        // the WPF dialog in a method of its own: where WPF is missing (Mono) only showing the dialog fails
        private static void ShowSynchronizeDialog(ILayoutDocument layout)
        {
            new SynchronizeLayoutDialog(layout).ShowDialog();
        }

        private bool OnUpdateSynchronizeLayout(List<object> paramList)
        {
            // Enabled only for linked layouts that are dirty.
            return IsLinked && isDirty;
        }

        private bool OnShowSwitchDataSource(List<object> paramList)
        {
            return true;
        }

        private bool OnUpdateShowSwitchDataSource(List<object> paramList)
        {
            bool result = false;
            // Enabled when the mode's switch-data-source provider is enabled; false without a mode
            // or provider.
            ISwitchDataSourceProvider switchDataSourceProvider = Uip?.SwitchDataSourceProvider;
            if (switchDataSourceProvider != null)
            {
                result = switchDataSourceProvider.Enabled;
            }
            return result;
        }

        private bool OnCloseLayout(List<object> paramList)
        {
            // Closes with saving on, so a dirty layout is prompted for.
            Close(true);
            return true;
        }

        private bool OnUpdateCloseLayout(List<object> paramList)
        {
            return IsOpen;
        }

        private bool OnCreatePythonReference(List<object> paramList)
        {
            // The reference text is put on the clipboard only when it is not blank; PasteAllowed
            // is turned off before that.
            if (!string.IsNullOrWhiteSpace(LayoutAutomationInfo.GetPythonReference(null)))
            {
                Clipboard.Clear();
                DataObjectTransport.PasteAllowed = false;
                Clipboard.SetData(DataFormats.StringFormat, LayoutAutomationInfo.GetPythonReference(null));
            }
            return true;
        }

        private bool OnUpdateCreatePythonReference(List<object> paramList)
        {
            return IsOpen && VisualizationFeatures.Full;
        }

        private bool OnBringToFront(List<object> paramList)
        {
            InstrumentContainerInternal?.Selection.MoveToTop();
            return true;
        }

        private bool OnUpdateBringToFront(List<object> paramList)
        {
            // Needs a selection, a mode that is not the locked mode and the full feature set.
            bool result = false;
            if (InstrumentContainerInternal != null)
            {
                result = InstrumentContainerInternal.Selection.Count > 0;
                if (result)
                {
                    if (Uip is ILockedMode || !VisualizationFeatures.Full)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        private bool OnSendToBack(List<object> paramList)
        {
            InstrumentContainerInternal?.Selection.MoveToBottom();
            return true;
        }

        private bool OnUpdateSendToBack(List<object> paramList)
        {
            bool result = false;
            if (InstrumentContainerInternal != null)
            {
                result = InstrumentContainerInternal.Selection.Count > 0;
                if (result)
                {
                    if (Uip is ILockedMode || !VisualizationFeatures.Full)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        private bool OnInstrumentsMoveUp(List<object> paramList)
        {
            InstrumentContainerInternal?.Selection.MoveUp();
            return false;
        }

        private bool OnUpdateInstrumentsMoveUp(List<object> paramList)
        {
            return OnUpdateZOrder();
        }

        private bool OnInstrumentsMoveDown(List<object> paramList)
        {
            InstrumentContainerInternal?.Selection.MoveDown();
            return false;
        }

        private bool OnUpdateInstrumentsMoveDown(List<object> paramList)
        {
            return OnUpdateZOrder();
        }

        /// <summary>
        /// Shared enabled check for move up and down, with the same rule as bring to front and send
        /// to back.
        /// </summary>
        private bool OnUpdateZOrder()
        {
            bool result = false;
            if (InstrumentContainerInternal != null)
            {
                result = InstrumentContainerInternal.Selection.Count > 0;
                if (result)
                {
                    if (Uip is ILockedMode || !VisualizationFeatures.Full)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        private bool OnLockedLayoutMode(List<object> paramList)
        {
            bool result = false;
            // Toggles the lock; the result is true only when the layout becomes locked.
            if (VisualizationFeatures.Full && Configuration.Instance.LockedModeSupported)
            {
                if (Locked)
                {
                    Locked = false;
                }
                else
                {
                    result = Locked = true;
                }
            }
            return result;
        }

        private bool OnUpdateLockedLayoutMode(List<object> paramList)
        {
            // Uses the public InstrumentContainer, which is null once the instrument manager is
            // released.
            return InstrumentContainer != null && Configuration.Instance.LockedModeSupported && VisualizationFeatures.Full;
        }

        private bool OnCreateLayoutCopy(List<object> paramList)
        {
            if (VisualizationFeatures.Full)
            {
                LayoutDocument document;
                // The first parameter may name another document to copy; without parameters this
                // one is copied, and a parameter that is no LayoutDocument copies nothing.
                if (paramList.Count > 0)
                {
                    document = paramList[0] as LayoutDocument;
                }
                else
                {
                    document = this;
                }
                if (document != null)
                {
                    // The copy goes next to the source, named with the copy prefix and the source
                    // file name.
                    string copyName = LayouterResources.LAYOUTCOPY_Prefix + " " + XDeskLayouterHelpers.GetFileName(document.FileName);
                    string copyPath = Path.Combine(document.FileLocation, copyName);
                    // Paths longer than 259 characters are refused with an error message and
                    // false.
                    if (copyPath.Length > 259)
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException("Could not create a layout copy with the path '" + copyPath + "' because the path would be longer than 259 characters."));
                        return false;
                    }
                    // An existing name is replaced by one built from the title with a counter,
                    // e.g. "<prefix> Engine (1)" plus the extension, then (2) and so on.
                    int copyIndex = 0;
                    while (File.Exists(copyPath))
                    {
                        copyIndex++;
                        copyPath = Path.Combine(document.FileLocation, string.Format(LayouterResources.LAYOUTCOPY_Prefix + " " + document.Title + " ({0})" + Configuration.Instance.DocumentExtension, copyIndex));
                    }
                    // IsLayoutCopying is set while the copy is written and loaded.
                    LayoutDocumentManager documentManager = LayouterExperimentAccess.Instance.Owner.DocumentManager as LayoutDocumentManager;
                    if (documentManager != null)
                    {
                        documentManager.IsLayoutCopying = true;
                        LayoutDocumentStore copyStore = new LayoutDocumentStore(copyPath);
                        Stream writeStream = copyStore.GetWriteStream();
                        // The copy's connections go into the active experiment's connection file
                        // under the copy's file name.
                        ConnectionFile connectionFile = ConnectionFileProvider.Instance.GetConnectionFile(LayouterExperimentAccess.Instance.ActiveExperiment);
                        if (connectionFile != null)
                        {
                            document.Save(writeStream, connectionFile.GetConnectionStreamWrite(Path.GetFileNameWithoutExtension(copyPath)).Stream, false);
                        }
                        // Only a successful export is loaded as a new document.
                        if (copyStore.Export())
                        {
                            documentManager.LoadDocument(copyPath);
                        }
                        documentManager.IsLayoutCopying = false;
                    }
                }
            }
            // Always returns false, whether or not a copy was made.
            return false;
        }

        private bool OnUpdateCreateLayoutCopy(List<object> paramList)
        {
            return InstrumentContainerInternal != null && VisualizationFeatures.Full;
        }

        private bool OnDeleteInvalidConnections(List<object> paramList)
        {
            if (VisualizationFeatures.Full)
            {
                // Each top-level instrument removes its own invalid connections; the navigator
                // tree is refreshed afterwards.
                foreach (InstrumentCore instrument in InstrumentContainerInternal.ToplevelInstruments)
                {
                    ((IInternalInstrumentServices)instrument)?.RemoveInvalidConnections();
                }
                LayoutNavigatorAccess.Instance.UpdateInstrumentsTree();
            }
            return false;
        }

        private bool CheckIfInvalidConnectionsExist(IInstrumentList instrumentList)
        {
            foreach (InstrumentCore instrument in instrumentList)
            {
                // Groups are searched recursively and their own connections are not checked.
                GroupInstrumentCore groupInstrument = instrument as GroupInstrumentCore;
                if (groupInstrument != null)
                {
                    if (CheckIfInvalidConnectionsExist(instrument.Childs))
                    {
                        return true;
                    }
                    continue;
                }
                IConnectableInstrument connectableInstrument = instrument as IConnectableInstrument;
                if (connectableInstrument != null)
                {
                    foreach (IVaVariableInfo variableInfo in connectableInstrument.ConnectionObject.ConnectedVariables)
                    {
                        IVariablePathSerialization pathSerialization = variableInfo as IVariablePathSerialization;
                        // Mapping variables count as invalid when their mapping is not valid;
                        // others when the info or its OriginalElement is null.
                        if (pathSerialization != null && pathSerialization.IsMappingVariableInfo)
                        {
                            if (!pathSerialization.IsMappingValid)
                            {
                                return true;
                            }
                            continue;
                        }
                        if (variableInfo == null || variableInfo.OriginalElement == null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool OnUpdateDeleteInvalidConnections(List<object> paramList)
        {
            bool result = false;
            // Enabled only in the full feature set when some instrument has an invalid connection.
            if (VisualizationFeatures.Full && InstrumentContainerInternal.ToplevelInstruments != null)
            {
                result = CheckIfInvalidConnectionsExist(InstrumentContainerInternal.ToplevelInstruments);
            }
            return result;
        }

        private bool OnSelectionCut(List<object> paramList)
        {
            bool result = false;
            // Cut, copy and paste are handed to the container window as commands; the result is
            // the container's.
            IMessageProcessing messageProcessing = InstrumentContainerInternal?.ContainerWindow;
            if (messageProcessing != null)
            {
                result = messageProcessing.HandleCommandMessage("Visualization.UipBase.EditCut");
            }
            return result;
        }

        private bool OnUpdateSelectionCut(List<object> paramList)
        {
            bool result = false;
            // Enabled state comes from the mode's process control; false when either is absent.
            if (InstrumentContainerInternal != null && instrumentationProcessControl != null)
            {
                result = instrumentationProcessControl.IsCutAllowed();
            }
            return result;
        }

        private bool OnSelectionCopy(List<object> paramList)
        {
            bool result = false;
            IMessageProcessing messageProcessing = InstrumentContainerInternal?.ContainerWindow;
            if (messageProcessing != null)
            {
                result = messageProcessing.HandleCommandMessage("Visualization.UipBase.EditCopy");
            }
            return result;
        }

        private bool OnUpdateSelectionCopy(List<object> paramList)
        {
            bool result = false;
            if (InstrumentContainerInternal != null && instrumentationProcessControl != null)
            {
                result = instrumentationProcessControl.IsCopyAllowed();
            }
            return result;
        }

        private bool OnSelectAll(List<object> paramList)
        {
            if (InstrumentContainerInternal != null)
            {
                InstrumentContainerInternal.ContainerWindow?.HandleCommandMessage("Visualization.UipBase.SelectAllInstruments");
            }
            return false;
        }

        private bool OnUpdateSelectAll(List<object> paramList)
        {
            // Enabled only with at least one top-level instrument.
            return IsOpen && InstrumentContainerInternal != null && InstrumentContainerInternal.ToplevelInstruments.Count > 0;
        }

        private bool OnSelectionPaste(List<object> paramList)
        {
            bool result = false;
            IMessageProcessing messageProcessing = InstrumentContainerInternal?.ContainerWindow;
            if (messageProcessing != null)
            {
                result = messageProcessing.HandleCommandMessage("Visualization.UipBase.EditPaste");
            }
            return result;
        }

        private bool OnUpdateSelectionPaste(List<object> paramList)
        {
            bool result = false;
            if (InstrumentContainerInternal != null && instrumentationProcessControl != null)
            {
                result = instrumentationProcessControl.IsPasteAllowed();
            }
            return result;
        }

        private bool OnSelectionDelete(List<object> paramList)
        {
            if (InstrumentContainerInternal != null)
            {
                // The delete runs between StartUndo and EndUndo under the delete undo text.
                StartUndo(LayouterResources.UNDO_InstrumentsDelete);
                InstrumentContainerInternal?.ContainerWindow?.HandleCommandMessage("Visualization.UipBase.InstrumentDelete");
                EndUndo();
            }
            return true;
        }

        private bool OnUpdateSelectionDelete(List<object> paramList)
        {
            bool result = false;
            // Enabled only if every selected instrument may be deleted; an empty selection gives
            // false because result stays false.
            if (InstrumentContainerInternal != null && instrumentationProcessControl != null)
            {
                foreach (InstrumentCore instrument in InstrumentContainerInternal.Selection)
                {
                    result = instrumentationProcessControl.IsDeleteAllowed(instrument);
                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private bool OnViewProperties(List<object> paramList)
        {
            // A bool first parameter makes this layout the property grid object; other parameter
            // types do nothing; no parameters refresh the grid objects.
            if (paramList.Count > 0)
            {
                if (paramList[0] is bool)
                {
                    SetAsPGridObject(true);
                }
            }
            else
            {
                UpdatePGridObjects(true);
            }
            return true;
        }

        private bool OnUpdateViewProperties(List<object> paramList)
        {
            // Enabled whenever the configuration supports a property grid.
            return Configuration.Instance.PropertyGridSupported;
        }

        private bool OnToggleGrid(List<object> paramList)
        {
            bool result = false;
            if (InstrumentContainerInternal != null && Configuration.Instance.GridSupported)
            {
                // Returns the new grid state.
                result = layoutProperties.GridEnabled = !layoutProperties.GridEnabled;
            }
            return result;
        }

        private bool OnUpdateToggleGrid(List<object> paramList)
        {
            return Configuration.Instance.GridSupported;
        }

        internal bool OnExportLayout(List<object> paramList)
        {
            bool result = false;
            if (VisualizationFeatures.Full)
            {
                // A single string parameter exports to that path; a single list of layouts opens
                // one dialog per layout; any other count opens one dialog for this layout.
                if (paramList.Count == 1)
                {
                    if (paramList[0] is string)
                    {
                        try
                        {
                            string exportFile = paramList[0] as string;
                            // A missing extension becomes .lax, e.g. "out\layout" turns into
                            // "out\layout.lax".
                            string extension = Path.GetExtension(exportFile);
                            if (string.IsNullOrWhiteSpace(extension))
                            {
                                extension = ".lax";
                                exportFile += extension;
                            }
                            if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
                            {
                                // Automation accepts only .lax, except when the target is the
                                // linked layout file.
                                if (!IsLinked || exportFile != LinkedLayoutFilename)
                                {
                                    if (extension != ".lax")
                                    {
                                        throw new ArgumentException("File extension '" + extension + "' is not supported for exporting layouts. If a file extension is omitted the correct extension (.lax) is used automatically.");
                                    }
                                }
                            }
                            MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutExporting(Title, exportFile));
                            // Event handlers are in the events stream only for the copy and
                            // removed afterwards.
                            PrepareLayoutAutomationEventsStream();
                            result = CopyTo(exportFile, true);
                            RemoveLayoutAutomationEventsStream();
                            if (result)
                            {
                                Exported?.Invoke(this, exportFile);
                            }
                            MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                        }
                        catch (Exception ex)
                        {
                            // In the string case errors are reported and rethrown in both modes.
                            MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
                            if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
                            {
                                paramList.Clear();
                                ExceptionDispatchInfo.Capture(ex).Throw();
                            }
                            throw;
                        }
                    }
                    else if (paramList.GetType() == typeof(List<object>))
                    {
                        // The first parameter must be a List<ILayoutDocument>; each layout gets
                        // its own dialog, and a failure is reported under that layout's message
                        // without stopping the rest.
                        foreach (ILayoutDocument layoutDocument in ((List<ILayoutDocument>)paramList[0]).ToArray())
                        {
                            LayoutDocument document = layoutDocument as LayoutDocument;
                            if (document != null)
                            {
                                SaveFileDialog saveFileDialog = new SaveFileDialog
                                {
                                    Title = LayouterResources.CAPTION_ExportLayout_Dialog,
                                    Filter = "Layout files (*.lax)|*.lax|All files (*.*)|*.*",
                                    FilterIndex = 1,
                                    DefaultExt = ".lax",
                                    FileName = document.Title + ".lax",
                                    OverwritePrompt = true
                                };
                                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                {
                                    IMessage parentMessage = MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutExporting(document.Title, saveFileDialog.FileName));
                                    try
                                    {
                                        document.PrepareLayoutAutomationEventsStream();
                                        result = document.CopyTo(saveFileDialog.FileName, true);
                                        document.RemoveLayoutAutomationEventsStream();
                                        if (result)
                                        {
                                            document.Exported?.Invoke(document, saveFileDialog.FileName);
                                        }
                                        MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message), parentMessage);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog
                    {
                        Title = LayouterResources.CAPTION_ExportLayout_Dialog,
                        Filter = "Layout files (*.lax)|*.lax|All files (*.*)|*.*",
                        FilterIndex = 1,
                        DefaultExt = ".lax",
                        FileName = Title + ".lax",
                        OverwritePrompt = true
                    };
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        IMessage parentMessage = MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutExporting(Title, saveFileDialog.FileName));
                        try
                        {
                            PrepareLayoutAutomationEventsStream();
                            result = CopyTo(saveFileDialog.FileName, true);
                            RemoveLayoutAutomationEventsStream();
                            if (result)
                            {
                                Exported?.Invoke(this, saveFileDialog.FileName);
                            }
                            MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                        }
                        catch (Exception ex)
                        {
                            // Errors in the dialog case are reported under the export message and
                            // not rethrown.
                            MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message), parentMessage);
                        }
                    }
                }
            }
            return result;
        }

        private bool OnUpdateExportLayout(List<object> paramList)
        {
            // Enabled in the full feature set while the instrument manager exists.
            return VisualizationFeatures.Full && InstrumentContainerInternal != null;
        }

        protected internal bool OnActivateLayout(List<object> paramList)
        {
            if (IsOpen)
            {
                // Activates only an open layout and always returns false.
                Activate();
            }
            return false;
        }

        private bool OnUpdateActivateLayout(List<object> paramList)
        {
            return true;
        }

        private bool OnResolvePlatformsLayout(List<object> paramList)
        {
            bool result = false;
            // Uses the platform mapping owner's AssignPlatforms command with this layout as
            // parameter; Execute(false) runs it and the parameter is removed afterwards.
            Command command = ((XDeskLayouter)PlatformMapping.Instance.Owner).CommandTarget.GetCommand("Layouter.AssignPlatforms") as Command;
            if (command != null)
            {
                command.CommandParams.Add(this);
                result = command.Execute(false);
                command.CommandParams.Remove(this);
            }
            return result;
        }

        private bool OnUpdateResolvePlatformsLayout(List<object> paramList)
        {
            bool result = false;
            Command command = ((XDeskLayouter)PlatformMapping.Instance.Owner).CommandTarget.GetCommand("Layouter.AssignPlatforms") as Command;
            if (command != null)
            {
                command.CommandParams.Add(this);
                // The update path calls Execute(true) on the same command and uses its result as
                // the enabled state.
                result = command.Execute(true);
                command.CommandParams.Remove(this);
            }
            return result;
        }
        #endregion
    }
}
