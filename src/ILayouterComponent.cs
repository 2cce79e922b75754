using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Interface for all classes which should be connected and activated while opening a new Layout.
    /// </summary>
    public interface ILayouterComponent
    {
        void Connect();

        void Disconnect();

        /// <summary>
        /// Nullable, so a component can exist without an owning layouter.
        /// </summary>
        IXDeskLayouter? Owner { get; set; }
    }
}
