using System;
using System.Collections.Generic;
using System.Drawing;
using torneTec.Common.FrameComponent;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The product configuration of the Layouter: feature switches, file extensions, places of documents and connections,
    /// command texts and the objects the product supplies (modes, variable access manager, automation objects).
    /// Implemented by <c>torneTec.Visualization.Layouter.Configuration</c> in XDeskLayouterConfiguration.dll.
    /// </summary>
    public interface IXDeskLayouterConfiguration
    {
        #region Feature switches

        /// <summary>Gets whether the automation (COM and Python) interfaces are supported.</summary>
        bool AutomationSupported { get; }

        /// <summary>Gets whether the layout grid is supported.</summary>
        bool GridSupported { get; }

        /// <summary>Gets whether the Instrument Navigator is supported.</summary>
        bool InstrumentNavigatorSupported { get; }

        /// <summary>Gets whether the Instrument Selector is supported.</summary>
        bool InstrumentSelectorSupported { get; }

        /// <summary>Gets whether the Layout Navigator is supported.</summary>
        bool LayoutNavigatorSupported { get; }

        /// <summary>Gets whether the locked layout mode is supported.</summary>
        bool LockedModeSupported { get; }

        /// <summary>Gets whether the component supplies menus.</summary>
        bool MenuSupported { get; }

        /// <summary>Gets whether the layouts appear in the project navigator.</summary>
        bool NavigatorSupported { get; }

        /// <summary>Gets whether the platform mapping is supported.</summary>
        bool PlatformMappingSupported { get; }

        /// <summary>Gets whether projects and experiments are supported.</summary>
        bool ProjectExperimentSupported { get; }

        /// <summary>Gets whether layouts and instruments are shown in the property grid.</summary>
        bool PropertyGridSupported { get; }

        /// <summary>Gets which layout properties are shown in the property grid.</summary>
        PropertySwitch PropertySwitch { get; }

        /// <summary>Gets whether the stored window positions of the layouts are restored when an experiment is opened.</summary>
        bool RestoreDocumentPositions { get; }

        /// <summary>Gets whether undo and redo are supported.</summary>
        bool UndoManagerSupported { get; }

        /// <summary>Gets the ids of the supported menus.</summary>
        IEnumerable<int> SupportedMenus { get; }

        #endregion

        #region Documents and connections

        /// <summary>Gets the extension of the connection file, with its dot.</summary>
        string ConnectionFileExtension { get; }

        /// <summary>Gets where the connections of a layout are kept.</summary>
        ItemLocation ConnectionFileLocation { get; }

        /// <summary>Gets where layouts are created, opened, saved and closed.</summary>
        IDocumentAction DocumentAction { get; }

        /// <summary>Gets the name a new layout gets (a number is appended).</summary>
        string DocumentDefaultName { get; }

        /// <summary>Gets the extension of a layout file, with its dot.</summary>
        string DocumentExtension { get; }

        /// <summary>Gets whether the grid of a new layout is switched on.</summary>
        bool GridEnabled { get; }

        /// <summary>Gets the grid size of a new layout.</summary>
        Size GridSize { get; }

        /// <summary>
        /// Returns the folder the product stores layouts in, or an empty string for the experiment's storage folder.
        /// </summary>
        /// <param name="application">The frame's application object.</param>
        string GetDocumentFolder(object application);

        /// <summary>
        /// Fills in the window settings of a layout document that the product configures (placement, state).
        /// </summary>
        /// <param name="settings">The settings to complete.</param>
        /// <param name="newOrLoading">Whether the layout is new or opened while the experiment loads.</param>
        void GetDocumentWindowSettings(ref DocumentWindowSettings settings, bool newOrLoading = false);

        /// <summary>Checks a layout content version; returns the tool version that wrote it.</summary>
        bool LayoutContentVersionSupported(int version, ref string versionString);

        /// <summary>Checks a layout file version; returns the tool version that wrote it.</summary>
        bool LayoutVersionSupported(int version, ref string versionString);

        /// <summary>Checks an instrument list version; returns the tool version that wrote it.</summary>
        bool InstrumentListVersionSupported(int version, out string toolVersion);

        #endregion

        #region Commands

        /// <summary>Returns the caption of a command.</summary>
        string GetCommandDisplayName(string commandId);

        /// <summary>Returns the description of a command.</summary>
        string GetCommandDescriptionText(string commandId);

        /// <summary>Returns the tooltip of a command.</summary>
        string GetCommandInfoText(string commandId);

        /// <summary>Returns the description of a keyboard command.</summary>
        string GetKbCommandDescriptionText(string commandId);

        /// <summary>Returns the commands of the context menu of a layout's workbook tab.</summary>
        List<string> GetDocumentTabContextMenuEntries();

        /// <summary>Gets the commands of a group in the Layout Navigator.</summary>
        List<string> NavigatorGroupCommands { get; }

        /// <summary>Gets the commands of an open layout in the Layout Navigator.</summary>
        List<string> NavigatorOpenLayoutCommands { get; }

        /// <summary>Gets the commands of a closed layout in the Layout Navigator.</summary>
        List<string> NavigatorClosedLayoutCommands { get; }

        #endregion

        #region Objects of the product

        /// <summary>Gets the mode (UIP) a layout is edited in.</summary>
        object DefaultUIPMode { get; }

        /// <summary>Gets the mode (UIP) of a locked layout.</summary>
        object LockedLayoutMode { get; }

        /// <summary>Gets the variable access manager of the product.</summary>
        object VariableAccessManager { get; }

        /// <summary>Returns the variable access manager that serves a layout.</summary>
        object VariableAccessManagerLayout(object layout);

        /// <summary>Creates instruments for the given variables in an instrument container.</summary>
        /// <returns><c>true</c> if instruments were created.</returns>
        bool VisualizeVariables(IVaVariableInfos variableInfos, object instrumentContainer);

        /// <summary>Registers the product's global services.</summary>
        void InitializeGlobal(object serviceInterface);

        /// <summary>Removes the product's global services.</summary>
        void UninitializeGlobal(object serviceInterface);

        /// <summary>Returns the automation object of the layout management.</summary>
        object GetAutomationObject(object documentManager);

        /// <summary>Returns the automation object that implements the interface with the given id for an object.</summary>
        object GetAutomationInterfaceImpl(Guid iid, object owner);

        /// <summary>Returns the automation object of the given kind for an object.</summary>
        object GetAutomationInterfaceImpl(AutomationInterface automationInterface, object owner);

        /// <summary>Returns the automation object of a document of the given kind.</summary>
        object GetAutomationInterfaceImpl(DocumentKind documentKind, object document);

        #endregion
    }

    /// <summary>
    /// Where the Layouter creates, opens, saves and closes its documents.
    /// </summary>
    public interface IDocumentAction
    {
        /// <summary>Gets where new layouts are created.</summary>
        ItemLocation CreateDocument { get; }

        /// <summary>Gets where layouts are opened from.</summary>
        ItemLocation OpenDocument { get; }

        /// <summary>Gets where layouts are saved.</summary>
        ItemLocation SaveDocument { get; }

        /// <summary>Gets where closing layouts is handled.</summary>
        ItemLocation CloseDocument { get; }
    }

    /// <summary>
    /// Which layout properties the property grid shows.
    /// </summary>
    public class PropertySwitch
    {
        /// <summary>Gets or sets whether the background color is shown.</summary>
        public bool BackgroundColor { get; set; } = true;

        /// <summary>Gets or sets whether the content size is shown.</summary>
        public bool ContentSize { get; set; } = true;

        /// <summary>Gets or sets whether the description is shown.</summary>
        public bool Description { get; set; } = true;

        /// <summary>Gets or sets whether the grid settings are shown.</summary>
        public bool Grid { get; set; } = true;

        /// <summary>Gets or sets whether the layout name is shown (and can be renamed).</summary>
        public bool LayoutName { get; set; } = true;

        /// <summary>Gets or sets whether the locked state is shown.</summary>
        public bool Locked { get; set; } = true;

        /// <summary>Gets or sets whether the layout script is shown.</summary>
        public bool Script { get; set; } = true;

        /// <summary>Gets or sets whether the selection helper can be shown at all.</summary>
        public bool SelectionHelperSupported { get; set; } = true;

        /// <summary>Gets or sets whether the source path of a linked layout is shown.</summary>
        public bool SourcePath { get; set; } = true;

        /// <summary>
        /// Returns whether the selection helper (the grabbers of selected instruments) is shown for a layout:
        /// if it is supported and the layout has an editing mode whose grabbers it switches.
        /// </summary>
        /// <param name="layout">The layout whose properties are shown.</param>
        public virtual bool SelectionHelper(LayoutDocument layout)
        {
            // A null layout or a layout without a Uip always yields false, whatever
            // SelectionHelperSupported says. SelectionHelperSupported alone only allows the
            // helper; the layout's Uip must also be set. Because every switch defaults to true, a
            // plain PropertySwitch shows the selection helper for each layout that has a Uip.
            // Derived switches can override this check per layout.
            return SelectionHelperSupported && layout?.Uip != null;
        }
    }

    /// <summary>
    /// The automation interfaces the configuration supplies objects for.
    /// </summary>
    public enum AutomationInterface
    {
        /// <summary>The automation object of a layout.</summary>
        Layout,
    }

    /// <summary>
    /// The kinds of documents the configuration supplies automation objects for.
    /// </summary>
    public enum DocumentKind
    {
        /// <summary>A layout document.</summary>
        LayoutDocument,
    }
}
