/*
 * Builds the list of properties the property grid shows for LayoutProperties, including each one
 * only when its switch in Configuration.Instance.PropertySwitch is on. Each descriptor is created
 * by name against LayoutProperties, so renaming a property there without updating the string here
 * breaks the lookup. The selection helper switch is the one that depends on the document being
 * shown, so it needs the actual LayoutProperties instance.
 */
using torneTec.Visualization.PropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace torneTec.Visualization.Layouter
{
    internal class LayoutPropertiesTypeConverter : TypeConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();

            if (Configuration.Instance.PropertySwitch.BackgroundColor)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "BackgroundColor", typeof(Color)));
            }
            if (Configuration.Instance.PropertySwitch.Grid)
            {
                PropertyDescriptor pd;

                // The grid switch adds two entries together, the enabled flag and the size.
                pd = TypeDescriptor.CreateProperty(typeof(LayoutProperties), "GridEnabled", typeof(bool));
                list.Add(pd);

                // The size appears through GridSizeWrapper, typed as LocalizableSize; the plain
                // GridSize property is never added to the list.
                pd = TypeDescriptor.CreateProperty(typeof(LayoutProperties), "GridSizeWrapper", typeof(LocalizableSize));
                list.Add(pd);
            }
            if (Configuration.Instance.PropertySwitch.LayoutName)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "Name", typeof(string)));
            }
            if (Configuration.Instance.PropertySwitch.ContentSize)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "ContentSize", typeof(ContentSizeOptions)));
            }
            if (Configuration.Instance.PropertySwitch.Description)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "Description", typeof(string)));
            }
            if (Configuration.Instance.PropertySwitch.Locked)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "Locked", typeof(bool)));
            }
            // When the value is not a LayoutProperties there is no owner to pass to the switch, so
            // the selection helper entry is left out.
            if (value is LayoutProperties
                && Configuration.Instance.PropertySwitch.SelectionHelper((value as LayoutProperties).Owner))
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "SelectionHelperEnabled", typeof(bool)));
            }
            if (Configuration.Instance.PropertySwitch.Script)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "Script", typeof(LayoutScript)));
            }
            if (Configuration.Instance.PropertySwitch.SourcePath)
            {
                list.Add(TypeDescriptor.CreateProperty(typeof(LayoutProperties), "LinkedSourcePath", typeof(ILayoutSourcePathProperty)));
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// Returning true makes the grid ask GetProperties for the list instead of reflecting over
        /// every public property.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
