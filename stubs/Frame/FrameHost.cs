// Stand-in for the XDesk frame program: loads the Layouter component as the frame does (services, site, start-up
// events, project with one experiment) and hosts it in the main window; routes commands and shuts down in the
// frame's order. Its public members are the API that tests and the command line use.
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Automation.Events;
using torneTec.Common.Configuration;
using torneTec.Common.FrameComponent;
using torneTec.Common.Help;
using torneTec.Common.MessageHandler;
using torneTec.Common.PlatformServices;
using torneTec.Common.PythonInterpreter;
using torneTec.Common.Types.Utilities;
using torneTec.Common.UndoService;
using torneTec.Common.VariableAccessLib;
using torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization;
using torneTec.Visualization.Layouter;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// The frame: main window, services, the loaded component and the project.
    /// </summary>
    public sealed class FrameHost
    {
        /// <summary>The experiment created in a new project folder.</summary>
        public const string DefaultExperimentName = "Experiment1";

        /// <summary>The demo platforms: the device name, then the paths of its variables.</summary>
        private static readonly string[][] DemoVariables =
        {
            new[] { "Platform1", "Model Root/Signals/Speed", "Model Root/Signals/Torque", "Model Root/Parameters/Gain" },
            new[] { "Platform2", "Model Root/Signals/Temperature", "Model Root/Signals/Pressure" },
        };

        private readonly List<DocumentWindowSite> documents = new List<DocumentWindowSite>();
        private readonly List<ToolWindowSite> toolWindows = new List<ToolWindowSite>();
        private readonly List<DocumentType> documentTypes = new List<DocumentType>();

        /// <summary>Initializes a new frame; <see cref="Start"/> loads the component and opens the project.</summary>
        public FrameHost()
        {
            CommandTable = new FrameCommandTable();
            Log = new MessageLog();
            HelpDesk = new FrameHelpDesk(Log);
            Application = new FrameApplication();
            ProjectManager = new DSProjectManager();
            SearchIndex = new SearchIndexDispatcher();
            Settings = new FrameSettings();
            PlatformNames = new FramePlatformNames();
        }

        /// <summary>The main window.</summary>
        public MainWindow MainWindow { get; private set; }

        /// <summary>The message handler and its log.</summary>
        public MessageLog Log { get; }

        /// <summary>The frame's commands.</summary>
        public FrameCommandTable CommandTable { get; }

        /// <summary>The frame application object.</summary>
        public FrameApplication Application { get; }

        /// <summary>The help service.</summary>
        public FrameHelpDesk HelpDesk { get; }

        /// <summary>The project manager.</summary>
        public DSProjectManager ProjectManager { get; }

        /// <summary>The global search index (application command dispatcher).</summary>
        public SearchIndexDispatcher SearchIndex { get; }

        /// <summary>The frame's settings.</summary>
        public FrameSettings Settings { get; }

        /// <summary>The platform names of the experiment.</summary>
        public FramePlatformNames PlatformNames { get; }

        /// <summary>The variable access manager (handed out by the component's configuration), or null before start.</summary>
        public VaVariableAccessManager VariableAccess => ServiceProvider.Instance.GetService<IVaVariableAccessManager>() as VaVariableAccessManager;

        /// <summary>The loaded component.</summary>
        public IFrameComponent Component { get; private set; }

        /// <summary>The component's site.</summary>
        public ComponentSite Site { get; private set; }

        /// <summary>The component's project and experiment support, got through ICustomQueryInterface; null if it failed.</summary>
        public IDSProjectExperimentSupport ExperimentSupport { get; private set; }

        /// <summary>The open document windows.</summary>
        public IReadOnlyList<DocumentWindowSite> Documents => documents;

        /// <summary>The tool windows.</summary>
        public IReadOnlyList<ToolWindowSite> ToolWindows => toolWindows;

        /// <summary>The document types the component created.</summary>
        public IReadOnlyList<DocumentType> DocumentTypes => documentTypes;

        /// <summary>The number of errors (exceptions) during start-up, commands and shutdown.</summary>
        public int ErrorCount { get; private set; }

        /// <summary>Whether <see cref="Shutdown"/> ran.</summary>
        public bool IsShutDown { get; private set; }

        /// <summary>
        /// Shows the main window, registers the services, loads the component, raises its start-up events and opens the
        /// project in <paramref name="projectFolder"/> (created when new) with its experiment.
        /// </summary>
        public void Start(string projectFolder)
        {
            projectFolder = Path.GetFullPath(projectFolder);
            MainWindow = new MainWindow(this);
            Log.LineWritten += MainWindow.AddLogLine;
            MainWindow.Show();
            Log.Write(Severity.Info, "XDesk frame stand-in, project folder " + projectFolder, 0);

            Step("register services", RegisterServices);
            Step("create component", () =>
            {
                Component = (IFrameComponent)Activator.CreateInstance(typeof(XDeskLayouter));
                Site = new ComponentSite(CommandTable, Application);
                Component.SetSite(Site);
            });
            if (Component == null)
            {
                return;
            }

            Step("CreateUserInterface", () => Site.OnCreateUserInterface(new CreateUserInterfaceEventArgs(CreateDocumentType, AddToolWindow)));
            Step("ConnectToOtherComponents", Site.OnConnectToOtherComponents);
            Step("project/experiment support", () => ExperimentSupport = QueryExperimentSupport(Component));
            Log.Write(ExperimentSupport == null ? Severity.Warning : Severity.Info, "Project/experiment support of " + XDeskLayouterComponentName + (ExperimentSupport == null ? " not available." : " connected."), 0);
            ProjectManager.RegisterComponent(XDeskLayouterComponentName, XDeskLayouterRootFolder, ExperimentSupport);
            Step("StartupCompleted", Site.OnStartupCompleted);
            Step("demo variables", AddDemoVariables);
            Step("open project", () =>
            {
                ProjectManager.OpenProject(projectFolder, FindExperiment(projectFolder));
                Log.Write(Severity.Info, "Project " + ProjectManager.ActiveProject.Name + " with experiment " + ProjectManager.ActiveExperiment.Name + " opened.", 0);
            });
            MainWindow.UpdateTitle();
            MainWindow.RefreshMenus();
            MainWindow.RefreshProjectTree();
        }

        /// <summary>
        /// Executes a command: without parameters as the frame does (the binding of the active document, else of the
        /// component, else of a tool window, else the document's command handler); with parameters through the
        /// component's command target, which passes them on. Returns false when nobody handles the command.
        /// </summary>
        public bool ExecuteCommand(string id, params object[] parameters)
        {
            bool result = false;
            Step("command " + id, () =>
            {
                if (parameters != null && parameters.Length > 0)
                {
                    ICommand command = (Component as IXDeskLayouter)?.CommandTarget?.GetCommand(id);
                    if (command != null)
                    {
                        command.CommandParams.AddRange(parameters);
                        try
                        {
                            result = command.Execute(false);
                        }
                        finally
                        {
                            command.CommandParams.Clear();
                        }
                    }

                    return;
                }

                FrameCommandBinding binding = FindBinding(id);
                if (binding != null)
                {
                    result = binding.Execute();
                }
                else if (ActiveDocument?.HandleCommand != null)
                {
                    result = ActiveDocument.HandleCommand(id);
                }
            });
            MainWindow?.RefreshMenus();
            MainWindow?.RefreshProjectTree();
            return result;
        }

        /// <summary>
        /// The frame's keyboard scheme: the command bound to a key in a keyboard context (the contexts the layouts hand
        /// out: "Visualization.UipBase" for the layout, "Visualization.Instrument" for selected instruments).
        /// </summary>
        public Dictionary<(string Context, Keys Key), string> KeyBindings { get; } = CreateKeyBindings();

        /// <summary>
        /// Handles a key as the frame does: asks the active document for its keyboard context and executes the command
        /// bound to the key in that context or, if none, in its parent contexts. Returns false when no command is bound.
        /// </summary>
        public bool HandleKey(Keys key)
        {
            for (KeyboardContext context = ActiveDocument?.Document.KeyboardContext as KeyboardContext; context != null; context = context.Parent)
            {
                if (KeyBindings.TryGetValue((context.Name, key), out string id))
                {
                    Log.Write(Severity.Info, "Key " + key + " in " + context + ": " + id, 0);
                    return ExecuteCommand(id);
                }
            }

            return false;
        }

        /// <summary>Asks for the state of a command (enabled, checked); disabled when nobody handles it.</summary>
        public UpdateCommandStateEventArgs QueryCommandState(string id)
        {
            UpdateCommandStateEventArgs state = null;
            try
            {
                FrameCommandBinding binding = FindBinding(id);
                if (binding != null)
                {
                    state = binding.QueryState();
                }
                else if (ActiveDocument?.UpdateCommandState != null)
                {
                    state = new UpdateCommandStateEventArgs(id);
                    if (!ActiveDocument.UpdateCommandState(state))
                    {
                        state.IsEnabled = ActiveDocument.HandleCommand != null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(Severity.Error, "State of " + id + ": " + ex.GetType().Name + ": " + ex.Message, 0);
            }

            return state ?? new UpdateCommandStateEventArgs(id);
        }

        /// <summary>Gets the active document window, or null.</summary>
        public DocumentWindowSite ActiveDocument
        {
            get
            {
                Form active = MainWindow?.ActiveMdiChild;
                return documents.FirstOrDefault(d => d.Form == active) ?? (documents.Count == 1 ? documents[0] : null);
            }
        }

        /// <summary>
        /// Closes all document windows through their documents, between the application's multiple-documents events.
        /// </summary>
        public void CloseAllDocuments()
        {
            Application.OnClosingMultipleDocuments();
            foreach (DocumentWindowSite site in documents.ToList())
            {
                Step("close " + site.Caption, () =>
                {
                    FrameCommandBinding binding = site.Document.Commands?.TryGetBinding(FrameCommandTable.DocumentCloseId);
                    if (binding == null || !binding.Execute())
                    {
                        site.DestroyByFrame();
                    }
                });
            }

            Application.OnClosedMultipleDocuments();
        }

        /// <summary>Saves the project: the experiment's save events, the components' information, the files.</summary>
        public void SaveProject()
        {
            Step("save project", ProjectManager.SaveProject);
        }

        /// <summary>
        /// Shuts the frame down: saves and closes the project, raises the component's shutdown events, disconnects and
        /// disposes it, and closes the main window.
        /// </summary>
        public void Shutdown()
        {
            if (IsShutDown)
            {
                return;
            }

            IsShutDown = true;
            Step("save project", ProjectManager.SaveProject);
            Step("close project", ProjectManager.CloseProject);
            if (Site != null)
            {
                Step("RemoveComponentConnections", Site.OnRemoveComponentConnections);
                Step("RemoveUserInterface", Site.OnRemoveUserInterface);
                Step("Disconnect", Site.OnDisconnect);
            }

            if (Component != null)
            {
                Step("IFrameComponent.Disconnect", Component.Disconnect);
                Step("Dispose", () => (Component as IDisposable)?.Dispose());
            }

            foreach (DocumentWindowSite site in documents.ToList())
            {
                Step("destroy " + site.Caption, site.DestroyByFrame);
            }

            ProjectManager.UnregisterComponents();
            Log.Write(Severity.Info, "Shutdown finished" + (ErrorCount > 0 ? " with " + ErrorCount + " error(s)." : "."), 0);
            if (MainWindow != null && !MainWindow.IsDisposed)
            {
                MainWindow.Close();
            }
        }

        /// <summary>Runs an action on the main window's thread after the current message.</summary>
        public void BeginInvokeOnMainWindow(Action action)
        {
            MainWindow.BeginInvoke(action);
        }

        internal const string XDeskLayouterComponentName = "Layouter";

        internal const string XDeskLayouterRootFolder = "Layouts";

        internal void OnDocumentOpened(DocumentWindowSite site)
        {
            documents.Add(site);
        }

        internal void OnDocumentClosed(DocumentWindowSite site)
        {
            documents.Remove(site);
            MainWindow?.RefreshMenus();
        }

        /// <summary>Reports an error (an exception) to the log.</summary>
        internal void ReportError(string what, Exception ex)
        {
            ErrorCount++;
            Console.Error.WriteLine(what + " failed: " + ex);
            Exception inner = ex is System.Reflection.TargetInvocationException { InnerException: not null } ? ex.InnerException : ex;
            Log.Write(Severity.Error, what + " failed: " + inner.GetType().Name + ": " + inner.Message, 0);
        }

        private static Dictionary<(string, Keys), string> CreateKeyBindings()
        {
            Dictionary<(string, Keys), string> bindings = new Dictionary<(string, Keys), string>();
            foreach (string context in new[] { "Visualization.UipBase", "Visualization.Instrument" })
            {
                bindings[(context, Keys.Control | Keys.X)] = "Visualization.UipBase.EditCut";
                bindings[(context, Keys.Control | Keys.C)] = "Visualization.UipBase.EditCopy";
                bindings[(context, Keys.Control | Keys.V)] = "Visualization.UipBase.EditPaste";
                bindings[(context, Keys.Delete)] = "Visualization.UipBase.InstrumentDelete";
                bindings[(context, Keys.Control | Keys.A)] = "Visualization.UipBase.SelectAllInstruments";
                bindings[(context, Keys.Control | Keys.Z)] = "Visualization.UipBase.Undo";
                bindings[(context, Keys.Control | Keys.Y)] = "Visualization.UipBase.Redo";
            }

            return bindings;
        }

        private static string FindExperiment(string projectFolder)
        {
            if (Directory.Exists(projectFolder))
            {
                string existing = Directory.GetDirectories(projectFolder)
                    .Where(d => File.Exists(Path.Combine(d, "Experiment.xml")))
                    .Select(Path.GetFileName)
                    .OrderBy(n => n, StringComparer.Ordinal)
                    .FirstOrDefault();
                if (existing != null)
                {
                    return existing;
                }
            }

            return DefaultExperimentName;
        }

        /// <summary>Gets the component's IDSProjectExperimentSupport as the frame does: through ICustomQueryInterface.</summary>
        private static IDSProjectExperimentSupport QueryExperimentSupport(IFrameComponent component)
        {
            if (component is not ICustomQueryInterface query)
            {
                return component as IDSProjectExperimentSupport;
            }

            Guid iid = typeof(IDSProjectExperimentSupport).GUID;
            if (query.GetInterface(ref iid, out IntPtr pointer) != CustomQueryInterfaceResult.Handled || pointer == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                return Marshal.GetObjectForIUnknown(pointer) as IDSProjectExperimentSupport;
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }

        private void Step(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ReportError(what, ex);
            }
        }

        private void RegisterServices()
        {
            WindowMessages.Register();
            FrameInstrumentationProperties instrumentationProperties = new FrameInstrumentationProperties();
            ServiceAccess.AddService<IInstrumentationProperties>(instrumentationProperties);
            ServiceAccess.AddService<IReadSettings>(Settings);
            ServiceAccess.AddService<IHelpDesk>(HelpDesk);
            ServiceAccess.AddService<IApplicationCommandDispatcher>(SearchIndex);
            ServiceAccess.AddService<IMessageHandler>(Log);

            ServiceProvider services = ServiceProvider.Instance;
            services.AddService<IApplication>(Application);
            services.AddService<IEnvironmentAccessor>(new FrameEnvironment());
            services.AddService<IReadSettings>(Settings);
            services.AddService<IInstrumentationProperties>(instrumentationProperties);
            services.AddService<IUndoManager>(new UndoManager());
            services.AddService<IPlatformNameProvider>(PlatformNames);
            services.AddService<IMessageHandler>(Log);
            services.AddService<PropertyGrid>(MainWindow.PropertyGrid);
            services.AddService<IVariableBrowser>(MainWindow.VariableBrowser);
            services.AddService<IPythonExecutionContextFactory>(new PythonExecutionContextFactory());
            services.AddService<IEventHandlerSerializationHelper>(new EventHandlerSerializationHelper());
            services.AddService<IDSProjectManager>(ProjectManager);
            services.AddService<IDSLocalExperimentSettings>(ProjectManager.LocalSettings);
            services.AddService<IApplyPropertiesProvider>(new FrameApplyPropertiesProvider());
            services.AddService<RedBorderInfo>(new RedBorderInfo());
            services.AddService<torneTec.ControlDesk.VariablesManagementInterfaces.IVariablesManagement>(new FrameVariablesManagement());
            ProjectManager.ViewsRefreshRequested += (sender, e) => MainWindow.RefreshProjectTree();
        }

        /// <summary>
        /// Fills the variable access manager with the demo platforms (the display name is the device name, as the
        /// platform names list shows it), their variables and two recorded data items, and shows them in the variable
        /// browser.
        /// </summary>
        private void AddDemoVariables()
        {
            VaVariableAccessManager manager = VariableAccess;
            if (manager == null)
            {
                Log.Write(Severity.Warning, "No variable access manager: no demo variables.", 0);
                return;
            }

            foreach (string[] platform in DemoVariables)
            {
                manager.AddPlatform(platform[0], platform[0]);
                PlatformNames.PlatformDisplayNames.Add(platform[0]);
                foreach (string path in platform.Skip(1))
                {
                    manager.AddVariable(platform[0], path);
                }
            }

            manager.AddRecordedDataItem("Measurement1");
            manager.AddRecordedDataItem("Measurement2");
            MainWindow.VariableBrowser.ShowVariables(manager);
        }

        private IDocumentType CreateDocumentType(string templateId)
        {
            DocumentType type = new DocumentType(this, templateId);
            documentTypes.Add(type);
            return type;
        }

        private void AddToolWindow(string id, IToolWindow toolWindow)
        {
            Control panel = MainWindow.AddToolWindowPanel(toolWindow.Caption ?? id);
            ToolWindowSite site = new ToolWindowSite(CommandTable, toolWindow, panel, id);
            toolWindows.Add(site);
            toolWindow.SetSite(site);
            if (toolWindow.WindowContent is Control content)
            {
                content.Dock = DockStyle.Fill;
                panel.Controls.Add(content);
            }
        }

        private FrameCommandBinding FindBinding(string id)
        {
            return ActiveDocument?.Document.Commands?.TryGetBinding(id)
                ?? Site?.Commands.TryGetBinding(id)
                ?? toolWindows.OrderByDescending(t => t.IsActive).Select(t => t.ToolWindow.Commands?.TryGetBinding(id)).FirstOrDefault(b => b != null);
        }
    }
}
