// Stand-in for torneTec.Common.Automation.Events (the XDesk frame's automation event library): the version record
// written in front of saved automation event handlers (1: Python 2.7 handlers, 2: Python 3 handlers).
namespace torneTec.Common.Automation.Events
{
    /// <summary>
    /// The format version of saved automation event handlers.
    /// </summary>
    [Serializable]
    public class EventSourceSerializationVersion
    {
        /// <summary>
        /// The version written now.
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Gets the version of the saved handlers; <see cref="CurrentVersion"/> for a new instance.
        /// </summary>
        public int Version { get; private set; } = CurrentVersion;
    }
}
