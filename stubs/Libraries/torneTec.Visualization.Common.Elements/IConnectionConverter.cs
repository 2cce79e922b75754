// Stand-in for torneTec.Visualization.Common.Elements (the instrument library's common elements): the ability of a
// variable access manager to convert the instruments' connections.
namespace torneTec.Visualization.Common.Elements
{
    /// <summary>
    /// Converts connections between their mapping and variable forms.
    /// </summary>
    public interface IConnectionConverter
    {
        /// <summary>
        /// Gets whether the connections can be converted.
        /// </summary>
        bool IsConnectionConversionPossible { get; }
    }
}
