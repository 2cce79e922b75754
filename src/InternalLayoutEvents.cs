namespace torneTec.Visualization.Layouter
{
    #region Delegate definitions

    /// <summary>
    /// Delegate for document events.
    /// </summary>
    public delegate void DocumentEventHandler(ILayoutDocument lay);

    /// <summary>
    /// Delegate for instrument events.
    /// </summary>
    public delegate void InstrumentEventHandler(object sender);

    /// <summary>
    /// Delegate for variable events.
    /// </summary>
    public delegate void VariablesEventHandler(ILayoutDocument lay, object[] variables, object result);
    #endregion

    /// <summary>
    /// Provides access to layout events. The methods <c>FireXXX</c> are used
    /// by the layouter to raise the events.
    /// </summary>
    internal static class InternalLayoutEvents
    {

        /// <summary>
        /// Occurs when <c>IWindowEventParticipant2.Activated</c> was called.
        /// </summary>
        public static event DocumentEventHandler DocumentActivated;

        /// <summary>
        /// Occurs when <c>IWindowEventParticipant2.Deactivating</c> was called.
        /// </summary>
        public static event DocumentEventHandler DocumentDeactivating;

        /// <summary>
        /// Occurs when an instrument was selected during create mode.
        /// </summary>
        public static event InstrumentEventHandler InstrumentCreated;

        /// <summary>
        /// Occurs when the content of the instrument-container is reseted.
        /// </summary>
        public static event InstrumentEventHandler InstrumentDeleting;

        /// <summary>
        /// Occurs when the active instrument changes.
        /// </summary>
        public static event InstrumentEventHandler InstrumentSelectionChanged;

        /// <summary>
        /// Occurs when elements were dropped into the layout.
        /// </summary>
        public static event VariablesEventHandler VariablesDropped;

        /// <summary>
        /// Raises the DocumentActivated-Event.
        /// </summary>
        /// <param name="lay"></param>
        public static void FireDocumentActivated(ILayoutDocument lay)
        {
            // The events are static, so subscribers stay referenced until they unsubscribe. Each
            // Fire method does nothing when there are no subscribers.
            DocumentActivated?.Invoke(lay);
        }

        /// <summary>
        /// Raises the DocumentDeactivating-Event.
        /// </summary>
        /// <param name="lay"></param>
        public static void FireDocumentDeactivating(ILayoutDocument lay)
        {
            DocumentDeactivating?.Invoke(lay);
        }

        /// <summary>
        /// Raises the InstrumentCreated-Event.
        /// </summary>
        /// <param name="sender"></param>
        public static void FireInstrumentCreated(object sender)
        {
            InstrumentCreated?.Invoke(sender);
        }

        /// <summary>
        /// Raises the  InstrumentDeleting-Event.
        /// </summary>
        /// <param name="sender"></param>
        public static void FireInstrumentDeleting(object sender)
        {
            InstrumentDeleting?.Invoke(sender);
        }

        /// <summary>
        /// Raises InstrumentSelectionChanged with the given sender; does nothing when there are no
        /// subscribers.
        /// </summary>
        public static void FireInstrumentSelectionChanged(object sender)
        {
            InstrumentSelectionChanged?.Invoke(sender);
        }

        /// <summary>
        /// Raises VariablesDropped with the layout, the dropped elements and the result unchanged;
        /// does nothing when there are no subscribers.
        /// </summary>
        public static void FireVariablesDropped(ILayoutDocument lay, object[] variables, object result)
        {
            VariablesDropped?.Invoke(lay, variables, result);
        }

    }
}
