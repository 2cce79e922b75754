namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The layout's content size as its property grid sees it.
    /// </summary>
    public partial class LayoutDocument
    {
        /// <summary>
        /// Gets whether the layout is open; the content size exists only then.
        /// </summary>
        bool ILayoutDocumentContentSize.IsOpen => IsOpen;
    }
}
