// Stand-in for torneTec.Visualization (the instrument library): the help topic of a property or an instrument type.
// (Written by the helper for the property grid namespaces: LayoutDocument.cs reads it from instrument types without
// importing torneTec.Visualization.PropertyGrid, so it lives in the root namespace.)
namespace torneTec.Visualization
{
    /// <summary>
    /// The help topic shown when help is requested for a property or an instrument type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
    public sealed class HelpIDAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpIDAttribute"/> class.
        /// </summary>
        /// <param name="helpID">The help topic id.</param>
        public HelpIDAttribute(int helpID)
        {
            HelpID = helpID;
        }

        /// <summary>Gets the help topic id.</summary>
        public int HelpID { get; }
    }
}
