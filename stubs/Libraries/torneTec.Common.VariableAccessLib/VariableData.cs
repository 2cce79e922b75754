// Stand-in for torneTec.Common.VariableAccessLib (the XDesk frame's variable access library): the variables,
// variable lists and accessors the variable access manager hands out.
namespace torneTec.Common.VariableAccessLib
{
    /// <summary>
    /// A variable on a platform; its serialization path is "device://path", that of a mapping to it "mapping:device://path".
    /// </summary>
    public class VaVariableInfo : IVaVariableInfo, IVaDeviceVariableInfo, IVariablePathSerialization
    {
        /// <summary>The start of the serialization path of a mapping variable.</summary>
        internal const string MappingPrefix = "mapping:";

        private const string Separator = "://";

        /// <summary>
        /// Creates a variable.
        /// </summary>
        /// <param name="deviceName">The device name (the platform's unique id).</param>
        /// <param name="deviceDisplayName">The display name of the platform.</param>
        /// <param name="path">The path of the variable on the platform.</param>
        /// <param name="originalElement">The variable's element in the variable description; <c>null</c> if it is not there.</param>
        public VaVariableInfo(string deviceName, string deviceDisplayName, string path, object originalElement)
        {
            DeviceName = deviceName ?? string.Empty;
            DeviceDisplayName = deviceDisplayName;
            Path = path ?? string.Empty;
            OriginalElement = originalElement;
        }

        /// <inheritdoc />
        public string DeviceName { get; }

        /// <inheritdoc />
        public string DeviceDisplayName { get; }

        /// <inheritdoc />
        public string Path { get; }

        /// <inheritdoc />
        public object OriginalElement { get; }

        /// <inheritdoc />
        public object AutomationObject
        {
            get { return this; }
        }

        /// <inheritdoc />
        public string CurrentVariableSerializationPath
        {
            get { return (IsMappingVariableInfo ? MappingPrefix : string.Empty) + GetSerializationPath(DeviceName, Path); }
        }

        /// <inheritdoc />
        public bool IsMappingVariableInfo { get; set; }

        /// <inheritdoc />
        public bool IsMappingValid { get; set; }

        /// <summary>
        /// Returns the serialization path of the variable <paramref name="path"/> on <paramref name="deviceName"/>.
        /// </summary>
        public static string GetSerializationPath(string deviceName, string path)
        {
            return deviceName + Separator + path;
        }

        /// <summary>
        /// Splits a serialization path into device name and variable path; returns <c>false</c> if it is none.
        /// </summary>
        public static bool TryParseSerializationPath(string identifier, out string deviceName, out string path)
        {
            deviceName = null;
            path = null;
            int index = identifier?.IndexOf(Separator, StringComparison.Ordinal) ?? -1;
            if (index <= 0 || index + Separator.Length >= identifier.Length)
            {
                return false;
            }

            deviceName = identifier.Substring(0, index);
            path = identifier.Substring(index + Separator.Length);
            return true;
        }

        /// <summary>
        /// Returns the serialization path.
        /// </summary>
        public override string ToString()
        {
            return CurrentVariableSerializationPath;
        }
    }

    /// <summary>
    /// A list of variables.
    /// </summary>
    public class VaVariableInfos : IVaVariableInfos
    {
        private readonly List<IVaVariableInfo> items;

        /// <summary>
        /// Creates the list from <paramref name="variableInfos"/>.
        /// </summary>
        public VaVariableInfos(IEnumerable<IVaVariableInfo> variableInfos)
        {
            items = new List<IVaVariableInfo>(variableInfos);
        }

        /// <inheritdoc />
        public int Count
        {
            get { return items.Count; }
        }

        /// <inheritdoc />
        public IVaVariableInfo Item(int index)
        {
            return items[index];
        }
    }

    /// <summary>
    /// The variables of a data object.
    /// </summary>
    public class VaVariableDataObject : IVaVariableDataObject
    {
        /// <summary>
        /// Creates the object for <paramref name="variableInfos"/>.
        /// </summary>
        public VaVariableDataObject(IVaVariableInfos variableInfos)
        {
            VariableInfos = variableInfos;
        }

        /// <inheritdoc />
        public IVaVariableInfos VariableInfos { get; }
    }

    /// <summary>
    /// The access of an instrument to a variable; created by <see cref="VaVariableAccessManager.CreateVariableAccessor"/>.
    /// </summary>
    public class VaVariableAccessor : IVaVariableAccessor, IVaVariableAccessorModification
    {
        private readonly VaVariableAccessManager manager;

        internal VaVariableAccessor(VaVariableAccessManager manager, IVaVariableInfo variableInfo)
        {
            this.manager = manager;
            VariableInfo = variableInfo;
        }

        /// <inheritdoc />
        public IVaVariableInfo VariableInfo { get; private set; }

        /// <inheritdoc />
        public void SwitchDevice(string deviceName)
        {
            if (VariableInfo is IVaDeviceVariableInfo device && device.DeviceName != deviceName)
            {
                VariableInfo = manager.GetVariableInfo(VaVariableInfo.GetSerializationPath(deviceName, device.Path));
                manager.OnAccessorDeviceSwitched(this);
            }
        }
    }
}
