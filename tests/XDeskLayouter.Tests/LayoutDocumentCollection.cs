namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The tests that create layout documents or use the plug-in's singletons; xunit runs them one after the other.
    /// They share one started frame (<see cref="FrameFixture"/>).
    /// </summary>
    [CollectionDefinition(Name)]
    public class LayoutDocumentCollection : ICollectionFixture<FrameFixture>
    {
        /// <summary>
        /// The name of the collection.
        /// </summary>
        public const string Name = "Layout documents";

        /// <summary>
        /// Creates a layout document as the document type does, without a frame: it reads the configuration
        /// (XDeskLayouterConfiguration.dll beside XDeskLayouter.dll) and no host service is registered.
        /// </summary>
        /// <returns>The new, closed layout document.</returns>
        internal static LayoutDocument NewLayout()
        {
            // The caller owns the document and must dispose it, as the snap and relative-path
            // tests do with Dispose and using.
            return new LayoutDocument();
        }
    }
}
