// Stand-in for torneTec.Common.Automation.Events (the XDesk frame's automation event library): the service that
// keeps the automation event handlers (Python code) attached to event sources, so that a document can save them
// and restore them when it is loaded.
using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Common.Automation.Events
{
    /// <summary>
    /// One automation event handler as it is saved.
    /// </summary>
    public interface IEventHandlerSerializationInformation
    {
        /// <summary>Gets the name of the handled event.</summary>
        string Name { get; }

        /// <summary>Gets the parameter names of the handler.</summary>
        string[] ParameterNames { get; }

        /// <summary>Gets the code of the handler.</summary>
        string Body { get; }

        /// <summary>Gets whether the handler is enabled.</summary>
        bool Enabled { get; }

        /// <summary>Gets the context (the code shared by the handlers of the source).</summary>
        string Context { get; }
    }

    /// <summary>
    /// The service that keeps the automation event handlers of event sources.
    /// </summary>
    public interface IEventHandlerSerializationHelper
    {
        /// <summary>
        /// Gets the handlers attached to <paramref name="source"/>.
        /// </summary>
        IEventHandlerSerializationInformation[] GetEventHandlers(IEventSourceInformation source);

        /// <summary>
        /// Attaches a handler to <paramref name="source"/>.
        /// </summary>
        void CreateEventHandlerEx(IEventSourceInformation source, string name, string[] parameterNames, string body, bool enabled, string context, string pythonVersion);
    }

    /// <summary>
    /// Reads one saved automation event handler from a stream (written field by field with a
    /// <see cref="BinaryFormatter"/>: Body, Context, Enabled, Name, ParameterNames).
    /// </summary>
    public class EventsDeserializationHelper : IEventHandlerSerializationInformation
    {
        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public string[] ParameterNames { get; set; }

        /// <inheritdoc />
        public string Body { get; set; }

        /// <inheritdoc />
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public string Context { get; set; }

        /// <summary>
        /// Reads the handler from the current position of <paramref name="stream"/>.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            Body = (string)formatter.Deserialize(stream);
            Context = (string)formatter.Deserialize(stream);
            Enabled = (bool)formatter.Deserialize(stream);
            Name = (string)formatter.Deserialize(stream);
            ParameterNames = (string[])formatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// Keeps the automation event handlers in memory, per event source (compared by reference).
    /// </summary>
    public class EventHandlerSerializationHelper : IEventHandlerSerializationHelper
    {
        private readonly Dictionary<IEventSourceInformation, List<IEventHandlerSerializationInformation>> handlers =
            new Dictionary<IEventSourceInformation, List<IEventHandlerSerializationInformation>>();

        /// <inheritdoc />
        public IEventHandlerSerializationInformation[] GetEventHandlers(IEventSourceInformation source)
        {
            if (source != null && handlers.TryGetValue(source, out List<IEventHandlerSerializationInformation> list))
            {
                return list.ToArray();
            }

            return new IEventHandlerSerializationInformation[0];
        }

        /// <inheritdoc />
        public void CreateEventHandlerEx(IEventSourceInformation source, string name, string[] parameterNames, string body, bool enabled, string context, string pythonVersion)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (!handlers.TryGetValue(source, out List<IEventHandlerSerializationInformation> list))
            {
                list = new List<IEventHandlerSerializationInformation>();
                handlers.Add(source, list);
            }

            list.RemoveAll(handler => handler.Name == name);
            list.Add(new EventsDeserializationHelper { Name = name, ParameterNames = parameterNames, Body = body, Enabled = enabled, Context = context });
        }
    }
}
