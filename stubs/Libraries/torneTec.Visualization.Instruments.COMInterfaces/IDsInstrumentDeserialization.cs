// Stand-in for torneTec.Visualization.Instruments.COMInterfaces (the instrument library's COM interfaces of
// instruments): reading an instrument stored by the former (COM based) layouter.
using System.Runtime.InteropServices.ComTypes;

namespace torneTec.Visualization.Instruments.COMInterfaces
{
    /// <summary>
    /// An instrument that can read its state from a stream written by the former layouter.
    /// </summary>
    public interface IDsInstrumentDeserialization
    {
        /// <summary>
        /// Reads the instrument's state.
        /// </summary>
        /// <param name="typeGuid">The stored instrument type.</param>
        /// <param name="name">The instrument name.</param>
        /// <param name="left">The left edge, or -1 to keep the current one.</param>
        /// <param name="top">The top edge, or -1 to keep the current one.</param>
        /// <param name="right">The right edge, or -1 to keep the current one.</param>
        /// <param name="bottom">The bottom edge, or -1 to keep the current one.</param>
        /// <param name="stream">The stream holding the state.</param>
        /// <param name="fileLocation">The folder of the layout, for files the instrument refers to.</param>
        void Load(Guid typeGuid, string name, int left, int top, int right, int bottom, IStream stream, string fileLocation);
    }
}
