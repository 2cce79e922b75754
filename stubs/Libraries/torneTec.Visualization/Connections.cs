// Stand-in for torneTec.Visualization (the instrument library): the connections of instruments to variables of the
// variable access manager, their import, export, conversion and data-source switching.
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization
{
    /// <summary>
    /// An instrument that can be connected to variables.
    /// </summary>
    public interface IConnectableInstrument
    {
        /// <summary>Gets the instrument's connections.</summary>
        ConnectionObject ConnectionObject { get; }
    }

    /// <summary>
    /// Services of an instrument used by its container's owner.
    /// </summary>
    public interface IInternalInstrumentServices
    {
        /// <summary>Removes the connections whose variable is missing.</summary>
        void RemoveInvalidConnections();
    }

    /// <summary>
    /// One connection of an instrument: the connection point (key), the main variable and further written variables.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>Gets or sets the key of the connection point (null or empty for the instrument's main point).</summary>
        public List<string> Key { get; set; }

        private IVaVariableInfo mainVariable;

        /// <summary>Gets or sets the connected (read) variable (the accessor's variable once the instrument accesses it).</summary>
        public IVaVariableInfo MainVariable
        {
            get { return Accessor?.VariableInfo ?? mainVariable; }
            set { mainVariable = value; Accessor = null; }
        }

        /// <summary>Gets or sets the further variables written by the connection.</summary>
        public List<IVaVariableInfo> AdditionalWriteVariables { get; set; }

        /// <summary>Gets or sets the serialization path of a main variable that could not be resolved.</summary>
        internal string UnresolvedIdentifier { get; set; }

        /// <summary>Gets or sets the accessor through which the instrument accesses the main variable.</summary>
        internal IVaVariableAccessor Accessor { get; set; }

        internal string KeyText
        {
            get { return Key == null || Key.Count == 0 ? string.Empty : string.Join("/", Key); }
        }

        internal ConnectionInfo Clone()
        {
            return new ConnectionInfo
            {
                Key = Key?.ToList(),
                MainVariable = MainVariable,
                AdditionalWriteVariables = AdditionalWriteVariables?.ToList(),
                UnresolvedIdentifier = UnresolvedIdentifier,
            };
        }
    }

    /// <summary>
    /// Arguments of a connection notification.
    /// </summary>
    internal sealed class ConnectionChangedEventArgs : IConnectionChangedEventArgs
    {
        public ConnectionChangedEventArgs(object automationObject, string propertyName, object variable)
        {
            AutomationObject = automationObject;
            PropertyName = propertyName;
            Variable = variable;
        }

        public object AutomationObject { get; }

        public string PropertyName { get; }

        public object Variable { get; }
    }

    /// <summary>
    /// The connections of one instrument.
    /// </summary>
    public sealed class ConnectionObject
    {
        private const string MainPropertyName = "Value";
        private readonly Instrument owner;
        private readonly List<ConnectionInfo> connections = new List<ConnectionInfo>();

        internal ConnectionObject(Instrument owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Gets all connected variables; a connection whose variable is missing gives null.
        /// </summary>
        public IEnumerable<IVaVariableInfo> ConnectedVariables
        {
            get
            {
                List<IVaVariableInfo> result = new List<IVaVariableInfo>();
                foreach (ConnectionInfo connection in connections)
                {
                    if (connection.MainVariable != null || !string.IsNullOrEmpty(connection.UnresolvedIdentifier))
                    {
                        result.Add(connection.MainVariable);
                    }
                    if (connection.AdditionalWriteVariables != null)
                    {
                        result.AddRange(connection.AdditionalWriteVariables);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the data source the instrument shows: empty for the current (online) data, else a measurement's name.
        /// </summary>
        public string DataSource { get; private set; } = string.Empty;

        /// <summary>
        /// Connects the main connection point (or the point with <paramref name="key"/>) to <paramref name="variable"/>.
        /// </summary>
        public void Connect(IVaVariableInfo variable, List<string> key = null)
        {
            ConnectionInfo connection = Find(key);
            if (connection == null)
            {
                connection = new ConnectionInfo { Key = key?.ToList() };
                connections.Add(connection);
            }
            else if (connection.MainVariable != null)
            {
                owner.Container?.RaiseConnectionRemoving(owner, PropertyName(connection), connection.MainVariable);
            }
            connection.MainVariable = variable;
            connection.UnresolvedIdentifier = null;
            Attach(connection);
            owner.Container?.RaiseConnectionAdded(owner, PropertyName(connection), variable);
            owner.Container?.OnModified();
        }

        /// <summary>
        /// Converts connected mapping variables into plain variables; returns the number that could not be converted.
        /// </summary>
        public int ConvertMappingToVariable()
        {
            return Convert(true);
        }

        /// <summary>
        /// Converts connected plain variables into mapping variables; returns the number that could not be converted.
        /// </summary>
        public int ConvertVariableToMapping()
        {
            return Convert(false);
        }

        /// <summary>
        /// Returns copies of the connections, for the connection export.
        /// </summary>
        public List<ConnectionInfo> ExportConnections(bool writeUnconnected)
        {
            List<ConnectionInfo> result = new List<ConnectionInfo>();
            foreach (ConnectionInfo connection in connections)
            {
                if (connection.MainVariable != null || (connection.AdditionalWriteVariables?.Count ?? 0) > 0 || writeUnconnected)
                {
                    result.Add(connection.Clone());
                }
            }
            if (result.Count == 0 && writeUnconnected)
            {
                result.Add(new ConnectionInfo());
            }
            return result;
        }

        /// <summary>
        /// Takes over imported connections: key based ones replace the connection with the same key, identifier based
        /// ones replace all connections. Connections without a variable are dropped unless <paramref name="keepInvalidConnections"/>.
        /// </summary>
        public void ImportConnections(List<ConnectionInfo> importList, ConnectionImportType type, bool keepInvalidConnections)
        {
            if (importList == null)
            {
                return;
            }
            if (type == ConnectionImportType.IdentifierBasedConnections)
            {
                foreach (ConnectionInfo old in connections.ToArray())
                {
                    Remove(old);
                }
            }
            foreach (ConnectionInfo imported in importList)
            {
                if (imported == null || (imported.MainVariable == null && (imported.AdditionalWriteVariables?.Count ?? 0) == 0 && !keepInvalidConnections))
                {
                    continue;
                }
                ConnectionInfo existing = Find(imported.Key);
                if (existing != null)
                {
                    Remove(existing);
                }
                ConnectionInfo connection = imported.Clone();
                Attach(connection);
                connections.Add(connection);
                if (connection.MainVariable != null)
                {
                    owner.Container?.RaiseConnectionAdded(owner, PropertyName(connection), connection.MainVariable);
                }
                else
                {
                    owner.Container?.RaiseConnectionInvalid(owner, PropertyName(connection), null);
                }
            }
            owner.Container?.OnModified();
        }

        /// <summary>
        /// Switches all connections to the data source <paramref name="target"/> (empty: current data).
        /// </summary>
        public void SwitchVariables(string target)
        {
            SetDataSource(target);
        }

        /// <summary>
        /// Switches the connections from the data source <paramref name="source"/> to <paramref name="target"/>.
        /// </summary>
        public void SwitchVariables(string source, string target)
        {
            if (string.Equals(DataSource, source ?? string.Empty, StringComparison.Ordinal))
            {
                SetDataSource(target);
            }
        }

        internal void RemoveInvalidConnections()
        {
            bool changed = false;
            foreach (ConnectionInfo connection in connections.ToArray())
            {
                if (connection.MainVariable == null && !string.IsNullOrEmpty(connection.UnresolvedIdentifier))
                {
                    connections.Remove(connection);
                    changed = true;
                    continue;
                }
                if (connection.MainVariable != null && !IsValid(connection.MainVariable))
                {
                    owner.Container?.RaiseConnectionRemoving(owner, PropertyName(connection), connection.MainVariable);
                    connection.MainVariable = null;
                    changed = true;
                }
                if (connection.AdditionalWriteVariables != null)
                {
                    changed |= connection.AdditionalWriteVariables.RemoveAll(variable => !IsValid(variable)) > 0;
                }
                if (connection.MainVariable == null && (connection.AdditionalWriteVariables?.Count ?? 0) == 0)
                {
                    connections.Remove(connection);
                    changed = true;
                }
            }
            if (changed)
            {
                owner.Container?.OnModified();
            }
        }

        internal void Clear()
        {
            connections.Clear();
            DataSource = string.Empty;
        }

        internal bool HasInvalidConnections()
        {
            return ConnectedVariables.Any(variable => !IsValid(variable));
        }

        internal string Describe()
        {
            List<string> names = new List<string>();
            foreach (ConnectionInfo connection in connections)
            {
                if (connection.MainVariable is IVaDeviceVariableInfo device)
                {
                    names.Add(device.Path);
                }
                else if (!string.IsNullOrEmpty(connection.UnresolvedIdentifier))
                {
                    names.Add("? " + connection.UnresolvedIdentifier);
                }
            }
            string text = string.Join(", ", names);
            return DataSource.Length > 0 && text.Length > 0 ? text + " [" + DataSource + "]" : text;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(DataSource);
            writer.Write(connections.Count);
            foreach (ConnectionInfo connection in connections)
            {
                writer.Write(connection.Key?.Count ?? 0);
                foreach (string part in connection.Key ?? new List<string>())
                {
                    writer.Write(part ?? string.Empty);
                }
                writer.Write(connection.MainVariable != null ? PathOf(connection.MainVariable) : connection.UnresolvedIdentifier ?? string.Empty);
                List<IVaVariableInfo> writes = connection.AdditionalWriteVariables ?? new List<IVaVariableInfo>();
                writer.Write(writes.Count);
                foreach (IVaVariableInfo variable in writes)
                {
                    writer.Write(PathOf(variable));
                }
            }
        }

        internal void Read(BinaryReader reader, Func<string, IVaVariableInfo> resolve)
        {
            connections.Clear();
            DataSource = reader.ReadString();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ConnectionInfo connection = new ConnectionInfo();
                int keyCount = reader.ReadInt32();
                if (keyCount > 0)
                {
                    connection.Key = new List<string>();
                    for (int k = 0; k < keyCount; k++)
                    {
                        connection.Key.Add(reader.ReadString());
                    }
                }
                string main = reader.ReadString();
                if (main.Length > 0)
                {
                    connection.MainVariable = resolve(main);
                    if (connection.MainVariable == null)
                    {
                        connection.UnresolvedIdentifier = main;
                    }
                    Attach(connection);
                }
                int writeCount = reader.ReadInt32();
                for (int w = 0; w < writeCount; w++)
                {
                    IVaVariableInfo variable = resolve(reader.ReadString());
                    if (variable != null)
                    {
                        connection.AdditionalWriteVariables = connection.AdditionalWriteVariables ?? new List<IVaVariableInfo>();
                        connection.AdditionalWriteVariables.Add(variable);
                    }
                }
                connections.Add(connection);
            }
        }

        internal bool HasConnections
        {
            get { return connections.Count > 0 || DataSource.Length > 0; }
        }

        private static bool IsValid(IVaVariableInfo variable)
        {
            if (variable is IVariablePathSerialization mapping && mapping.IsMappingVariableInfo)
            {
                return mapping.IsMappingValid;
            }
            return variable != null && variable.OriginalElement != null;
        }

        private static string PathOf(IVaVariableInfo variable)
        {
            return (variable as IVariablePathSerialization)?.CurrentVariableSerializationPath ?? string.Empty;
        }

        private static string PropertyName(ConnectionInfo connection)
        {
            string key = connection.KeyText;
            return key.Length == 0 ? MainPropertyName : key;
        }

        private int Convert(bool mappingToVariable)
        {
            int failed = 0;
            bool changed = false;
            foreach (ConnectionInfo connection in connections)
            {
                IVaVariableInfo converted = ConvertOne(connection.MainVariable, mappingToVariable, ref failed, ref changed);
                if (converted != connection.MainVariable)
                {
                    connection.MainVariable = converted;
                    Attach(connection);
                }
                if (connection.AdditionalWriteVariables != null)
                {
                    for (int i = 0; i < connection.AdditionalWriteVariables.Count; i++)
                    {
                        connection.AdditionalWriteVariables[i] = ConvertOne(connection.AdditionalWriteVariables[i], mappingToVariable, ref failed, ref changed);
                    }
                }
            }
            if (changed)
            {
                owner.Container?.OnModified();
            }
            return failed;
        }

        private static IVaVariableInfo ConvertOne(IVaVariableInfo variable, bool mappingToVariable, ref int failed, ref bool changed)
        {
            if (variable == null)
            {
                return null;
            }
            IVariablePathSerialization path = variable as IVariablePathSerialization;
            bool isMapping = path != null && path.IsMappingVariableInfo;
            if (isMapping != mappingToVariable)
            {
                return variable;
            }
            if (variable is IVaDeviceVariableInfo device && (isMapping ? path.IsMappingValid : variable.OriginalElement != null))
            {
                changed = true;
                return new VaVariableInfo(device.DeviceName, device.DeviceDisplayName, device.Path, variable.OriginalElement)
                {
                    IsMappingVariableInfo = !mappingToVariable,
                    IsMappingValid = !mappingToVariable,
                };
            }
            failed++;
            return variable;
        }

        /// <summary>
        /// Lets the instrument access the connection's main variable through an accessor of the variable access manager.
        /// </summary>
        private void Attach(ConnectionInfo connection)
        {
            IVaVariableInfo variable = connection.MainVariable;
            connection.Accessor = variable != null ? owner.Container?.CreateVariableAccessor(variable) : null;
        }

        private ConnectionInfo Find(List<string> key)
        {
            string text = key == null || key.Count == 0 ? string.Empty : string.Join("/", key);
            return connections.FirstOrDefault(connection => connection.KeyText == text);
        }

        private void Remove(ConnectionInfo connection)
        {
            if (connection.MainVariable != null)
            {
                owner.Container?.RaiseConnectionRemoving(owner, PropertyName(connection), connection.MainVariable);
            }
            connections.Remove(connection);
        }

        private void SetDataSource(string target)
        {
            string value = target ?? string.Empty;
            if (value != DataSource)
            {
                DataSource = value;
                owner.Container?.OnModified();
            }
        }
    }
}
