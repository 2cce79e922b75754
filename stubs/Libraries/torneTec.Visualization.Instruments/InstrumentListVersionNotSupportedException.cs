// Stand-in for torneTec.Visualization.Instruments (the instrument library's instrument interfaces): the error an
// instrument container raises when a stored instrument list has a version it cannot read.
namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// A stored instrument list has a version that cannot be read.
    /// </summary>
    [Serializable]
    public class InstrumentListVersionNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentListVersionNotSupportedException"/> class.
        /// </summary>
        /// <param name="version">The version found in the stored list.</param>
        public InstrumentListVersionNotSupportedException(int version)
            : base("The instrument list version " + version + " is not supported.")
        {
            Version = version;
        }

        /// <summary>Gets the version found in the stored list.</summary>
        public int Version { get; }
    }
}
