// Stand-in for torneTec.Common.VariableAccessLib (the XDesk frame's variable access library, COM-style): the
// interfaces of the variable access manager, its variables and the accessors instruments connect through.
using System.Runtime.InteropServices;

namespace torneTec.Common.VariableAccessLib
{
    /// <summary>
    /// The variable access manager: knows the platforms (devices) and their variables.
    /// </summary>
    public interface IVaVariableAccessManager
    {
        /// <summary>
        /// Gets the names of the recorded data items (measurements) whose variables can be shown.
        /// </summary>
        string[] RecordedDataItemNames { get; }

        /// <summary>
        /// Initializes the manager for an application.
        /// </summary>
        void Initialize(object application, string productName, string mode);

        /// <summary>
        /// Releases the manager.
        /// </summary>
        void Destroy();

        /// <summary>
        /// Removes all variables, platforms and accessors.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns the variable with the serialization path <paramref name="identifier"/> (an unresolved variable
        /// if the platform does not hold it), or <c>null</c> if the identifier is not a variable path.
        /// </summary>
        IVaVariableInfo GetVariableInfo(string identifier);

        /// <summary>
        /// Returns the variables a drag-and-drop or clipboard data object carries, or <c>null</c> if it carries none.
        /// </summary>
        IVaVariableDataObject GetVariableDataObject(object dataObject);

        /// <summary>
        /// Creates the accessor an instrument reads and writes a variable through. An accessor whose variable lies
        /// on an unknown platform is reported to the conflict sinks (UnresolvedDeviceName).
        /// </summary>
        IVaVariableAccessor CreateVariableAccessor(IVaVariableInfo variableInfo);
    }

    /// <summary>
    /// The variables of a drag-and-drop or clipboard data object.
    /// </summary>
    public interface IVaVariableDataObject
    {
        /// <summary>Gets the variables.</summary>
        IVaVariableInfos VariableInfos { get; }
    }

    /// <summary>
    /// A list of variables.
    /// </summary>
    public interface IVaVariableInfos
    {
        /// <summary>Gets the number of variables.</summary>
        int Count { get; }

        /// <summary>Returns the variable at <paramref name="index"/>.</summary>
        IVaVariableInfo Item(int index);
    }

    /// <summary>
    /// A variable.
    /// </summary>
    public interface IVaVariableInfo
    {
        /// <summary>Gets the object automation clients see for the variable.</summary>
        object AutomationObject { get; }

        /// <summary>Gets the variable's element in the variable description; <c>null</c> if the variable is not there.</summary>
        object OriginalElement { get; }
    }

    /// <summary>
    /// A variable that lies on a platform (device).
    /// </summary>
    public interface IVaDeviceVariableInfo
    {
        /// <summary>Gets the device name (the platform's unique id).</summary>
        string DeviceName { get; }

        /// <summary>Gets the display name of the platform.</summary>
        string DeviceDisplayName { get; }

        /// <summary>Gets the path of the variable on the platform.</summary>
        string Path { get; }
    }

    /// <summary>
    /// The serialized form of a variable reference.
    /// </summary>
    public interface IVariablePathSerialization
    {
        /// <summary>Gets the path that identifies the variable (see <see cref="IVaVariableAccessManager.GetVariableInfo"/>).</summary>
        string CurrentVariableSerializationPath { get; }

        /// <summary>Gets whether the variable is reached through a mapping.</summary>
        bool IsMappingVariableInfo { get; }

        /// <summary>Gets whether the mapping of a mapping variable resolves.</summary>
        bool IsMappingValid { get; }
    }

    /// <summary>
    /// The access of an instrument to a variable.
    /// </summary>
    public interface IVaVariableAccessor
    {
        /// <summary>Gets the accessed variable.</summary>
        IVaVariableInfo VariableInfo { get; }
    }

    /// <summary>
    /// Changes an accessor.
    /// </summary>
    public interface IVaVariableAccessorModification
    {
        /// <summary>Moves the accessor to the same variable on the platform <paramref name="deviceName"/>.</summary>
        void SwitchDevice(string deviceName);
    }

    /// <summary>
    /// The replacements of missing platforms (source device names) by existing ones (target device names).
    /// </summary>
    public interface IVaDeviceNameReplacement
    {
        /// <summary>Gets the device names that have a replacement.</summary>
        string[] SourceDeviceNames { get; }

        /// <summary>Returns the replacement of <paramref name="sourceDeviceName"/>, or <c>null</c>.</summary>
        string GetTargetDeviceName(string sourceDeviceName);

        /// <summary>Sets the replacement of <paramref name="sourceDeviceName"/>.</summary>
        void SetTargetDeviceName(string sourceDeviceName, string targetDeviceName);

        /// <summary>Removes all replacements.</summary>
        void RemoveAll();
    }

    /// <summary>
    /// The COM events about accessors whose platform is missing (sinks are advised through the manager's
    /// connection point container). The interface id is explicit: under Mono, Type.GUID is empty for a type
    /// without GuidAttribute.
    /// </summary>
    [Guid("30F19879-3F54-42EA-BEA5-B68520A57C59")]
    public interface IVaVariableAccessorConflictComEvents
    {
        /// <summary>The platform of the accessor's variable does not exist.</summary>
        void UnresolvedDeviceName(IVaVariableAccessor conflictAccessor);

        /// <summary>The accessor's conflict was removed (its platform exists now).</summary>
        void ConflictRemoved(IVaVariableAccessor conflictAccessor);
    }

    /// <summary>
    /// Handles an event about an accessor.
    /// </summary>
    public delegate void VaVariableAccessorEventHandler(IVaVariableAccessor conflictAccessor);

    /// <summary>
    /// The .NET events about accessors whose platform is missing.
    /// </summary>
    public interface IVaVariableAccessorConflictEvents
    {
        /// <summary>The platform of the accessor's variable does not exist.</summary>
        event VaVariableAccessorEventHandler UnresolvedDeviceName;

        /// <summary>The accessor's conflict was removed.</summary>
        event VaVariableAccessorEventHandler ConflictRemoved;
    }
}
