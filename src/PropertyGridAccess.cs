using System.Windows.Forms;
using WinFormsPropertyGrid = System.Windows.Forms.PropertyGrid;
using torneTec.Common.Types.Utilities;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The frame's property grid as the Layouter uses it: shows the properties of a layout or of its selected instruments.
    /// The frame hands its grid out as a service of type <see cref="System.Windows.Forms.PropertyGrid"/>; without one the objects are only kept.
    /// </summary>
    internal static class PropertyGridAccess
    {
        /// <summary>
        /// Holds the last objects set, so SelectedObjects still reports them when the frame offers
        /// no grid.
        /// </summary>
        private static object[] selectedObjects = new object[0];

        /// <summary>
        /// Gets the objects the property grid shows.
        /// </summary>
        public static object[] SelectedObjects
        {
            get
            {
                WinFormsPropertyGrid grid = Grid;
                // The grid's null SelectedObjects is reported as an empty array.
                return grid != null ? grid.SelectedObjects ?? new object[0] : selectedObjects;
            }
        }

        /// <summary>
        /// Gets the frame's property grid, or <c>null</c>.
        /// </summary>
        private static WinFormsPropertyGrid Grid
        {
            get
            {
                // The frame's ServiceProvider is asked first, then ServiceAccess; a disposed grid
                // counts as absent.
                WinFormsPropertyGrid grid = ServiceProvider.Instance.GetService<WinFormsPropertyGrid>() ?? ServiceAccess.GetService<WinFormsPropertyGrid>();
                return grid == null || grid.IsDisposed ? null : grid;
            }
        }

        /// <summary>
        /// Shows the given objects in the property grid.
        /// </summary>
        /// <param name="objects">The objects whose properties are shown (several: their common properties).</param>
        /// <param name="show"><c>true</c> to bring the property grid to the front as well.</param>
        public static void SetObjects(object[] objects, bool show)
        {
            // Stored even when a grid exists, so the objects remain available if the grid
            // disappears later. Null is stored as an empty array.
            selectedObjects = objects ?? new object[0];
            WinFormsPropertyGrid grid = Grid;
            if (grid != null)
            {
                grid.SelectedObjects = selectedObjects;
                if (show)
                {
                    // TopLevelControl is null while the grid is not hosted in a form; the grid
                    // itself is shown then.
                    Control window = grid.TopLevelControl ?? grid;
                    window.Show();
                    window.BringToFront();
                    grid.Focus();
                }
            }
        }

        /// <summary>
        /// Empties the property grid.
        /// </summary>
        public static void Clear()
        {
            SetObjects(null, false);
        }
    }
}
