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
}
