using System.Drawing;
using System.Runtime.CompilerServices;
using torneTec.Common.FrameComponent;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Layouter.ProductConfiguration;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The product configuration of the Layouter: every feature is switched on, layouts are <c>.lay</c> files in the
    /// experiment's storage, the connections of an experiment live in one connection file beside them.
    /// Created by the plug-in through reflection (Activator.CreateInstance) from XDeskLayouterConfiguration.dll.
    /// </summary>
    /// <remarks>
    /// Internal so that it does not clash with the plug-in's internal static <c>Configuration</c> in assemblies that
    /// see both (the tests).
    /// </remarks>
    internal sealed class Configuration : IXDeskLayouterConfiguration
    {
        /// <summary>Id of the Layout menu the component supplies.</summary>
        private const int LayoutMenuId = 38101;

        /// <summary>Id of the Format menu (instrument arrangement) the component supplies.</summary>
        private const int FormatMenuId = 38102;

        /// <summary>The oldest layout, layout content and instrument list version that is read.</summary>
        private const int MinimumVersion = 0;

        private readonly ConditionalWeakTable<object, LayoutAutomation> layoutAutomations = new ConditionalWeakTable<object, LayoutAutomation>();

        private readonly PropertySwitch propertySwitch = new PropertySwitch();

        private IVaVariableAccessManager variableAccessManager;

        /// <summary>
        /// Creates the configuration.
        /// </summary>
        private Configuration()
        {
        }

        #region Feature switches

        /// <inheritdoc />
        public bool AutomationSupported => true;

        /// <inheritdoc />
        public bool GridSupported => true;

        /// <inheritdoc />
        public bool InstrumentNavigatorSupported => true;

        /// <inheritdoc />
        public bool InstrumentSelectorSupported => true;

        /// <inheritdoc />
        public bool LayoutNavigatorSupported => true;

        /// <inheritdoc />
        public bool LockedModeSupported => true;

        /// <inheritdoc />
        public bool MenuSupported => true;

        /// <inheritdoc />
        public bool NavigatorSupported => true;

        /// <inheritdoc />
        public bool PlatformMappingSupported => true;

        /// <inheritdoc />
        public bool ProjectExperimentSupported => true;

        /// <inheritdoc />
        public bool PropertyGridSupported => true;

        /// <inheritdoc />
        public PropertySwitch PropertySwitch => propertySwitch;

        /// <inheritdoc />
        public bool RestoreDocumentPositions => true;

        /// <inheritdoc />
        public bool UndoManagerSupported => true;

        /// <inheritdoc />
        public IEnumerable<int> SupportedMenus => new[] { LayoutMenuId, FormatMenuId };

        #endregion

        #region Documents and connections

        /// <inheritdoc />
        public string ConnectionFileExtension => ".conx";

        /// <summary>
        /// Gets where connections are kept: one connection file per experiment in the experiment's storage folder.
        /// </summary>
        public ItemLocation ConnectionFileLocation => ItemLocation.Experiment;

        /// <inheritdoc />
        public IDocumentAction DocumentAction { get; } = new DocumentAction();

        /// <inheritdoc />
        public string DocumentDefaultName => "Layout";

        /// <inheritdoc />
        public string DocumentExtension => ".lay";

        /// <inheritdoc />
        public bool GridEnabled => false;

        /// <inheritdoc />
        public Size GridSize => new Size(10, 10);

        /// <summary>
        /// Returns an empty string: layouts are stored in the experiment's storage folder.
        /// </summary>
        public string GetDocumentFolder(object application)
        {
            return string.Empty;
        }

        /// <summary>
        /// Keeps the stored window settings of a layout (the product does not override placement or state);
        /// supplies empty settings where none are stored.
        /// </summary>
        public void GetDocumentWindowSettings(ref DocumentWindowSettings settings, bool newOrLoading = false)
        {
            if (settings == null)
            {
                settings = new DocumentWindowSettings();
            }
        }

        /// <inheritdoc />
        public bool LayoutContentVersionSupported(int version, ref string versionString)
        {
            return IsVersionSupported(version, out versionString);
        }

        /// <inheritdoc />
        public bool LayoutVersionSupported(int version, ref string versionString)
        {
            return IsVersionSupported(version, out versionString);
        }

        /// <inheritdoc />
        public bool InstrumentListVersionSupported(int version, out string toolVersion)
        {
            return IsVersionSupported(version, out toolVersion);
        }

        #endregion

        #region Commands

        /// <inheritdoc />
        public string GetCommandDisplayName(string commandId)
        {
            return CommandTexts.DisplayName(commandId);
        }

        /// <inheritdoc />
        public string GetCommandDescriptionText(string commandId)
        {
            return CommandTexts.Description(commandId);
        }

        /// <inheritdoc />
        public string GetCommandInfoText(string commandId)
        {
            return CommandTexts.InfoText(commandId);
        }

        /// <inheritdoc />
        public string GetKbCommandDescriptionText(string commandId)
        {
            return CommandTexts.Description(commandId);
        }

        /// <inheritdoc />
        public List<string> GetDocumentTabContextMenuEntries()
        {
            return new List<string>(CommandTexts.DocumentTabCommands);
        }

        /// <inheritdoc />
        public List<string> NavigatorGroupCommands => new List<string>(CommandTexts.NavigatorGroupCommands);

        /// <inheritdoc />
        public List<string> NavigatorOpenLayoutCommands => new List<string>(CommandTexts.NavigatorOpenLayoutCommands);

        /// <inheritdoc />
        public List<string> NavigatorClosedLayoutCommands => new List<string>(CommandTexts.NavigatorClosedLayoutCommands);

        #endregion

        #region Objects of the product

        /// <summary>
        /// Gets a new editing mode (each layout sets its own container on its mode).
        /// </summary>
        public object DefaultUIPMode => new ModeBase();

        /// <summary>
        /// Gets a new locked mode (each layout sets its own container on its mode).
        /// </summary>
        public object LockedLayoutMode => new LockedLayoutMode();

        /// <summary>
        /// Gets the one variable access manager of the product: the one the frame registered in
        /// <see cref="ServiceProvider"/> before, else a new <see cref="VaVariableAccessManager"/>, which is then
        /// registered there so the frame can fill it with platforms and variables.
        /// </summary>
        public object VariableAccessManager
        {
            get
            {
                if (variableAccessManager == null)
                {
                    variableAccessManager = ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
                    if (variableAccessManager == null)
                    {
                        variableAccessManager = new VaVariableAccessManager();
                        ServiceProvider.Instance.AddService<IVaVariableAccessManager>(variableAccessManager);
                    }
                }

                return variableAccessManager;
            }
        }

        /// <summary>
        /// Returns the product's variable access manager: all layouts share it.
        /// </summary>
        public object VariableAccessManagerLayout(object layout)
        {
            return VariableAccessManager;
        }

        /// <summary>
        /// Creates one display instrument per variable, stacked below the existing instruments, each connected to its variable.
        /// </summary>
        public bool VisualizeVariables(IVaVariableInfos variableInfos, object instrumentContainer)
        {
            if (variableInfos == null || !(instrumentContainer is InstrumentManager container))
            {
                return false;
            }

            int top = 10;
            foreach (InstrumentCore instrument in container.ToplevelInstruments)
            {
                top = Math.Max(top, instrument.Position.Bottom + 10);
            }

            bool created = false;
            Size size = InstrumentFactory.DefaultSize;
            for (int i = 0; i < variableInfos.Count; i++)
            {
                IVaVariableInfo variable = variableInfos.Item(i);
                if (variable == null)
                {
                    continue;
                }

                if (container.CreateInstrument("Display", new Rectangle(new Point(10, top), size)) is Instrument instrument)
                {
                    instrument.ConnectionObject.Connect(variable);
                    top += size.Height + 10;
                    created = true;
                }
            }

            return created;
        }

        /// <summary>
        /// Makes sure the product's variable access manager is registered in the service registry.
        /// </summary>
        public void InitializeGlobal(object serviceInterface)
        {
            if (serviceInterface is ServiceProvider services && services.GetService<IVaVariableAccessManager>() == null)
            {
                services.AddService((IVaVariableAccessManager)VariableAccessManager);
            }
        }

        /// <summary>
        /// Nothing to remove: the plug-in itself removes the variable access manager from the registry when it disconnects.
        /// </summary>
        public void UninitializeGlobal(object serviceInterface)
        {
        }

        /// <summary>
        /// Returns the automation object of the layout management: the layouts of the document manager by name.
        /// </summary>
        public object GetAutomationObject(object documentManager)
        {
            return documentManager is ILayoutDocumentManager manager ? new LayoutManagementAutomation(manager, this) : null;
        }

        /// <summary>
        /// Returns <c>null</c>: the product supplies no COM automation interfaces besides the layouts'.
        /// </summary>
        public object GetAutomationInterfaceImpl(Guid iid, object owner)
        {
            return null;
        }

        /// <inheritdoc />
        public object GetAutomationInterfaceImpl(AutomationInterface automationInterface, object owner)
        {
            return automationInterface == AutomationInterface.Layout ? GetLayoutAutomation(owner as LayoutDocument) : null;
        }

        /// <inheritdoc />
        public object GetAutomationInterfaceImpl(DocumentKind documentKind, object document)
        {
            return documentKind == DocumentKind.LayoutDocument ? GetLayoutAutomation(document as LayoutDocument) : null;
        }

        /// <summary>
        /// Returns the one automation object of a layout (the same object each time: automation event handlers are kept per object).
        /// </summary>
        internal LayoutAutomation GetLayoutAutomation(LayoutDocument layout)
        {
            return layout == null ? null : layoutAutomations.GetValue(layout, doc => new LayoutAutomation((LayoutDocument)doc));
        }

        #endregion

        private static bool IsVersionSupported(int version, out string toolVersion)
        {
            bool supported = version >= MinimumVersion;
            toolVersion = supported ? string.Empty : "an unknown version " + version;
            return supported;
        }
    }
}
