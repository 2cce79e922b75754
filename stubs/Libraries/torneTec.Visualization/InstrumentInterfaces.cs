// Stand-in for torneTec.Visualization (the instrument library): the interfaces of instruments, instrument lists,
// the selection and the instrument container, and the event arguments the container raises.
using System.Collections;

namespace torneTec.Visualization
{
    /// <summary>
    /// An instrument (or a group of instruments) in an instrument container.
    /// </summary>
    public interface IInstrumentCore
    {
        /// <summary>Gets or sets the instrument's name, unique among its siblings.</summary>
        string Name { get; set; }

        /// <summary>Gets the group the instrument belongs to, or null for a top-level instrument.</summary>
        IInstrumentCore Parent { get; }

        /// <summary>Gets the child instruments (empty for a plain instrument).</summary>
        IInstrumentList Childs { get; }
    }

    /// <summary>
    /// A group of instruments.
    /// </summary>
    public interface IGroupInstrumentCore : IInstrumentCore
    {
    }

    /// <summary>
    /// An ordered list of instruments; the order is the z-order (first is bottom-most).
    /// </summary>
    public interface IInstrumentList : IEnumerable
    {
        /// <summary>Gets the number of instruments.</summary>
        int Count { get; }

        /// <summary>Gets the instrument at <paramref name="index"/>.</summary>
        IInstrumentCore GetItem(int index);
    }

    /// <summary>
    /// The selected instruments of a container; the first one is the primary selection.
    /// </summary>
    public interface ISelectionList : IEnumerable
    {
        /// <summary>Gets the number of selected instruments.</summary>
        int Count { get; }

        /// <summary>Gets the selected instrument at <paramref name="index"/>.</summary>
        IInstrumentCore GetItem(int index);

        /// <summary>Removes all instruments from the selection.</summary>
        void DeselectAll();

        /// <summary>Brings the selected instruments to the front.</summary>
        void MoveToTop();

        /// <summary>Sends the selected instruments to the back.</summary>
        void MoveToBottom();

        /// <summary>Moves the selected instruments one step to the front.</summary>
        void MoveUp();

        /// <summary>Moves the selected instruments one step to the back.</summary>
        void MoveDown();
    }

    /// <summary>
    /// An instrument container (the instruments of one layout).
    /// </summary>
    public interface IInstrumentManager
    {
    }

    /// <summary>
    /// Arguments of the container's dirty-state notification.
    /// </summary>
    public interface IContainerDirtyStateEventArgs
    {
        /// <summary>Gets whether the container has unsaved changes.</summary>
        bool IsDirty { get; }
    }

    /// <summary>
    /// Arguments of the instrument-created notifications.
    /// </summary>
    public interface IInstrumentCreatedEventArgs
    {
        /// <summary>Gets whether the automation event for the new instrument is to be fired.</summary>
        bool FireAutomationEvent { get; }
    }

    /// <summary>
    /// Arguments of the connection notifications of an instrument.
    /// </summary>
    public interface IConnectionChangedEventArgs
    {
        /// <summary>Gets the automation object of the instrument whose connection changed.</summary>
        object AutomationObject { get; }

        /// <summary>Gets the name of the connected property.</summary>
        string PropertyName { get; }

        /// <summary>Gets the variable of the connection.</summary>
        object Variable { get; }
    }

    /// <summary>
    /// Handles the dirty-state notification of a container.
    /// </summary>
    public delegate void ContainerDirtyStateEventHandler(object sender, IContainerDirtyStateEventArgs e);

    /// <summary>
    /// Handles the instrument-created notifications; the sender is the instrument.
    /// </summary>
    public delegate void InstrumentCreatedEventHandler(object sender, IInstrumentCreatedEventArgs e);

    /// <summary>
    /// Handles the connection notifications; the sender is the instrument.
    /// </summary>
    public delegate void ConnectionChangedEventHandler(object sender, IConnectionChangedEventArgs e);

    /// <summary>
    /// A component of the client side of a container (modes, services, helpers), found by type.
    /// </summary>
    public interface IClientComponent
    {
    }

    /// <summary>
    /// Handles the notification that all client components are added.
    /// </summary>
    public delegate void ClientInitializedEventHandler();

    /// <summary>
    /// The client components a container works with.
    /// </summary>
    public interface IClientComponentCollection
    {
        /// <summary>Gets the number of components.</summary>
        int Count { get; }

        /// <summary>Gets the component at <paramref name="index"/>.</summary>
        object Component(int index);
    }

    /// <summary>
    /// The client components a container works with, with typed look-up.
    /// </summary>
    public interface IClientComponentCollection2 : IClientComponentCollection
    {
        /// <summary>Raised when all components are added.</summary>
        event ClientInitializedEventHandler Initialized;

        /// <summary>Adds a component.</summary>
        void AddComponent(object comp);

        /// <summary>Gets the first component of type <typeparamref name="T"/>, or the default value.</summary>
        T Component<T>();

        /// <summary>Removes the component at <paramref name="index"/>.</summary>
        void RemoveComponent(int index);
    }
}
