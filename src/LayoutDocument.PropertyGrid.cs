namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The layout in the frame's property grid: the layout's own properties, or the selected instruments.
    /// </summary>
    public partial class LayoutDocument
    {
        /// <summary>
        /// The objects this layout put into the property grid last; <c>null</c> if none.
        /// </summary>
        private object[] pgridObjects;

        /// <summary>
        /// Puts the layout's own properties into the frame's property grid.
        /// </summary>
        /// <param name="show"><c>true</c> to show and activate the property grid as well.</param>
        internal void SetAsPGridObject(bool show)
        {
            if (!Configuration.Instance.PropertyGridSupported || layoutProperties == null)
            {
                return;
            }

            SetPGridObjects(new object[] { layoutProperties }, show);
        }

        /// <summary>
        /// Puts the selected instruments into the frame's property grid, or the layout's own properties if no instrument
        /// is selected.
        /// </summary>
        /// <param name="show"><c>true</c> to show and activate the property grid as well.</param>
        internal void UpdatePGridObjects(bool show)
        {
            if (!Configuration.Instance.PropertyGridSupported || layoutProperties == null)
            {
                return;
            }

            List<object> objects = new List<object>();
            ISelectionList selection = InstrumentContainerInternal?.Selection;
            if (selection != null)
            {
                for (int i = 0; i < selection.Count; i++)
                {
                    object instrument = selection.GetItem(i);
                    if (instrument != null)
                    {
                        objects.Add(instrument);
                    }
                }
            }

            if (objects.Count == 0)
            {
                objects.Add(layoutProperties);
            }

            SetPGridObjects(objects.ToArray(), show);
        }

        /// <summary>
        /// Takes the layout out of the frame's property grid: the grid is emptied if it shows the layout's properties or
        /// its instruments.
        /// </summary>
        internal void RemovePGridObject()
        {
            object[] shown = PropertyGridAccess.SelectedObjects;
            if (pgridObjects != null && shown != null && shown.Any(o => o != null && pgridObjects.Contains(o)))
            {
                PropertyGridAccess.Clear();
            }

            pgridObjects = null;
        }

        private void SetPGridObjects(object[] objects, bool show)
        {
            pgridObjects = objects;
            PropertyGridAccess.SetObjects(objects, show);
        }
    }
}
