using System.Collections.Generic;
using torneTec.Common.FrameComponent;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Creates, opens, saves and closes the layouts of the Layouter.
    /// </summary>
    public interface ILayoutDocumentManager
    {
        /// <summary>Gets the active layout, or <c>null</c>.</summary>
        ILayoutDocument ActiveDocument { get; }

        /// <summary>Gets the file names of all open layouts.</summary>
        List<string> OpenDocuments { get; }

        /// <summary>Gets the open layouts.</summary>
        List<ILayoutDocument> OpenLayoutDocuments { get; }

        /// <summary>Closes all layouts.</summary>
        /// <param name="saveChanges">Whether changes are saved.</param>
        void CloseAllDocuments(bool saveChanges);

        /// <summary>Creates a new layout with the default name.</summary>
        void CreateNewDocument();

        /// <summary>Creates a new layout with the given name.</summary>
        /// <param name="docName">The name, or <c>null</c> for the default name.</param>
        void CreateNewDocument(string docName);

        /// <summary>Creates a new layout and returns it.</summary>
        /// <param name="layoutName">The name, or <c>null</c> for the default name.</param>
        /// <param name="overwriteLayout">Whether a layout with the same name is replaced.</param>
        ILayoutDocument CreateNewLayout(string layoutName, bool overwriteLayout = false);

        /// <summary>Exports the connections of the active layout to a file.</summary>
        bool ExportConnections(string fileName);

        /// <summary>Imports connections from a file into the active layout.</summary>
        bool ImportConnections(string fileName);

        /// <summary>Opens a layout file.</summary>
        void LoadDocument(string docName);

        /// <summary>Opens layout files and restores their window settings.</summary>
        void OpenDocumentFiles(Dictionary<string, DocumentWindowSettings> files);

        /// <summary>Saves all changed layouts.</summary>
        void SaveAllDocuments();
    }

    /// <summary>
    /// The events of the layout document manager.
    /// </summary>
    public interface ILayoutDocumentManagerEvents
    {
        /// <summary>Occurs when a connection was added to a layout.</summary>
        event ConnectionEventHandler ConnectionAdded;

        /// <summary>Occurs when a connection of a layout is being deleted.</summary>
        event ConnectionEventHandler ConnectionDeleting;

        /// <summary>Occurs when a layout was activated.</summary>
        event DocumentEventHandler DocumentActivated;

        /// <summary>Occurs when a layout is being closed.</summary>
        event DocumentEventHandler DocumentClosing;

        /// <summary>Occurs when a layout was created.</summary>
        event DocumentEventHandler DocumentCreated;

        /// <summary>Occurs when a layout was deactivated.</summary>
        event DocumentEventHandler DocumentDeactivated;

        /// <summary>Occurs when a layout was exported.</summary>
        event DocumentExportEventHandler DocumentExported;

        /// <summary>Occurs when a layout was imported.</summary>
        event DocumentExportEventHandler DocumentImported;

        /// <summary>Occurs when a layout file is about to be opened.</summary>
        event StringEventHandler DocumentOpen;

        /// <summary>Occurs when a layout was opened.</summary>
        event DocumentEventHandler DocumentOpened;

        /// <summary>Occurs when an instrument was created.</summary>
        event InstrumentEventHandler InstrumentCreated;

        /// <summary>Occurs when an instrument is being deleted.</summary>
        event InstrumentEventHandler InstrumentDeleting;

        /// <summary>Occurs when the instrument selection changed.</summary>
        event InstrumentEventHandler InstrumentSelectionChanged;

        /// <summary>Occurs when a connection of a layout is invalid.</summary>
        event ConnectionEventHandler InvalidConnection;

        /// <summary>Occurs when variables were dropped onto a layout.</summary>
        event VariablesEventHandler VariablesDropped;
    }

    /// <summary>
    /// Gives the layout document manager's parent (the Layouter component).
    /// </summary>
    public interface ILayoutDocumentManagerParentAccess
    {
        /// <summary>Gets the Layouter component.</summary>
        object Parent { get; }
    }
}
