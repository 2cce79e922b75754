// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// category, display name and description attributes whose texts come from a named resource of a named assembly,
// so the property grid shows the localized texts.
using System.ComponentModel;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// A category whose name is the string stored under the resource key in the named resources of the named assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableCategoryAttribute : CategoryAttribute
    {
        private readonly LocalizedText text;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableCategoryAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the category name.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizableCategoryAttribute(string resourceKey, string baseName, string assemblyName)
            : this(resourceKey, baseName, assemblyName, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableCategoryAttribute"/> class with a sort order.
        /// </summary>
        /// <param name="resourceKey">The resource key of the category name.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        /// <param name="sortOrder">The position of the category among the categories.</param>
        public LocalizableCategoryAttribute(string resourceKey, string baseName, string assemblyName, int sortOrder)
            : base(resourceKey)
        {
            text = new LocalizedText(resourceKey, baseName, assemblyName);
            SortOrder = sortOrder;
        }

        /// <summary>Gets the position of the category among the categories.</summary>
        public int SortOrder { get; }

        /// <summary>
        /// Looks the category name up in the named resources.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return text.Find() ?? base.GetLocalizedString(value);
        }
    }

    /// <summary>
    /// A description that is the string stored under the resource key in the named resources of the named assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly LocalizedText text;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the description.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizableDescriptionAttribute(string resourceKey, string baseName, string assemblyName)
            : base(resourceKey)
        {
            text = new LocalizedText(resourceKey, baseName, assemblyName);
        }

        /// <summary>
        /// Gets the localized description (the resource key when the resources do not have it).
        /// </summary>
        public override string Description
        {
            get { return text.Text; }
        }
    }

    /// <summary>
    /// A display name that is the string stored under the resource key in the named resources of the named assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly LocalizedText text;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableDisplayNameAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the display name.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizableDisplayNameAttribute(string resourceKey, string baseName, string assemblyName)
            : base(resourceKey)
        {
            text = new LocalizedText(resourceKey, baseName, assemblyName);
        }

        /// <summary>
        /// Gets the localized display name (the resource key when the resources do not have it).
        /// </summary>
        public override string DisplayName
        {
            get { return text.Text; }
        }
    }
}
