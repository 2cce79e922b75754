// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// the attributes that give a property its place in the grid and its dependency on another property.
namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// The position of a property within its category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SortOrderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortOrderAttribute"/> class.
        /// </summary>
        /// <param name="sortOrder">The position of the property; higher values come first.</param>
        public SortOrderAttribute(int sortOrder)
        {
            SortOrder = sortOrder;
        }

        /// <summary>Gets the position of the property.</summary>
        public int SortOrder { get; }
    }

    /// <summary>
    /// Makes a property editable only while another property of the same object has a given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DependencyInvokeBindingAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyInvokeBindingAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">The name of the property this one depends on.</param>
        /// <param name="value">The value that property must have for this one to be editable.</param>
        public DependencyInvokeBindingAttribute(string propertyName, bool value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        /// <summary>Gets the name of the property this one depends on.</summary>
        public string PropertyName { get; }

        /// <summary>Gets the value that property must have for this one to be editable.</summary>
        public bool Value { get; }
    }
}
