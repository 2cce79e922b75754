using torneTec.Common.Properties.Grid;
using torneTec.Common.Types.Utilities;
using torneTec.ProjectExperimentInternalLib5;
using System.ComponentModel;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Lets a property grid show this as an expandable node, with its members as sub-rows.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public interface ILayoutSourcePathProperty
    {
        /// <summary>
        /// Read only property if layout is referenced
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Read only property if layout is linked
        /// </summary>
        bool RelativeEnabled
        {
            get;
        }

        /// <summary>
        /// The linked Source Path for the layout
        /// </summary>
        string LinkedSourcePath
        {
            // Read-only here; only the relative flag can be changed through this interface.
            get;
        }

        /// <summary>
        /// Whether or not the linked Source is relative
        /// </summary>
        bool RelativeSourcePath { get; set; }
    }
}
