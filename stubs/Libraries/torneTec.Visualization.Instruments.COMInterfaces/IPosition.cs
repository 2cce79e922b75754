// Stand-in for torneTec.Visualization.Instruments.COMInterfaces (the instrument library's COM interfaces of
// instruments): the position of an instrument in its layout.
using System.Drawing;

namespace torneTec.Visualization.Instruments.COMInterfaces
{
    /// <summary>
    /// An object placed in a layout.
    /// </summary>
    public interface IPosition
    {
        /// <summary>
        /// Gets or sets the bounds of the object in layout coordinates.
        /// </summary>
        Rectangle Position { get; set; }
    }
}
