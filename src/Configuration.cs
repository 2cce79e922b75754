/*
 * Provides one lazily created configuration object, loaded by reflection from
 * XDeskLayouterConfiguration.dll in the directory of XDeskLayouterHelpers.LayouterPath. Any
 * exception during loading is written to the trace output and leaves Instance null, so the next
 * access tries again. After Destroy no further load is attempted and Instance stays null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    ///     Static class encapsulating the singleton pattern for the configuration.
    ///     The configuration assembly XDeskLayouterConfiguration.dll is loaded at runtime and creates the instance itself.
    /// </summary>
    internal static class Configuration
    {
        private static IXDeskLayouterConfiguration configurationInstance;

        private static bool destroyed;

        /// <summary>
        ///     Static instance of torneTec.Visualization.Layouter.XDeskLayouterConfiguration
        /// </summary>
        public static IXDeskLayouterConfiguration Instance
        {
            get
            {
                if (configurationInstance == null && !destroyed)
                {
                    try
                    {
                        var path = XDeskLayouterHelpers.LayouterPath;
                        path = Path.GetDirectoryName(path);
                        if (path != null)
                        {
                            path = Path.Combine(path, "XDeskLayouterConfiguration.dll");
                            var configurationInstanceAssembly = Assembly.LoadFrom(path);
                            var configurationType = configurationInstanceAssembly.GetType("torneTec.Visualization.Layouter.Configuration");
                            if (configurationType != null)
                            {
                                // The true argument lets Activator use a non-public parameterless
                                // constructor; the 'as' cast yields null if the created object
                                // does not implement IXDeskLayouterConfiguration.
                                var configurationInstanceInternal = Activator.CreateInstance(configurationType, true);
                                if (configurationInstanceInternal != null)
                                {
                                    configurationInstance = configurationInstanceInternal as IXDeskLayouterConfiguration;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the message is traced; the exception is swallowed and the getter
                        // returns null.
                        Trace.WriteLine(e.Message);
                    }
                }

                return configurationInstance;
            }
        }

        internal static void Destroy()
        {
            if (!destroyed)
            {
                // Once the flag is set the getter skips loading for good, since nothing shown here
                // clears it again.
                destroyed = true;
                configurationInstance = null;
            }
        }
    }
}
