/*
 * Holds fixed strings for connection files: two file extensions, a set of short keys for names,
 * types and versions, and a root name for the XML form.
 */
namespace torneTec.Visualization.Layouter
{
    internal static class ConnectionFileStrings
    {
        /// <summary>
        /// The current extension ends in x and the older one does not, so a caller can tell the two
        /// formats apart.
        /// </summary>
        public static string ConnectionFileExtension => ".conx";

        public static string ConnectionFileExtensionOld => ".con";

        public static string ConnectionIdentifier => "Identifier";

        public static string ConnectionKey => "Key";

        public static string ConnectionString => "Connection";

        public static string ExperimentString => "Experiment";

        public static string InstrumentString => "Instrument";

        public static string LayoutString => "Layout";

        public static string NameString => "Name";

        public static string ProjectString => "Project";

        public static string TypeString => "Type";

        public static string Version => "Version";

        public static string XMLFileRootName => "xDeskConnectionFile";
    }
}
