// Stand-in for torneTec.Common (the XDesk frame's common library): notification of bulk connection changes, so that
// listeners (e.g. the variable browser) update once after a series of changes.
namespace torneTec.Common
{
    /// <summary>
    /// The kind of a series of connection changes.
    /// </summary>
    public enum ConnectionModificationType
    {
        GenericModifyCommand,
        ConnectionChanged,
        PropertyChange,
        Overwrite,
        Synchronize,
        SignalConfiguration,
        Load,
        Unload,
        OpenDocument,
        OpenDocuments,
        Close,
    }

    /// <summary>
    /// Brackets a series of connection changes.
    /// </summary>
    public interface IConnectionModificationNotifier
    {
        /// <summary>Starts a series of connection changes of the given kind.</summary>
        void StartConnectionModification(ConnectionModificationType type);

        /// <summary>Ends a series of connection changes of the given kind.</summary>
        void EndConnectionModification(ConnectionModificationType type);
    }
}
