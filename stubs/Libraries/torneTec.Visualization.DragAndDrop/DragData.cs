// Stand-in for torneTec.Visualization.DragAndDrop (the instrument library's drag and drop): providers of dragged
// data, mergers that join the data of several dragged objects per format, and the building of the data object.
using System.Windows.Forms;

namespace torneTec.Visualization.DragAndDrop
{
    /// <summary>
    /// Provides the data of a dragged object.
    /// </summary>
    public interface IDragDataProvider
    {
        /// <summary>
        /// Gets the formats the provider can give its data in.
        /// </summary>
        string[] GetSupportedDragFormats();

        /// <summary>
        /// Creates the merger that collects the data of all dragged objects for a format.
        /// </summary>
        IDragDataMerger CreateDragDataMerger(string format);

        /// <summary>
        /// Appends the provider's data to a merger.
        /// </summary>
        void InsertDragData(IDragDataMerger data);
    }

    /// <summary>
    /// Collects the data of several dragged objects for one format.
    /// </summary>
    public interface IDragDataMerger
    {
        /// <summary>
        /// Gets the number of data items collected.
        /// </summary>
        int DataCount { get; }

        /// <summary>
        /// Gets the format the merger collects.
        /// </summary>
        string Format { get; }

        /// <summary>
        /// Appends data.
        /// </summary>
        void Append(object data);

        /// <summary>
        /// Puts the collected data into a data object.
        /// </summary>
        void MergeIntoDataObject(DataObject target);
    }

    /// <summary>
    /// Builds the data object of a drag from the providers of the dragged objects.
    /// </summary>
    internal static class DragDataBuilder
    {
        /// <summary>
        /// Asks every provider for its data, one merger per format (created by the first provider that offers the
        /// format), and returns the data object with all formats that got data, or null if none did.
        /// </summary>
        public static DataObject Build(IEnumerable<IDragDataProvider> providers)
        {
            List<IDragDataMerger> mergers = [];
            Dictionary<string, IDragDataMerger> byFormat = [];
            foreach (IDragDataProvider provider in providers)
            {
                if (provider == null)
                {
                    continue;
                }

                foreach (string format in provider.GetSupportedDragFormats() ?? [])
                {
                    if (format == null)
                    {
                        continue;
                    }

                    if (!byFormat.TryGetValue(format, out IDragDataMerger merger))
                    {
                        merger = provider.CreateDragDataMerger(format);
                        if (merger == null)
                        {
                            continue;
                        }

                        byFormat.Add(format, merger);
                        mergers.Add(merger);
                    }

                    provider.InsertDragData(merger);
                }
            }

            DataObject data = new DataObject();
            bool any = false;
            foreach (IDragDataMerger merger in mergers)
            {
                if (merger.DataCount > 0)
                {
                    merger.MergeIntoDataObject(data);
                    any = true;
                }
            }

            return any ? data : null;
        }
    }
}
