namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Base class of an layout component.
    /// </summary>
    internal abstract class LayouterComponentBase : ILayouterComponent
    {
        /// <summary>
        /// Called, if the stuff, connected from this component, should be established.
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// Called, if the stuff, connected from this component, should be discarded.
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        public IXDeskLayouter Owner { get; set; }
    }
}
