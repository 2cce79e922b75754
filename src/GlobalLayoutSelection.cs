using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The layouts selected in the project navigator, in the order they were selected.
    /// Commands that work on several layouts at once use this selection.
    /// </summary>
    internal sealed class GlobalLayoutSelection
    {
        /// <summary>
        /// Keeps the order of selection; null and duplicates never enter.
        /// </summary>
        private readonly List<LayoutDocument> items = new List<LayoutDocument>();

        private GlobalLayoutSelection()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static GlobalLayoutSelection Instance { get; } = new GlobalLayoutSelection();

        /// <summary>
        /// Gets the selected layouts.
        /// </summary>
        public LayoutDocument[] Items => items.ToArray();

        /// <summary>
        /// Adds a layout to the selection (once).
        /// </summary>
        /// <param name="layout">The selected layout.</param>
        public void Add(LayoutDocument layout)
        {
            // Null and a layout that is already selected are ignored, so each layout appears once
            // and keeps its first position.
            if (layout != null && !items.Contains(layout))
            {
                items.Add(layout);
            }
        }

        /// <summary>
        /// Removes a layout from the selection.
        /// </summary>
        /// <param name="layout">The deselected layout.</param>
        public void Remove(LayoutDocument layout)
        {
            // Removing null or a layout that is not selected does nothing.
            items.Remove(layout);
        }

        /// <summary>
        /// Empties the selection.
        /// </summary>
        public void RemoveAll()
        {
            items.Clear();
        }
    }
}
