using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Puts the connections of layouts and instruments into the application's global search index and takes them out again.
    /// </summary>
    public interface IGlobalSearchAdapter
    {
        /// <summary>Indexes the connections of all instruments of a layout.</summary>
        void AddToIndex(IGlobalSearchLayout layout);

        /// <summary>Removes the connections of a layout from the index.</summary>
        void RemoveFromIndex(IGlobalSearchLayout layout);

        /// <summary>Indexes the connections of an instrument.</summary>
        void AddToIndex(IGlobalSearchInstrument instrument);

        /// <summary>Removes the connections of an instrument from the index.</summary>
        void RemoveFromIndex(IGlobalSearchInstrument instrument);

        /// <summary>Indexes one connection.</summary>
        void AddToIndex(IGlobalSearchInstrumentConnection instrumentConnection);

        /// <summary>Removes one connection from the index.</summary>
        void RemoveFromIndex(IGlobalSearchInstrumentConnection instrumentConnection);
    }

    /// <summary>
    /// A layout whose instruments can be searched for.
    /// </summary>
    public interface IGlobalSearchLayout
    {
        /// <summary>Gets or sets the cancellation of the running indexing task.</summary>
        CancellationTokenSource AddToGlobalSearchIndexCancellationTokenSource { get; set; }

        /// <summary>Gets or sets the running indexing task.</summary>
        Task AddToGlobalSearchIndexTask { get; set; }

        /// <summary>Gets the layout name.</summary>
        string LayoutName { get; }

        /// <summary>Returns the searchable top-level instruments of the layout.</summary>
        IEnumerable<IGlobalSearchInstrument> GetAllInstruments();
    }

    /// <summary>
    /// An instrument whose connections can be searched for.
    /// </summary>
    public interface IGlobalSearchInstrument
    {
        /// <summary>Gets or sets the cancellation of the running indexing task.</summary>
        CancellationTokenSource AddToGlobalSearchIndexCancellationTokenSource { get; set; }

        /// <summary>Gets or sets the running indexing task.</summary>
        Task AddToGlobalSearchIndexTask { get; set; }

        /// <summary>Gets the unique id of the instrument in its layout, as text (the number the instrument container finds it by).</summary>
        string InstrumentUniqueID { get; }

        /// <summary>Gets the instrument name.</summary>
        string InstrumentName { get; }

        /// <summary>Gets the instrument type name, e.g. "Display".</summary>
        string InstrumentType { get; }

        /// <summary>Gets the name of the instrument's layout.</summary>
        string LayoutName { get; }

        /// <summary>Returns the connections of the instrument that go into the index.</summary>
        IEnumerable<IGlobalSearchInstrumentConnection> GetAllIndexableConnections();

        /// <summary>Returns the automation object of the connection with the given variable manager id.</summary>
        object GetAutomationObject(Guid variableManagerGuid);

        /// <summary>Shows the connection with the given variable manager id (a search result was chosen).</summary>
        void HandleSearchResultCallback(Guid variableManagerGuid);
    }

    /// <summary>
    /// A connection of an instrument that can be searched for.
    /// </summary>
    public interface IGlobalSearchInstrumentConnection
    {
        /// <summary>Gets or sets the cancellation of the running indexing task.</summary>
        CancellationTokenSource AddToGlobalSearchIndexCancellationTokenSource { get; set; }

        /// <summary>Gets or sets the running indexing task.</summary>
        Task AddToGlobalSearchIndexTask { get; set; }

        /// <summary>Gets whether the connection goes into the index.</summary>
        bool AddToIndex { get; }

        /// <summary>Gets the block group of the connection, or <c>null</c>.</summary>
        string BlockGroup { get; }

        /// <summary>Gets the name of the connection.</summary>
        string ConnectionName { get; }

        /// <summary>Gets the instrument of the connection.</summary>
        IGlobalSearchInstrument Instrument { get; }

        /// <summary>Gets the serialized identifier of the connected signal.</summary>
        string Uri { get; }

        /// <summary>Gets the id of the connection at the variable manager.</summary>
        Guid VariableManagerGuid { get; }
    }
}
