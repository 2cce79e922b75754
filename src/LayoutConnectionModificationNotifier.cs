using torneTec.Common;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    ///   Encapsulates the usage of a IConnectionModificationNotifier.
    /// </summary>
    internal class LayoutConnectionModificationNotifier
    {
        private readonly IConnectionModificationNotifier? connectionModification;
        private readonly ConnectionModificationType modType;

        /// <summary>
        ///   Creates a new instance of <see cref="LayoutConnectionModificationNotifier" />.
        /// </summary>
        /// <param name="type">The ConnectionModificationType</param>
        public LayoutConnectionModificationNotifier(ConnectionModificationType type)
        {
            // The type is stored so that End reports the same modification type that was started.
            modType = type;
            // The service may be absent, so every call on it is null-conditional and becomes a
            // no-op.
            connectionModification = ServiceProvider.Instance.GetService<IConnectionModificationNotifier>();
            // Starting happens here, so callers must call End to close each instance.
            connectionModification?.StartConnectionModification(modType);
        }

        /// <summary>
        ///   Ends the connection modification.
        /// </summary>
        public void End()
        {
            connectionModification?.EndConnectionModification(modType);
        }
    }
}
