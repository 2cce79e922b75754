/*
 * Connects the layout (visualization) feature set to a host frame as a COM-visible frame
 * component. SetSite stores the site, subscribes to its lifecycle events and registers shared
 * services in the global ServiceProvider. The site's events then drive the rest:
 * CreateUserInterface builds the document type, document manager, command target and tool windows;
 * ConnectToOtherComponents connects the feature components; RemoveComponentConnections,
 * RemoveUserInterface and ComponentSite_Disconnect undo these steps. GetInterface intercepts COM
 * interface queries, and the remaining members forward to process-wide singletons such as
 * Configuration.Instance, which most steps consult for feature flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common;
using torneTec.Common.DialogHelpers;
using torneTec.Common.FrameComponent;
using torneTec.Common.Messages;
using torneTec.Common.Properties;
using torneTec.Common.Visualization.Layouter;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Test.ControlDesk.Instrumentation;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Interfaces;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.Layouter.Test;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Implements the XDeskFrame component interface for the XDeskLayouter project.
    /// </summary>
    [ComVisible(true)]
    [ProgId("torneTec.XDeskLayouterCOM.1")]
    public sealed class XDeskLayouter : ICustomQueryInterface, IXDeskLayouter, IFrameComponent, ILayouterComponentApp
      , IDisposable
      , ILayoutGenerationDragDrop
    {
        /// <summary>
        /// Prevents calling predefined COM methods, e.g., <see cref="ICustomQueryInterface"/> causes the IMarshal interface to be queried.
        /// </summary>
        private static readonly Guid IidIMarshal = new("00000003-0000-0000-C000-000000000046");

        /// <summary>
        /// Command identifiers of the component, grouped by feature. The blank lines and comments
        /// only separate the groups; callers see the strings in this array order.
        /// </summary>
        internal static string[] ComponentCommands { get; } = {
            "Layouter.OpenLayout",
            "Layouter.InsertLayout",
            "Layouter.ProjectExperiment.CreateNewLayout",
            "Layouter.ImportLayout",
            "Layouter.ImportLinkedLayout",
            "Layouter.ExportLayout",
            "Layouter.SaveLayout",
            "Layouter.RemoveLayout",
            "Layouter.RenameLayout",

            "Layouter.HighlightDisconnectedInstruments",
            "Layouter.AutoSelectVariablesInVariableBrowser",
            "Layouter.Instruments.AssignProperties",

            "Layouter.ImportConnections",
            "Layouter.ExportConnections",
            "Layouter.ExportConnectionsLayout",

            "Layouter.InsertInstrument",

            //Format
            "Layouter.Instruments.MakeSameHeight",
            "Layouter.Instruments.MakeSameWidth",
            "Layouter.Instruments.MakeSameSize",
            "Layouter.Instruments.AlignHorizontalCenter",
            "Layouter.Instruments.AlignVerticalCenter",
            "Layouter.Instruments.CenterHorizontal",
            "Layouter.Instruments.CenterVertical",
            "Layouter.Instruments.AlignLeft",
            "Layouter.Instruments.AlignTop",
            "Layouter.Instruments.AlignRight",
            "Layouter.Instruments.AlignBottom",
            "Layouter.Instruments.SpaceEvenlyAcross",
            "Layouter.Instruments.SpaceEvenlyDown",
            "Layouter.GroupInstruments",
            "Layouter.UngroupInstruments",
            "Layouter.Instruments.MoveUp",
            "Layouter.Instruments.MoveDown",

            // Platform Mapping
            "Layouter.AssignPlatforms",

            // Lock Layout
            "Layouter.ToggleLockLayout",

            // Delete invalid connections
            "Layouter.DeleteInvalidConnections",

            // Resolve platforms/variables
            "Layouter.ResolvePlatforms",
            "Layouter.ReplaceMappingsActiveLayout",
            "Layouter.ReplaceMappingsOpenLayouts",
            "Layouter.ReplaceMappingsExperimentLayouts",
            "Layouter.ReplaceVariablesActiveLayout",
            "Layouter.ReplaceVariablesOpenLayouts",
            "Layouter.ReplaceVariablesExperimentLayouts"
        };

        /// <summary>
        /// Turned into a string and passed to CreateDocumentType in CreateUserInterface as the
        /// identifier of the layout document type.
        /// </summary>
        private const int TemplateId = 38100;

        /// <summary>
        /// Turned into a string and looked up with ComponentSite.GetCommand. When saving is
        /// supported, the resulting binding routes execution to
        /// documentManager.SaveAllDocumentsEvent.
        /// </summary>
        private const int SaveAllCommandId = 32775;

        /// <summary>
        /// List of components to be connected to <see cref="XDeskLayouter"/>.
        /// </summary>
        private readonly List<ILayouterComponent> componentList;

        /// <summary>
        /// Created in InsertGuiElements and disposed and nulled in FinalizeFiles. The Convert*
        /// methods dereference it, so they may only be called while the user interface exists.
        /// </summary>
        private XDeskLayouterCommandTarget commandTarget;

        /// <summary>
        /// Non-null only between ClosingMultipleDocuments and ClosedMultipleDocuments, so
        /// connection-change notification spans the whole batch close.
        /// </summary>
        private LayoutConnectionModificationNotifier connectionModificationNotifyer;

        /// <summary>
        /// Set once by Dispose. It makes Dispose run its body only once and stops ProjectManager
        /// from fetching the service again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Created in CreateUserInterface and cleared by RemoveDocumentManager. Outside that
        /// window, DocumentManager returns null.
        /// </summary>
        private LayoutDocumentManager documentManager;

        /// <summary>
        /// Lazily filled cache used by the ProjectManager getter.
        /// </summary>
        private IDSProjectManager projectManager;

        /// <summary>
        /// Filled by the AddControlBar calls, which take it by ref, and then handed to the frame in
        /// InsertGuiElements. RemoveGuiElements clears it and sets it to null.
        /// </summary>
        private List<torneTec.Common.FrameComponent.IToolWindow> toolWindowList = new();

        /// <summary>
        /// Initializes a new instance of <see cref="XDeskLayouter"/> class.
        /// </summary>
        public XDeskLayouter()
        {
            // Filled in ConnectToOtherComponents and emptied in RemoveComponentConnections.
            componentList = [];
        }

        /// <summary>
        /// Raised only through ILayoutGenerationDragDrop.FireInstrumentCreatedFromBusTree.
        /// </summary>
        public event EventHandler<InstrumentCreatedFromBusTreeEventArgs> InstrumentCreatedFromBusTree;

        #region Implementation of the IXDeskLayouter Interface

        /// <summary>
        /// Gets the application object of the frame.
        /// </summary>
        public object Application => FrameAccess.Application;

        /// <summary>
        /// Null until InsertGuiElements has run and again after FinalizeFiles.
        /// </summary>
        public ICommandTarget CommandTarget => commandTarget;

        /// <summary>
        /// Gets the name of the component used as display name.
        /// </summary>
        public string DisplayName => "Visualization";

        /// <summary>
        /// Gets the document manager component.
        /// </summary>
        /// <value>
        /// A <see cref="ILayoutDocumentManager"/> interface provided by an <see cref="LayoutDocumentManager"/> instance.
        /// </value>
        public ILayoutDocumentManager DocumentManager => documentManager;

        /// <summary>
        /// Assigned by SetSite and reset to null by ComponentSite_Disconnect. AddKbCommands and
        /// CreateUserInterface dereference it, so they require a site.
        /// </summary>
        internal torneTec.Common.FrameComponent.IFrameComponentSite ComponentSite { get; private set; }

        /// <summary>
        /// Shares one process-wide instance, which SetSite initializes and both disconnect paths
        /// dispose.
        /// </summary>
        internal XDeskFrameAccess FrameAccess => XDeskFrameAccess.Instance;

        /// <summary>
        /// Gets the instrument selector.
        /// </summary>
        /// <value>The instrument selector.</value>
        public InstrumentSelector InstrumentSelector => InstrumentSelectorAccess.Instance.InstrumentSelector;

        /// <summary>
        /// The COM-facing IXDeskLayouter member returns the selector's automation object, while the
        /// public property above returns the InstrumentSelector itself.
        /// </summary>
        object IXDeskLayouter.InstrumentSelector => InstrumentSelectorAccess.Instance.InstrumentSelector.AutomationObject;

        /// <summary>
        /// Gets the instrument navigator automation object.
        /// </summary>
        /// <value>The instrument navigator.</value>
        public object InstrumentNavigator => LayoutNavigatorAccess.Instance.InstrumentNavigator;

        /// <summary>
        /// Gets the layout navigator automation object.
        /// </summary>
        /// <value>The layout navigator.</value>
        public object LayoutNavigator => LayoutNavigatorAccess.Instance.LayoutNavigatorInternal;

        /// <summary>
        /// Replace all mapping strings of instruments of the current layout with path strings of platform variables.
        /// </summary>
        public void ConvertMappingsActiveLayout() => commandTarget.OnReplaceMappingsActiveLayout(null);

        /// <summary>
        /// Replace all mapping strings of instruments of all open layouts with path strings of platform variables.
        /// </summary>
        public void ConvertMappingsOpenLayouts() => commandTarget.OnReplaceMappingsOpenLayout(null);

        /// <summary>
        /// Replace all mapping strings of instruments of all layouts of the current experiment with path strings of platform variables.
        /// </summary>
        public void ConvertMappingsExperimentLayouts() => commandTarget.OnReplaceMappingsExperiment(null);

        /// <summary>
        /// Replace all variable strings of instruments of the active layout with path strings of platform variables.
        /// </summary>
        public void ConvertVariablesActiveLayout() => commandTarget.OnReplaceVariablesActiveLayout(null);

        /// <summary>
        /// Replace all variable strings of instruments of all open layouts with path strings of platform variables.
        /// </summary>
        public void ConvertVariablesOpenLayouts() => commandTarget.OnReplaceVariablesOpenLayouts(null);

        /// <summary>
        /// Replace all variable strings of instruments of all layouts of the current experiment with path strings of platform variables.
        /// </summary>
        public void ConvertVariablesExperimentLayouts() => commandTarget.OnReplaceVariablesExperiment(null);

        /// <summary>
        /// Gets the layout management component.  
        /// </summary>
        /// <value>The layout management.</value>
        public object LayoutManagement => Configuration.Instance.GetAutomationObject(documentManager);

        /// <summary>
        /// Gets the id's of supported menu's.
        /// </summary>
        public int[] MenuResources
        {
            // Returns an empty array when menus are unsupported or SupportedMenus is null.
            // Otherwise it returns a copy in enumeration order, e.g. supported ids {a, b} give [a,
            // b].
            get
            {
                var menuIds = new List<int>();
                if (Configuration.Instance.MenuSupported)
                {
                    var supportedMenus = Configuration.Instance.SupportedMenus;
                    if (supportedMenus is not null)
                    {
                        foreach (var item in supportedMenus)
                        {
                            menuIds.Add(item);
                        }
                    }
                }
                return menuIds.ToArray();
            }
        }

        /// <summary>
        /// Gets the identifier name to be used as id and for platform information.
        /// </summary>
        public string Name => XDeskLayouterHelpers.ComponentName;

        /// <summary>
        /// Gets the project manager automation object
        /// </summary>
        public object ProjectManager
        {
            // Looks up the service on first use and caches it. If the ServiceProvider or the
            // service is missing, it returns null and tries again on the next call. After Dispose
            // it always returns null, because Dispose clears the field and the lookup is skipped.
            get
            {
                if (!disposed)
                {
                    if (projectManager is null && torneTec.Visualization.ServiceProvider.Instance is not null)
                    {
                        projectManager = torneTec.Visualization.ServiceProvider.Instance.GetService<IDSProjectManager>();
                    }
                }
                return projectManager;
            }
        }

        #endregion Implementation of the IXDeskLayouter Interface

        #region Implementation of the IFrameComponent Interface

        /// <summary>
        /// Disconnects from XDeskFrame after automation operations.
        /// </summary>
        public void Disconnect()
        {
            // Removes the same notifier that SetSite registered and disposes the shared frame
            // access. Unlike ComponentSite_Disconnect, it leaves the event subscriptions in place.
            torneTec.Visualization.ServiceProvider.Instance.RemoveService<IConnectionModificationNotifier>();

            // The same flag that gated the registration in SetSite gates this removal.
            if (Configuration.Instance.InstrumentNavigatorSupported)
            {
                torneTec.Visualization.ServiceProvider.Instance.RemoveService<ISearchCriteriaManager>();
            }
            XDeskFrameAccess.Instance.Dispose();
        }

        /// <summary>
        /// Releases all managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called repeatedly; the flag is set first, so only the first call does
            // the work.
            if (!disposed)
            {
                disposed = true;

                projectManager = null;
                // Configuration.Instance is read here before Configuration.Destroy runs below;
                // reversing these steps would query a destroyed configuration.
                if (Configuration.Instance.UndoManagerSupported)
                {
                    UndoStackManager.Instance.Dispose();
                }
                MessageHandlerAccess.Instance.Dispose();

                Configuration.Destroy();
                LayoutGenerationTest.Destroy();
            }
        }

        /// <summary>
        /// Does nothing when nobody subscribed to InstrumentCreatedFromBusTree.
        /// </summary>
        void ILayoutGenerationDragDrop.FireInstrumentCreatedFromBusTree(
          object instrument
          , LayoutGenerationDragDropInfo layoutGenerationDragDropInfo) =>
          this.InstrumentCreatedFromBusTree?.Invoke(
            this
            , new InstrumentCreatedFromBusTreeEventArgs(instrument, layoutGenerationDragDropInfo));

        /// <summary>
        /// Returns null when the configured default mode is not a ModeBase.
        /// </summary>
        System.Windows.Forms.ContextMenuStrip ILayoutGenerationDragDrop.GetDropListForLayoutGeneration(
            IEnumerable<LayoutGenerationDragDropInfo> items
            , object instrument) => 
          (Configuration.Instance.DefaultUIPMode as ModeBase)?.GetDropListForLayoutGeneration(items, instrument);

        /// <summary>
        /// Returns the same singleton that SetSite registers as ILayoutGenerationTestApi.
        /// </summary>
        public ILayoutGenerationTestApi TestApi => torneTec.Visualization.Layouter.Test.LayoutGenerationTest.Instance;

        /// <summary>
        /// Prevents calling predefined COM methods, e.g., ICustomQueryInterface causes the IMarshal interface to be queried.
        /// </summary>
        public CustomQueryInterfaceResult GetInterface(ref Guid iid, out nint ppv)
        {
            // NotHandled is the default result, so the runtime's standard interface lookup
            // proceeds for any IID that none of the branches below claims.
            var result = CustomQueryInterfaceResult.NotHandled;
            ppv = IntPtr.Zero;

            // Returning Failed makes the query for IMarshal report E_NOINTERFACE to the caller
            // instead of falling back to the runtime's default marshaler.
            if (iid == IidIMarshal)
            {
                result = CustomQueryInterfaceResult.Failed;
            }
            else if (iid == typeof(IDSProjectExperimentSupport).GUID)
            {
                // The two experiment interfaces are served by the LayouterExperimentAccess
                // singleton rather than by this object. GetComInterfaceForObject hands back a
                // pointer with an added reference, which the caller owns.
                ppv = Marshal.GetComInterfaceForObject(LayouterExperimentAccess.Instance, typeof(IDSProjectExperimentSupport));
                result = CustomQueryInterfaceResult.Handled;
            }
            else if (iid == typeof(IDSProjectExperimentServices).GUID)
            {
                ppv = Marshal.GetComInterfaceForObject(LayouterExperimentAccess.Instance, typeof(IDSProjectExperimentServices));
                result = CustomQueryInterfaceResult.Handled;
            }
            else
            {
                // Any other IID is only answered when a configuration exists and enables
                // automation and an implementation exists for that IID; otherwise the result stays
                // NotHandled.
                if (Configuration.Instance is not null && Configuration.Instance.AutomationSupported)
                {
                    var automationObject = Configuration.Instance.GetAutomationInterfaceImpl(iid, this);
                    if (automationObject is not null)
                    {
                        // Copied into a local because a ref parameter cannot be captured by the
                        // lambda on the next line.
                        var requested = iid;
                        // First throws InvalidOperationException if the returned object implements
                        // no interface whose GUID equals the requested one.
                        ppv = Marshal.GetComInterfaceForObject(automationObject, automationObject.GetType().GetInterfaces().First(t => t.GUID == requested));
                        result = CustomQueryInterfaceResult.Handled;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the site <see cref="torneTec.Common.FrameComponent.IFrameComponentSite"/> interface framework provides to <see cref="XDeskLayouter"/>.
        /// </summary>
        /// <param name="site">The site object provided by framework. It is an implementation of the
        /// <see cref="torneTec.Common.FrameComponent.IFrameComponentSite"/> interface.</param>
        public void SetSite(torneTec.Common.FrameComponent.IFrameComponentSite site)
        {
            // Each handler subscribed here is unsubscribed in ComponentSite_Disconnect, which also
            // resets ComponentSite.
            ComponentSite = site;

            ComponentSite.CreateUserInterface += CreateUserInterface;
            ComponentSite.ConnectToOtherComponents += ConnectToOtherComponents;
            ComponentSite.Disconnect += ComponentSite_Disconnect;
            ComponentSite.RemoveComponentConnections += RemoveComponentConnections;
            ComponentSite.RemoveUserInterface += RemoveUserInterface;
            ComponentSite.StartupCompleted += StartupCompleted;
            ComponentSite.Application.ClosingMultipleDocuments += Application_ClosingMultipleDocuments;
            ComponentSite.Application.ClosedMultipleDocuments += Application_ClosedMultipleDocuments;

            // Frame access is initialized with the site before the services are registered. It is
            // disposed again by Disconnect and by ComponentSite_Disconnect.
            XDeskFrameAccess.Instance.Initialize(site);

            torneTec.Visualization.ServiceProvider
              .Instance.AddService<torneTec.Common.VariableAccessLib.IVaVariableAccessManager>(
                VariableAccessManager.Instance.AccessManagerInterface);

            // Both Disconnect and ComponentSite_Disconnect remove this registration.
            torneTec.Visualization.ServiceProvider.Instance.AddService<IConnectionModificationNotifier>(new ConnectionModificationNotifier());

            // The search criteria manager is registered only when the instrument navigator is
            // enabled; both removal paths check the same flag.
            if (Configuration.Instance.InstrumentNavigatorSupported)
            {
                var searchCriteriaManager = new SearchCriteriaManager();
                torneTec.Visualization.ServiceProvider.Instance.AddService<ISearchCriteriaManager>(searchCriteriaManager);
            }

            var dropDataExtractorCollection = new DropDataExtractorCollection();
            torneTec.Visualization.ServiceProvider.Instance.AddService<IDropDataExtractorCollection>(dropDataExtractorCollection);

            torneTec.Visualization.ServiceProvider.Instance.AddService<
              torneTec.Test.ControlDesk.Instrumentation.ILayoutGenerationTestApi>(
              torneTec.Visualization.Layouter.Test.LayoutGenerationTest.Instance);

            // Registering this instance lets other code reach FireInstrumentCreatedFromBusTree and
            // GetDropListForLayoutGeneration through the service provider.
            torneTec.Visualization.ServiceProvider.Instance.AddService<ILayoutGenerationDragDrop>(this);
            torneTec.Visualization.ServiceProvider.Instance.AddService<IGlobalSearchAdapter>(GlobalSearchAdapter.Instance);
            torneTec.Visualization.ServiceProvider.Instance.AddService<IGlobalShortcuts>(GlobalShortcuts.Instance);
            torneTec.Visualization.ServiceProvider.Instance.AddService<IInstrumentNavigatorWindow>(InstrumentNavigatorAccess.Instance);
        }

        /// <summary>
        /// Ends the batch notifier started in ClosingMultipleDocuments and then clears the global
        /// closing flag. The null check tolerates a closed event without a preceding closing event.
        /// </summary>
        internal void Application_ClosedMultipleDocuments(object sender, EventArgs e)
        {
            // stop notification
            if (connectionModificationNotifyer is not null)
            {
                connectionModificationNotifyer.End();
                connectionModificationNotifyer = null;
            }
            XDeskLayouterHelpers.ClosingMultipleDocuments = false;
        }

        internal void Application_ClosingMultipleDocuments(object sender, EventArgs e)
        {
            // Raises the global flag before creating the notifier. The notifier then covers the
            // documents closed in the batch, and its change type is SignalConfiguration.
            XDeskLayouterHelpers.ClosingMultipleDocuments = true;
            connectionModificationNotifyer = new LayoutConnectionModificationNotifier(ConnectionModificationType.SignalConfiguration);
        }

        #endregion Implementation of the IFrameComponent Interface

        /// <summary>
        /// Uses reflection to find every public static const string of InstrumentCommands,
        /// including inherited ones because of FlattenHierarchy. IsLiteral with !IsInitOnly keeps
        /// const fields and excludes static readonly ones. Each value is treated as a command name,
        /// and the command gets the configured description.
        /// </summary>
        private void AddKbCommands()
        {
            foreach (var kbCommand in typeof(InstrumentCommands).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
              .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string)).Select(x => (string)x.GetRawConstantValue()))
            {
                ComponentSite.GetCommand(kbCommand).Description = Configuration.Instance.GetKbCommandDescriptionText(kbCommand);
            }
            // Undo and Redo are not InstrumentCommands constants, so their descriptions come from
            // the resources instead.
            ComponentSite.GetCommand("Visualization.UipBase.Undo").Description = Properties.Resources.KB_DESCRIPTIONTEXT_Undo;
            ComponentSite.GetCommand("Visualization.UipBase.Redo").Description = Properties.Resources.KB_DESCRIPTIONTEXT_Redo;
        }

        /// <summary>
        /// The null check makes a second call skip the unsubscription. It also removes this handler
        /// itself from the site's Disconnect event. The service removals and frame-access disposal
        /// below run on every call.
        /// </summary>
        private void ComponentSite_Disconnect(object sender, EventArgs e)
        {
            if (ComponentSite is not null)
            {
                ComponentSite.Application.ClosingMultipleDocuments -= Application_ClosingMultipleDocuments;
                ComponentSite.Application.ClosedMultipleDocuments -= Application_ClosedMultipleDocuments;

                ComponentSite.CreateUserInterface -= CreateUserInterface;
                ComponentSite.ConnectToOtherComponents -= ConnectToOtherComponents;
                ComponentSite.Disconnect -= ComponentSite_Disconnect;
                ComponentSite.RemoveComponentConnections -= RemoveComponentConnections;
                ComponentSite.RemoveUserInterface -= RemoveUserInterface;
                ComponentSite.StartupCompleted -= StartupCompleted;
                ComponentSite = null;
            }
            torneTec.Visualization.ServiceProvider.Instance.RemoveService<torneTec.Common.VariableAccessLib.IVaVariableAccessManager>();
            torneTec.Visualization.ServiceProvider.Instance.RemoveService<IConnectionModificationNotifier>();
            torneTec.Visualization.ServiceProvider.Instance.RemoveService<IDropDataExtractorCollection>();

            if (Configuration.Instance.InstrumentNavigatorSupported)
            {
                torneTec.Visualization.ServiceProvider.Instance.RemoveService<ISearchCriteriaManager>();
            }
            // Clears the global layout selection so that no selection outlives the site
            // connection.
            GlobalLayoutSelection.Instance.RemoveAll();
            XDeskFrameAccess.Instance.Dispose();
        }

        /// <summary>
        /// The order of additions is the order of Connect calls, and RemoveComponentConnections
        /// later disconnects in reverse. With every flag set, the list holds seven entries:
        /// project, experiment, events, platform mapping, layout navigator, variable access, global
        /// search. With none set, only the last two remain.
        /// </summary>
        private void ConnectToOtherComponents(object sender, EventArgs e)
        {
            if (Configuration.Instance.ProjectExperimentSupported)
            {
                componentList.Add(LayouterProjectAccess.Instance);
                componentList.Add(LayouterExperimentAccess.Instance);
                componentList.Add(new ProjectExperimentEvents());
            }

            if (Configuration.Instance.PlatformMappingSupported)
            {
                // PlatformMapping is initialized with the variable access manager and the platform
                // name provider before it is added and connected in the loop below.
                var platformNameProvider = torneTec.Visualization.ServiceProvider.Instance.GetService<torneTec.Common.PlatformServices.IPlatformNameProvider>();
                PlatformMapping.Instance.Initialize(VariableAccessManager.Instance.AccessManagerInterface, platformNameProvider);
                componentList.Add(PlatformMapping.Instance);
            }

            if (Configuration.Instance.LayoutNavigatorSupported)
            {
                componentList.Add(LayoutNavigatorAccess.Instance);
            }
            componentList.Add(VariableAccessManager.Instance);
            componentList.Add(GlobalSearchAdapter.Instance);

            foreach (var component in componentList)
            {
                // Owner is assigned before Connect, so each component can reach this layouter
                // while it connects.
                component.Owner = this;
                component.Connect();
            }
        }

        /// <summary>
        /// The document manager must exist before the save-all binding subscribes to it, and before
        /// InsertGuiElements passes it to the command target.
        /// </summary>
        private void CreateUserInterface(object sender, CreateUserInterfaceEventArgs e)
        {
            XDeskFrameAccess.Instance.AddMenuCommandItems(ComponentSite);
            var documentType = e.CreateDocumentType(TemplateId.ToString());
            documentManager = new LayoutDocumentManager(this, documentType);

            if (Configuration.Instance.DocumentAction.SaveDocument != ItemLocation.NotSupported)
            {
                // The save-all command is bound only when document saving is supported;
                // InitializeTemplateDocumentType applies the same check to CanBeSaved.
                var saveAllBinding = new FrameCommandBinding(ComponentSite.GetCommand(SaveAllCommandId.ToString()));
                saveAllBinding.Executed += documentManager.SaveAllDocumentsEvent;
                ComponentSite.Commands.Add(saveAllBinding);
            }
            torneTec.Visualization.ServiceProvider.Instance.AddService<ILayoutDocumentManager>(documentManager);

            AddKbCommands();
            InitializeTemplateDocumentType(documentType);
            InsertGuiElements(e);
        }

        /// <summary>
        /// Disposes the command target before the document manager is removed. RemoveUserInterface
        /// calls RemoveDocumentManager again afterwards, and that second call finds a null field
        /// and does nothing.
        /// </summary>
        private void FinalizeFiles()
        {
            if (commandTarget is not null)
            {
                commandTarget.Dispose();
                commandTarget = null;
            }
            RemoveDocumentManager();
        }

        private void InitializeTemplateDocumentType(IDocumentType documentType)
        {
            // Opening is always disabled and closing always enabled. Creation is enabled only for
            // AppModeAndToolBar, and saving is enabled only when it is supported; otherwise
            // CanBeSaved keeps its prior value.
            documentType.UnsavedDocumentTitle = Configuration.Instance.DocumentDefaultName;
            documentType.FileFilter = "Layout Files (*.lay)";
            documentType.FileExtensions = new[]
          {
        Configuration.Instance.DocumentExtension
      };
            documentType.DocumentWindowType = typeof(LayoutDocument);
            documentType.AddIcon(Properties.Resources.LayoutImage);
            documentType.CanBeCreated = false;
            documentType.CanBeOpened = false;
            documentType.CanBeClosed = true;
            if (Configuration.Instance.DocumentAction.CreateDocument == ItemLocation.AppModeAndToolBar)
            {
                documentType.CanBeCreated = true;
            }
            if (Configuration.Instance.DocumentAction.SaveDocument != ItemLocation.NotSupported)
            {
                documentType.CanBeSaved = true;
            }
        }

        private void InsertGuiElements(CreateUserInterfaceEventArgs e)
        {
            // Order matters here: the library manager is registered before it is initialized and
            // is then passed to the instrument selector's control bar. The command target needs
            // the document manager from CreateUserInterface. Tool windows are handed to the frame
            // only after every enabled AddControlBar call has added its entries.
            torneTec.Visualization.ServiceProvider.Instance.AddService<ILayoutManagementServices>(new LayoutManagementServices());

            var libraryManager = new LibraryManager();
            torneTec.Visualization.ServiceProvider.Instance.AddService<ILibraryManager>(libraryManager);
            libraryManager.Initialize(XDeskFrameAccess.Instance.ApplicationPath, torneTec.Visualization.ServiceProvider.Instance.ServiceInterface);

            if (Configuration.Instance.InstrumentSelectorSupported)
            {
                InstrumentSelectorAccess.Instance.AddControlBar(ref toolWindowList, libraryManager);
            }

            commandTarget = new XDeskLayouterCommandTarget(documentManager, ComponentSite);

            if (Configuration.Instance.LayoutNavigatorSupported)
            {
                LayoutNavigatorAccess.Instance.AddControlBar(ref toolWindowList);
            }

            if (Configuration.Instance.InstrumentNavigatorSupported)
            {
                InstrumentNavigatorAccess.Instance.AddControlBar(ref toolWindowList);
            }
            Configuration.Instance.InitializeGlobal(torneTec.Visualization.ServiceProvider.Instance.ServiceInterface);

            foreach (var toolWindow in toolWindowList)
            {
                // The tool window's ToString() value becomes its identifier in the frame.
                var toolWindowId = toolWindow.ToString();
                e.AddToolWindow(toolWindowId, toolWindow);
            }

            //PythonExecutionEditor
            var pythonExecutionEditor = new torneTec.Common.Automation.Editor.VisualizationPythonExecutionEditor();
            torneTec.Visualization.ServiceProvider.Instance.AddService<torneTec.Common.PythonInterpreter.IPythonExecutionEditor>(pythonExecutionEditor);

            InstrumentRelatedFileManager.AddShortcutOverlayIcon();
        }

        private void RemoveComponentConnections(object sender, EventArgs e)
        {
            // Runs from the last entry to the first, so components are disconnected in reverse
            // order of connection. Owner is cleared only after Disconnect returns. Clearing the
            // list lets a later ConnectToOtherComponents rebuild it from scratch.
            for (int i = componentList.Count - 1; i >= 0; i--)
            {
                componentList[i].Disconnect();
                componentList[i].Owner = null;
            }
            componentList.Clear();
        }

        private void RemoveDocumentManager()
        {
            // Removes the service entry before disposing the manager and then nulls the field, so
            // a repeated call does nothing.
            if (documentManager is not null)
            {
                torneTec.Visualization.ServiceProvider.Instance.RemoveService<ILayoutDocumentManager>();
                documentManager.Dispose();
                documentManager = null;
            }
        }

        private void RemoveGuiElements()
        {
            // Uninitializes the global configuration, removes the library and management services,
            // and disposes the selector and navigators. It then runs FinalizeFiles and releases
            // the tool window list.
            Configuration.Instance.UninitializeGlobal(torneTec.Visualization.ServiceProvider.Instance.ServiceInterface);

            torneTec.Visualization.ServiceProvider.Instance.RemoveService<ILibraryManager>();
            torneTec.Visualization.ServiceProvider.Instance.RemoveService<ILayoutManagementServices>();

            if (Configuration.Instance.InstrumentSelectorSupported)
            {
                // The selector is hidden before its access object is disposed, and both steps are
                // skipped if no selector was created.
                if (InstrumentSelectorAccess.Instance.InstrumentSelector is not null)
                {
                    ((IInstrumentSelector)InstrumentSelectorAccess.Instance.InstrumentSelector).Hide();
                    InstrumentSelectorAccess.Instance.Dispose();
                }
            }

            // Both navigator blocks are gated by NavigatorSupported, not by the separate flags
            // that gated their creation in InsertGuiElements.
            if (Configuration.Instance.NavigatorSupported)
            {
                if (LayoutNavigatorAccess.Instance is not null)
                {
                    LayoutNavigatorAccess.Instance.Dispose();
                }
            }

            if (Configuration.Instance.NavigatorSupported)
            {
                if (InstrumentNavigatorAccess.Instance is not null)
                {
                    InstrumentNavigatorAccess.Instance.Dispose();
                }
            }
            FinalizeFiles();

            toolWindowList.Clear();
            toolWindowList = null;
            InstrumentRelatedFileManager.DestroyShortcutOverlayIcon();
        }

        /// <summary>
        /// Tears down the GUI first; the following RemoveDocumentManager call finds the manager
        /// already removed by FinalizeFiles.
        /// </summary>
        private void RemoveUserInterface(object sender, EventArgs e)
        {
            RemoveGuiElements();
            RemoveDocumentManager();
        }

        /// <summary>
        /// Reports the component start with the display name "Visualization" through the shared
        /// message handler.
        /// </summary>
        private void StartupCompleted(object sender, EventArgs e) => MessageHandlerAccess.Instance.SubmitMessage(new InfoWildcardStarted(DisplayName));
    }
}
