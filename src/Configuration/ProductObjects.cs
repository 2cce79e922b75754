using System.Collections;
using torneTec.Common.Automation.Events;

namespace torneTec.Visualization.Layouter.ProductConfiguration
{
    /// <summary>
    /// Where the product creates, opens, saves and closes layouts: created in and opened from the experiment's storage,
    /// saved and closed by the component together with the experiment.
    /// </summary>
    internal sealed class DocumentAction : IDocumentAction
    {
        /// <inheritdoc />
        public ItemLocation CreateDocument => ItemLocation.ProjectStorage;

        /// <inheritdoc />
        public ItemLocation OpenDocument => ItemLocation.Experiment;

        /// <inheritdoc />
        public ItemLocation SaveDocument => ItemLocation.Local;

        /// <inheritdoc />
        public ItemLocation CloseDocument => ItemLocation.Local;
    }

    /// <summary>
    /// The mode of a locked layout: the user can look at and select instruments but not change the layout.
    /// </summary>
    internal sealed class LockedLayoutMode : ModeBase, ILockedMode
    {
    }

    /// <summary>
    /// The automation object of a layout (the <c>Layout</c> of layout scripts): its name and instruments; as the
    /// layout's event source its children are the top-level instruments.
    /// </summary>
    internal sealed class LayoutAutomation : IEventSourceInformation
    {
        /// <summary>
        /// Creates the automation object of <paramref name="document"/>.
        /// </summary>
        public LayoutAutomation(LayoutDocument document)
        {
            Document = document;
            Instruments = new InstrumentsByPath(document);
        }

        /// <summary>Gets the layout.</summary>
        public LayoutDocument Document { get; }

        /// <summary>Gets the layout's name.</summary>
        public string Name => Document.Title;

        /// <summary>Gets the layout's instruments by path ("Group/Instrument").</summary>
        public InstrumentsByPath Instruments { get; }

        /// <inheritdoc />
        public int[] UniqueKey => new[] { Document.UniqueID };

        /// <inheritdoc />
        public IList<IEventSourceInformation> Children =>
            (Document.InstrumentContainer as InstrumentManager)?.ToplevelInstruments.OfType<IEventSourceInformation>().ToList()
            ?? new List<IEventSourceInformation>();

        /// <summary>Returns the layout's name.</summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// The instruments of a layout, found by their path (group names and own name separated by '/').
    /// </summary>
    internal sealed class InstrumentsByPath : IEnumerable
    {
        private readonly LayoutDocument document;

        /// <summary>
        /// Creates the collection for <paramref name="document"/>.
        /// </summary>
        public InstrumentsByPath(LayoutDocument document)
        {
            this.document = document;
        }

        /// <summary>Gets the number of top-level instruments.</summary>
        public int Count => TopLevel?.Count ?? 0;

        private IInstrumentList TopLevel => (document.InstrumentContainer as InstrumentManager)?.ToplevelInstruments;

        /// <summary>Gets the instrument with the path <paramref name="path"/>, or null.</summary>
        public IInstrumentCore this[string path]
        {
            get
            {
                IInstrumentList level = TopLevel;
                IInstrumentCore found = null;
                foreach (string name in (path ?? string.Empty).Split('/'))
                {
                    found = level?.Cast<IInstrumentCore>().FirstOrDefault(instrument => instrument.Name == name);
                    if (found == null)
                    {
                        return null;
                    }

                    level = found.Childs;
                }

                return found;
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator() => (TopLevel ?? (IEnumerable)Array.Empty<object>()).GetEnumerator();
    }

    /// <summary>
    /// The automation object of the layout management: the open layouts by name.
    /// </summary>
    internal sealed class LayoutManagementAutomation : IEnumerable
    {
        private readonly ILayoutDocumentManager documentManager;
        private readonly Configuration configuration;

        /// <summary>
        /// Creates the automation object of <paramref name="documentManager"/>.
        /// </summary>
        public LayoutManagementAutomation(ILayoutDocumentManager documentManager, Configuration configuration)
        {
            this.documentManager = documentManager;
            this.configuration = configuration;
        }

        /// <summary>Gets the layouts (this object, indexed by layout name).</summary>
        public LayoutManagementAutomation Layouts => this;

        /// <summary>Gets the active layout, or null.</summary>
        public LayoutAutomation ActiveLayout => configuration.GetLayoutAutomation(documentManager.ActiveDocument as LayoutDocument);

        /// <summary>Gets the number of open layouts.</summary>
        public int Count => documentManager.OpenLayoutDocuments?.Count ?? 0;

        /// <summary>Gets the open layout named <paramref name="name"/>, or null.</summary>
        public LayoutAutomation this[string name] =>
            configuration.GetLayoutAutomation(documentManager.OpenLayoutDocuments?.OfType<LayoutDocument>().FirstOrDefault(layout => layout.Title == name));

        /// <inheritdoc />
        public IEnumerator GetEnumerator() =>
            (documentManager.OpenLayoutDocuments ?? new List<ILayoutDocument>()).OfType<LayoutDocument>().Select(configuration.GetLayoutAutomation).GetEnumerator();
    }
}
