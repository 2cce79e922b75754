/*
 * Connects the host's project and experiment navigator to the layouter through one shared
 * instance. It answers navigator callbacks: it runs single-item and multi-item commands, builds
 * context-menu command lists, removes layout items and hands out file services. It also stores
 * which layout documents were open, with their window placements, in the local experiment settings
 * stream and reads them back later. Experiment lifecycle notifications come either through
 * RegisterEvents or, when the configuration asks for external experiment events, through the
 * handlers wired in Connect. The alreadyHandled checks stop both paths from doing the same work.
 * ActiveExperiment is set on load and cleared on close, and saving settings needs it to be set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Automation.Files;
using torneTec.Common.ComBase;
using torneTec.Common.DataTypes;
using torneTec.Common.FrameComponent;
using torneTec.Common.InterfaceDefinitions;
using torneTec.Common.Serialization;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    internal sealed partial class LayouterExperimentAccess : IDSProjectExperimentSupport6, ILayouterComponent
    {
        #region const
        /// <summary>
        /// Name of the settings section that holds one subsection per remembered layout.
        /// LoadOpenFileSettings falls back to the name "Openfiles" when this section cannot be
        /// opened.
        /// </summary>
        private const string FilesSectionName = "Layouts";
        /// <summary>
        /// Section version that SaveOpenFileSettings writes. When LoadOpenFileSettings reads it
        /// back, the switch on version - 1 gives 2, which selects the subsection-based "latest"
        /// format.
        /// </summary>
        private const int VERSION = 3;
        #endregion

        #region fields
        /// <summary>
        /// Layouts recorded as open, keyed by the file name exactly as stored in the settings,
        /// which for version 3 is relative to the layout storage path. Only LoadOpenFileSettings
        /// fills it. The version 3 path skips names already present, while the older formats add
        /// entries unconditionally.
        /// </summary>
        private readonly Dictionary<string, DocumentWindowSettings> filesToOpen;
        /// <summary>
        /// Latest CommandInfo for each command id that CreateCommand registered.
        /// OnUpdateCommandState reads the enabled and checked state from here when the frame asks
        /// for it.
        /// </summary>
        private readonly Dictionary<string, CommandInfo> contextMenuStates;
        #endregion

        #region constructors
        /// <summary>
        /// Private, so the only instance is the one held by Instance.
        /// </summary>
        private LayouterExperimentAccess()
        {
            this.filesToOpen = new Dictionary<string, DocumentWindowSettings>();
            this.contextMenuStates = new Dictionary<string, CommandInfo>();
            this.FileToWindowPlacement = new Dictionary<string, string>();
        }
        #endregion

        #region events
        /// <summary>
        /// Raised through FireGroupAdded, with the new group item and the key of its parent.
        /// </summary>
        internal event NavigatorItemHandler GroupAdded;
        #endregion

        #region Properties
        /// <summary>
        /// Created eagerly. Wherever the code calls LayouterExperimentAccess.Instance instead of
        /// this, it reaches the same object and its shared state.
        /// </summary>
        public static LayouterExperimentAccess Instance { get; } = new LayouterExperimentAccess();

        /// <summary>
        /// SaveExperimentInformation writes this value as the experiment section version. It is
        /// separate from the VERSION constant used for the open-files section.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// OnLoadExperiment and OnNewExperiment assign it, and OnCloseExperiment sets it back to
        /// null. The path and name properties below return an empty string while it is null.
        /// </summary>
        public IDSExperiment ActiveExperiment { get; private set; }

        public IXDeskLayouter Owner { get; set; }

        /// <summary>
        /// Strips the directory and extension from the experiment name, so "Test.exp" gives "Test".
        /// The result is empty when there is no active experiment.
        /// </summary>
        internal string ActiveExperimentName
        {
            get
            {
                string result = string.Empty;
                if (this.ActiveExperiment != null)
                {
                    result = Path.GetFileNameWithoutExtension(this.ActiveExperiment.Name);
                }

                return result;
            }
        }

        /// <summary>
        /// Maps a layout title (file name without extension) to a stored line of the form
        /// fileName|requestType|key|placement. SaveLocalFileSettings and LoadOpenFileSettings fill
        /// it, LoadLocalFileSettings reads it, SaveOpenFileSettings writes it back as extra
        /// subsections, and OnCloseExperiment clears it when documents close locally.
        /// </summary>
        internal Dictionary<string, string> FileToWindowPlacement { get; }

        /// <summary>
        /// OnExperimentUpdatingClose sets it to true and OnExperimentUpdatedClose sets it back to
        /// false, so it covers the whole close sequence.
        /// </summary>
        internal bool IsClosing { get; private set; }

        /// <summary>
        /// Set when OnExperimentUpdatingLoad starts loading an active experiment.
        /// </summary>
        internal bool IsLoading { get; private set; }

        /// <summary>
        /// True only while RemoveItemInternal tears down a layout file item.
        /// </summary>
        internal bool IsRemoving { get; private set; }

        /// <summary>
        /// OnExperimentUpdatedCreate sets it. While it is true, OnExperimentUpdatingLoad skips
        /// loading.
        /// </summary>
        internal bool JustCreated { get; private set; }

        internal int LayoutIconId => (int)ItemIcon.ITMICON_XDESKLAYOUTER_FILE;

        /// <summary>
        /// Folder that the experiment assigns to layouter documents with the configured document
        /// extension. It is empty without an active experiment.
        /// </summary>
        internal string LayoutStoragePath
        {
            get
            {
                string result = string.Empty;
                if (this.ActiveExperiment != null)
                {
                    result = this.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0);
                }

                return result;
            }
        }

        internal int LockedLayoutIconId { get; set; }

        /// <summary>
        /// Empty when there is no active experiment or the experiment has no project.
        /// </summary>
        internal string ProjectRoot
        {
            get
            {
                string result = string.Empty;
                if (this.ActiveExperiment?.Project != null)
                {
                    result = this.ActiveExperiment.Project.ProjectRoot;
                }

                return result;
            }
        }

        /// <summary>
        /// Set once ReadProjectInformation has loaded the unique-id table. After that,
        /// ReadExperimentInformation no longer merges experiment-level ids.
        /// </summary>
        internal bool UniqueIDsLoaded { get; set; }
        #endregion

        #region methods
        public void ActivateItemByName(string itemName)
        {
        }

        /// <summary>
        /// Returns 0 for every file and parent.
        /// </summary>
        public int CanHandleFile(string fileName, IDSNavigatorItem parentItem)
        {
            return 0;
        }

        /// <summary>
        /// Runs one navigator command for one item. The item is published as CommandParent while
        /// the command runs and reset afterwards. A layout file with a loaded document sends the
        /// command to that document's command manager, and falls back to the layouter-wide command
        /// target if the id is unknown there. A layout file without a document handles only
        /// OpenLayout, and only when the document factory is not already loading. Folder and group
        /// items send the command straight to the layouter-wide target.
        /// </summary>
        public void Command(IDSNavigatorItem item, string commandId)
        {
            if (item != null)
            {
                // Commands read CommandParent to know which navigator item they act on. It is set
                // back to null at the end of this method.
                ProjectNavigatorAccess.Instance.CommandParent = item;

                if (item.Type == (int)NavigatorItemType.LayoutFile || item.Type == (int)NavigatorItemType.LockedLayoutFile)
                {
                    // Finds the project-navigator wrapper by the item's unique id. The as-cast
                    // gives null when the wrapper is some other type, and then the else-if branch
                    // below runs.
                    ProjectNavigatorLayoutItem prLayItem = ProjectNavigatorAccess.Instance.GetItem(((IDSNavigatorItem4)item).UniqueID) as ProjectNavigatorLayoutItem;
                    // Continues only when the wrapper exists and already holds a layout document.
                    if (prLayItem?.Layout != null && prLayItem.Layout is var lay && lay != null)
                    {
                        ICommand command = lay.CommandManager.GetCommand(commandId);
                        if (command != null)
                        {
                            // A copy is created beside the source layout, so the parent becomes
                            // the item's own parent folder instead of the layout item.
                            if (commandId == "Layouter.CreateLayoutCopy")
                            {
                                ProjectNavigatorAccess.Instance.CommandParent = item.Parent;
                            }

                            if (commandId == "Visualization.UipBase.ViewProperties")
                            {
                                command.CommandParams.Add(false);
                            }

                            if (commandId == "Layouter.Synchronize")
                            {
                                command.CommandParams.Add(lay);
                            }

                            // The parameters added above are used by this execution and cleared
                            // straight after it, so they do not stay on the command object for its
                            // next run.
                            command.Execute(false);
                            // When the last open layout is closed, activation is announced with
                            // null so listeners see that no document is active.
                            if (commandId == "Layouter.CloseLayout" && this.Owner.DocumentManager.OpenLayoutDocuments.Count == 0)
                            {
                                InternalLayoutEvents.FireDocumentActivated(null);
                            }

                            command.CommandParams.Clear();
                        }
                        else
                        {
                            // The document's command manager does not know this id. The
                            // layouter-wide target gets the layout file name without its extension
                            // as its parameter instead.
                            IDSNavigatorItem4 ni4 = (IDSNavigatorItem4)item;
                            command = ((XDeskLayouter)this.Owner).CommandTarget.GetCommand(commandId);
                            if (command != null)
                            {
                                command.CommandParams.Add(Path.GetFileNameWithoutExtension(ni4.Name));
                                command.Execute(false);
                                command.CommandParams.Clear();
                            }

                            // On this fallback path, closing is finished by sending WM_CLOSE
                            // straight to the layout's window handle.
                            if (commandId == "Layouter.CloseLayout" || commandId == "Application.Command.DocumentClose")
                            {
                                SendMessage(lay.WindowHandle, 0x0010, IntPtr.Zero, IntPtr.Zero); // WM_CLOSE
                            }
                        }
                    }
                    else if (commandId == "Layouter.OpenLayout" && !LayoutDocumentFactory.Instance.IsLoading)
                    {
                        // The layout is not loaded, so its path is built from the navigator item.
                        // For example, storage path "Layouts" and name "Main.lay" give
                        // "Layouts\Main.lay".
                        IDSNavigatorItem6 ni6 = item as IDSNavigatorItem6;
                        if (ni6 != null)
                        {
                            string filePath = Path.Combine(ni6.StoragePath, ni6.Name);
                            Command cmd = ((XDeskLayouter)this.Owner).CommandTarget.GetCommand("Layouter.OpenLayout") as Command;
                            if (cmd != null)
                            {
                                cmd.CommandParams.Add(filePath);
                                cmd.Execute();
                                cmd.CommandParams.Clear();
                            }
                        }
                    }
                }
                else if (item.Type == (int)NavigatorItemType.Folder)
                {
                    // Of all folder items, only the layout base folder passes commands on. Any
                    // other folder is ignored.
                    if (item.Name == XDeskLayouterHelpers.LayoutBaseFolder)
                    {
                        ((XDeskLayouter)this.Owner).CommandTarget.GetCommand(commandId)?.Execute(false);
                    }
                }
                else if (item.Type == (int)NavigatorItemType.Group)
                {
                    ((XDeskLayouter)this.Owner).CommandTarget.GetCommand(commandId)?.Execute(false);
                }

                // Always reached for a non-null item, whichever branch ran above.
                ProjectNavigatorAccess.Instance.CommandParent = null;
            }
        }

        /// <summary>
        /// Applies a command to a multi-selection. Export and AssignPlatforms run one command for
        /// the whole selection. Close and open call Command for each plain LayoutFile item, framed
        /// by batch notifications. Any other id is passed to Command item by item. A null
        /// collection does nothing.
        /// </summary>
        public void CommandMultipleItems(IUnknowns items, string commandId)
        {
            if (items != null)
            {
                // Collects the loaded documents of plain layout files. The export command runs
                // even when the list ends up empty.
                if (commandId == "Layouter.ExportLayout")
                {
                    List<ILayoutDocument> layouts = new List<ILayoutDocument>();
                    for (int i = 0; i < items.Count; i++)
                    {
                        IDSNavigatorItem item = items.Item(i) as IDSNavigatorItem;
                        if ((item != null) && (item.Type == (int)NavigatorItemType.LayoutFile))
                        {
                            ProjectNavigatorLayoutItem prLayItem = ProjectNavigatorAccess.Instance.GetItem(((IDSNavigatorItem4)item).UniqueID) as ProjectNavigatorLayoutItem;
                            if (prLayItem?.Layout is var lay && lay != null)
                            {
                                layouts.Add(lay);
                            }
                        }
                    }

                    ICommand command = ((XDeskLayouter)this.Owner).CommandTarget.GetCommand(commandId);
                    if (command != null)
                    {
                        command.CommandParams.Add(layouts);
                        command.Execute(false);
                        command.CommandParams.Clear();
                    }

                    return;
                }

                switch (commandId)
                {
                    // The closing and closed notifications frame the per-item closes so the owner
                    // can treat them as one batch. Afterwards the first remaining document is
                    // activated, or null if none remain.
                    case "Layouter.CloseLayout":
                        ((XDeskLayouter)this.Owner).Application_ClosingMultipleDocuments(this, null);
                        for (int i = 0; i < items.Count; i++)
                        {
                            IDSNavigatorItem item = items.Item(i) as IDSNavigatorItem;
                            if ((item != null) && (item.Type == (int)NavigatorItemType.LayoutFile))
                            {
                                this.Command(item, commandId);
                            }
                        }

                        ((XDeskLayouter)this.Owner).Application_ClosedMultipleDocuments(this, null);
                        InternalLayoutEvents.FireDocumentActivated(this.Owner.DocumentManager.OpenLayoutDocuments.Count == 0 ? null : this.Owner.DocumentManager.OpenLayoutDocuments[0]);
                        break;
                    case "Layouter.OpenLayout":
                        // The flag stays set while the items open one by one. After that, only the
                        // last document in the open list is activated, once.
                        XDeskLayouterHelpers.OpeningMultipleDocuments = true;
                        for (int i = 0; i < items.Count; i++)
                        {
                            IDSNavigatorItem item = items.Item(i) as IDSNavigatorItem;
                            if ((item != null) && (item.Type == (int)NavigatorItemType.LayoutFile))
                            {
                                this.Command(item, commandId);
                            }
                        }

                        XDeskLayouterHelpers.OpeningMultipleDocuments = false;
                        if (this.Owner.DocumentManager.OpenLayoutDocuments.Count > 0)
                        {
                            ILayoutDocument layout = this.Owner.DocumentManager.OpenLayoutDocuments[this.Owner.DocumentManager.OpenLayoutDocuments.Count - 1];
                            InternalLayoutEvents.FireDocumentActivated(layout);
                        }

                        break;
                    // Unlike the other cases, this accepts every IDSNavigatorItem4 whose wrapper
                    // has a loaded document, including locked layouts. It passes the document
                    // titles.
                    case "Layouter.AssignPlatforms":
                        {
                            List<string> layoutNames = new List<string>();
                            for (int i = 0; i < items.Count; i++)
                            {
                                IDSNavigatorItem4 layoutItem4 = items.Item(i) as IDSNavigatorItem4;
                                if (layoutItem4 != null)
                                {
                                    ProjectNavigatorLayoutItem prLayItem = ProjectNavigatorAccess.Instance.GetItem(layoutItem4.UniqueID) as ProjectNavigatorLayoutItem;
                                    if (prLayItem?.Layout is var lay && lay != null)
                                    {
                                        layoutNames.Add(lay.Title);
                                    }
                                }
                            }

                            // The command does not run when no selected item has a loaded
                            // document.
                            if (layoutNames.Count > 0)
                            {
                                ICommand command = ((XDeskLayouter)this.Owner).CommandTarget.GetCommand(commandId);
                                if (command != null)
                                {
                                    command.CommandParams.Add(layoutNames);
                                    command.Execute(false);
                                    command.CommandParams.Clear();
                                }
                            }
                        }

                        break;
                    // Every other id is handled as separate single-item commands, for plain layout
                    // files only.
                    default:
                        for (int i = 0; i < items.Count; i++)
                        {
                            IDSNavigatorItem item = items.Item(i) as IDSNavigatorItem;
                            if ((item != null) && (item.Type == (int)NavigatorItemType.LayoutFile))
                            {
                                this.Command(item, commandId);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Subscribes to changes of the external-events setting. If that setting is already on, the
        /// external lifecycle handlers are registered at once. Nothing happens when the
        /// configuration does not expose IExternalProjectExperimentEvents.
        /// </summary>
        public void Connect()
        {
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                e.ConsiderExternalExperimentEventsState += new StateChangedEventHandler(this.ConsiderExternalExperimentEventsState);
                if (e.ConsiderExternalExperimentEvents)
                {
                    this.RegisterExternalEvents();
                }
            }
        }

        /// <summary>
        /// Makes sure a frame command binding exists for the id and records the CommandInfo, so
        /// OnUpdateCommandState can report its state. An empty id returns an empty string. With no
        /// binding, a frame command is set up with the caption as both caption and description and
        /// the id as help id, then bound and tracked. For an id already tracked, only the stored
        /// info is replaced, so the handler is not attached twice. For a binding created elsewhere,
        /// the handler is attached and the id tracked.
        /// </summary>
        public string CreateCommand(CommandInfo commandInfo)
        {
            if (string.IsNullOrEmpty(commandInfo.Command))
            {
                return string.Empty;
            }

            FrameCommandBinding binding = XDeskFrameAccess.Instance.ComponentSite.Commands.TryGetBinding(commandInfo.Command);
            if (binding == null)
            {
                IFrameCommand command = ((IFrameCommandManager)XDeskFrameAccess.Instance.ComponentSite).GetCommand(commandInfo.Command);
                command.Caption = commandInfo.Caption;
                command.Description = commandInfo.Caption;
                command.HelpID = commandInfo.Command;
                binding = new FrameCommandBinding(command);
                binding.UpdateCommandState += new EventHandler<UpdateCommandStateEventArgs>(this.OnUpdateCommandState);
                this.contextMenuStates.Add(commandInfo.Command, commandInfo);
                XDeskFrameAccess.Instance.ComponentSite.Commands.Add(binding);
            }
            else
            {
                if (this.contextMenuStates.ContainsKey(commandInfo.Command))
                {
                    this.contextMenuStates[commandInfo.Command] = commandInfo;
                }
                else
                {
                    binding.UpdateCommandState += new EventHandler<UpdateCommandStateEventArgs>(this.OnUpdateCommandState);
                    this.contextMenuStates.Add(commandInfo.Command, commandInfo);
                }
            }

            return commandInfo.Command;
        }

        public void CreateReport(string displayName, IDSReportCollector reportStream)
        {
        }

        /// <summary>
        /// Undoes Connect: it stops listening for setting changes and, if the setting is on,
        /// removes the external lifecycle handlers.
        /// </summary>
        public void Disconnect()
        {
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                e.ConsiderExternalExperimentEventsState -= new StateChangedEventHandler(this.ConsiderExternalExperimentEventsState);
                if (e.ConsiderExternalExperimentEvents)
                {
                    this.UnregisterExternalEvents();
                }
            }
        }

        public string EditReportSettings(string displayName)
        {
            return null;
        }

        /// <summary>
        /// Each key is the component name, then "|", then the document's unique key, the same shape
        /// that LoadOpenFileSettings builds for DocumentKey. Documents that are not LayoutDocument
        /// instances are left out.
        /// </summary>
        public string[] GetOpenDocumentKeys()
        {
            List<string> documentKeys = [];
            string frameKey = XDeskLayouterHelpers.ComponentName + "|";
            foreach (ILayoutDocument item in this.Owner.DocumentManager.OpenLayoutDocuments)
            {
                if (item is LayoutDocument layoutDocument)
                {
                    documentKeys.Add(frameKey + layoutDocument.UniqueKey);
                }
            }

            return documentKeys.ToArray();
        }

        public void GetReportContentProviders(out IStrings displayNames, out IStrings settings)
        {
            displayNames = null;
            settings = null;
        }

        /// <summary>
        /// Returns a FileProvider only when the IFileProvider interface is requested for a plain
        /// layout file item. Every other request, including one for a locked layout, gets null.
        /// </summary>
        public object GetService(ref Guid guid, IDSNavigatorItem item)
        {
            object result = null;
            if (item != null && guid == typeof(IFileProvider).GUID && item.Type == (int)NavigatorItemType.LayoutFile)
            {
                result = new FileProvider(item);
            }

            return result;
        }

        /// <summary>
        /// The flags argument is not used. Insertion always goes through InsertItemInternal with
        /// false.
        /// </summary>
        public int InsertItem(IDSNavigatorItem item, IDSNavigatorItem parentItem, int flags)
        {
            return this.InsertItemInternal(item, parentItem, false);
        }

        /// <summary>
        /// Inactive or read-only items get empty command, id and key lists and an empty default.
        /// Otherwise ProvideCommandsInternal fills the captions, keys and default, and replaces ids
        /// with the registered command ids.
        /// </summary>
        public void ProvideCommands(IDSNavigatorItem item, out IStrings commands, out IStrings ids, out ILongs keys, out string defaultValue)
        {
            commands = new StringsClass();
            ids = new StringsClass();
            keys = new LongsClass();
            defaultValue = string.Empty;

            if (item is IDSNavigatorItem7 ni7 && (ni7.Activated == 0 || (ni7.Flags & (int)NavigatorItemFlags.ReadOnly) != 0))
            {
                return;
            }

            this.ProvideCommandsInternal(item, ref commands, out ids, ref keys, ref defaultValue);
        }

        /// <summary>
        /// Merges the context menus of all selected layout files that are active and writable. Menu
        /// entries are grouped by their tag id, with "Activate" and "Properties" left out. An id is
        /// offered when at least one of its entries is enabled, using the first entry's text as
        /// caption and key 0. Unlike ProvideCommands, these ids are not registered through
        /// CreateCommand here.
        /// </summary>
        public void ProvideCommandsMultipleItems(IUnknowns items, out IStrings commands, out IStrings ids, out ILongs keys, out string defaultValue)
        {
            defaultValue = string.Empty;
            ids = new StringsClass();
            keys = new LongsClass();
            commands = new StringsClass();

            if (items != null)
            {
                Dictionary<string, List<ToolStripItem>> commandsToItems = new Dictionary<string, List<ToolStripItem>>(); // command Id - item(s) with Id

                for (int i = 0; i < items.Count; i++)
                {
                    if (items.Item(i) is IDSNavigatorItem7 ni7 && (ni7.Activated == 0 || (ni7.Flags & (int)NavigatorItemFlags.ReadOnly) != 0))
                    {
                        continue;
                    }

                    if (items.Item(i) is IDSNavigatorItem ni && (ni.Type == (int)NavigatorItemType.LayoutFile))
                    {
                        // The menu is built for the document bound to the display name without its
                        // extension.
                        ContextMenuExperimentLayoutOpen menu = new ContextMenuExperimentLayoutOpen(VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(Path.GetFileNameWithoutExtension(ni.DisplayName)), true);
                        foreach (ToolStripItem item in menu.Items)
                        {
                            string itemText = item.Text;
                            if (itemText is not ("Activate" or "Properties"))
                            {
                                if (!commandsToItems.ContainsKey((string)item.Tag))
                                {   // did not have yet this action item with this Id
                                    // For example, if two layouts both have an entry tagged
                                    // "Layouter.CloseLayout", the first disabled and the second
                                    // enabled, the id is offered once, captioned with the first
                                    // entry's text.
                                    List<ToolStripItem> itemsList = [item];
                                    commandsToItems.Add((string)item.Tag, itemsList);
                                }
                                else
                                {
                                    commandsToItems[(string)item.Tag].Add(item);
                                }
                            }
                        }
                    }
                }

                // Lazy filter, evaluated by the foreach below. It keeps ids that have any enabled
                // entry.
                var candidates = commandsToItems.Where(kvp => kvp.Value.Any(i => i.Enabled));

                // assemble the information requested by the navigator for each of the filtered items
                foreach (var candidate in candidates)
                {
                    ids.Add(candidate.Key);
                    commands.Add(candidate.Value[0].Text);
                    keys.Add(0);
                }
            }
        }

        public void ProvideWizardPages(WizardType purpose, out IUnknowns objects, out ILongs priorities)
        {
            objects = null;
            priorities = null;
        }

        public IStrings QueryImplicitlyDependentFiles(IDSNavigatorItem item)
        {
            return null;
        }

        /// <summary>
        /// Merges the stored experiment-level unique ids, unless a project-level table has already
        /// been loaded by ReadProjectInformation.
        /// </summary>
        public void ReadExperimentInformation(IDSSerialize stream)
        {
            if (!this.UniqueIDsLoaded)
            {
                LayoutUniqueIDAgent.Instance.Merge(stream);
            }
        }

        /// <summary>
        /// The flag is set only when Load reports success. A failed load leaves it unchanged.
        /// </summary>
        public void ReadProjectInformation(IDSSerialize stream)
        {
            if (LayoutUniqueIDAgent.Instance.Load(stream))
            {
                this.UniqueIDsLoaded = true;
            }
        }

        /// <summary>
        /// Commits a linked layout before its file is handed to an external user. It returns 0
        /// whether or not a document was found.
        /// </summary>
        public int ReleaseFileForExternalUse(string fileName)
        {
            LayoutDocumentManager manager = this.Owner.DocumentManager as LayoutDocumentManager;
            LayoutDocument layout = manager?.GetDocument(fileName);
            if (layout != null && layout.IsLinked)
            {
                manager.CommitLayout(layout);
            }

            return 0;
        }

        /// <summary>
        /// Reloads only items that have an external source path. A loaded layout is overwritten in
        /// place. Otherwise the name is queued in FileProvider.LayoutsToReimport, and an existing
        /// entry for that name keeps its first source. The Overwrite notifier and the
        /// ImportLayoutWithoutExperiment flag span the whole operation and are closed and reset at
        /// the end.
        /// </summary>
        public void ReloadItemData(IDSNavigatorItem item)
        {
            if (item is IDSNavigatorItem6 ni6)
            {
                if (!string.IsNullOrWhiteSpace(ni6.ExternalSourcePath))
                {
                    LayoutConnectionModificationNotifier notifier = new LayoutConnectionModificationNotifier(torneTec.Common.ConnectionModificationType.Overwrite);

                    XDeskLayouterHelpers.ImportLayoutWithoutExperiment = true;

                    if (ProjectNavigatorAccess.Instance.GetItem(ni6.UniqueID) is ProjectNavigatorLayoutItem projectLayout)
                    {
                        if (projectLayout.Layout != null)
                        {
                            projectLayout.Layout.OverwriteLocalLayout();
                        }
                        else if (!FileProvider.LayoutsToReimport.ContainsKey(item.Name))
                        {
                            FileProvider.LayoutsToReimport.Add(item.Name, ni6.ExternalSourcePath);
                        }
                    }
                    else if (!FileProvider.LayoutsToReimport.ContainsKey(item.Name))
                    {
                        FileProvider.LayoutsToReimport.Add(item.Name, ni6.ExternalSourcePath);
                    }

                    notifier.End();
                    XDeskLayouterHelpers.ImportLayoutWithoutExperiment = false;
                }
            }
        }

        /// <summary>
        /// Returns 1 for any non-null item, even when IgnoreNotify skips the teardown, and 0 for
        /// null.
        /// </summary>
        public int RemoveItem(IDSNavigatorItem item)
        {
            int result = 0;
            if (item != null)
            {
                if (!ProjectNavigatorAccess.Instance.IgnoreNotify)
                {
                    this.RemoveItemInternal(item);
                }

                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Writes only the section version. No experiment data goes into this stream here.
        /// </summary>
        public void SaveExperimentInformation(IDSSerialize stream)
        {
            if (stream is IDSStreamInfo info)
            {
                info.CurrentSectionVersion = LayouterExperimentAccess.Instance.Version;
            }
        }

        public void SaveItemData(IDSNavigatorItem item)
        {
        }

        /// <summary>
        /// Stamps the project section with LayouterProjectAccess's version, then writes the
        /// unique-id table that ReadProjectInformation loads.
        /// </summary>
        public void SaveProjectInformation(IDSSerialize stream)
        {
            if (stream is IDSStreamInfo info)
            {
                info.CurrentSectionVersion = LayouterProjectAccess.Instance.Version;
            }

            LayoutUniqueIDAgent.Instance.Save(stream);
        }

        public int UpdateItem(IDSNavigatorItem item)
        {
            return 0;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Chooses the folder for new documents. Without an application or an active experiment it
        /// returns an empty string. Otherwise it starts from the experiment storage path and
        /// switches to the configured document folder when that folder exists or can be created. If
        /// creating it throws, the storage path stays.
        /// </summary>
        internal string GetDocumentPath(string docExtension)
        {
            string result = string.Empty;

            object application = ((XDeskLayouter)this.Owner).FrameAccess.Application;
            if (application != null && this.ActiveExperiment != null)
            {
                result = this.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, docExtension, 0);
                string configuredDocumentFolder = Configuration.Instance.GetDocumentFolder(application);
                if (!string.IsNullOrEmpty(configuredDocumentFolder))
                {
                    if (!Directory.Exists(configuredDocumentFolder))
                    {
                        try
                        {
                            _ = Directory.CreateDirectory(configuredDocumentFolder);
                            result = configuredDocumentFolder;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        result = configuredDocumentFolder;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up placement by file name without extension. A stored line must split into exactly
        /// four fields. For example, "A.lay|0|K7|pos" gives DocumentKey "&lt;component&gt;|K7" and
        /// Placement "pos". Any other field count, or no entry at all, returns default settings.
        /// </summary>
        internal DocumentWindowSettings LoadLocalFileSettings(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            DocumentWindowSettings result = new DocumentWindowSettings();
            if (this.FileToWindowPlacement.TryGetValue(name, out string docInfo))
            {
                string[] info = docInfo.Split('|');
                if (info.Length == 4)
                {
                    result = new DocumentWindowSettings()
                    {
                        DocumentKey = XDeskLayouterHelpers.ComponentName + "|" + info[2],
                        Placement = info[3],
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// UnregisterEvents removes these two handlers again. Both methods must be given the same
        /// event source.
        /// </summary>
        internal void RegisterEvents(IExperimentEvents ee)
        {
            ee.ExperimentUpdatedEvent += new ExperimentEventHandler(this.ExperimentEvent_ExperimentUpdated);
            ee.ExperimentUpdatingEvent += new ExperimentEventHandler(this.ExperimentEvent_ExperimentUpdating);
        }

        /// <summary>
        /// Tears down a plain layout file item that belongs to this component. Other components,
        /// locked layouts and items without IDSNavigatorItem4 are ignored. For a loaded document it
        /// removes the connection stream, the automation event source and the unique-id
        /// registration before closing the document. Then both navigator wrappers are disposed and
        /// unbound, and the name is removed from the id agent and the project navigator. IsRemoving
        /// is true while this runs.
        /// </summary>
        internal void RemoveItemInternal(IDSNavigatorItem item)
        {
            if (item == null || item.ComponentName != XDeskLayouterHelpers.ComponentName)
            {
                return;
            }

            if (item is IDSNavigatorItem4 ni4)
            {
                if (ni4.Type != (int)NavigatorItemType.LayoutFile)
                {
                    return;
                }

                this.IsRemoving = true;

                string name = Path.GetFileNameWithoutExtension(ni4.Name);
                LayoutDocument doc = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(name);
                if (doc != null)
                {
                    // The connection stream is keyed by the document title without its extension.
                    ConnectionFileProvider.Instance.GetConnectionFile(LayouterExperimentAccess.Instance.ActiveExperiment)?.RemoveConnectionStream(Path.GetFileNameWithoutExtension(doc.Title));
                    ((LayoutAutomationInfoProvider)doc.LayoutAutomationInfo)?.RemoveEventSource();
                    LayoutUniqueIDAgent.Instance.Unregister(doc);
                    doc.Close(false);
                }

                ProjectNavigatorLayoutItem prItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(name);
                if (prItem != null)
                {
                    prItem.Dispose();
                    VirtualObjectTracker.Instance.RemoveBinding(name, prItem);
                }

                LayoutNavigatorLayoutItem layItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(name);
                if (layItem != null)
                {
                    layItem.Dispose();
                    VirtualObjectTracker.Instance.RemoveBinding(name, layItem);
                }

                // Removed by name as well, which also covers a layout that was never loaded and so
                // had no document to unregister.
                LayoutUniqueIDAgent.Instance.RemoveByName(name);
                ProjectNavigatorAccess.Instance.UnusedNavigatorItems.Remove(item);
                ProjectNavigatorAccess.Instance.RemoveItem(((IDSNavigatorItem6)item).UniqueID);

                this.IsRemoving = false;
            }
        }

        /// <summary>
        /// Records a layout's placement under its title, with the file path made relative to the
        /// storage path. For example, storage "Exp\Layouts" and file "Exp\Layouts\Sub\A.lay" give
        /// "Sub\A.lay", because the + 1 skips the separator. Request type 0 marks the layout as not
        /// open, unlike the "1" that SaveOpenFileSettings writes. Needs an active experiment.
        /// </summary>
        internal void SaveLocalFileSettings(LayoutDocument lay)
        {
            string filename = lay.FileName;
            string storagePath = LayouterExperimentAccess.Instance.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0);
            if (filename.StartsWith(storagePath))
            {
                int newStartIndex = filename.IndexOf(storagePath, StringComparison.Ordinal) + storagePath.Length + 1;
                filename = filename[newStartIndex..];
            }

            // fileName|requestType|key|placement
            string info = filename + "|0|" + lay.UniqueKey + "|" + lay.WindowSite.Placement;

            // An existing entry for the same title is replaced, so each title keeps only its
            // latest placement.
            if (this.FileToWindowPlacement.ContainsKey(lay.Title))
            {
                this.FileToWindowPlacement[lay.Title] = info;
            }
            else
            {
                this.FileToWindowPlacement.Add(lay.Title, info);
            }
        }

        /// <summary>
        /// Changes Modified only from 0 to 1. Experiments that are not navigator items are left
        /// untouched.
        /// </summary>
        internal void SetDirty(IDSExperiment experiment)
        {
            if (experiment is IDSNavigatorItem ni && ni.Modified == 0)
            {
                ni.Modified = 1;
            }
        }

        internal void UnregisterEvents(IExperimentEvents ee)
        {
            ee.ExperimentUpdatedEvent -= new ExperimentEventHandler(this.ExperimentEvent_ExperimentUpdated);
            ee.ExperimentUpdatingEvent -= new ExperimentEventHandler(this.ExperimentEvent_ExperimentUpdating);
        }
        #endregion

        #region privates
        /// <summary>
        /// Win32 SendMessage, which returns only after the target window has processed the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Makes sure both navigator wrappers exist for the layout name. An existing
        /// layout-navigator item is taken out and added again. A new one is initialised from the
        /// storage path and name, added and bound. The project-navigator item is created and bound
        /// only if none exists.
        /// </summary>
        private void AddLayoutItems(IDSNavigatorItem4 newItem)
        {
            string name = Path.GetFileNameWithoutExtension(newItem.Name);

            LayoutNavigatorLayoutItem layOvItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(name);
            if (layOvItem != null)
            {
                layOvItem.RemoveFromNavigator();
                LayoutNavigatorAccess.Instance.Add(layOvItem);
            }
            else
            {
                layOvItem = new LayoutNavigatorLayoutItem();
                layOvItem.Initialize(newItem.StoragePath, newItem.Name);
                LayoutNavigatorAccess.Instance.Add(layOvItem);
                VirtualObjectTracker.Instance.Bind(name, layOvItem);
            }

            ProjectNavigatorLayoutItem prLayItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(name);
            if (prLayItem == null)
            {
                prLayItem = new ProjectNavigatorLayoutItem(name, newItem);
                ProjectNavigatorAccess.Instance.AddItemToList(prLayItem);
                VirtualObjectTracker.Instance.Bind(name, prLayItem);
            }
        }

        /// <summary>
        /// Reacts when the external-events setting is switched, registering or removing the
        /// external lifecycle handlers to match.
        /// </summary>
        private void ConsiderExternalExperimentEventsState(bool state)
        {
            if (state)
            {
                this.RegisterExternalEvents();
            }
            else
            {
                this.UnregisterExternalEvents();
            }
        }

        /// <summary>
        /// Registers each CommandInfo and returns the ids in the same order, so index i matches the
        /// caption and key added for the same menu entry.
        /// </summary>
        private IStrings CreateCommands(List<CommandInfo> commandInfos)
        {
            IStrings strings = new StringsClass();

            foreach (CommandInfo commandInfo in commandInfos)
            {
                string command = this.CreateCommand(commandInfo);
                strings.Add(command);
            }

            return strings;
        }

        /// <summary>
        /// Experiment updated. When external events are considered, Create, Load and Close are
        /// skipped because the external handlers cover them. Create is handled only for inactive
        /// experiments and Load only for active ones. Copy is always handled and finishes the
        /// file-key change that PrepareFileKeyUpdate started during updating.
        /// </summary>
        private void ExperimentEvent_ExperimentUpdated(IDSExperiment experiment, UpdateReason reason)
        {
            if (experiment == null)
            {
                return;
            }

            bool alreadyHandled = false;
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                alreadyHandled = e.ConsiderExternalExperimentEvents;
            }

            switch (reason)
            {
                case UpdateReason.Create:
                    if (!alreadyHandled && experiment.Active == 0)
                    {
                        this.OnExperimentUpdatedCreate(experiment);
                    }

                    break;
                case UpdateReason.Load:
                    if (!alreadyHandled && experiment.Active != 0)
                    {
                        this.OnExperimentUpdatedLoad(experiment);
                    }

                    break;
                case UpdateReason.Close:
                    if (!alreadyHandled)
                    {
                        this.OnExperimentUpdatedClose(experiment);
                    }

                    break;
                case UpdateReason.Copy:
                    LayoutUniqueIDAgent.Instance.UpdateFileKey(Path.GetFileNameWithoutExtension(experiment.Name));
                    break;
            }
        }

        /// <summary>
        /// Experiment about to update. Load, Save and Close follow the same external-events rule as
        /// the updated handler. Copy prepares the file-key change for the experiment name without
        /// its extension.
        /// </summary>
        private void ExperimentEvent_ExperimentUpdating(IDSExperiment experiment, UpdateReason reason)
        {
            if (experiment == null)
            {
                return;
            }

            bool alreadyHandled = false;
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                alreadyHandled = e.ConsiderExternalExperimentEvents;
            }

            switch (reason)
            {
                case UpdateReason.Load:
                    if (!alreadyHandled)
                    {
                        this.OnExperimentUpdatingLoad(experiment);
                    }

                    break;
                case UpdateReason.Save:
                    if (!alreadyHandled)
                    {
                        this.OnExperimentSaving(experiment);
                    }

                    break;
                case UpdateReason.Close:
                    if (!alreadyHandled)
                    {
                        this.OnExperimentUpdatingClose(experiment);
                    }

                    break;
                case UpdateReason.Copy:
                    LayoutUniqueIDAgent.Instance.PrepareFileKeyUpdate(Path.GetFileNameWithoutExtension(experiment.Name));
                    break;
            }
        }

        private void FireGroupAdded(IDSNavigatorItem6 item, string parentKey)
        {
            this.GroupAdded?.Invoke(item, parentKey);
        }

        /// <summary>
        /// Reads nothing when the local-settings service is not available.
        /// </summary>
        private void LoadLocalExperimentSettings()
        {
            IDSLocalExperimentSettings les = torneTec.Visualization.ServiceProvider.Instance.GetService<IDSLocalExperimentSettings>();
            if (les != null)
            {
                this.LoadLocalExperimentSettings(les.Stream);
            }
        }

        /// <summary>
        /// If the stream is already in the component's section, the settings are read there.
        /// Otherwise that section is opened, read and closed again. Streams without
        /// IDSSerializeExt, or a section that fails to open, give nothing.
        /// </summary>
        private void LoadLocalExperimentSettings(IDSSerialize stream)
        {
            if (stream is IDSSerializeExt sExt)
            {
                string name = sExt.SectionName;
                if (name == XDeskLayouterHelpers.ComponentName)
                {
                    this.LoadOpenFileSettings(stream);
                }
                else
                {
                    name = XDeskLayouterHelpers.ComponentName;
                    if (sExt.OpenSection(ref name) == 0)
                    {
                        this.LoadOpenFileSettings(stream);
                        _ = sExt.CloseSection();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the remembered layouts from "Layouts" or from the older "Openfiles" section. A
        /// stored version of 0 counts as 1. A stream without IDSStreamInfo keeps -1, and -2 matches
        /// no case, so nothing is read. Versions 3, 2 and 1 map to the latest, second and first
        /// cases.
        /// </summary>
        private void LoadOpenFileSettings(IDSSerialize stream)
        {
            if (stream == null)
            {
                return;
            }

            string sectionName = FilesSectionName;
            bool sectionOpen = stream.OpenSection(ref sectionName) == 0;

            if (!sectionOpen)
            {
                sectionName = "Openfiles";
                sectionOpen = stream.OpenSection(ref sectionName) == 0;
            }

            if (sectionOpen)
            {
                string fileBaseName = "File";
                string name = stream.StreamName;
                long version = -1;
                if (stream is IDSStreamInfo info)
                {
                    version = info.CurrentSectionVersion;
                    if (version == 0)
                    {
                        version = 1;
                    }
                }

                const long latest = 2;
                const long second = 1;
                const long first = 0;
                switch (version - 1)
                {
                    case latest:  // version 3
                        {
                            string subName = string.Empty;
                            // Each pass asks for a subsection name, opens it, reads its single
                            // "Data" string and closes it. subName is cleared before the next
                            // request.
                            while (stream.GetSubsection(ref subName) == 0)
                            {
                                if (stream.OpenSection(ref subName) == 0)
                                {
                                    string dataName = "Data";
                                    _ = stream.ReadData(ref dataName, out object readData);
                                    dataName = readData as string;
                                    if (dataName != null)
                                    {
                                        // {fileName | isOpen ? 1 : 0 | layouter instance key | placement}
                                        string[] fileInfo = dataName.Split('|');
                                        DocumentWindowSettings docSettings = new DocumentWindowSettings();

                                        // An entry counts only when restoring positions is
                                        // configured and the line has exactly four fields. A flag
                                        // of "1" adds it to filesToOpen under its stored file
                                        // name. For example, "Sub\A.lay|1|K3|pos" gives
                                        // DocumentKey "<component>|K3". Any other flag stores the
                                        // raw line in FileToWindowPlacement under the name without
                                        // its extension.
                                        if (Configuration.Instance.RestoreDocumentPositions && fileInfo.Length == 4)
                                        {
                                            docSettings.DocumentKey = XDeskLayouterHelpers.ComponentName + "|" + fileInfo[2];
                                            docSettings.Placement = fileInfo[3];
                                            if (fileInfo[1] == "1")
                                            {
                                                string fileName = fileInfo[0];
                                                if (!this.filesToOpen.ContainsKey(fileName))
                                                {
                                                    this.filesToOpen.Add(fileInfo[0], docSettings);
                                                }
                                            }
                                            else
                                            {
                                                this.FileToWindowPlacement[Path.GetFileNameWithoutExtension(fileInfo[0])] = dataName;
                                            }
                                        }
                                    }

                                    subName = string.Empty;
                                    stream.CloseSection();
                                }
                            }
                        }

                        break;
                    case second:  // version 2
                        {
                            // Version 2 reads File0, File1 and so on until a value is not a
                            // string. Each path is keyed by its last backslash segment, so
                            // "Layouts\A.lay" gives "A.lay". No placement is stored.
                            int counter = 0;
                            while (true)
                            {
                                string fileName = fileBaseName + counter.ToString();
                                _ = stream.ReadData(ref fileName, out object readData);
                                if (readData is not string)
                                {
                                    break;
                                }

                                string[] fileInfo = ((string)readData).Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                this.filesToOpen.Add(fileInfo[fileInfo.Length - 1], new DocumentWindowSettings());

                                counter++;
                            }
                        }

                        break;
                    case first:  // version 1
                        {
                            // Version 1 reads Count but does not use it. Entry names come from the
                            // current filesToOpen count plus one, so with an empty dictionary it
                            // reads File1, then File2, and so on. The loop stops when a read value
                            // is null.
                            string countName = "Count";
                            _ = stream.ReadData(ref countName, out object countValue);
                            _ = Convert.ToInt32(countValue);

                            string fileName = fileBaseName;
                            do
                            {
                                string fileNumberName = fileName + (this.filesToOpen.Count + 1).ToString();
                                _ = stream.ReadData(ref fileNumberName, out countValue);
                                if (countValue is string file)
                                {
                                    string[] fileInfo = file.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                    this.filesToOpen.Add(fileInfo[fileInfo.Length - 1], new DocumentWindowSettings());
                                }
                            }
                            while (countValue != null);
                        }

                        break;
                }

                // Closes the "Layouts" or "Openfiles" section opened above.
                _ = stream.CloseSection();
            }
        }

        /// <summary>
        /// When documents close locally, settings are saved first, while the documents are still
        /// open and ActiveExperiment is still set. Then the placements are cleared, all documents
        /// are closed as one batch, and the selection and both navigators are emptied. In every
        /// case the connection file is closed through the still-set experiment, and only after that
        /// are ActiveExperiment and the shared caches cleared.
        /// </summary>
        private void OnCloseExperiment()
        {
            if (Configuration.Instance.DocumentAction.CloseDocument == ItemLocation.Local)
            {
                LayouterExperimentAccess.Instance.SaveLocalExperimentSettings();
                this.FileToWindowPlacement.Clear();
                ((XDeskLayouter)this.Owner).Application_ClosingMultipleDocuments(this, null);
                this.Owner.DocumentManager.CloseAllDocuments(false);
                ((XDeskLayouter)this.Owner).Application_ClosedMultipleDocuments(this, null);
                GlobalLayoutSelection.Instance.RemoveAll();
                LayoutNavigatorAccess.Instance.RemoveAll();
                ProjectNavigatorAccess.Instance.RemoveAll();
            }

            ConnectionFileProvider.Instance.GetConnectionFile(this.ActiveExperiment)?.Close();
            ConnectionFileProvider.Instance.RemoveAll();

            this.ActiveExperiment = null;

            XDeskLayouterHelpers.EmptyPGrid();
            VariableAccessManager.Instance.Clear();
            VirtualObjectTracker.Instance.Clear();
        }

        /// <summary>
        /// When documents save locally, every document is saved before the open-files settings are
        /// written. The connection file is saved to disk in every case.
        /// </summary>
        private void OnExperimentSaving(IDSExperiment experiment)
        {
            if (Configuration.Instance.DocumentAction.SaveDocument == ItemLocation.Local)
            {
                this.Owner.DocumentManager.SaveAllDocuments();
                this.SaveLocalExperimentSettings();
            }

            ConnectionFileProvider.Instance.GetConnectionFile(experiment)?.SaveToDisk();
        }

        /// <summary>
        /// Ends the close sequence. The instrument factory is reset, the unique ids are cleared
        /// only when documents are created locally, and IsClosing is set back to false.
        /// </summary>
        private void OnExperimentUpdatedClose(object experimentObject)
        {
            InstrumentFactory.Instance.Reset();
            if (Configuration.Instance.DocumentAction.CreateDocument == ItemLocation.Local)
            {
                LayoutUniqueIDAgent.Instance.Clear();
            }

            LayouterExperimentAccess.Instance.IsClosing = false;
        }

        private void OnExperimentUpdatedCreate(object experimentObject)
        {
            this.JustCreated = true;
        }

        /// <summary>
        /// Adapter for the external save event. Objects that are not experiments are ignored.
        /// </summary>
        private void OnExperimentUpdatedSave(object experimentObject)
        {
            if (experimentObject is IDSExperiment experiment)
            {
                this.OnExperimentSaving(experiment);
            }
        }

        /// <summary>
        /// IsClosing is set before the teardown so code running during it can see that a close is
        /// in progress.
        /// </summary>
        private void OnExperimentUpdatingClose(object experimentObject)
        {
            this.IsClosing = true;
            this.OnCloseExperiment();
        }

        /// <summary>
        /// Loads only active experiments that were not just created.
        /// </summary>
        private void OnExperimentUpdatingLoad(object experimentObject)
        {
            if (experimentObject is IDSExperiment experiment)
            {
                if (experiment.Active != 0 && !this.JustCreated)
                {
                    this.IsLoading = true;
                    this.OnLoadExperiment(experiment);
                }
            }
        }

        /// <summary>
        /// ActiveExperiment must be set first, because the settings loaded next are resolved
        /// against the experiment.
        /// </summary>
        private void OnLoadExperiment(IDSExperiment experiment)
        {
            this.ActiveExperiment = experiment;
            ConnectionFileProvider.Instance.GetConnectionFile(experiment)?.Open(false, ItemLocation.Project);

            this.LoadLocalExperimentSettings();
            InstrumentRelatedFileManager.SetLinkOverlayIcons();
        }

        /// <summary>
        /// Sets up a new experiment. The connection file is opened with true, then a navigator item
        /// with the ConnectionFile and Pasteable flags is added under the component's
        /// connection-file root. No item is added when there is no connection file, item or root.
        /// </summary>
        private void OnNewExperiment(IDSExperiment experiment)
        {
            LayoutDocumentFactory.Instance.IsLoading = false;
            this.ActiveExperiment = experiment;
            if (this.ActiveExperiment != null)
            {
                ConnectionFile cf = ConnectionFileProvider.Instance.GetConnectionFile(experiment);
                if (cf != null)
                {
                    cf.Open(true, ItemLocation.Project);

                    IDSNavigatorItem6 newItem = ProjectNavigatorAccess.Instance.CreateItem();
                    if (newItem != null)
                    {
                        newItem.Name = cf.FileName;
                        newItem.DisplayName = cf.FileName;
                        newItem.Flags |= (int)NavigatorItemFlags.ConnectionFile | (int)NavigatorItemFlags.Pasteable;
                        newItem.Type = (int)NavigatorItemType.ConnectionFile;
                        newItem.StoragePath = cf.Path;
                        IDSNavigatorItem rootItem = experiment.GetRootItem(XDeskLayouterHelpers.ComponentName, Configuration.Instance.ConnectionFileExtension);
                        if (rootItem != null)
                        {
                            this.ActiveExperiment.AddItem(newItem, rootItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Export and import commands are left untouched, so their state is not taken from
        /// contextMenuStates. Every other id copies the enabled and checked state last stored by
        /// CreateCommand.
        /// </summary>
        private void OnUpdateCommandState(object sender, UpdateCommandStateEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.CommandID))
            {
                if (e.CommandID == "Layouter.ExportLayout" ||
                    e.CommandID == "Layouter.ImportLayout" ||
                    e.CommandID == "Layouter.ImportLinkedLayout")
                {
                    return;
                }

                CommandInfo commandInfo = this.contextMenuStates[e.CommandID];
                e.IsChecked = commandInfo.IsChecked;
                e.IsEnabled = commandInfo.IsEnabled;
            }
        }

        /// <summary>
        /// Fills captions, keys and the default command for one item, and returns the registered
        /// ids in the same order. Without an active experiment, or with a null item, commands or
        /// keys, no entries are added and the id list comes back empty. Only layout files, the
        /// component's root folder and this component's groups get entries.
        /// </summary>
        private void ProvideCommandsInternal(IDSNavigatorItem item, ref IStrings commands, out IStrings idsAsStrings, ref ILongs keys, ref string defaultValue)
        {
            List<CommandInfo> commandInfos = new List<CommandInfo>();
            if (item != null && commands != null && keys != null)
            {
                if (this.ActiveExperiment != null)
                {
                    ICommandTarget cmdTarget = ((XDeskLayouter)this.Owner).CommandTarget;
                    switch ((NavigatorItemType)item.Type)
                    {
                        case NavigatorItemType.LayoutFile:
                        case NavigatorItemType.LockedLayoutFile:
                            {
                                LayoutDocumentManager manager = ((LayoutDocumentManager)this.Owner.DocumentManager);
                                string filePath = Path.Combine(item.StoragePath, item.Name);
                                // The document may not be loaded, and then GetDocument's result is
                                // what the menu is built with.
                                ContextMenuExperimentLayoutOpen menu = new ContextMenuExperimentLayoutOpen(manager.GetDocument(filePath), false);
                                for (int i = 0; i < menu.Items.Count; i++)
                                {
                                    // Entries without a tag, such as separators, are skipped
                                    // entirely, so captions and ids stay aligned.
                                    if (menu.Items[i].Tag != null)
                                    {
                                        commands.Add(menu.Items[i].Text);
                                        string cmd = menu.Items[i].Tag.ToString();
                                        CommandInfo info = new CommandInfo(cmd, menu.Items[i].Text, menu.Items[i].Enabled, false);
                                        commandInfos.Add(info);
                                        if (cmd == "Layouter.RenameLayout")
                                        {
                                            // The rename command gets key 91, and every other
                                            // layout command gets 0.
                                            keys.Add(91);
                                        }
                                        else
                                        {
                                            keys.Add(0);
                                        }

                                        // The bold entry marks the default command, and its tag
                                        // becomes defaultValue.
                                        if (menu.Items[i].Font.Bold)
                                        {
                                            defaultValue = menu.Items[i].Tag.ToString();
                                        }
                                    }
                                }
                            }

                            break;
                        case NavigatorItemType.Folder:
                            if (cmdTarget != null)
                            {
                                // Only the component's root folder gets a menu. Subfolders return
                                // nothing.
                                if (this.ActiveExperiment.GetRootItem(XDeskLayouterHelpers.ComponentName, string.Empty) == item)
                                {
                                    // root
                                    ContextMenuLayoutBaseFolder menu = new ContextMenuLayoutBaseFolder(cmdTarget);
                                    for (int i = 0; i < menu.Items.Count; i++)
                                    {
                                        commands.Add(menu.Items[i].Text);
                                        string cmd = (string)menu.Items[i].Tag;
                                        CommandInfo info = new CommandInfo(cmd, menu.Items[i].Text, menu.Items[i].Enabled, false);
                                        commandInfos.Add(info);
                                        if (menu.Items[i].Font.Bold)
                                        {
                                            defaultValue = (string)menu.Items[i].Tag;
                                        }
                                    }
                                }
                            }

                            break;
                        case NavigatorItemType.Group:
                            if (cmdTarget != null && item.ComponentName == XDeskLayouterHelpers.ComponentName)
                            {
                                ContextMenuExperimentGroup menu = new ContextMenuExperimentGroup(cmdTarget);
                                for (int i = 0; i < menu.Items.Count; i++)
                                {
                                    commands.Add(menu.Items[i].Text);
                                    string cmd = menu.Items[i].Tag.ToString();
                                    CommandInfo info = new CommandInfo(cmd, menu.Items[i].Text, menu.Items[i].Enabled, false);
                                    commandInfos.Add(info);
                                    if (menu.Items[i].Font.Bold)
                                    {
                                        defaultValue = cmd;
                                    }
                                }
                            }

                            break;
                    }
                }
            }

            idsAsStrings = this.CreateCommands(commandInfos);
        }

        /// <summary>
        /// Connects the six external lifecycle events to the matching handlers.
        /// UnregisterExternalEvents removes the same six.
        /// </summary>
        private void RegisterExternalEvents()
        {
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                e.ExperimentUpdatedLoad += new ObjectEventHandler(this.OnExperimentUpdatedLoad);
                e.ExperimentUpdatingLoad += new ObjectEventHandler(this.OnExperimentUpdatingLoad);
                e.ExperimentUpdatedClose += new ObjectEventHandler(this.OnExperimentUpdatedClose);
                e.ExperimentUpdatingClose += new ObjectEventHandler(this.OnExperimentUpdatingClose);
                e.ExperimentUpdatedSave += new ObjectEventHandler(this.OnExperimentUpdatedSave);
                e.ExperimentUpdatedCreate += new ObjectEventHandler(this.OnExperimentUpdatedCreate);
            }
        }

        /// <summary>
        /// Writes the open-files settings into the component's section, opening it or creating it
        /// when needed. If both opening and creating fail, nothing is written. Any exception is
        /// swallowed, and a stream without IDSSerializeExt is left unchanged.
        /// </summary>
        private void SaveLocalExperimentSettings(IDSSerialize serializer)
        {
            if (serializer != null)
            {
                try
                {
                    if (serializer is IDSSerializeExt sExt)
                    {
                        string name = sExt.SectionName;
                        if (name != XDeskLayouterHelpers.ComponentName)
                        {
                            name = XDeskLayouterHelpers.ComponentName;
                            if (sExt.OpenSection(ref name) != 0 && sExt.NewSection(XDeskLayouterHelpers.ComponentName) != 0)
                            {
                                return;
                            }

                            this.SaveOpenFileSettings(serializer);
                            _ = sExt.CloseSection();
                        }
                        else
                        {
                            this.SaveOpenFileSettings(serializer);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void SaveLocalExperimentSettings()
        {
            IDSLocalExperimentSettings les = torneTec.Visualization.ServiceProvider.Instance.GetService<IDSLocalExperimentSettings>();
            if (les != null)
            {
                this.SaveLocalExperimentSettings(les.Stream);
            }
        }

        /// <summary>
        /// Rewrites the "Layouts" section. It is deleted first so stale subsections from an earlier
        /// save do not remain, then stamped with VERSION. Each open LayoutDocument gets a
        /// subsection Layout1, Layout2 and so on, with relativePath|1|key|placement. Hidden layouts
        /// from FileToWindowPlacement continue the numbering. For example, two open layouts and one
        /// hidden give Layout1 to Layout3.
        /// </summary>
        private void SaveOpenFileSettings(IDSSerialize stream)
        {
            if (stream == null)
            {
                return;
            }

            string sectionName = FilesSectionName;
            stream.DeleteSection(sectionName);
            if (stream.OpenSection(ref sectionName) == 0)
            {
                try
                {
                    if (stream is IDSStreamInfo info)
                    {
                        info.CurrentSectionVersion = LayouterExperimentAccess.VERSION;
                    }

                    string name = "Data";
                    int sectionIndex = 0;
                    string sectionNameFormat = "Layout{0}";
                    foreach (ILayoutDocument doc in this.Owner.DocumentManager.OpenLayoutDocuments)
                    {
                        if (doc is LayoutDocument)
                        {
                            var layout = (LayoutDocument)doc;

                            sectionName = String.Format(sectionNameFormat, ++sectionIndex);
                            if (stream.OpenSection(ref sectionName) == 0)
                            {
                                // A line is written only for files the experiment contains.
                                // Otherwise the subsection stays empty, and the loader skips it
                                // because its "Data" value is not a string.
                                if (this.ActiveExperiment.Contains(layout.FileName) != 0)
                                {
                                    string filename = layout.FileName;
                                    string storagePath = LayouterExperimentAccess.Instance.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0);
                                    if (filename.StartsWith(storagePath))
                                    {
                                        int newStartIndex = filename.IndexOf(storagePath, StringComparison.Ordinal) + storagePath.Length + 1;
                                        filename = filename[newStartIndex..];
                                    }

                                    // fileName|requestType|key|placement
                                    _ = stream.WriteData(name, filename + "|1" + "|" + layout.UniqueKey + "|" + layout.WindowSite.Placement);
                                }

                                _ = stream.CloseSection();
                            }
                        }
                    }

                    /* now for hidden open files */
                    foreach (KeyValuePair<string, string> item in LayouterExperimentAccess.Instance.FileToWindowPlacement)
                    {
                        sectionName = String.Format(sectionNameFormat, ++sectionIndex);
                        if (stream.OpenSection(ref sectionName) == 0)
                        {
                            string[] data = item.Value.Split('|');
                            string storagePath = LayouterExperimentAccess.Instance.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0);
                            // The stored path is relative, so it is joined with the storage path
                            // before the containment check.
                            if (this.ActiveExperiment.Contains(Path.Combine(storagePath, data[0])) != 0)
                            {
                                _ = stream.WriteData(name, item.Value);
                            }

                            _ = stream.CloseSection();
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes the "Layouts" section even when writing throws. The exception itself
                    // is swallowed by the catch above.
                    _ = stream.CloseSection();
                }
            }
        }

        private void UnregisterExternalEvents()
        {
            if (Configuration.Instance is IExternalProjectExperimentEvents e)
            {
                e.ExperimentUpdatedLoad -= new ObjectEventHandler(this.OnExperimentUpdatedLoad);
                e.ExperimentUpdatingLoad -= new ObjectEventHandler(this.OnExperimentUpdatingLoad);
                e.ExperimentUpdatedClose -= new ObjectEventHandler(this.OnExperimentUpdatedClose);
                e.ExperimentUpdatingClose -= new ObjectEventHandler(this.OnExperimentUpdatingClose);
                e.ExperimentUpdatedSave -= new ObjectEventHandler(this.OnExperimentUpdatedSave);
                e.ExperimentUpdatedCreate -= new ObjectEventHandler(this.OnExperimentUpdatedCreate);
            }
        }
        #endregion
    }
}
