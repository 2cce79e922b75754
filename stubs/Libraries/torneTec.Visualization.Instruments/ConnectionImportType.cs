// Stand-in for torneTec.Visualization.Instruments (the instrument library's instrument interfaces): how imported
// connections are matched to an instrument's connection points.
namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// How imported connections are matched to an instrument's connection points.
    /// </summary>
    public enum ConnectionImportType
    {
        /// <summary>In order: the n-th imported connection goes to the n-th connection point.</summary>
        IdentifierBasedConnections,

        /// <summary>By key: an imported connection goes to the connection point with the same key.</summary>
        KeyBasedConnections,
    }
}
