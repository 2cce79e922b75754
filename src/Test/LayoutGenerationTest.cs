using torneTec.Test.ControlDesk.Instrumentation;

namespace torneTec.Visualization.Layouter.Test
{
    /// <summary>
    /// The test interface of the layout generation that the Layouter hands out as a service and through
    /// <see cref="ILayouterComponentApp.TestApi"/>. One instance lives until the component is disposed.
    /// </summary>
    internal sealed class LayoutGenerationTest : ILayoutGenerationTestApi
    {
        /// <summary>
        /// Static, so the instance outlives any single XDeskLayouter and is reset only by Destroy.
        /// </summary>
        private static LayoutGenerationTest instance;

        private LayoutGenerationTest()
        {
        }

        /// <summary>
        /// Gets the instance, created on first use.
        /// </summary>
        public static ILayoutGenerationTestApi Instance => instance ??= new LayoutGenerationTest();

        /// <summary>
        /// Drops the instance (the component is disposed); the next use creates a new one.
        /// </summary>
        public static void Destroy()
        {
            // References handed out earlier, such as the registered service, keep pointing to the
            // old instance.
            instance = null;
        }
    }
}
