using System.Collections.Generic;
using System.IO;
using torneTec.Common.Automation.Files;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Provides the file of a layout item of the project navigator (handed out by
    /// <see cref="LayouterExperimentAccess.GetService"/>); keeps the layouts whose linked source is to be imported again.
    /// </summary>
    internal sealed class FileProvider : IFileProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileProvider"/> class.
        /// </summary>
        /// <param name="item">The navigator item of the layout file.</param>
        public FileProvider(IDSNavigatorItem item)
        {
            this.Item = item;
        }

        /// <summary>
        /// Gets the layouts whose linked source changed and is to be imported again when they are opened next:
        /// layout file → linked source file.
        /// </summary>
        public static Dictionary<string, string> LayoutsToReimport { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the navigator item of the layout file.
        /// </summary>
        public IDSNavigatorItem Item { get; }

        /// <summary>
        /// Gets the full path of the layout file, or an empty string if the item has no file.
        /// </summary>
        public string FileName
        {
            get
            {
                // An item without a name has no file, so an empty string is returned instead of a
                // path built from the storage path alone.
                if (this.Item == null || string.IsNullOrEmpty(this.Item.Name))
                {
                    return string.Empty;
                }

                // Without a storage path the name stands as the full path; with storage path "dir"
                // and name "a.lay" the result is "dir\a.lay" on Windows. Path.Combine returns the
                // name alone if it is rooted.
                return string.IsNullOrEmpty(this.Item.StoragePath) ? this.Item.Name : Path.Combine(this.Item.StoragePath, this.Item.Name);
            }
        }
    }
}
