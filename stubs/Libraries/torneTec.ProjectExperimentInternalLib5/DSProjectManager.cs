// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the project manager of the
// frame stand-in with one project in a folder and its experiments. Projects and experiments are navigator items
// (DSNavigatorItem); the project manager raises the IDSProjectManagerEvents to the sinks advised at it and asks the
// registered components (IDSProjectExperimentSupport) for their project and experiment information. Files in the
// project folder: Project.xml (the components' project information), and per experiment a folder with
// Experiment.xml (navigator items and the components' experiment information) and LocalSettings.xml; the experiment
// folder is the storage folder of the components' files.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// The project manager: opens, saves and closes a project and raises the events of its experiments and items.
    /// </summary>
    public class DSProjectManager : DSConnectionPointContainer, IDSProjectManager6
    {
        private const string ProjectFileName = "Project.xml";
        private const string ExperimentFileName = "Experiment.xml";
        private const string LocalSettingsFileName = "LocalSettings.xml";

        private readonly List<Registration> components = new List<Registration>();
        private readonly List<object> icons = new List<object>();
        private readonly List<IntPtr> overlayIcons = new List<IntPtr>();
        private int nextId = 1;

        /// <summary>Initializes a new instance of the <see cref="DSProjectManager"/> class.</summary>
        public DSProjectManager()
            : base(typeof(IDSProjectManagerEvents))
        {
            this.LocalSettings = new DSLocalExperimentSettings();
        }

        /// <summary>Occurs when a view of the navigator items should be redrawn (RefreshViews, added or removed items).</summary>
        public event EventHandler ViewsRefreshRequested;

        /// <summary>Gets the open project, or null.</summary>
        public DSProject ActiveProject { get; private set; }

        /// <summary>Gets the active experiment of the open project, or null.</summary>
        public DSExperiment ActiveExperiment { get; private set; }

        /// <summary>Gets the local settings of the active experiment (a service of the frame).</summary>
        public DSLocalExperimentSettings LocalSettings { get; }

        /// <summary>Registers a component: its name, the caption of its root folder in each experiment and its support.</summary>
        /// <param name="componentName">The component's name (IDSNavigatorItem.ComponentName of its items).</param>
        /// <param name="rootFolderName">The name of the component's root folder item.</param>
        /// <param name="support">The component's project and experiment support, or null.</param>
        public void RegisterComponent(string componentName, string rootFolderName, IDSProjectExperimentSupport support)
        {
            this.components.Add(new Registration(componentName, rootFolderName, support));
        }

        /// <summary>Removes all component registrations.</summary>
        public void UnregisterComponents()
        {
            this.components.Clear();
        }

        /// <inheritdoc/>
        public IDSNavigatorItem NewItem()
        {
            return new DSNavigatorItem(this.nextId++);
        }

        /// <inheritdoc/>
        public void RefreshViews()
        {
            this.ViewsRefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public int AddIcon(object icon)
        {
            this.icons.Add(icon);
            return 100 + this.icons.Count - 1;
        }

        /// <inheritdoc/>
        public int AddOverlayIcon(IntPtr icon)
        {
            this.overlayIcons.Add(icon);
            return this.overlayIcons.Count - 1;
        }

        /// <summary>
        /// Opens the project in the folder with the given experiment, creating folder, project and experiment when they
        /// do not exist, and makes the experiment the active one. Raises the create events for a new project or
        /// experiment and the load events, reads the components' information and inserts their items.
        /// </summary>
        /// <param name="projectFolder">The project folder.</param>
        /// <param name="experimentName">The experiment's name.</param>
        /// <returns>The project.</returns>
        public DSProject OpenProject(string projectFolder, string experimentName)
        {
            projectFolder = Path.GetFullPath(projectFolder);
            bool newProject = !File.Exists(Path.Combine(projectFolder, ProjectFileName));
            DSProject project = new DSProject(this.nextId++, projectFolder);
            if (newProject)
            {
                this.RaiseProject(project, UpdateReason.Create, true);
                Directory.CreateDirectory(projectFolder);
                this.ActiveProject = project;
                project.Stream.Save(Path.Combine(projectFolder, ProjectFileName));
                this.RaiseProject(project, UpdateReason.Create, false);
            }

            this.ActiveProject = project;
            this.RaiseProject(project, UpdateReason.Load, true);
            if (!newProject)
            {
                project.Stream = DSSerializeStream.Load(Path.Combine(projectFolder, ProjectFileName), "Project");
            }

            this.ForEachComponentSection(project.Stream, (support, stream) => support.ReadProjectInformation(stream));
            this.RaiseProject(project, UpdateReason.Load, false);
            this.Sinks.ToList().ForEach(sink => (sink as IDSProjectManagerEvents4)?.ProjectActionFinished(project, UpdateReason.Load, 0));

            string experimentFolder = Path.Combine(projectFolder, experimentName);
            DSExperiment experiment = new DSExperiment(this.nextId++, this, project, experimentName, experimentFolder);
            project.AddChild(experiment);
            bool newExperiment = !File.Exists(Path.Combine(experimentFolder, ExperimentFileName));
            if (newExperiment)
            {
                this.RaiseExperiment(experiment, UpdateReason.Create, true);
                Directory.CreateDirectory(experimentFolder);
                this.CreateRootItems(experiment);
                this.RaiseExperiment(experiment, UpdateReason.Create, false);
            }
            else
            {
                DSSerializeStream stream = DSSerializeStream.Load(Path.Combine(experimentFolder, ExperimentFileName), experimentName);
                experiment.Stream = stream;
                this.ReadItems(stream, experiment);
                this.CreateRootItems(experiment);
            }

            this.LocalSettings.Load(Path.Combine(experimentFolder, LocalSettingsFileName), experimentName);
            this.ActiveExperiment = experiment;
            SetActivated(experiment, 1);
            this.RaiseExperiment(experiment, UpdateReason.Load, true);
            this.ForEachComponentSection(experiment.Stream, (support, stream) => support.ReadExperimentInformation(stream));
            foreach (Registration component in this.components.Where(c => c.Support != null))
            {
                foreach (DSNavigatorItem item in Descendants(experiment).Where(i => i.ComponentName == component.Name))
                {
                    component.Support.InsertItem(item, item.Parent, 0);
                }
            }

            this.RaiseExperiment(experiment, UpdateReason.Load, false);
            this.Sinks.ToList().ForEach(sink => (sink as IDSProjectManagerEvents4)?.ExperimentActionFinished(experiment, UpdateReason.Load, 0));
            this.RefreshViews();
            return project;
        }

        /// <summary>
        /// Saves the open project: raises the save events of the active experiment, asks the components for their
        /// project and experiment information and writes the project and experiment files.
        /// </summary>
        public void SaveProject()
        {
            DSProject project = this.ActiveProject;
            DSExperiment experiment = this.ActiveExperiment;
            if (project == null)
            {
                return;
            }

            if (experiment != null)
            {
                this.RaiseExperiment(experiment, UpdateReason.Save, true);
            }

            project.Stream = new DSSerializeStream("Project");
            this.ForEachComponentSection(project.Stream, (support, stream) => support.SaveProjectInformation(stream), true);
            project.Stream.Save(Path.Combine(project.ProjectFolder, ProjectFileName));
            if (experiment != null)
            {
                DSSerializeStream stream = new DSSerializeStream(experiment.Name);
                stream.NewSection("Items");
                foreach (DSNavigatorItem child in experiment.Children)
                {
                    this.WriteItem(stream, child, project.ProjectFolder);
                }

                stream.CloseSection();
                this.ForEachComponentSection(stream, (support, s) => support.SaveExperimentInformation(s), true);
                experiment.Stream = stream;
                Directory.CreateDirectory(experiment.StorageFolder);
                stream.Save(Path.Combine(experiment.StorageFolder, ExperimentFileName));
                experiment.Modified = 0;
                this.RaiseExperiment(experiment, UpdateReason.Save, false);
                this.LocalSettings.Save();
            }
        }

        /// <summary>
        /// Closes the open project: raises the close events of the active experiment and of the project, then writes
        /// the local settings of the experiment (the components write into them while closing).
        /// </summary>
        public void CloseProject()
        {
            DSProject project = this.ActiveProject;
            DSExperiment experiment = this.ActiveExperiment;
            if (project == null)
            {
                return;
            }

            if (experiment != null)
            {
                this.RaiseExperiment(experiment, UpdateReason.Close, true);
                this.RaiseExperiment(experiment, UpdateReason.Close, false);
                this.LocalSettings.Save();
                SetActivated(experiment, 0);
                this.ActiveExperiment = null;
            }

            this.RaiseProject(project, UpdateReason.Close, true);
            this.RaiseProject(project, UpdateReason.Close, false);
            this.LocalSettings.Clear();
            this.ActiveProject = null;
            this.RefreshViews();
        }

        /// <summary>Adds an item below a parent of the project: normalizes a file item's path and raises the add events.</summary>
        internal void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent, ItemScope scope)
        {
            if (item is not DSNavigatorItem newItem || parent is not DSNavigatorItem parentItem)
            {
                throw new ArgumentException("The item and its parent must be navigator items of the project manager.");
            }

            // a file is kept as file name and storage folder
            if (!string.IsNullOrEmpty(newItem.Name) && Path.IsPathRooted(newItem.Name))
            {
                string fullPath = newItem.Name;
                newItem.StoragePath = Path.GetDirectoryName(fullPath);
                newItem.Name = Path.GetFileName(fullPath);
            }

            // an item added below a component's item belongs to that component
            if (string.IsNullOrEmpty(newItem.ComponentName))
            {
                newItem.ComponentName = parentItem.ComponentName;
            }

            foreach (IDSProjectManagerEvents sink in this.Sinks)
            {
                sink.ItemAdding(newItem, scope);
            }

            parentItem.AddChild(newItem);
            this.Track(newItem);
            newItem.Activated = parentItem.Activated;
            foreach (IDSProjectManagerEvents sink in this.Sinks)
            {
                sink.ItemAdded(newItem);
            }

            this.MarkModified();
            this.RefreshViews();
        }

        /// <summary>Finds the item below the given one that matches the pattern as the filter says.</summary>
        internal static IDSNavigatorItem FindItem(DSNavigatorItem root, IDSNavigatorItem pattern, int filter)
        {
            if (pattern == null)
            {
                return null;
            }

            string name = pattern.Name ?? string.Empty;
            string storagePath = pattern.StoragePath;
            if (Path.IsPathRooted(name))
            {
                storagePath = Path.GetDirectoryName(name);
                name = Path.GetFileName(name);
            }

            StringComparison comparison = (filter & (int)FilterFlags.FLTR_SORT_BYNAME) != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Descendants(root).FirstOrDefault(item =>
                ((filter & (int)FilterFlags.FLTR_GETFILE) == 0 || string.Equals(item.Name, name, comparison))
                && ((filter & (int)FilterFlags.FLTR_TYPE) == 0 || item.Type == pattern.Type)
                && ((filter & (int)FilterFlags.FLTR_STORAGE_PATH) == 0 || SamePath(item.StoragePath, storagePath)));
        }

        /// <summary>Gets the items below the given one, parents before their children.</summary>
        internal static IEnumerable<DSNavigatorItem> Descendants(DSNavigatorItem root)
        {
            foreach (DSNavigatorItem child in root.Children.ToList())
            {
                yield return child;
                foreach (DSNavigatorItem grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>Gets the root folder item of a component in an experiment, creating it when missing.</summary>
        internal DSNavigatorItem GetRootItem(DSExperiment experiment, string componentName)
        {
            DSNavigatorItem root = experiment.Children.FirstOrDefault(c => c.Type == ItemType.ITM_ROOT && c.ComponentName == componentName);
            if (root == null)
            {
                Registration registration = this.components.FirstOrDefault(c => c.Name == componentName);
                root = new DSNavigatorItem(this.nextId++)
                {
                    Type = ItemType.ITM_ROOT,
                    ComponentName = componentName,
                    Name = registration?.RootFolderName ?? componentName,
                    DisplayName = registration?.RootFolderName ?? componentName,
                    StoragePath = experiment.StorageFolder,
                    Flags = (int)ItemFlags.FLAG_SORT_BYNAME,
                    Activated = experiment.Activated,
                };
                experiment.AddChild(root);
                this.Track(root);
            }

            return root;
        }

        private static bool SamePath(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            {
                return string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b);
            }

            return string.Equals(Path.GetFullPath(a).TrimEnd('/', '\\'), Path.GetFullPath(b).TrimEnd('/', '\\'), StringComparison.Ordinal);
        }

        private static void SetActivated(DSNavigatorItem item, int activated)
        {
            item.Activated = activated;
            foreach (DSNavigatorItem child in Descendants(item))
            {
                child.Activated = activated;
            }
        }

        private IEnumerable<IDSProjectManagerEvents> Sinks => this.GetSinks<IDSProjectManagerEvents>(typeof(IDSProjectManagerEvents));

        private void MarkModified()
        {
            if (this.ActiveExperiment != null && this.ActiveExperiment.Modified == 0)
            {
                this.ActiveExperiment.Modified = 1;
            }
        }

        private void CreateRootItems(DSExperiment experiment)
        {
            foreach (Registration component in this.components)
            {
                this.GetRootItem(experiment, component.Name);
            }
        }

        private void Track(DSNavigatorItem item)
        {
            item.Removed -= this.OnItemRemoved;
            item.Removed += this.OnItemRemoved;
        }

        private void OnItemRemoved(DSNavigatorItem item, int flags)
        {
            int fileDeleted = flags & 1;
            this.components.FirstOrDefault(c => c.Name == item.ComponentName)?.Support?.RemoveItem(item);
            foreach (IDSProjectManagerEvents sink in this.Sinks)
            {
                sink.ItemRemoved(item, ItemScope.Experiment, fileDeleted);
            }

            this.MarkModified();
            this.RefreshViews();
        }

        private void RaiseProject(DSProject project, UpdateReason reason, bool updating)
        {
            foreach (IDSProjectManagerEvents sink in this.Sinks)
            {
                if (updating)
                {
                    sink.ProjectUpdating(project, reason);
                }
                else
                {
                    sink.ProjectUpdated(project, reason);
                }
            }
        }

        private void RaiseExperiment(DSExperiment experiment, UpdateReason reason, bool updating)
        {
            foreach (IDSProjectManagerEvents sink in this.Sinks)
            {
                if (updating)
                {
                    sink.ExperimentUpdating(experiment, reason);
                }
                else
                {
                    sink.ExperimentUpdated(experiment, reason);
                }
            }
        }

        /// <summary>Hands each component with support its section of a stream (created when written).</summary>
        private void ForEachComponentSection(DSSerializeStream stream, Action<IDSProjectExperimentSupport, IDSSerialize> action, bool create = false)
        {
            foreach (Registration component in this.components.Where(c => c.Support != null))
            {
                stream.Rewind();
                string name = "Components";
                stream.OpenSection(ref name);
                name = component.Name;
                if (create)
                {
                    stream.NewSection(name);
                }
                else
                {
                    stream.OpenSection(ref name);
                }

                action(component.Support, stream);
                stream.Rewind();
            }
        }

        private void WriteItem(DSSerializeStream stream, DSNavigatorItem item, string projectFolder)
        {
            stream.NewSection("Item" + item.UniqueID);
            stream.WriteData("UniqueID", item.UniqueID);
            stream.WriteData("Type", item.Type);
            stream.WriteData("Name", item.Name);
            stream.WriteData("DisplayName", item.DisplayName);
            stream.WriteData("ComponentName", item.ComponentName);
            string storagePath = item.StoragePath ?? string.Empty;
            if (storagePath.StartsWith(projectFolder, StringComparison.Ordinal))
            {
                storagePath = "$(Project)" + storagePath.Substring(projectFolder.Length);
            }

            stream.WriteData("StoragePath", storagePath);
            stream.WriteData("Flags", item.Flags);
            stream.WriteData("ExternalSourcePath", item.ExternalSourcePath);
            stream.WriteData("Icon", item.Icon);
            stream.WriteData("InfoText", item.InfoText);
            stream.WriteData("DependencyOrderPosition", item.DependencyOrderPosition);
            stream.WriteData("OverlayImage", item.OverlayImage);
            foreach (DSNavigatorItem child in item.Children)
            {
                this.WriteItem(stream, child, projectFolder);
            }

            stream.CloseSection();
        }

        private void ReadItems(DSSerializeStream stream, DSExperiment experiment)
        {
            stream.Rewind();
            string name = "Items";
            if (stream.OpenSection(ref name) == 0)
            {
                this.ReadChildren(stream, experiment, experiment.ProjectItem.ProjectFolder);
            }

            stream.Rewind();
        }

        private void ReadChildren(DSSerializeStream stream, DSNavigatorItem parent, string projectFolder)
        {
            string name = string.Empty;
            while (stream.OpenSection(ref name) == 0)
            {
                T Read<T>(string key, T fallback)
                {
                    string k = key;
                    stream.ReadData(ref k, out object value);
                    return value is T typed ? typed : fallback;
                }

                int id = Read("UniqueID", this.nextId);
                this.nextId = Math.Max(this.nextId, id + 1);
                DSNavigatorItem item = new DSNavigatorItem(id)
                {
                    Type = Read("Type", 0),
                    Name = Read("Name", string.Empty),
                    DisplayName = Read("DisplayName", string.Empty),
                    ComponentName = Read("ComponentName", string.Empty),
                    StoragePath = Read("StoragePath", string.Empty).Replace("$(Project)", projectFolder),
                    Flags = Read("Flags", 0),
                    ExternalSourcePath = Read("ExternalSourcePath", string.Empty),
                    Icon = Read("Icon", 0),
                    InfoText = Read("InfoText", string.Empty),
                    DependencyOrderPosition = Read("DependencyOrderPosition", 0),
                    OverlayImage = Read("OverlayImage", -1),
                };
                parent.AddChild(item);
                this.Track(item);
                this.ReadChildren(stream, item, projectFolder);
                stream.CloseSection();
                name = string.Empty;
            }
        }

        /// <summary>A registered component.</summary>
        private sealed class Registration
        {
            public Registration(string name, string rootFolderName, IDSProjectExperimentSupport support)
            {
                this.Name = name;
                this.RootFolderName = rootFolderName;
                this.Support = support;
            }

            public string Name { get; }

            public string RootFolderName { get; }

            public IDSProjectExperimentSupport Support { get; }
        }
    }

    /// <summary>
    /// A project of the project manager: a navigator item (the top of the tree) with its folder.
    /// </summary>
    public class DSProject : DSNavigatorItem, IDSProject
    {
        /// <summary>Initializes a new instance of the <see cref="DSProject"/> class.</summary>
        /// <param name="uniqueId">The item id.</param>
        /// <param name="projectFolder">The project folder.</param>
        public DSProject(int uniqueId, string projectFolder)
            : base(uniqueId)
        {
            this.ProjectFolder = projectFolder;
            this.Type = ItemType.ITEM_TYPE_PROJECT;
            this.Name = Path.GetFileName(projectFolder.TrimEnd('/', '\\'));
            this.DisplayName = this.Name;
            this.StoragePath = projectFolder;
        }

        /// <summary>Gets the project folder.</summary>
        public string ProjectFolder { get; }

        /// <summary>Gets the folder that holds the project folder.</summary>
        public string ProjectRoot => Path.GetDirectoryName(this.ProjectFolder.TrimEnd('/', '\\'));

        /// <summary>Gets or sets the components' project information.</summary>
        public DSSerializeStream Stream { get; set; } = new DSSerializeStream("Project");

        /// <summary>Gets the project manager the project belongs to (set by its experiments).</summary>
        internal DSProjectManager Manager { get; set; }

        /// <inheritdoc/>
        public void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent)
        {
            this.Manager.AddItem(item, parent ?? this, ItemScope.Project);
        }

        /// <inheritdoc/>
        public IDSNavigatorItem GetItem(IDSNavigatorItem pattern, int filter, int reserved)
        {
            return DSProjectManager.FindItem(this, pattern, filter);
        }
    }

    /// <summary>
    /// An experiment of a project: a navigator item with its storage folder.
    /// </summary>
    public class DSExperiment : DSNavigatorItem, IDSExperiment
    {
        private readonly DSProjectManager manager;

        /// <summary>Initializes a new instance of the <see cref="DSExperiment"/> class.</summary>
        internal DSExperiment(int uniqueId, DSProjectManager manager, DSProject project, string name, string storageFolder)
            : base(uniqueId)
        {
            this.manager = manager;
            this.ProjectItem = project;
            project.Manager = manager;
            this.Type = ItemType.ITEM_TYPE_EXPERIMENT;
            this.Name = name;
            this.DisplayName = name;
            this.StorageFolder = storageFolder;
            this.StoragePath = storageFolder;
            this.Stream = new DSSerializeStream(name);
        }

        /// <summary>Gets the experiment's folder: the storage folder of the components' files.</summary>
        public string StorageFolder { get; }

        /// <summary>Gets the project.</summary>
        public DSProject ProjectItem { get; }

        /// <summary>Gets or sets the components' experiment information.</summary>
        public DSSerializeStream Stream { get; set; }

        /// <inheritdoc/>
        public int Active => this.Activated;

        /// <inheritdoc/>
        public IDSProject Project => this.ProjectItem;

        /// <inheritdoc/>
        public string GetStoragePath(string componentName, string extension, int reserved)
        {
            Directory.CreateDirectory(this.StorageFolder);
            return this.StorageFolder;
        }

        /// <inheritdoc/>
        public IDSNavigatorItem GetRootItem(string componentName, string extension)
        {
            return this.manager.GetRootItem(this, componentName);
        }

        /// <inheritdoc/>
        public void AddItem(IDSNavigatorItem item, IDSNavigatorItem parent)
        {
            this.manager.AddItem(item, parent ?? this, ItemScope.Experiment);
        }

        /// <inheritdoc/>
        public IDSNavigatorItem GetItem(IDSNavigatorItem pattern, int filter, int reserved)
        {
            return DSProjectManager.FindItem(this, pattern, filter);
        }

        /// <inheritdoc/>
        public int Contains(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return 0;
            }

            string full = Path.GetFullPath(fileName);
            return DSProjectManager.Descendants(this).Any(item => !string.IsNullOrEmpty(item.Name)
                && item.Type != ItemType.ITM_ROOT
                && string.Equals(Path.GetFullPath(Path.Combine(item.StoragePath ?? string.Empty, item.Name)), full, StringComparison.Ordinal)) ? 1 : 0;
        }
    }

    /// <summary>
    /// The local (per user) settings of the active experiment, kept in a file of the experiment folder.
    /// </summary>
    public class DSLocalExperimentSettings : IDSLocalExperimentSettings
    {
        private DSSerializeStream stream = new DSSerializeStream(string.Empty);
        private string path;

        /// <summary>Gets the settings stream, positioned at its root section.</summary>
        public IDSSerialize Stream
        {
            get
            {
                this.stream.Rewind();
                return this.stream;
            }
        }

        /// <summary>Reads the settings from a file (empty when it does not exist) and keeps the file for <see cref="Save"/>.</summary>
        public void Load(string file, string streamName)
        {
            this.path = file;
            this.stream = DSSerializeStream.Load(file, streamName);
        }

        /// <summary>Writes the settings to their file.</summary>
        public void Save()
        {
            if (this.path != null)
            {
                this.stream.Save(this.path);
            }
        }

        /// <summary>Forgets the settings (no experiment is active).</summary>
        public void Clear()
        {
            this.path = null;
            this.stream = new DSSerializeStream(string.Empty);
        }
    }
}
