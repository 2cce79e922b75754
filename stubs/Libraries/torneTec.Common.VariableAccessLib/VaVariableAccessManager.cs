// Stand-in for torneTec.Common.VariableAccessLib (the XDesk frame's variable access library, COM-style): the
// variable access manager with its platforms, variables, recorded data items and platform replacements, held in
// memory. It is a connection point container (the project manager's DSConnectionPointContainer) that calls the sinks
// advised for IVaVariableAccessManagerEvents and IVaVariableAccessorConflictComEvents.
using torneTec.Visualization.Common.Elements;
using torneTec.Common.VariableAccessLib.COMEvents;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Common.VariableAccessLib
{
    /// <summary>
    /// The variable access manager.
    /// </summary>
    public class VaVariableAccessManager : DSConnectionPointContainer, IVaVariableAccessManager, IVaDeviceNameReplacement, IConnectionConverter
    {
        private readonly Dictionary<string, string> platforms = new Dictionary<string, string>();
        private readonly Dictionary<string, VaVariableInfo> variables = new Dictionary<string, VaVariableInfo>();
        private readonly List<string> recordedDataItems = new List<string>();
        private readonly Dictionary<string, string> deviceNameReplacements = new Dictionary<string, string>();

        /// <summary>
        /// Creates an empty manager.
        /// </summary>
        public VaVariableAccessManager()
            : base(typeof(IVaVariableAccessManagerEvents), typeof(IVaVariableAccessorConflictComEvents))
        {
        }

        /// <inheritdoc />
        public bool IsConnectionConversionPossible { get; set; } = true;

        /// <inheritdoc />
        public string[] RecordedDataItemNames
        {
            get { return recordedDataItems.ToArray(); }
        }

        /// <summary>
        /// Gets the variables of the platforms' variable descriptions.
        /// </summary>
        public IEnumerable<VaVariableInfo> Variables
        {
            get { return variables.Values; }
        }

        /// <inheritdoc />
        public string[] SourceDeviceNames
        {
            get { return deviceNameReplacements.Keys.ToArray(); }
        }

        /// <summary>
        /// Adds a platform (device).
        /// </summary>
        public void AddPlatform(string deviceName, string displayName)
        {
            platforms[deviceName] = displayName;
        }

        /// <summary>
        /// Adds a variable to the variable description of a platform and returns it.
        /// </summary>
        public IVaVariableInfo AddVariable(string deviceName, string path)
        {
            if (!platforms.TryGetValue(deviceName, out string displayName))
            {
                throw new ArgumentException("Unknown platform '" + deviceName + "'.", nameof(deviceName));
            }

            VaVariableInfo variableInfo = new VaVariableInfo(deviceName, displayName, path, path);
            variables[variableInfo.CurrentVariableSerializationPath] = variableInfo;
            return variableInfo;
        }

        /// <summary>
        /// Adds a recorded data item (measurement).
        /// </summary>
        public void AddRecordedDataItem(string name)
        {
            if (!recordedDataItems.Contains(name))
            {
                recordedDataItems.Add(name);
            }
        }

        /// <inheritdoc />
        public void Initialize(object application, string productName, string mode)
        {
        }

        /// <inheritdoc />
        public void Destroy()
        {
            Clear();
            ClearSinks();
        }

        /// <inheritdoc />
        public void Clear()
        {
            platforms.Clear();
            variables.Clear();
            recordedDataItems.Clear();
            deviceNameReplacements.Clear();
        }

        /// <inheritdoc />
        public IVaVariableInfo GetVariableInfo(string identifier)
        {
            if (identifier != null && variables.TryGetValue(identifier, out VaVariableInfo known))
            {
                return known;
            }

            if (identifier != null && identifier.StartsWith(VaVariableInfo.MappingPrefix, StringComparison.Ordinal))
            {
                // a mapping is valid while the variable it maps to is in the variable description
                return GetVariableInfo(identifier.Substring(VaVariableInfo.MappingPrefix.Length)) is VaVariableInfo target
                    ? new VaVariableInfo(target.DeviceName, target.DeviceDisplayName, target.Path, target.OriginalElement) { IsMappingVariableInfo = true, IsMappingValid = target.OriginalElement != null }
                    : null;
            }

            if (!VaVariableInfo.TryParseSerializationPath(identifier, out string deviceName, out string path))
            {
                return null;
            }

            platforms.TryGetValue(deviceName, out string displayName);
            return new VaVariableInfo(deviceName, displayName, path, null);
        }

        /// <inheritdoc />
        public IVaVariableDataObject GetVariableDataObject(object dataObject)
        {
            if (dataObject is IVaVariableInfos infos)
            {
                return new VaVariableDataObject(infos);
            }

            if (!(dataObject is System.Windows.Forms.IDataObject data))
            {
                return null;
            }

            List<IVaVariableInfo> found = new List<IVaVariableInfo>();
            foreach (string format in data.GetFormats())
            {
                object content;
                try
                {
                    content = data.GetData(format);
                }
                catch (Exception)
                {
                    continue;
                }

                switch (content)
                {
                    case IVaVariableInfos list:
                        return new VaVariableDataObject(list);
                    case IVaVariableInfo single:
                        found.Add(single);
                        break;
                    case string text:
                        AddIdentifiers(found, text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case string[] identifiers:
                        AddIdentifiers(found, identifiers);
                        break;
                }

                if (found.Count > 0)
                {
                    return new VaVariableDataObject(new VaVariableInfos(found));
                }
            }

            return null;
        }

        /// <inheritdoc />
        public IVaVariableAccessor CreateVariableAccessor(IVaVariableInfo variableInfo)
        {
            VaVariableAccessor accessor = new VaVariableAccessor(this, variableInfo);
            if (IsUnresolved(accessor))
            {
                Raise<IVaVariableAccessorConflictComEvents>(sink => sink.UnresolvedDeviceName(accessor));
            }

            return accessor;
        }

        /// <inheritdoc />
        public string GetTargetDeviceName(string sourceDeviceName)
        {
            return sourceDeviceName != null && deviceNameReplacements.TryGetValue(sourceDeviceName, out string target) ? target : null;
        }

        /// <inheritdoc />
        public void SetTargetDeviceName(string sourceDeviceName, string targetDeviceName)
        {
            deviceNameReplacements[sourceDeviceName] = targetDeviceName;
        }

        /// <inheritdoc />
        public void RemoveAll()
        {
            deviceNameReplacements.Clear();
        }

        /// <summary>
        /// Transmits the data to the platforms: raises OnDataTransmissionPrepare and OnDataTransmissionComplete.
        /// </summary>
        public void TransmitData()
        {
            Raise<IVaVariableAccessManagerEvents>(sink => sink.OnDataTransmissionPrepare());
            Raise<IVaVariableAccessManagerEvents>(sink => sink.OnDataTransmissionComplete());
        }

        /// <summary>
        /// Leaves the edit mode: raises OnLeaveEditMode.
        /// </summary>
        public void LeaveEditMode()
        {
            Raise<IVaVariableAccessManagerEvents>(sink => sink.OnLeaveEditMode());
        }

        /// <summary>
        /// Called by an accessor that was moved to another platform: reports the removed conflict.
        /// </summary>
        internal void OnAccessorDeviceSwitched(VaVariableAccessor accessor)
        {
            if (!IsUnresolved(accessor))
            {
                Raise<IVaVariableAccessorConflictComEvents>(sink => sink.ConflictRemoved(accessor));
            }
        }

        private bool IsUnresolved(IVaVariableAccessor accessor)
        {
            return accessor.VariableInfo is IVaDeviceVariableInfo device && !platforms.ContainsKey(device.DeviceName);
        }

        private void AddIdentifiers(List<IVaVariableInfo> found, IEnumerable<string> identifiers)
        {
            foreach (string identifier in identifiers)
            {
                IVaVariableInfo variableInfo = GetVariableInfo(identifier.Trim());
                if (variableInfo != null)
                {
                    found.Add(variableInfo);
                }
            }
        }
    }
}
