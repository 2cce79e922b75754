using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Manages and provides access to connection files for experiments and layouts,
    /// allowing creation, retrieval, and removal of connection files in project or layout storage.
    /// </summary>
    internal sealed class ConnectionFileProvider
    {
        /// <summary>
        /// Cache of connection files associated with experiments (for project file location).
        /// </summary>
        private readonly Dictionary<IDSExperiment, ConnectionFile> experimentConnectionFiles = new Dictionary<IDSExperiment, ConnectionFile>();

        /// <summary>
        /// Cache of connection files associated with layout documents (for layout file location).
        /// </summary>
        private readonly Dictionary<ILayoutDocument, ConnectionFile> layoutConnectionFiles = new Dictionary<ILayoutDocument, ConnectionFile>();

        /// <summary>
        /// Prevents creation of instances outside the singleton <see cref="Instance"/>.
        /// </summary>
        private ConnectionFileProvider()
        {
        }

        /// <summary>
        /// Finalizer: clears the cache of experiment connection files.
        /// </summary>
        ~ConnectionFileProvider()
        {
            // Only the experiment cache is cleared here.
            this.experimentConnectionFiles.Clear();
        }

        /// <summary>
        /// Returns the connection file for the given layout document, based on the configured storage location.
        /// </summary>
        /// <param name="lay">
        /// The <see cref="ILayoutDocument"/> to retrieve (or create) a connection file for. Used for layout-based file lookup.
        /// </param>
        /// <param name="location">
        /// Optional: Override the configured file location (options: <see cref="ItemLocation.ProjectFolder"/>, <see cref="ItemLocation.LayoutFolder"/>).
        /// </param>
        /// <returns>
        /// The associated <see cref="ConnectionFile"/>, or <c>null</c> if not found or not supported.
        /// </returns>
        public ConnectionFile GetConnectionFile(ILayoutDocument lay, ItemLocation location = ItemLocation.CurrentFolder)
        {
            // CurrentFolder means the configured ConnectionFileLocation. Any location other than
            // ProjectFolder or LayoutFolder returns null.
            ConnectionFile connectionFile = null;
            ItemLocation loc = Configuration.Instance.ConnectionFileLocation;
            if (location != ItemLocation.CurrentFolder)
            {
                loc = location;
            }

            // In the project folder all layouts share one file per active experiment, so lay is
            // not used to find it. The file is named after the experiment: an experiment "Run1.x"
            // gives "Run1" plus the configured extension in the experiment's document path.
            if (loc == ItemLocation.ProjectFolder)
            {
                // Attempt to find the connection file in the associated experiment context
                if (this.experimentConnectionFiles.ContainsKey(LayouterExperimentAccess.Instance.ActiveExperiment))
                {
                    this.experimentConnectionFiles.TryGetValue(LayouterExperimentAccess.Instance.ActiveExperiment, out connectionFile);
                }
                else
                {
                    // Created without calling Open, unlike the layout-folder branch.
                    connectionFile = new ConnectionFile(Path.Combine(LayouterExperimentAccess.Instance.GetDocumentPath(Configuration.Instance.ConnectionFileExtension), Path.GetFileNameWithoutExtension(LayouterExperimentAccess.Instance.ActiveExperiment.Name) + Configuration.Instance.ConnectionFileExtension), loc);

                    this.experimentConnectionFiles.Add(LayouterExperimentAccess.Instance.ActiveExperiment, connectionFile);
                }
            }
            else if (loc == ItemLocation.LayoutFolder)
            {
                // Locate or load the layout connection file in the appropriate directory
                if (this.layoutConnectionFiles.ContainsKey(lay))
                {
                    this.layoutConnectionFiles.TryGetValue(lay, out connectionFile);
                }
                else
                {
                    // Any other ILayoutDocument leaves connectionFile null. That null is cached,
                    // so later calls return null for it without trying again.
                    if (lay is LayoutDocument layout)
                    {
                        // Create a new layout connection file instance linked to the appropriate location
                        connectionFile = new ConnectionFile(lay.Title, loc);
                        connectionFile.Open(true, loc);
                        var cs = connectionFile.GetConnectionStreamWrite(lay.Title);
                        if (cs != null)
                        {
                            // Sources in order: the connection stream kept in the layout's
                            // document store, then a file named after the layout title beside the
                            // layout.
                            var stream = layout.DocumentStore.GetLayoutConnectionStreamRead();
                            if (stream != null)
                            {
                                stream.CopyTo(cs.Stream);
                            }
                            else
                            {
                                string path;
                                // A layout without a FileName uses the directory of its document
                                // store file.
                                if (layout.FileName != null)
                                {
                                    path = layout.FileLocation;
                                }
                                else
                                {
                                    path = layout.DocumentStore.FileName;
                                    path = Path.GetDirectoryName(path);
                                }

                                // search for root conx file
                                var filename = Path.Combine(path, lay.Title + Configuration.Instance.ConnectionFileExtension);
                                if (File.Exists(filename))
                                {
                                    // The file is closed after the copy whether or not
                                    // deserialization works, since the catch below swallows every
                                    // error.
                                    var fs = File.Open(filename, FileMode.Open);
                                    Stream resultStream = null;
                                    try
                                    {
                                        // The file holds a BinaryFormatter-serialized list of
                                        // ConnectionStream; types are resolved through
                                        // KnownTypesBinder.ConnectionFile.
                                        var formatter = new BinaryFormatter { Binder = KnownTypesBinder.ConnectionFile };
                                        List<ConnectionStream> cStreams = (List<ConnectionStream>)formatter.Deserialize(fs);
                                        // Only a file with exactly one stream is taken over. Any
                                        // other count or a read error leaves the new connection
                                        // file without content.
                                        if (cStreams.Count == 1)
                                        {
                                            resultStream = cStreams[0].Stream;
                                            // Rewound so CopyTo starts at the beginning of the
                                            // deserialized stream.
                                            resultStream.Position = 0;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (resultStream != null)
                                    {
                                        resultStream.CopyTo(cs.Stream);
                                        // Rewound so later readers of the layout's stream start at
                                        // its beginning.
                                        cs.Stream.Position = 0;
                                    }

                                    fs.Close();
                                    fs.Dispose();
                                }
                            }
                        }
                    }

                    // Cached even when no content was found, so the file sources are read only the
                    // first time.
                    this.layoutConnectionFiles.Add(lay, connectionFile);
                }
            }

            return connectionFile;
        }

        /// <summary>
        /// Returns the connection file for the specified experiment, if supported and available in project storage.
        /// </summary>
        /// <param name="exp">
        /// The <see cref="IDSExperiment"/> for which to obtain or create a connection file.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="ConnectionFile"/>, or <c>null</c> if not found or not available in the current storage configuration.
        /// </returns>
        public ConnectionFile GetConnectionFile(IDSExperiment exp)
        {
            // Retrieve or create the connection file for the specified experiment, only in project folder
            ConnectionFile connectionFile = null;
            // Only project-folder storage has experiment files; otherwise null is returned and
            // nothing is cached.
            if (Configuration.Instance.ConnectionFileLocation == ItemLocation.ProjectFolder)
            {
                if (exp != null)
                {
                    if (this.experimentConnectionFiles.ContainsKey(exp))
                    {
                        this.experimentConnectionFiles.TryGetValue(exp, out connectionFile);
                    }
                    else
                    {
                        string path = LayouterExperimentAccess.Instance.GetDocumentPath(Configuration.Instance.ConnectionFileExtension);
                        string experimentName = Path.GetFileNameWithoutExtension(exp.Name);
                        string file = Path.Combine(path, experimentName + Configuration.Instance.ConnectionFileExtension);
                        // While loading, only a file that already exists is wrapped and cached; a
                        // missing one returns null and is checked again on the next call. Outside
                        // loading, a file object is created and cached even if no file exists yet.
                        if (LayouterExperimentAccess.Instance.IsLoading == true)
                        {
                            if (File.Exists(file) == true)
                            {
                                connectionFile = new ConnectionFile(file, ItemLocation.ProjectFolder);
                                this.experimentConnectionFiles.Add(exp, connectionFile);
                            }
                        }
                        else
                        {
                            connectionFile = new ConnectionFile(file, ItemLocation.ProjectFolder);
                            this.experimentConnectionFiles.Add(exp, connectionFile);
                        }
                    }
                }
            }

            return connectionFile;
        }

        /// <summary>
        /// Removes all cached connection files for both experiments and layout documents.
        /// </summary>
        public void RemoveAll()
        {
            // Only the cache entries are dropped.
            this.experimentConnectionFiles?.Clear();
            this.layoutConnectionFiles?.Clear();
        }

        /// <summary>
        /// Removes the cached connection file for a layout document, if present, based on configured or specified location.
        /// </summary>
        /// <param name="lay">
        /// The <see cref="ILayoutDocument"/> whose connection file should be removed from cache.
        /// </param>
        /// <param name="location">
        /// Optional override for file location (options: <see cref="ItemLocation.ProjectFolder"/>, <see cref="ItemLocation.LayoutFolder"/>).
        /// </param>
        public void RemoveConnectionFile(ILayoutDocument lay, ItemLocation location = ItemLocation.CurrentFolder)
        {
            // ProjectFolder removes the layout's stream, named by its title, from the shared
            // experiment file, which stays cached; this may first create and cache that file.
            // LayoutFolder only drops the cache entry.
            ItemLocation loc = Configuration.Instance.ConnectionFileLocation;
            if (location != ItemLocation.CurrentFolder)
            {
                loc = location;
            }

            switch (loc)
            {
                case ItemLocation.ProjectFolder:
                    {
                        this.GetConnectionFile(lay, ItemLocation.ProjectFolder)?.RemoveConnectionStream(lay.Title);
                        break;
                    }

                case ItemLocation.LayoutFolder:
                    {
                        this.layoutConnectionFiles?.Remove(lay);
                        break;
                    }
            }
        }

        /// <summary>  
        /// Opens a connection file for a specified experiment location and adds it to the appropriate connection file cache.  
        /// </summary>  
        /// <param name="path">The file path to open.</param>  
        /// <param name="loc">The storage location type (project folder or layout folder).</param>  
        /// <returns>The opened ConnectionFile if successful, otherwise null.</returns>  
        internal ConnectionFile OpenConnectionFile(string path, ItemLocation loc)
        {
            // Handles the project folder only; any other location returns null. Open is told
            // whether the path exists yet.
            ConnectionFile connectionFile = null;
            if (loc == ItemLocation.ProjectFolder)
            {
                connectionFile = new ConnectionFile(path, loc);
                connectionFile.Open(File.Exists(path) == false, loc);
                IDSExperiment experiment = LayouterExperimentAccess.Instance.ActiveExperiment;
                if (experiment != null)
                {
                    // Removed first because Add throws on an existing key, so the new file
                    // replaces the cached one. Without an active experiment the file is opened but
                    // not cached.
                    this.experimentConnectionFiles.Remove(experiment);
                    this.experimentConnectionFiles.Add(experiment, connectionFile);
                }
            }

            return connectionFile;
        }

        /// <summary>
        /// Gets the singleton instance of <see cref="ConnectionFileProvider"/>.
        /// </summary>
        public static ConnectionFileProvider Instance { get; } = new ConnectionFileProvider();
    }
}
