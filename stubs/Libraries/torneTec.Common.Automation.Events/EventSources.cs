// Stand-in for torneTec.Common.Automation.Events (the XDesk frame's automation event library): the interfaces
// through which objects offer automation events (event sources) and are told about changes by the framework.
namespace torneTec.Common.Automation.Events
{
    /// <summary>
    /// An object that raises automation events; event sources form a tree.
    /// </summary>
    public interface IEventSourceInformation
    {
        /// <summary>
        /// Gets the key of the source: the keys of its ancestors followed by its own key.
        /// </summary>
        int[] UniqueKey { get; }

        /// <summary>
        /// Gets the child event sources.
        /// </summary>
        IList<IEventSourceInformation> Children { get; }
    }

    /// <summary>
    /// An event source that is told by the framework when its place in the tree changes.
    /// </summary>
    public interface IEventSourceInformationDynamic
    {
        /// <summary>
        /// Called when an ancestor of the source changed (e.g. was renamed).
        /// </summary>
        void OnAncestorChanged();

        /// <summary>
        /// Called before the parent of the source is deleted.
        /// </summary>
        void OnParentDeleting();

        /// <summary>
        /// Hands the source the callbacks through which it tells the framework about its own changes.
        /// </summary>
        void SetCallbacks(IEventSourceCallbacks eventSourceCallbacks);
    }

    /// <summary>
    /// The framework's callbacks an event source uses to report its own changes.
    /// </summary>
    public interface IEventSourceCallbacks
    {
        /// <summary>
        /// The name of the source changed.
        /// </summary>
        void NameChanged();

        /// <summary>
        /// The source is being closed.
        /// </summary>
        void EventSourceClosing();

        /// <summary>
        /// The source is being deleted.
        /// </summary>
        void EventSourceDeleting();
    }

    /// <summary>
    /// The framework service that is told about new event sources.
    /// </summary>
    public interface IEventSourceAddedNotification
    {
        /// <summary>
        /// A new event source was created.
        /// </summary>
        void EventSourceAdded(IEventSourceInformation source);
    }

    /// <summary>
    /// Provides the automation object of a component and references to it for scripts.
    /// </summary>
    public interface IAutomationInfoProvider
    {
        /// <summary>
        /// Gets the automation object.
        /// </summary>
        object AutomationParent { get; }

        /// <summary>
        /// Gets the event source of the automation object.
        /// </summary>
        IEventSourceInformation EventParent { get; }

        /// <summary>
        /// Gets the Python expression that refers to <paramref name="referenceObject"/>
        /// (or to the component itself when it is null).
        /// </summary>
        string GetPythonReference(object referenceObject);
    }

    /// <summary>
    /// The result an automation event handler hands back to the raiser of the event.
    /// </summary>
    public interface IEventResult
    {
        /// <summary>
        /// Gets or sets whether a handler handled the event.
        /// </summary>
        bool Handled { get; set; }

        /// <summary>
        /// Gets the object handed to the event handlers.
        /// </summary>
        object AutomationObject { get; }
    }

    /// <summary>
    /// The result of an automation event; handlers set <see cref="Handled"/> on the object they receive.
    /// </summary>
    public class EventResult : IEventResult
    {
        /// <inheritdoc />
        public bool Handled { get; set; }

        /// <inheritdoc />
        public object AutomationObject
        {
            get { return this; }
        }
    }
}
