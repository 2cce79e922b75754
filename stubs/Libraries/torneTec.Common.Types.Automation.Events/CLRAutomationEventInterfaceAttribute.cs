// Stand-in for torneTec.Common.Types.Automation.Events (the XDesk frame's automation type library): the attribute
// that names the .NET interface holding the automation events of a class.
namespace torneTec.Common.Types.Automation.Events
{
    /// <summary>
    /// Names the interface whose events a class raises for automation clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class CLRAutomationEventInterfaceAttribute : Attribute
    {
        /// <summary>
        /// Creates the attribute for the event interface <paramref name="value"/>.
        /// </summary>
        public CLRAutomationEventInterfaceAttribute(Type value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the event interface.
        /// </summary>
        public Type Value { get; }
    }
}
