// Stand-in for torneTec.Visualization (the instrument library): the global search interfaces shared by the library
// and the Layouter (layouts, instruments and their connections that go into the application's search index; the
// Layouter's adapter is registered in ServiceProvider as IGlobalSearchAdapter), and the plain instrument's side of it:
// each connected connection point is one searchable connection, found by the variable's path.
using System.Globalization;
using System.Threading;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization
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

    /// <summary>
    /// The plain instrument as a searchable instrument: its connected connection points are its searchable connections.
    /// </summary>
    public partial class Instrument : IGlobalSearchInstrument
    {
        private readonly Dictionary<string, SearchableConnection> searchableConnections = new Dictionary<string, SearchableConnection>();

        CancellationTokenSource IGlobalSearchInstrument.AddToGlobalSearchIndexCancellationTokenSource { get; set; }

        Task IGlobalSearchInstrument.AddToGlobalSearchIndexTask { get; set; }

        string IGlobalSearchInstrument.InstrumentUniqueID => UniqueID.ToString(CultureInfo.InvariantCulture);

        string IGlobalSearchInstrument.InstrumentName => Name;

        string IGlobalSearchInstrument.InstrumentType => TypeName;

        string IGlobalSearchInstrument.LayoutName => (Container?.Owner as IGlobalSearchLayout)?.LayoutName ?? string.Empty;

        IEnumerable<IGlobalSearchInstrumentConnection> IGlobalSearchInstrument.GetAllIndexableConnections()
        {
            return ConnectionObject.ExportConnections(false)
                .Where(connection => connection.MainVariable != null)
                .Select(connection => SearchableConnectionOf(connection.KeyText))
                .ToList();
        }

        object IGlobalSearchInstrument.GetAutomationObject(Guid variableManagerGuid)
        {
            return FindSearchableConnection(variableManagerGuid)?.Variable?.AutomationObject;
        }

        /// <summary>
        /// Selects the instrument (alone) whose connection was chosen as search result.
        /// </summary>
        void IGlobalSearchInstrument.HandleSearchResultCallback(Guid variableManagerGuid)
        {
            if (Container?.Selection is SelectionList selection && FindSearchableConnection(variableManagerGuid) != null)
            {
                selection.DeselectAll();
                selection.Add(this);
            }
        }

        /// <summary>
        /// Gets the searchable connection of the connection point with the given key text (one object per point).
        /// </summary>
        internal SearchableConnection SearchableConnectionOf(string keyText)
        {
            lock (searchableConnections)
            {
                if (!searchableConnections.TryGetValue(keyText ?? string.Empty, out SearchableConnection connection))
                {
                    connection = new SearchableConnection(this, keyText ?? string.Empty);
                    searchableConnections.Add(connection.KeyText, connection);
                }

                return connection;
            }
        }

        /// <summary>
        /// Brings the application's search index up to date after a connection of <paramref name="instrument"/> to
        /// <paramref name="variable"/> was added or before it is removed.
        /// </summary>
        internal static void OnConnectionChanged(InstrumentCore instrument, object variable, bool removing)
        {
            IGlobalSearchAdapter adapter = ServiceProvider.Instance.GetService<IGlobalSearchAdapter>();
            if (adapter == null || instrument is not Instrument searchable)
            {
                return;
            }

            if (removing)
            {
                ConnectionInfo connection = searchable.ConnectionObject.ExportConnections(false).FirstOrDefault(c => c.MainVariable != null && (c.MainVariable == variable || c.MainVariable.AutomationObject == variable));
                if (connection != null)
                {
                    adapter.RemoveFromIndex(searchable.SearchableConnectionOf(connection.KeyText));
                }
            }
            else
            {
                adapter.RemoveFromIndex((IGlobalSearchInstrument)searchable);
                adapter.AddToIndex((IGlobalSearchInstrument)searchable);
            }
        }

        /// <summary>
        /// Removes the connections of <paramref name="instrument"/> (and of a group's children) from the application's search index.
        /// </summary>
        internal static void RemoveFromSearchIndex(InstrumentCore instrument)
        {
            IGlobalSearchAdapter adapter = ServiceProvider.Instance.GetService<IGlobalSearchAdapter>();
            if (adapter == null)
            {
                return;
            }

            if (instrument is Instrument searchable)
            {
                adapter.RemoveFromIndex((IGlobalSearchInstrument)searchable);
            }

            foreach (InstrumentCore child in instrument.Childs.OfType<InstrumentCore>())
            {
                RemoveFromSearchIndex(child);
            }
        }

        private SearchableConnection FindSearchableConnection(Guid variableManagerGuid)
        {
            lock (searchableConnections)
            {
                return searchableConnections.Values.FirstOrDefault(connection => connection.VariableManagerGuid == variableManagerGuid);
            }
        }
    }

    /// <summary>
    /// One connection point of a plain instrument as a searchable connection: named and found by its variable's path.
    /// </summary>
    public sealed class SearchableConnection : IGlobalSearchInstrumentConnection
    {
        private readonly Instrument owner;

        internal SearchableConnection(Instrument owner, string keyText)
        {
            this.owner = owner;
            KeyText = keyText;
        }

        /// <inheritdoc />
        public CancellationTokenSource AddToGlobalSearchIndexCancellationTokenSource { get; set; }

        /// <inheritdoc />
        public Task AddToGlobalSearchIndexTask { get; set; }

        /// <inheritdoc />
        public bool AddToIndex => Variable != null;

        /// <inheritdoc />
        public string BlockGroup => null;

        /// <summary>Gets the path of the connected variable (the connection point's key for a point without one).</summary>
        public string ConnectionName => (Variable as IVaDeviceVariableInfo)?.Path ?? KeyText;

        /// <inheritdoc />
        public IGlobalSearchInstrument Instrument => owner;

        /// <summary>Gets the serialization path of the connected variable.</summary>
        public string Uri => (Variable as IVariablePathSerialization)?.CurrentVariableSerializationPath ?? string.Empty;

        /// <inheritdoc />
        public Guid VariableManagerGuid { get; } = Guid.NewGuid();

        /// <summary>Gets the key of the connection point ("" for the instrument's main point).</summary>
        internal string KeyText { get; }

        /// <summary>Gets the connected variable, or null.</summary>
        internal IVaVariableInfo Variable =>
            owner.ConnectionObject.ExportConnections(false).FirstOrDefault(connection => connection.KeyText == KeyText)?.MainVariable;
    }
}
