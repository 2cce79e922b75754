// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// looks up the localized texts of the property grid attributes in the resources of the assembly they name.
using System.Reflection;
using System.Resources;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Finds a string resource by resource base name, assembly name and key.
    /// </summary>
    internal static class LocalizedResourceLookup
    {
        private static readonly Dictionary<string, ResourceManager> Managers = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// Returns the string stored under <paramref name="resourceKey"/>, or null when there is none.
        /// </summary>
        /// <param name="baseName">The resource base name, e.g. "MyAssembly.Properties.Resources".</param>
        /// <param name="assemblyName">The simple name of the assembly holding the resources.</param>
        /// <param name="resourceKey">The key of the string.</param>
        public static string GetString(string baseName, string assemblyName, string resourceKey)
        {
            if (string.IsNullOrEmpty(baseName) || string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(resourceKey))
            {
                return null;
            }

            ResourceManager manager = GetManager(baseName, assemblyName);
            if (manager == null)
            {
                return null;
            }

            try
            {
                return manager.GetString(resourceKey);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private static ResourceManager GetManager(string baseName, string assemblyName)
        {
            string cacheKey = assemblyName + "|" + baseName;
            lock (Managers)
            {
                if (!Managers.TryGetValue(cacheKey, out ResourceManager manager))
                {
                    Assembly assembly = FindAssembly(assemblyName);
                    manager = assembly == null ? null : new ResourceManager(baseName, assembly);
                    Managers[cacheKey] = manager;
                }
                return manager;
            }
        }

        private static Assembly FindAssembly(string assemblyName)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }

            try
            {
                return Assembly.Load(assemblyName);
            }
            catch (IOException)
            {
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The text stored under a key in the named resources of a named assembly: the text of a localizable property
    /// grid attribute.
    /// </summary>
    internal sealed class LocalizedText
    {
        private readonly string resourceKey;
        private readonly string baseName;
        private readonly string assemblyName;
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedText"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the text.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizedText(string resourceKey, string baseName, string assemblyName)
        {
            this.resourceKey = resourceKey;
            this.baseName = baseName;
            this.assemblyName = assemblyName;
        }

        /// <summary>
        /// Gets the text, looked up on first use (the resource key when the resources do not have it).
        /// </summary>
        public string Text
        {
            get { return this.text ??= this.Find() ?? this.resourceKey; }
        }

        /// <summary>
        /// Looks the text up; null when the resources do not have it.
        /// </summary>
        public string Find()
        {
            return LocalizedResourceLookup.GetString(this.baseName, this.assemblyName, this.resourceKey);
        }
    }
}
