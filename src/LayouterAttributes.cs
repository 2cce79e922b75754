namespace torneTec.Visualization.Layouter
{
    using System;
    using torneTec.Visualization.PropertyGrid;

    /// <summary>
    /// Usage of this attribute:
    /// <para>
    /// - use the <see cref="LocalizableCategoryAttribute"/> only on a property that is to be shown in the property grid
    /// that also supports localization. See <see cref="LocalizableDisplayNameAttribute"/> for more details.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LayouterCategoryAttribute : LocalizableCategoryAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayouterCategoryAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the property's localizable description string</param>
        public LayouterCategoryAttribute(string resourceKey) 
            : base(resourceKey, "torneTec.Visualization.Layouter.Properties.Resources", "XDeskLayouter")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayouterCategoryAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the property's localizable description string</param>
        /// <param name="sortOrder">The sort order of the element's property</param>
        public LayouterCategoryAttribute(string resourceKey, int sortOrder)
            : base(resourceKey, "torneTec.Visualization.Layouter.Properties.Resources", "XDeskLayouter", sortOrder)
        {
        }
    }

    /// <summary>
    /// Usage of this attribute:
    /// <para>
    /// - use the <see cref="LocalizableDescriptionAttribute"/> only on a property that is to be shown in the property grid
    /// that also supports localization. See <see cref="LocalizableDisplayNameAttribute"/> for more details.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LayouterDescriptionAttribute : LocalizableDescriptionAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayouterDescriptionAttribute" /> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the property's localizable description string</param>
        public LayouterDescriptionAttribute(string resourceKey)
            : base(resourceKey, "torneTec.Visualization.Layouter.Properties.Resources", "XDeskLayouter")
        {
        }
    }

    /// <summary>
    /// Usage of this attribute:
    /// <para>
    /// - use the <see cref="LocalizableDisplayNameAttribute"/> only for properties that are to be shown in the property grid
    /// that also supports localization. Note: the target properties have to be instance properties and must not be <see langword="static"/>
    /// </para>
    /// <para>
    /// - the target properties' class must be accessible publicly otherwise no property names and descriptions will be shown in the property grid
    /// </para>
    /// <para>
    /// - while not strictly necessary, the target properties should also include <seealso cref="LocalizableCategoryAttribute"/>
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LayouterDisplayNameAttribute : LocalizableDisplayNameAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayouterDisplayNameAttribute" /> class.
        /// </summary>
        /// <param name="resourceKey">The resource key of the property's localizable description string</param>
        public LayouterDisplayNameAttribute(string resourceKey)
            : base(resourceKey, "torneTec.Visualization.Layouter.Properties.Resources", "XDeskLayouter")
        {
        }
    }
}
