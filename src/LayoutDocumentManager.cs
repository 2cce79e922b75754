/*
 * Manages the layout documents of the owning layouter: it creates, opens, imports, synchronizes,
 * saves and closes them, and keeps two collections in step, a dictionary keyed by file name and an
 * ordered list of open documents. New, opened and imported documents all go through a similar
 * registration sequence: tracker binding and unique-ID registration, automation provider, window
 * document key, dictionary and open list entries, document event subscription, window creation, a
 * save, and navigator entries. Events from each document and from InternalLayoutEvents are
 * re-raised through this manager's own events. Activation always returns through
 * InternalLayoutEvents.FireDocumentActivated into OnActiveDocumentChanged, which is the only place
 * the active document changes. Shared state on LayoutDocumentFactory (NewDocumentName, IsLoading)
 * and helper flags is set before the document type is called and reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using torneTec.Common.FrameComponent;
using torneTec.ComDS.Base;
using torneTec.Common.MessageHandler;
using torneTec.Common.Performance;
using torneTec.Common.UndoService;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.ProjectExperimentNXInternalLib5;
using torneTec.Visualization;
using torneTec.Visualization.Layouter.Messages;
using Instrument = torneTec.Visualization.Instrument;
using CommandManager = torneTec.Visualization.CommandManager;
using ConnectionModificationNotifier = torneTec.Visualization.ConnectionModificationNotifier;
using ConnectionModificationType = torneTec.Common.ConnectionModificationType;
using torneTec.Visualization.Layouter.Connections;
using IProjectNavigatorAccess = torneTec.Visualization.Layouter.Connections.IProjectNavigatorAccess;
using ProjectNavigatorAccess = torneTec.Visualization.Layouter.ProjectNavigatorAccess;
using AutomationFlag = torneTec.Visualization.AutomationFlag;
using MessageHandlerBaseMessage = torneTec.Common.MessageHandler.BaseMessage;

#nullable enable

namespace torneTec.Visualization.Layouter;


/// <summary>
/// Powers the releted layouts of the XDeskLayouter.
/// </summary>
public sealed class LayoutDocumentManager : ILayoutDocumentManager, ILayoutDocumentManagerParentAccess, ILayoutDocumentManagerEvents, IDisposable
{
    /// <summary>
    /// The layout document list.
    /// </summary>
    private readonly Dictionary<string, LayoutDocument> documents = new();

    /// <summary>
    /// Document type that builds the LayoutDocument instances through NewDocument, OpenDocument and
    /// OpenDocuments; every created or opened document comes from here.
    /// </summary>
    private readonly IDocumentType documentType;

    /// <summary>
    /// Assigned only in OnActiveDocumentChanged. ImportDocument reads it right after OpenDocument,
    /// relying on the activation fired there to have made the opened layout active.
    /// </summary>
    private LayoutDocument? activeDocument;

    /// <summary>
    /// Multiproject support: paranoid hack to avoid multiple addition of parant item in layoutnavigator. In general,
    /// navigator--parentItem assignments are not yet available and as result, multiple layout imports result in wrong
    /// content in layout navigator.
    /// </summary>
    private static bool parentItemAdded;


    /// <summary>
    /// Related layouts.
    /// </summary>
    public List<ILayoutDocument> OpenLayoutDocuments { get; } = new();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="layouter"></param>
    /// <param name="type"></param>
    public LayoutDocumentManager(XDeskLayouter layouter, IDocumentType type)
    {
        // Kept as the concrete owner because its command target, instrument selector and
        // multi-document open/close notifications are used directly.
        Owner = layouter;
        documentType = type;

        // Each subscription made here has a matching removal in Dispose; a handler added here
        // without a matching removal there would stay attached after the manager is disposed.
        InternalLayoutEvents.DocumentActivated += InternalLayoutEvents_DocumentActivated;
        InternalLayoutEvents.DocumentDeactivating += InternalLayoutEvents_DocumentDeactivating;
        InternalLayoutEvents.InstrumentCreated += InternalLayoutEvents_InstrumentCreated;
        InternalLayoutEvents.InstrumentDeleting += InternalLayoutEvents_InstrumentDeleting;
        InternalLayoutEvents.InstrumentSelectionChanged += InternalLayoutEvents_InstrumentSelectionChanged;
        InternalLayoutEvents.VariablesDropped += InternalLayoutEvents_VariablesDropped;
        // Publishes the ProjectNavigatorAccess singleton under the connections-namespace interface
        // so other code can fetch it from the ServiceProvider.
        ServiceProvider.Instance.AddService<IProjectNavigatorAccess>(ProjectNavigatorAccess.Instance);
    }

    /// <summary>
    /// Connection events are re-raised from the matching events of every document that
    /// AdviseToEvents subscribed to.
    /// </summary>
    public event ConnectionEventHandler? ConnectionAdded;

    public event ConnectionEventHandler? ConnectionDeleting;

    /// <summary>
    /// Raised only from OnActiveDocumentChanged, and only when the new active document is not null.
    /// </summary>
    public event DocumentEventHandler? DocumentActivated;

    /// <summary>
    /// Raised from each subscribed document's Closing event, carrying the layout taken from the
    /// event arguments.
    /// </summary>
    public event DocumentEventHandler? DocumentClosing;

    /// <summary>
    /// Raised only by CreateNewLayout, after the new layout has been saved, added to the navigators
    /// and activated.
    /// </summary>
    public event DocumentEventHandler? DocumentCreated;

    /// <summary>
    /// Raised from InternalLayoutEvents_DocumentDeactivating, and only for the document that is
    /// currently active.
    /// </summary>
    public event DocumentEventHandler? DocumentDeactivated;

    public event DocumentExportEventHandler? DocumentExported;

    /// <summary>
    /// Raised by ImportDocument with the imported layout and the source path it was imported from.
    /// </summary>
    public event DocumentExportEventHandler? DocumentImported;

    /// <summary>
    /// Raised at the start of OpenDocument with the requested path, before anything has been
    /// loaded.
    /// </summary>
    public event StringEventHandler? DocumentOpen;

    /// <summary>
    /// Raised by OpenDocument and by ProcessDocumentsAndInvokeOpenedEvents once a document has been
    /// registered, saved and checked for read-only.
    /// </summary>
    public event DocumentEventHandler? DocumentOpened;

    /// <summary>
    /// Instrument events and VariablesDropped are forwarded unchanged from InternalLayoutEvents.
    /// </summary>
    public event InstrumentEventHandler? InstrumentCreated;

    public event InstrumentEventHandler? InstrumentDeleting;

    public event InstrumentEventHandler? InstrumentSelectionChanged;

    /// <summary>
    /// Fed by each document's ConnectionInvalid event.
    /// </summary>
    public event ConnectionEventHandler? InvalidConnection;

    public event VariablesEventHandler? VariablesDropped;

    /// <summary>
    /// The last opened layout.
    /// </summary>
    public ILayoutDocument? ActiveDocument
    {
        get
        {
            // Null before any layout has been activated, after CloseAllDocuments, and after the
            // last open layout has been closed.
            return activeDocument;
        }
    }

    /// <summary>
    /// The files (as filenames) of all open documents.
    /// </summary>
    public List<string> OpenDocuments
    {
        get
        {
            // A new list is built on every read, so callers get a snapshot; SaveAllDocuments and
            // SynchronizeLayout each read it once per call.
            List<string> openDocs = new();
            foreach (var doc in documents.Values)
            {
                // Dictionary entries are filtered by IsOpen, so documents that are still
                // registered but not open are left out.
                if (doc.IsOpen)
                {
                    // OldFileName rather than FileName is listed. After a rename,
                    // LayoutDocument_FileNameChanged stores the previous dictionary key here, so
                    // the listed name can differ from the key the document is now stored under.
                    openDocs.Add(doc.OldFileName);
                }
            }
            return openDocs;
        }
    }

    /// <summary>
    /// Returns the Layouter instance.
    /// </summary>
    public object? Parent
    {
        get
        {
            // Exposes the owning layouter as an untyped object for the parent-access interface.
            return Owner;
        }
    }

    /// <summary>
    /// Returns the Layouter instance.
    /// </summary>
    internal XDeskLayouter Owner { get; }

    /// <summary>
    /// Is layout copying active.
    /// </summary>
    public bool IsLayoutCopying
    { get; set; }



    /// <summary>
    /// Closes all layouts.
    /// </summary>
    /// <param name="saveChanges"></param>
    public void CloseAllDocuments(bool saveChanges)
    {
        // The owner's multiple-documents closing and closed notifications bracket the loop, but
        // only when the experiment itself is not closing.
        if (!LayouterExperimentAccess.Instance.IsClosing)
        {
            Owner.Application_ClosingMultipleDocuments(this, null);
        }
        // The loop runs backwards because closing a document raises Closed, and
        // LayoutDocument_Closed removes that document from this list; a forward loop would skip
        // entries as the indices shift.
        for (int i = OpenLayoutDocuments.Count - 1; i >= 0; i--)
        {
            OpenLayoutDocuments[i].Close(saveChanges);
        }
        // Both collections are cleared after the loop so nothing remains registered even if a
        // close did not remove its entry.
        OpenLayoutDocuments.Clear();
        documents?.Clear();
        if (!LayouterExperimentAccess.Instance.IsClosing)
        {
            Owner.Application_ClosedMultipleDocuments(this, null);
        }
        // Clears the active document. OnActiveDocumentChanged ignores the call while the helper
        // flags for closing or opening multiple documents are set.
        OnActiveDocumentChanged(null);
    }

    /// <summary>
    /// Creates a new graphical layout with the default name and an optional placement defined through the configuration.
    /// </summary>
    public void CreateNewDocument()
    {
        // A null name makes CreateDefaultTitle fall back to the configured default name plus a
        // number.
        CreateNewDocument(null);
    }

    /// <summary>
    /// Creates a new graphical layout with an optional name and an optional placement defined through the configuration.
    /// </summary>
    /// <param name="docName">A name for the new layout or <c>null</c> if not specified.</param>
    public void CreateNewDocument(string? docName)
    {
        // The ILayoutDocument result of CreateNewLayout is discarded here.
        CreateNewLayout(docName);
    }

    /// <summary>
    /// Create a new layout.
    /// </summary>
    /// <param name="layoutName">Layout name used for creation.</param>
    /// <param name="overwriteLayout">If a layout with the same name already exists, this flag determines whether the old file is overwritten.</param>
    public ILayoutDocument? CreateNewLayout(string? layoutName, bool overwriteLayout = false)
    {
        LayoutDocument? doc = null;
        bool createLayout = true;
        // The experiment checks apply only when layouts are configured to be created in project
        // storage; otherwise createLayout stays true and no path checks run.
        if (Configuration.Instance.DocumentAction.CreateDocument == ItemLocation.ProjectStorage)
        {
            // Without an active experiment, interactive use simply returns null, while automated
            // use throws just below.
            createLayout = LayouterExperimentAccess.Instance.ActiveExperiment != null;
            if (torneTec.Common.Automation.AutomationFlag.IsAutomated)
            {
                if (!createLayout)
                {
                    throw new Exception("Creation of layouts is allowed only in open experiments");
                }
                // In automated mode the target file path is computed from the requested name so
                // that collisions and length can be checked before anything is created.
                string? path = GetLocalFilePath(layoutName!);
                if (path != null)
                {
                    if (File.Exists(path))
                    {
                        if (overwriteLayout)
                        {
                            // With overwriteLayout, the existing layout is closed and removed from
                            // the navigators and its file is deleted before the new one is
                            // created.
                            DeleteNavigatorItemsAndOldLayout(layoutName!);
                        }
                        else
                        {
                            throw new Exception("Another layout '" + path + "' already exists.");
                        }
                    }

                    // The limit is 259 characters: a 259-character path passes and a 260-character
                    // path is rejected. The error is first submitted to the message handler and
                    // then thrown.
                    if (path.Length > 259)
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException("Could not create a new layout with the path '" + path +
                            "' because the path would be longer than 259 characters."));
                        throw new Exception("Could not create a new layout with the path '" + path +
                            "' because the path would be longer than 259 characters.");
                    }
                }
                else
                {
                    createLayout = false;
                }
            }
        }

        if (createLayout)
        {
            // Characters are validated only when a name is given; a null name skips the check and
            // gets a generated title.
            if (layoutName != null && XDeskLayouterHelpers.ContainsInvalidCharacters(layoutName))
            {
                throw new Exception("The specified filename is not valid '" + layoutName + "'.");
            }

            // NewDocumentName is shared state on the factory; CreateDefaultTitle reads it, and it
            // is cleared again after creation.
            if (!string.IsNullOrEmpty(layoutName))
            {
                LayoutDocumentFactory.Instance.NewDocumentName = layoutName;
            }

            DocumentWindowSettings settings = new();

            // The window settings come from configuration, with JustCreated passed so that a
            // freshly created experiment can get a different placement.
            Configuration.Instance.GetDocumentWindowSettings(ref settings, LayouterExperimentAccess.Instance.JustCreated);
            // The cast yields null if the document type returns something other than a
            // LayoutDocument; the method then registers nothing and returns null.
            doc = documentType.NewDocument(settings) as LayoutDocument;

            if (doc != null)
            {
                doc.IsNew = true;
                // The title is made unique against disk files, loaded documents, the navigator and
                // the experiment, and it determines the file name two lines further down.
                CreateDefaultTitle(out string? newTitle);
                doc.Title = newTitle!;

                // DocumentKey joins the component name and the document's UniqueKey with a '|',
                // and is read only after the document has been registered with
                // LayoutUniqueIDAgent.
                LayoutUniqueIDAgent.Instance.Register(doc);
                doc.CreateAutomationInfoProvider();
                if (doc.WindowSite != null)
                {
                    doc.WindowSite.DocumentKey = XDeskLayouterHelpers.ComponentName + "|" + doc.UniqueKey;
                }
                // FileName and OldFileName start equal, so the dictionary key and the name
                // reported by OpenDocuments match until a rename.
                doc.FileName = GetLocalFilePath(newTitle!);
                doc.OldFileName = doc.FileName;
                doc.RegisterAutomationEvents();

                // AddDocument keys on FileName, so it must come after FileName is set;
                // Dictionary.Add throws if another document is already registered under that file
                // name.
                AddDocument(doc);

                doc.CreateWindow();
                // The Contains check keeps a document from being listed twice and from being
                // subscribed to its events twice.
                if (!OpenLayoutDocuments.Contains(doc))
                {
                    OpenLayoutDocuments.Add(doc);
                    AdviseToEvents(doc);
                }

                // Dirty is set before SaveChanges so the new layout counts as having unsaved
                // changes. SaveNoAsk and displaySaveMessage false keep the save silent, and the
                // ref result is not read afterwards.
                doc.Dirty = true;
                DialogResult result = DialogResult.None;

                // Notify navigator about changes
                doc.SaveChanges(SaveBehavior.SaveNoAsk, ref result, displaySaveMessage: false);

                // Navigator entries are added after the save, when the layout file has been
                // written.
                if (Configuration.Instance.NavigatorSupported)
                {
                    ProjectNavigatorAccess.Instance.AddFile(doc);
                }

                if (Configuration.Instance.LayoutNavigatorSupported)
                {
                    LayoutNavigatorAccess.Instance.Add(doc);
                }

                // After the DocumentCreated event, FireDocumentActivated routes back into
                // OnActiveDocumentChanged, which makes this the active document.
                doc.Activate();
                Logging.WriteMessage("Visualization", "Layout-Created", doc.Title);
                DocumentCreated?.Invoke(doc);
                InternalLayoutEvents.FireDocumentActivated(doc);
            }
            // NewDocumentName is cleared so the next creation without a name falls back to the
            // default title again.
            LayoutDocumentFactory.Instance.NewDocumentName = string.Empty;
        }
        return doc;
    }

    /// <summary>
    /// Final cleanup.
    /// </summary>
    public void Dispose()
    {
        // Removes exactly the six handlers added in the constructor. Per-document subscriptions
        // and the registered service are left unchanged.
        InternalLayoutEvents.DocumentActivated -= InternalLayoutEvents_DocumentActivated;
        InternalLayoutEvents.DocumentDeactivating -= InternalLayoutEvents_DocumentDeactivating;
        InternalLayoutEvents.InstrumentCreated -= InternalLayoutEvents_InstrumentCreated;
        InternalLayoutEvents.InstrumentDeleting -= InternalLayoutEvents_InstrumentDeleting;
        InternalLayoutEvents.InstrumentSelectionChanged -= InternalLayoutEvents_InstrumentSelectionChanged;
        InternalLayoutEvents.VariablesDropped -= InternalLayoutEvents_VariablesDropped;
    }

    /// <summary>
    /// Export the connections of the active layout.
    /// </summary>
    /// <param name="fileName">Filename of export connections</param>
    public bool ExportConnections(string fileName)
    {
        // The export runs through the owner's command target. The parameter list is cleared so the
        // file name is its only entry, and that name is removed again after Execute. Returns false
        // on every path.
        ICommand? cmdExport = Owner.CommandTarget.GetCommand("Layouter.ExportConnections");
        if (cmdExport != null)
        {
            cmdExport.CommandParams.Clear();
            cmdExport.CommandParams.Add(fileName);
            cmdExport.Execute();
            cmdExport.CommandParams.Remove(fileName);
        }
        return false;
    }

    /// <summary>
    /// Import the connections of the active layout.
    /// </summary>
    /// <param name="fileName">Filename of export connections</param>
    public bool ImportConnections(string fileName)
    {
        // Appends the file name to the import command's parameters, runs the command and removes
        // that name again. Returns false on every path, whether or not the command exists.
        ICommand? cmdImport = Owner.CommandTarget.GetCommand("Layouter.ImportConnections");
        if (cmdImport != null)
        {
            cmdImport.CommandParams.Add(fileName);
            cmdImport.Execute();
            cmdImport.CommandParams.Remove(fileName);
        }
        return false;
    }

    /// <summary>
    /// Loads a layout.
    /// </summary>
    /// <param name="docName">Name of the layout.</param>
    public void LoadDocument(string docName)
    {
        // Performs a regular open rather than an import, with no link and no overwrite.
        LoadDocument(docName, false);
    }

    /// <summary>
    /// Opens a given list of layout files and restores their placements.
    /// </summary>
    /// <param name="files">Files and placements to open.</param>
    public void OpenDocumentFiles(Dictionary<string, DocumentWindowSettings> files)
    {
        // Keys of files are layout file names relative to the active experiment's storage folder;
        // the values are the saved window settings for each file.
        LayoutNavigatorAccess.LayoutNavigatorVerbose("LayoutDocumentManager.OpenDocumentFiles " + files.Count);
        // Navigator updates run compressed for the whole batch; at the end the flag is reset and
        // the collection and instruments tree are refreshed once.
        LayoutNavigatorAccess.Instance.RunCompressed = true;

        MessageHandlerAccess.Instance.AddMessage(new InfoLayoutLoading());

        // IsLoading makes IsTitleUnique skip its navigator and experiment checks while these
        // layouts are opened.
        LayoutDocumentFactory.Instance.IsLoading = true;

        var documentWindowInfos = new List<DocumentWindowInfo>();
        foreach (var file in files)
        {
            // The binding is looked up by the file name without extension; for example, a key
            // "Panel1.ext" looks up "Panel1".
            LayoutNavigatorLayoutItem? navItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(Path.GetFileNameWithoutExtension(file.Key));
            // A layout that is already in the active experiment and has a pending reimport entry
            // is re-synchronized from its source instead of being opened. A non-zero result from
            // Contains counts as found, and an open experiment is assumed here and below.
            if (navItem != null && LayouterExperimentAccess.Instance.ActiveExperiment!.Contains(navItem.FullPath) != 0 && FileProvider.LayoutsToReimport.ContainsKey(file.Key))
            {
                if (FileProvider.LayoutsToReimport.TryGetValue(file.Key, out string? path))
                {
                    // SynchronizeLayout reimports only when the layout is not open and the source
                    // file exists. The entry is removed afterwards, so each pending reimport is
                    // attempted once, and such layouts are not added to the batch opened below.
                    SynchronizeLayout(navItem.FullPath, path!);
                    FileProvider.LayoutsToReimport.Remove(file.Key);
                }
            }
            else
            {
                // Handle multiple layouts for current experiment
                string layoutPath = Path.Combine(LayouterExperimentAccess.Instance.ActiveExperiment.GetStoragePath(XDeskLayouterHelpers.ComponentName, Configuration.Instance.DocumentExtension, 0), file.Key);

                if (File.Exists(layoutPath))
                {
                    LayoutNavigatorAccess.LayoutNavigatorVerbose("XDeskLayouterManager.OpenDocumentFiles " + file.Key);
                    DocumentWindowSettings settings = file.Value;
                    // While the experiment itself is loading, configuration may override the
                    // stored settings, with the flag set to true.
                    if (LayouterExperimentAccess.Instance.IsLoading)
                    {
                        Configuration.Instance.GetDocumentWindowSettings(ref settings, true);
                    }

                    // Settings without a placement or a document key cause an ErrorLayoutTooOld
                    // message, and that file is skipped.
                    if ((settings.Placement == null) || (settings.DocumentKey == null))
                    {
                        ErrorLayoutTooOld message =
                            new(layoutPath);
                        MessageHandlerAccess.Instance.SubmitMessage(message);
                        continue;
                    }

                    documentWindowInfos.Add(new DocumentWindowInfo
                    {
                        FileName = layoutPath,
                        AddToRecentFiles = false,
                        Settings = settings
                    });
                }
            }
        }

        // Opening layouts wrapped within custom notifier
        if (documentWindowInfos.Count > 1)
        {
            // With more than one file, all of them are opened in a single OpenDocuments call
            // inside a generic-modify connection notifier. The notifier is ended before the
            // documents are registered.
            LayoutConnectionModificationNotifier notifier = new(ConnectionModificationType.GenericModifyCommand);

            // Loading multiple layout
            var layoutDocuments = documentType.OpenDocuments(documentWindowInfos).OfType<LayoutDocument>().ToList();

            notifier.End();

            // Finalize each opening layout
            foreach (LayoutDocument layoutDocument in layoutDocuments)
            {
                // Each processed document fires FireDocumentActivated in turn, so the activation
                // handling runs once per document.
                ProcessDocumentsAndInvokeOpenedEvents(layoutDocument);
            }

            // Take the first openned layout as the initial active layout
            var activeLayoutDocument = layoutDocuments.First();

            // Check the last focused layout
            if (!activeLayoutDocument.ContainsFocus)
            {
                foreach (var document in layoutDocuments)
                {
                    if (document.ContainsFocus)
                    {
                        activeLayoutDocument = document;
                        break;
                    }
                }
            }
            // Only the chosen document's container window is invalidated so that it redraws.
            activeLayoutDocument.InstrumentContainerInternal?.ContainerWindow?.InvalidateWindow();
        }
        else if (documentWindowInfos.Count == 1)
        {
            // A single file uses the OpenDocuments notifier type. A null document is tolerated by
            // ProcessDocumentsAndInvokeOpenedEvents and by the null-conditional invalidation
            // below.
            LayoutConnectionModificationNotifier? notifier = new(ConnectionModificationType.OpenDocuments);
            var documentInfo = documentWindowInfos[0];
            LayoutDocument? doc = documentType.OpenDocument(documentInfo.FileName!, documentInfo.AddToRecentFiles, documentInfo.Settings!) as LayoutDocument;
            notifier.End();

            ProcessDocumentsAndInvokeOpenedEvents(doc);
            doc?.InstrumentContainerInternal?.ContainerWindow?.InvalidateWindow();
        }

        // The loading flag and the compressed navigator mode are reset, and the navigator is
        // refreshed, whatever number of files was opened.
        LayoutDocumentFactory.Instance.IsLoading = false;

        MessageHandlerAccess.Instance.AddFinishMessage(new InfoActionFinished());
        LayoutNavigatorAccess.Instance.RunCompressed = false;
        LayoutNavigatorAccess.LayoutNavigatorVerbose("LayoutDocumentManager.OpenDocumentFiles " + files.Count + " finished");
        LayoutNavigatorAccess.Instance.LayoutNavigator.OnCollectionChanged();
        LayoutNavigatorAccess.Instance.UpdateInstrumentsTree();
    }

    /// <summary>
    /// Registers one opened document the same way OpenDocument does, but without linking. Nothing
    /// happens for null. Unlike OpenDocument, navigators are added only when the document is newly
    /// listed, and that happens before the window is created.
    /// </summary>
    private void ProcessDocumentsAndInvokeOpenedEvents(LayoutDocument? layoutDocument)
    {
        if (layoutDocument != null)
        {
            // The tracker binding under the document title is what later lookups by title, such as
            // DeleteNavigatorItemsAndOldLayout, rely on.
            VirtualObjectTracker.Instance.Bind(layoutDocument.Title, layoutDocument);
            LayoutUniqueIDAgent.Instance.Register(layoutDocument);
            layoutDocument.CreateAutomationInfoProvider();
            if (layoutDocument.WindowSite != null)
            {
                layoutDocument.WindowSite.DocumentKey = XDeskLayouterHelpers.ComponentName + "|" + layoutDocument.UniqueKey;
            }
            layoutDocument.RegisterAutomationEvents();

            // Throws if another document is already registered under the same file name.
            AddDocument(layoutDocument);

            if (!OpenLayoutDocuments.Contains(layoutDocument))
            {
                OpenLayoutDocuments.Add(layoutDocument);
                AdviseToEvents(layoutDocument);
                if (Configuration.Instance.NavigatorSupported)
                {
                    ProjectNavigatorAccess.Instance.AddFile(layoutDocument);
                }

                if (Configuration.Instance.LayoutNavigatorSupported)
                {
                    LayoutNavigatorAccess.Instance.Add(layoutDocument);
                }
            }

            layoutDocument.CreateWindow();

            // As in OpenDocument, Save is called without first setting the dirty flag.
            layoutDocument.Save();

            // Mark this layout as a readonly layout file.
            FileAttributes fileAttributes = File.GetAttributes(layoutDocument.FileName);
            if (fileAttributes.HasFlag(FileAttributes.ReadOnly))
            {
                layoutDocument.ReadOnly = true;
            }

            // The "Layout-Opened" log entry is skipped while an import is running, since
            // ImportDocument logs "Layout-Imported" itself.
            if (!XDeskLayouterHelpers.ImportLayoutWithoutExperiment)
            {
                Logging.WriteMessage("Visualization", "Layout-Opened", layoutDocument.Title);
            }
            DocumentOpened?.Invoke(layoutDocument);
            InternalLayoutEvents.FireDocumentActivated(layoutDocument);
        }
    }

    /// <summary>
    /// Saves all layouts.
    /// </summary>
    public void SaveAllDocuments()
    {
        // Nothing is done, not even a message, when OpenDocuments is empty.
        if (OpenDocuments.Count > 0)
        {
            MessageHandlerAccess.Instance.AddMessage(new InfoLayoutSaving());

            // Every dirty document in the dictionary is saved, without the IsOpen filter that
            // OpenDocuments applies.
            foreach (var document in documents.Values)
            {
                if (document != null && document.Dirty)
                {
                    document.Save();
                }
            }

            MessageHandlerAccess.Instance.AddFinishMessage(new InfoActionFinished());
        }
    }

    /// <summary>
    /// Saves All documents events handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void SaveAllDocumentsEvent(object sender, EventArgs e)
    {
        // Adapts SaveAllDocuments to the standard event-handler signature so it can be attached to
        // an event directly.
        SaveAllDocuments();
    }

    private void AddDocument(LayoutDocument lay)
    {
        // The key is the current FileName, compared with the dictionary's default case-sensitive
        // comparer, so two documents with the same file name cannot both be registered.
        documents.Add(lay.FileName, lay);
    }

    internal void CommitLayout(LayoutDocument lay)
    {
        // Runs the document's own "Layouter.Synchronize" command if it is defined; the document's
        // CommandManager is assumed to be set.
        ICommand? cmdSynchronize = lay.CommandManager!.GetCommand("Layouter.Synchronize");
        cmdSynchronize?.Execute();
    }

    internal LayoutDocument? GetDocument(string fileName)
    {
        // Returns null when no document is registered under exactly this file name.
        documents.TryGetValue(fileName, out LayoutDocument? layoutDocument);
        return layoutDocument;
    }

    /// <summary>
    /// Checks whether a layout is unique.
    /// </summary>
    /// <param name="title"></param>
    /// <returns>Unique situation.</returns>
    internal bool IsTitleUnique(string title)
    {
        // A title is rejected, in this order, if its file exists in the experiment's document
        // folder, if a loaded document already has that title, if the project navigator lists
        // title plus extension, or if the active experiment contains the local file.
        bool unique = true;
        string localFile = GetLocalFilePath(title);
        if (File.Exists(localFile))
        {
            unique = false;
        }
        else
        {
            // Check the in-memory layout initiated during this GLO session.
            foreach (LayoutDocument lay in documents.Values)
            {
                // The comparison ignores case under the current culture, so "layout1" collides
                // with a loaded "Layout1".
                if (lay != null && !string.IsNullOrEmpty(lay.Title) && string.Equals(lay.Title, title, StringComparison.CurrentCultureIgnoreCase))
                {
                    unique = false;
                    break;
                }
            }

            // Check the layout navigator items
            if (unique && ProjectNavigatorAccess.Instance.Contains(title + Configuration.Instance.DocumentExtension) && !LayoutDocumentFactory.Instance.IsLoading)
            {
                unique = false;
            }

            // Check if there is a file with the same title in the related experiment folder
            if (unique && LayouterExperimentAccess.Instance.ActiveExperiment!.Contains(localFile) != 0 && !LayoutDocumentFactory.Instance.IsLoading)
            {
                unique = false;
            }
        }
        return unique;
    }

    /// <summary>
    /// Loads a layout.
    /// </summary>
    /// <param name="docName">Name of the layout.</param>
    /// <param name="import">Import layout instead of a regular load operation.</param>
    /// <param name="link">The flag that determines whether the layout will be linked to the original one.</param>
    /// <param name="overwriteLayout">(Import only) If a layout with the same name already exists, this flag determines whether the old file is overwritten.</param>
    internal void LoadDocument(string docName, bool import, bool link = false, bool overwriteLayout = false)
    {
        // link and overwriteLayout only matter for imports; a plain open ignores them.
        if (import)
        {
            ImportDocument(docName, link, false, overwriteLayout);
        }
        else
        {
            OpenDocument(docName);
        }
    }

    private void RemoveDocument(string fileName)
    {
        // Removing a key that is not present does nothing.
        documents.Remove(fileName);
    }

    /// <summary>
    /// (Re)synchronizes a local layout with the original layout by importing the original layout.
    /// </summary>
    /// <param name="localFile">The local file of the layout.</param>
    /// <param name="sourceFile">The original file of the layout.</param>
    internal void SynchronizeLayout(string localFile, string sourceFile)
    {
        // Nothing happens while the layout is open. A relative source path is resolved against the
        // local file's folder; for example local "C:\P\L\A.ext" with source "..\S\A.ext" gives
        // "C:\P\S\A.ext".
        if (!OpenDocuments.Contains(localFile))
        {
            if (!Path.IsPathRooted(sourceFile))
            {
                sourceFile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(localFile)!, sourceFile));
            }

            if (File.Exists(sourceFile))
            {
                // The local file is deleted before the import. Because useExistingNavigatorItem is
                // true, the import then runs only if the navigator still lists the layout, and it
                // never renames.
                File.Delete(localFile);
                ImportDocument(sourceFile, localFile, true, true);
            }
        }
    }

    /// <summary>
    /// Subscribe to document events
    /// </summary>
    /// <param name="layDoc"></param>
    private void AdviseToEvents(LayoutDocument layDoc)
    {
        // Paired with UnAdviseFromEvents. A new delegate over the same target and method compares
        // equal, which is what lets the later -= remove these handlers.
        layDoc.FileNameChanged += new DocumentStringEventHandler(LayoutDocument_FileNameChanged);
        layDoc.Closing += new DocumentClosingEventHandler(LayoutDocument_Closing);
        layDoc.Exported += new DocumentExportEventHandler(LayoutDocument_Exported);
        layDoc.Closed += new DocumentEventHandler(LayoutDocument_Closed);
        layDoc.ConnectionAdded += new ConnectionEventHandler(LayoutDocument_ConnectionAdded);
        layDoc.ConnectionDeleting += new ConnectionEventHandler(LayoutDocument_ConnectionDeleting);
        layDoc.ConnectionInvalid += new ConnectionEventHandler(LayoutDocument_ConnectionInvalid);
    }

    /// <summary>
    /// Builds a title from NewDocumentName, or, when that is empty, from the configured default
    /// name plus the navigator item count, raised to at least 1. For example, default "Layout" with
    /// 3 navigator items gives "Layout3", and if that is taken, "Layout4" and so on.
    /// </summary>
    private void CreateDefaultTitle(out string title)
    {
        int docsCount = 0;
        string baseName = LayoutDocumentFactory.Instance.NewDocumentName!;
        title = baseName;

        if (string.IsNullOrEmpty(baseName))
        {
            baseName = Configuration.Instance.DocumentDefaultName;
            if (Configuration.Instance.NavigatorSupported)
            {
                docsCount = ProjectNavigatorAccess.Instance.ItemCount; // Important: The number of items stays the same when an item is being dragged out of the navigator.
            }
            docsCount = docsCount == 0 ? 1 : docsCount;

            title = baseName + docsCount.ToString();
        }

        // An explicit name starts its count at 0, so a taken "Panel" becomes "Panel1", then
        // "Panel2", until IsTitleUnique accepts it.
        if (!IsTitleUnique(title))
        {
            while (!IsTitleUnique(title))
            {
                title = baseName + ++docsCount;
            }
        }
    }

    /// <summary>
    /// Deletes the old layout and all its items from the navigator (layout import with already existing layout).
    /// </summary>
    /// <param name="title"></param>
    private static void DeleteNavigatorItemsAndOldLayout(string title)
    {
        // Static because it only works through singletons. It removes an existing layout by title
        // in three cases: it is loaded (open or not), it is only known to the navigators, or it
        // exists only as a file.
        MessageHandlerAccess.Instance.SubmitMessage(new InfoImportReplaceLayout(title));
        ProjectNavigatorLayoutItem? projectNavigatorItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(title);
        LayoutDocument? layoutDocument = projectNavigatorItem?.Layout;
        if (projectNavigatorItem?.Item?.Parent != null)
        {
            // The old item's parent is remembered in CommandParent and in the static flag, so
            // ImportDocument can attach the replacement layout to the same group in the layout
            // navigator.
            ProjectNavigatorAccess.Instance.CommandParent = projectNavigatorItem.Item.Parent;
            parentItemAdded = true;
        }

        // 1. layout open?
        if (layoutDocument != null)
        {
            if (layoutDocument.IsOpen)
            {
                // Closing with false discards unsaved changes of the layout being replaced.
                layoutDocument.Close(false);
            }

            // After this, the Closed event handler will remove the closed document from instances list and create a new one from file, if not deleted.
            layoutDocument.Remove(true);
        }
        else
        {
            // 2. it has been loaded and closed
            if (projectNavigatorItem != null)
            {
                if (projectNavigatorItem.Item != null)
                {
                    // The project navigator item and its file-category extension are removed, then
                    // the tracker object is disposed and unbound so the title can be bound again.
                    ProjectNavigatorAccess.Instance.RemoveItem(projectNavigatorItem.Item.UniqueID);
                    projectNavigatorItem.Item.RemoveExtended(dsStorageTypeEx.dsStorageTypeExCategoryFile);
                }
                projectNavigatorItem.Dispose();
                VirtualObjectTracker.Instance.RemoveBinding(title, projectNavigatorItem);
            }

            LayoutNavigatorLayoutItem? layoutNavigatorItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(title);
            if (layoutNavigatorItem != null)
            {
                VirtualObjectTracker.Instance.RemoveBinding(title, layoutNavigatorItem);
            }
        }

        // 3. it was never up there at all
        string localFile = GetLocalFilePath(title);
        if (File.Exists(localFile))
        {
            File.Delete(localFile);
        }
    }

    /// <summary>
    /// Returns the local file path inside a project for a given layout title.
    /// </summary>
    /// <param name="title">Layout title.</param>
    /// <returns>Local file path.</returns>
    private static string? GetLocalFilePath(string title)
    {
        // Combines the experiment's document folder with title plus the configured extension; for
        // example, folder "D:\Exp\Layouts" and title "A" with extension ".ext" give
        // "D:\Exp\Layouts\A.ext".
        return Path.Combine(LayouterExperimentAccess.Instance.GetDocumentPath(Configuration.Instance.DocumentExtension), title + Configuration.Instance.DocumentExtension);
    }

    /// <summary>
    /// Returns a title, not a path: "Main" taken and "Main_1" taken give "Main_2". Callers pass the
    /// result to GetLocalFilePath.
    /// </summary>
    private string GetUniqueLocalFileName(string title)
    {
        int i = 0;
        string name = title;
        while (!IsTitleUnique(name))
        {
            name = title + "_" + ++i;
        }
        return name;
    }

    /// <summary>
    /// Imports a layout.
    /// </summary>
    /// <param name="importDocumentName">An absolute path to the original layout location.</param>
    /// <param name="localFile">An absolute path to the local file.</param>
    /// <param name="link">Imports and links the new layout if set to <c>true</c>.</param>
    /// <param name="useExistingNavigatorItem">Assume that not only the local file but also the navigator item for this document exist.</param>
    /// <param name="overwriteLayout">Determines whether the new layout should overwrite the old layout</param>
    private void ImportDocument(string importDocumentName, string localFile, bool link = false, bool useExistingNavigatorItem = false, bool overwriteLayout = false)
    {
        // Without a local file the source path is used, but only its title is kept; the local file
        // is always recomputed inside the experiment's document folder.
        if (string.IsNullOrWhiteSpace(localFile))
        {
            localFile = importDocumentName;
        }

        bool runImport = true;

        // if layouts are not stored in the project do not check if another layout in project has the same name
        string selectedLayoutName = XDeskLayouterHelpers.ExtractLayoutTitle(localFile);
        localFile = GetLocalFilePath(selectedLayoutName)!;

        string onDiskLayoutFile = string.Empty;

        // Name conflicts are handled only when documents are opened from project storage;
        // otherwise the import goes ahead under the extracted title.
        if (Configuration.Instance.DocumentAction.OpenDocument == ItemLocation.ProjectStorage)
        {
            // Does a layout with the same name exist?
            if (useExistingNavigatorItem)
            {
                runImport = ProjectNavigatorAccess.Instance.Contains(selectedLayoutName + Configuration.Instance.DocumentExtension);
            }
            else if (ProjectNavigatorAccess.Instance.Contains(selectedLayoutName + Configuration.Instance.DocumentExtension) || File.Exists(localFile) )
            {
                // Automated imports never prompt: with overwriteLayout the old layout is deleted,
                // otherwise the new one gets a "_n" suffix and the existing file is reported
                // later.
                if (AutomationFlag.IsAutomated)
                {
                    if (overwriteLayout)
                    {
                        DeleteNavigatorItemsAndOldLayout(selectedLayoutName);
                    }
                    else
                    {
                        onDiskLayoutFile = localFile;
                        selectedLayoutName = GetUniqueLocalFileName(selectedLayoutName);
                        localFile = GetLocalFilePath(selectedLayoutName)!;
                    }
                }
                else
                {
                    // Interactive imports ask only if the instrumentation properties request it;
                    // without that service or setting the layout is renamed silently.
                    bool askOverwrite = false;
                    IInstrumentationProperties? prop = ServiceProvider.Instance.GetService<IInstrumentationProperties>();
                    if (prop != null)
                    {
                        askOverwrite = prop.AskOverwriteLayoutsWithSameName;
                    }

                    if (askOverwrite)
                    {
                        IMessage messageGroup = MessageHandlerAccess.Instance.AddMessage(new OverwriteLayoutQuestion(selectedLayoutName));
                        object result = MessageHandlerAccess.Instance.DisplayMessages(messageGroup);
                        // YesToAll replaces the old layout, Rename adds a suffix, and any other
                        // code cancels the import. A result that is not a DialogResultCode matches
                        // no branch, and the import continues under the unchanged name.
                        if (result is DialogResultCode code)
                        {
                            MessageHandlerAccess.Instance.SubmitMessage(new InfoUserSelected(result.ToString()!), messageGroup);
                            switch (code)
                            {
                                case DialogResultCode.YesToAll:
                                    DeleteNavigatorItemsAndOldLayout(selectedLayoutName);
                                    break;
                                case DialogResultCode.Rename:
                                    onDiskLayoutFile = localFile;
                                    selectedLayoutName = GetUniqueLocalFileName(selectedLayoutName);
                                    localFile = GetLocalFilePath(selectedLayoutName)!;
                                    break;
                                default:
                                    MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutImportCanceled(selectedLayoutName));
                                    runImport = false;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        onDiskLayoutFile = localFile;
                        selectedLayoutName = GetUniqueLocalFileName(selectedLayoutName);
                        localFile = GetLocalFilePath(selectedLayoutName)!;
                    }
                }
            }
        }

        // The same 259-character limit as for creation applies: a longer local path stops the
        // import with an error message instead of an exception.
        if (localFile != null && localFile.Length > 259)
        {
            runImport = false;
            MessageHandlerAccess.Instance.SubmitMessage(new ErrorImportPathToLong(localFile));
        }

        if (runImport)
        {
            // ImportLayoutWithoutExperiment suppresses the "Layout-Opened" log in OpenDocument and
            // is reset after the attempt. IsLoading is set again inside OpenDocument, which clears
            // it on return.
            XDeskLayouterHelpers.ImportLayoutWithoutExperiment = true;
            LayoutDocumentFactory.Instance.IsLoading = true;
            MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutImporting(importDocumentName, localFile));

            if (!string.IsNullOrWhiteSpace(onDiskLayoutFile))
            {
                MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutExistsOnDisk(onDiskLayoutFile, localFile));
            }

            // The source file itself is opened. A non-empty originalFileName keeps OpenDocument
            // from adding navigator entries, which are added below under the new title, and
            // newTitle binds the tracker under the selected name.
            if (OpenDocument(importDocumentName, importDocumentName, link, selectedLayoutName))
            {
                // The ActiveDocument is so far still the original layout
                if (ActiveDocument != null)
                {
                    // The title is switched to the selected name while title-change handling is
                    // suppressed, then Name is pointed at the local path.
                    XDeskLayouterHelpers.SuppressTitleChanges = true;
                    activeDocument!.Title = selectedLayoutName;
                    XDeskLayouterHelpers.SuppressTitleChanges = false;
                    activeDocument!.Name = GetLocalFilePath(selectedLayoutName);
                    LayoutDocumentFactory.Instance.IsLoading = false;

                    // Here the ActiveDocument is the New layout
                    activeDocument.FileName = localFile;
                    activeDocument.CreateWindow();
                    // The imported copy starts without connections; it is marked dirty and saved
                    // silently so the local file is written.
                    activeDocument.RemoveConnections();
                    activeDocument.Dirty = true;
                    activeDocument.RestoreEvents();
                    DialogResult result = DialogResult.None;

                    activeDocument.SaveChanges(SaveBehavior.SaveNoAsk, ref result, displaySaveMessage: false);

                    if (Configuration.Instance.NavigatorSupported)
                    {
                        ProjectNavigatorAccess.Instance.AddFile(activeDocument);

                        // Runs only when DeleteNavigatorItemsAndOldLayout recorded a parent. Both
                        // the command parent and the static flag are cleared after attaching, so
                        // the next import starts from a cleared state.
                        if (ProjectNavigatorAccess.Instance.CommandParent != null && parentItemAdded)
                        {
                            //Parent itemtracker is not empty, which means that LayoutNavigator should be asked whether the experiment (project) item already created.
                            // This is done therefore after the new navigator item has been created; this way the Node item in layout navigator exist already
                            LayoutNavigatorLayoutItem? layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(selectedLayoutName);
                            // The experiment group item is bound under the string form of the
                            // parent navigator item's UniqueID.
                            LayoutNavigatorGroupItem? experimentGroupItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorGroupItem>(((IDSNavigatorItem4)ProjectNavigatorAccess.Instance.CommandParent).UniqueID.ToString());
                            LayoutNavigatorAccess.Instance.AttachParent(experimentGroupItem, layoutItem);
                            // paranoid hack to avoid multiple addition of parant item in layoutnavigator.
                            // We could use a unique temporal identifier for it. This ensures cleared state.
                            ProjectNavigatorAccess.Instance.CommandParent = null;
                            parentItemAdded = false;
                        }

                    }

                    if (Configuration.Instance.LayoutNavigatorSupported)
                    {
                        LayoutNavigatorAccess.Instance.Add(activeDocument);
                        string title = activeDocument.Title;

                        // The new layout navigator item is looked up by the document title and
                        // selected.
                        LayoutNavigatorLayoutItem? layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(title);
                        if (layoutItem?.NavigatorCallback != null)
                        {
                            layoutItem.NavigatorCallback.Select();
                            layoutItem.NavigatorCallback.OnSelectionStateChanged();
                        }
                    }

                    Logging.WriteMessage("Visualization", "Layout-Imported", activeDocument.Title);
                    DocumentImported?.Invoke(activeDocument, importDocumentName);
                    MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                }
            }
            else
            {
                // XDeskLayouter failed to notify node navigator that import was not successful.
                // We will create error item, stating fact that we failed to import layout.
                if(!XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError)
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutImport(localFile));
                XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError = false;
            }
            XDeskLayouterHelpers.ImportLayoutWithoutExperiment = false;
        }
    }

    private void ImportDocument(string importDocumentName, bool link = false, bool useExistingNavigatorItem = false, bool overwriteLayout = false)
    {
        // An empty local file makes the main overload derive the title and local path from the
        // source path.
        ImportDocument(importDocumentName, string.Empty, link, useExistingNavigatorItem, overwriteLayout);
    }

    private void InternalLayoutEvents_DocumentActivated(ILayoutDocument lay)
    {
        // Every activation fired through InternalLayoutEvents ends up here, including the ones
        // this class fires itself.
        OnActiveDocumentChanged(lay);
    }

    private void InternalLayoutEvents_DocumentDeactivating(ILayoutDocument lay)
    {
        // When the only listed document is no longer open, the active document is cleared first;
        // unless the multi-document flags suppress that, activeDocument then no longer equals lay
        // and DocumentDeactivated is not raised for it.
        if (OpenLayoutDocuments.Count == 1 && !((LayoutDocument)lay).IsOpen)
        {
            OnActiveDocumentChanged(null);
        }
        if (lay != null && DocumentDeactivated != null && activeDocument == lay)
        {
            DocumentDeactivated(lay);
        }
    }

    private void InternalLayoutEvents_InstrumentCreated(object sender)
    {
        InstrumentCreated?.Invoke(sender);
    }

    private void InternalLayoutEvents_InstrumentDeleting(object sender)
    {
        InstrumentDeleting?.Invoke(sender);
    }

    private void InternalLayoutEvents_InstrumentSelectionChanged(object sender)
    {
        InstrumentSelectionChanged?.Invoke(sender);
        // Asks WPF to re-query CanExecute, so commands that depend on the instrument selection
        // update.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }

    private void InternalLayoutEvents_VariablesDropped(ILayoutDocument lay, object[] variables, object? result)
    {
        // Forwards the dropped variables and the result object unchanged.
        VariablesDropped?.Invoke(lay, variables, result);
    }

    private void LayoutDocument_Closed(ILayoutDocument lay)
    {
        // Only documents still listed are unsubscribed, so a second Closed for the same document
        // does not unsubscribe twice.
        if (OpenLayoutDocuments.Contains(lay))
        {
            OpenLayoutDocuments.Remove(lay);
#pragma warning disable CS8604 // Possible null reference argument.
            UnAdviseFromEvents(lay as LayoutDocument);
#pragma warning restore CS8604 // Possible null reference argument.
        }
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument.
        // The dictionary entry is removed by the document's current FileName, whether or not it
        // was still in the open list.
        documents.Remove((lay as LayoutDocument).FileName);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
#pragma warning restore CS8604 // Possible null reference argument.

        // The next active document is the first open one, unless another open document's window
        // site reports itself as active. With no open documents left, activation is fired with
        // null.
        if (OpenLayoutDocuments.Count > 0)
        {
            LayoutDocument? layout = OpenLayoutDocuments?.First() as LayoutDocument;
            if (layout != null && !layout.WindowSite.IsDocumentActive)
            {
                foreach (LayoutDocument layoutDocument in OpenLayoutDocuments.Cast<LayoutDocument>())
                {
                    if (layoutDocument.WindowSite.IsDocumentActive)
                    {
                        layout = layoutDocument;
                        break;
                    }
                }
            }
            InternalLayoutEvents.FireDocumentActivated(layout);
        }
        else
        {
            InternalLayoutEvents.FireDocumentActivated(null);
        }
    }

    private void LayoutDocument_Closing(ILayoutDocumentClosingEventArgs e)
    {
        // Forwards the layout from the closing arguments, which is assumed to be present.
        DocumentClosing?.Invoke(e.Layout!);
    }

    private void LayoutDocument_ConnectionAdded(ILayoutDocument lay, object? instrument, object? connectionObject, string? propertyName, object? variable)
    {
        ConnectionAdded?.Invoke(lay, instrument, connectionObject, propertyName, variable);
    }

    private void LayoutDocument_ConnectionDeleting(ILayoutDocument lay, object? instrument, object? connectionObject, string? propertyName, object? variable)
    {
        ConnectionDeleting?.Invoke(lay, instrument, connectionObject, propertyName, variable);
    }

    private void LayoutDocument_ConnectionInvalid(ILayoutDocument lay, object? instrument, object? connectionObject, string? propertyName, object? variable)
    {
        InvalidConnection?.Invoke(lay, instrument, connectionObject, propertyName, variable);
    }

    private void LayoutDocument_Exported(ILayoutDocument lay, string path)
    {
        DocumentExported?.Invoke(lay, path);
    }

    /// <summary>
    /// key is the previous dictionary key: the entry is moved to the new FileName and the old key
    /// is kept as OldFileName. A blank key is ignored, and AddDocument throws if the new name is
    /// already registered.
    /// </summary>
    private void LayoutDocument_FileNameChanged(LayoutDocument? lay, string? key)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            RemoveDocument(key!);
            AddDocument(lay!);
            lay!.OldFileName = key!;
        }
    }

    private void OnActiveDocumentChanged(ILayoutDocument? doc)
    {
        // Nothing happens while multiple documents are being opened or closed, so batch operations
        // do not switch the active document once per document.
        if (!XDeskLayouterHelpers.ClosingMultipleDocuments && !XDeskLayouterHelpers.OpeningMultipleDocuments)
        {
            if (doc != activeDocument)
            {
                LayoutDocument? oldLayout = activeDocument;
                LayoutDocument? newLayout = doc as LayoutDocument;

                if (Configuration.Instance.UndoManagerSupported)
                {
                    // Only the outgoing document's undo stack is deactivated; a null stack is
                    // skipped.
                    if (activeDocument?.UndoStack != null)
                    {
                        oldLayout!.UndoStack.IsActive = false;
                    }
                }

                if (oldLayout != null)
                {
                    oldLayout.IsActive = false;
                    // The outgoing layout's navigator item is refreshed through its callback after
                    // its IsActive flag is cleared.
                    LayoutNavigatorLayoutItem? layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(oldLayout.Title);
                    if (layoutItem?.NavigatorCallback != null)
                    {
                        layoutItem.NavigatorCallback.Select();
                        layoutItem.NavigatorCallback.OnSelectionStateChanged();
                    }
                }

                activeDocument = newLayout;
                activeDocument?.Activate();

                if (Configuration.Instance.UndoManagerSupported)
                {
                    var layout = activeDocument;
                    // The new undo stack becomes active only when the layout is not locked.
                    if (layout != null && layout.UndoStack != null && !layout.Locked)
                    {
                        activeDocument!.UndoStack.IsActive = true;
                    }
                }

                // The instrument selector's container follows the active document, or becomes null
                // when there is none.
                if (Configuration.Instance.InstrumentSelectorSupported && Owner.InstrumentSelector != null)
                {
                    if (activeDocument != null)
                    {
                        Owner.InstrumentSelector.ActiveContainer = activeDocument.InstrumentContainer as IInstrumentManager;
                    }
                    else
                    {
                        Owner.InstrumentSelector.ActiveContainer = null;
                    }
                }

                if (activeDocument != null)
                {
                    if (Configuration.Instance.LayoutNavigatorSupported)
                    {
                        string? title = newLayout?.Title;
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            LayoutNavigatorLayoutItem? layoutItem = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(title!);
                            if (layoutItem?.NavigatorCallback != null)
                            {
                                layoutItem.NavigatorCallback.Select();
                                layoutItem.NavigatorCallback.OnSelectionStateChanged();
                            }
                        }
                    }
                    // DocumentActivated is raised only when a document is now active; switching to
                    // null raises nothing.
                    DocumentActivated?.Invoke(activeDocument);
                    return;
                }
            }
            else
            {
                // When the document is unchanged, only an inactive undo stack on an unlocked
                // layout is turned on again.
                if (Configuration.Instance.UndoManagerSupported)
                {
                    var layout = activeDocument;
                    if (layout != null)
                    {
                        var undoStack = layout.UndoStack;
                        if (undoStack != null && !undoStack.IsActive && !layout.Locked)
                        {
                            activeDocument.UndoStack.IsActive = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only after a document has been fully registered. IsLoading stays set for the
    /// whole call, and the connection notifier is ended on success as well as in the outer catch.
    /// </summary>
    private bool OpenDocument(string documentName, string originalFileName = "", bool link = false, string? newTitle = null)
    {
        bool succeeded = false;
        LayoutDocumentFactory.Instance.IsLoading = true;
        LayoutConnectionModificationNotifier? notifier = null;

        try
        {
            DocumentOpen?.Invoke(documentName);

            notifier = new(ConnectionModificationType.OpenDocument);
            // Get the parameters of the document in the settings file until now
            DocumentWindowSettings settings = LayouterExperimentAccess.Instance.LoadLocalFileSettings(documentName);

            // Overwrite if free settings by configured behavior
            Configuration.Instance.GetDocumentWindowSettings(ref settings);

            LayoutDocument? doc = documentType.OpenDocument(documentName, false, settings) as LayoutDocument;
            notifier.End();
            notifier = null;

            // A null document, or one already in the open list, leaves succeeded false without any
            // message.
            if (doc != null && !OpenLayoutDocuments.Contains(doc))
            {
                try
                {
                    VirtualObjectTracker.Instance.Bind(newTitle ?? doc.Title, doc);
                    LayoutUniqueIDAgent.Instance.Register(doc);
                    doc.CreateAutomationInfoProvider();
                    if (doc.WindowSite != null)
                    {
                        doc.WindowSite.DocumentKey = XDeskLayouterHelpers.ComponentName + "|" + doc.UniqueKey;
                    }
                    doc.RegisterAutomationEvents();

                    // When linking, a source path under the project root is stored relative to the
                    // new document's file. The separator in the prefix check means
                    // "C:\Proj2\A.ext" does not count as being under "C:\Proj"; other paths are
                    // stored as given.
                    if (link)
                    {
                        // Check windows file path
                        if (Path.IsPathRooted(originalFileName) && originalFileName.StartsWith(LayouterExperimentAccess.Instance.ProjectRoot + Path.DirectorySeparatorChar))
                        {
                            originalFileName = XDeskLayouterHelpers.GetRelativePath(doc.FileName, originalFileName);
                        }
                        doc.LinkedLayoutFilename = originalFileName!;
                    }

                    AddDocument(doc);
                    OpenLayoutDocuments.Add(doc);
                    AdviseToEvents(doc);

                    doc.CreateWindow();

                    // To update old layouts with new features, e.g. realtime-pushing
                    // don't change the dirty state, just fire the SaveChanges event,
                    // which will query the actual parameters and let XSLT normalize
                    // the IL and DWC
                    doc.Save();

                    // Navigators are updated only for a plain open; imports pass the source name
                    // and add the navigator entries themselves.
                    if (string.IsNullOrWhiteSpace(originalFileName))
                    {
                        if (Configuration.Instance.NavigatorSupported)
                        {
                            ProjectNavigatorAccess.Instance.AddFile(doc);
                        }

                        if (Configuration.Instance.LayoutNavigatorSupported)
                        {
                            LayoutNavigatorAccess.Instance.Add(doc);
                        }
                    }
                    // Set before the read-only check and the events; an exception after this point
                    // in the inner try sets it back to false.
                    succeeded = true;

                    // Mark this layout as a readonly layout file.
                    FileAttributes fileAttributes = File.GetAttributes(doc.FileName);
                    if (fileAttributes.HasFlag(FileAttributes.ReadOnly))
                    {
                        doc.ReadOnly = true;
                    }

                    if (!XDeskLayouterHelpers.ImportLayoutWithoutExperiment)
                    {
                        Logging.WriteMessage("Visualization", "Layout-Opened", doc.Title);
                    }
                    // Any pending window placement stored under this title is removed once the
                    // layout is open.
                    LayouterExperimentAccess.Instance.FileToWindowPlacement.Remove(doc.Title);
                    DocumentOpened?.Invoke(doc);
                    InternalLayoutEvents.FireDocumentActivated(doc);
                    doc.Refresh();
                }
                catch (Exception)
                {
                    succeeded = false;
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutLoad(documentName));
                    MessageHandlerAccess.Instance.SubmitMessage(new InfoFileClosing(documentName));

                    //Close document that was not loaded successfully
                    doc.CloseInternal(false);
                }
            }
        }
        catch (Exception ex)
        {
            // notifier is null after a successful End, so it is ended only if the exception came
            // before that point.
            notifier?.End();
            MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutLoad(documentName));
            MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));
        }
        LayoutDocumentFactory.Instance.IsLoading = false;
        return succeeded;
    }

    private void UnAdviseFromEvents(LayoutDocument? layDoc)
    {
        // A null document is ignored; the handlers removed here are the same seven that
        // AdviseToEvents adds.
        if (layDoc != null)
        {
            layDoc.Closing -= new DocumentClosingEventHandler(LayoutDocument_Closing);
            layDoc.Exported -= new DocumentExportEventHandler(LayoutDocument_Exported);
            layDoc.Closed -= new DocumentEventHandler(LayoutDocument_Closed);
            layDoc.ConnectionAdded -= new ConnectionEventHandler(LayoutDocument_ConnectionAdded);
            layDoc.ConnectionInvalid -= new ConnectionEventHandler(LayoutDocument_ConnectionInvalid);
            layDoc.ConnectionDeleting -= new ConnectionEventHandler(LayoutDocument_ConnectionDeleting);
            layDoc.FileNameChanged -= new DocumentStringEventHandler(LayoutDocument_FileNameChanged);
        }
    }
}
