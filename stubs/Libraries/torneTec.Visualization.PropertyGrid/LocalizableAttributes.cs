// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// category, display name and description attributes whose texts come from a named resource of a named assembly,
// so the property grid shows the localized texts.
using System.ComponentModel;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// A category whose name is the string <see cref="ResourceKey"/> in the resources <see cref="BaseName"/>
    /// of the assembly <see cref="AssemblyName"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableCategoryAttribute : CategoryAttribute
    {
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
            ResourceKey = resourceKey;
            BaseName = baseName;
            AssemblyName = assemblyName;
            SortOrder = sortOrder;
        }

        /// <summary>Gets the resource key of the category name.</summary>
        public string ResourceKey { get; }

        /// <summary>Gets the base name of the resources.</summary>
        public string BaseName { get; }

        /// <summary>Gets the name of the assembly holding the resources.</summary>
        public string AssemblyName { get; }

        /// <summary>Gets the position of the category among the categories.</summary>
        public int SortOrder { get; }

        /// <summary>
        /// Looks the category name up in the named resources.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return LocalizedResourceLookup.GetString(BaseName, AssemblyName, value) ?? base.GetLocalizedString(value);
        }
    }

    /// <summary>
    /// A description that is the string <see cref="ResourceKey"/> in the resources <see cref="BaseName"/>
    /// of the assembly <see cref="AssemblyName"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private bool localized;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the description.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizableDescriptionAttribute(string resourceKey, string baseName, string assemblyName)
            : base(resourceKey)
        {
            ResourceKey = resourceKey;
            BaseName = baseName;
            AssemblyName = assemblyName;
        }

        /// <summary>Gets the resource key of the description.</summary>
        public string ResourceKey { get; }

        /// <summary>Gets the base name of the resources.</summary>
        public string BaseName { get; }

        /// <summary>Gets the name of the assembly holding the resources.</summary>
        public string AssemblyName { get; }

        /// <summary>
        /// Gets the localized description (the resource key when the resources do not have it).
        /// </summary>
        public override string Description
        {
            get
            {
                if (!localized)
                {
                    localized = true;
                    DescriptionValue = LocalizedResourceLookup.GetString(BaseName, AssemblyName, ResourceKey) ?? ResourceKey;
                }
                return DescriptionValue;
            }
        }
    }

    /// <summary>
    /// A display name that is the string <see cref="ResourceKey"/> in the resources <see cref="BaseName"/>
    /// of the assembly <see cref="AssemblyName"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        private bool localized;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableDisplayNameAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the display name.</param>
        /// <param name="baseName">The base name of the resources.</param>
        /// <param name="assemblyName">The name of the assembly holding the resources.</param>
        public LocalizableDisplayNameAttribute(string resourceKey, string baseName, string assemblyName)
            : base(resourceKey)
        {
            ResourceKey = resourceKey;
            BaseName = baseName;
            AssemblyName = assemblyName;
        }

        /// <summary>Gets the resource key of the display name.</summary>
        public string ResourceKey { get; }

        /// <summary>Gets the base name of the resources.</summary>
        public string BaseName { get; }

        /// <summary>Gets the name of the assembly holding the resources.</summary>
        public string AssemblyName { get; }

        /// <summary>
        /// Gets the localized display name (the resource key when the resources do not have it).
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (!localized)
                {
                    localized = true;
                    DisplayNameValue = LocalizedResourceLookup.GetString(BaseName, AssemblyName, ResourceKey) ?? ResourceKey;
                }
                return DisplayNameValue;
            }
        }
    }
}
