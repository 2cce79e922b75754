namespace torneTec.Visualization.Layouter.Connections
{
    /// <summary>
    /// Access to the layouts the plug-in keeps in the project navigator; offered as a service by the
    /// <see cref="LayoutDocumentManager"/>.
    /// </summary>
    public interface IProjectNavigatorAccess
    {
        /// <summary>
        /// The number of items in the project navigator.
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        /// Tests if there is any item with a given name in the project navigator.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <returns>True if an item with the given name exists, false otherwise.</returns>
        bool ItemWithNameExists(string name);

        /// <summary>
        /// Removes all items.
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Removes the item with the given unique ID.
        /// </summary>
        /// <param name="id">Unique ID of the item.</param>
        void RemoveItem(int id);
    }
}
