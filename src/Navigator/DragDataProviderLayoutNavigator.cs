using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Drag data provider for layout navigator.
    /// </summary>
    internal class DragDataProviderLayoutNavigator : IDragDataProvider
    {
        /// <summary>
        /// Creates a DragDataProviderLayoutNavigator.
        /// </summary>
        /// <param name="itemCollection">The Items to drag.</param>
        public DragDataProviderLayoutNavigator(LayoutNavigatorItems itemCollection)
        {
            // This collection instance is kept and is read again on every InsertDragData call. Its
            // contents at drop time are what gets appended.
            navigatorItems = itemCollection;
        }

        readonly LayoutNavigatorItems navigatorItems;

        /// <summary>
        /// Creates a Merger object for the source control format.
        /// </summary>
        /// <param name="format">Format of the Drag operation.</param>
        /// <returns></returns>
        public IDragDataMerger CreateDragDataMerger(string format)
        {
            // The format argument is ignored. Every format gets a DragDataMergerLayout, which fits
            // because only one format is advertised.
            return new DragDataMergerLayout();
        }

        /// <summary>
        /// Returns supported Drag & Drop formats.
        /// </summary>
        /// <returns>Array of Drag & Drop formats.</returns>
        public string[] GetSupportedDragFormats()
        {
            // This is the only format offered. A drop target checking for another format will not
            // find this data.
            return new string[] { ClipboardDataFormats.LayoutNavigatorData };
        }

        /// <summary>
        /// Appends the dragged items to the given merger.
        /// </summary>
        /// <param name="data">Merger the items are appended to.</param>
        public void InsertDragData(IDragDataMerger data)
        {
            // Appends the whole collection, not a copy of its items as they were when the provider
            // was created.
            data.Append(navigatorItems);
        }
    }
}
