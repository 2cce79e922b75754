// Stand-in for torneTec.Common.Visualization.Layouter (the interfaces shared between the Layouter and the other
// Visualization components): the layout as the context of its instruments.
namespace torneTec.Common.Visualization.Layouter
{
    /// <summary>
    /// The layout an instrument lies on, as the instrument sees it.
    /// </summary>
    public interface ILayoutContext
    {
        /// <summary>
        /// Gets the name of the layout.
        /// </summary>
        string Name { get; }
    }
}
