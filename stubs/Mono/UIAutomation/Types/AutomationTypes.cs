// Stand-in for the Windows assembly UIAutomationTypes (System.Windows.Automation), which Mono does not ship.
// The plug-in's UI Automation provider refers to these types; on this platform no UI Automation client asks for them,
// so only the types and members that the provider names are here.
namespace System.Windows.Automation
{
    /// <summary>
    /// An automation property, identified by its id.
    /// </summary>
    public class AutomationProperty
    {
        internal AutomationProperty(int id)
        {
            Id = id;
        }

        /// <summary>Gets the property id.</summary>
        public int Id { get; }
    }

    /// <summary>
    /// The automation properties of an element.
    /// </summary>
    public static class AutomationElementIdentifiers
    {
        /// <summary>The control type.</summary>
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(30003);

        /// <summary>The name.</summary>
        public static readonly AutomationProperty NameProperty = new AutomationProperty(30005);

        /// <summary>Whether the element can take the keyboard focus.</summary>
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(30009);

        /// <summary>The help text.</summary>
        public static readonly AutomationProperty HelpTextProperty = new AutomationProperty(30013);

        /// <summary>The item status.</summary>
        public static readonly AutomationProperty ItemStatusProperty = new AutomationProperty(30026);
    }

    /// <summary>
    /// The control type of an element.
    /// </summary>
    public class ControlType
    {
        private ControlType(int id)
        {
            Id = id;
        }

        /// <summary>A pane.</summary>
        public static readonly ControlType Pane = new ControlType(50033);

        /// <summary>Gets the control type id.</summary>
        public int Id { get; }
    }
}
