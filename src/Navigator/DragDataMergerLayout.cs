using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Drag data merger for layout navigator drag and drop.
    /// </summary>
    internal class DragDataMergerLayout : IDragDataMerger
    {
        /// <summary>
        /// Items build up across every Append call and are never removed here, so DataCount is the
        /// total of all appends.
        /// </summary>
        readonly System.Collections.Generic.List<NavigatorInfoItem> layouts = new System.Collections.Generic.List<NavigatorInfoItem>();

        /// <summary>
        /// Count of data that has been merged into the target data object.
        /// </summary>
        public int DataCount
        {
            get
            {
                return layouts.Count;
            }
        }

        /// <summary>
        /// Format of data the merger works on.
        /// </summary>
        public string Format
        {
            get
            {
                return ClipboardDataFormats.LayoutNavigatorData;
            }
        }

        /// <summary>
        /// Appends data into the internal data storage.
        /// </summary>
        /// <param name="data">Data to append.</param>
        public void Append(object data)
        {
            // Data of any other type is ignored. Entries that are not NavigatorInfoItem are
            // skipped, so DataCount can be lower than the number of entries offered.
            LayoutNavigatorItems naviLayouts = (data as LayoutNavigatorItems);
            if (naviLayouts != null)
            {
                foreach (torneTec.Visualization.Navigator.INavigatorInfo naviInfo in naviLayouts)
                {
                    NavigatorInfoItem layoutItem = naviInfo as NavigatorInfoItem;
                    if (layoutItem != null)
                    {
                        layouts.Add(layoutItem);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the internal data storage with a DataObject.
        /// </summary>
        /// <param name="target">DataObject to merge with.</param>
        public void MergeIntoDataObject(DataObject target)
        {
            // The list itself is stored under the layout navigator format. If nothing was
            // appended, an empty list is still stored.
            target.SetData(Format, layouts);
        }
    }
}
