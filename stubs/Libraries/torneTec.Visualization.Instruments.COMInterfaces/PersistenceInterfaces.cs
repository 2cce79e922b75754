// Stand-in for torneTec.Visualization.Instruments.COMInterfaces (the instrument library's COM interfaces of
// instruments): the COM persistence interfaces through which layouts of the former (COM based) layouter are read.
// Managed interfaces stand in for the COM ones; only the members the plug-in uses are declared.
using System.Runtime.InteropServices.ComTypes;

namespace torneTec.Visualization.Instruments.COMInterfaces
{
    /// <summary>
    /// A structured storage (compound file) holding a former layout's instrument list; the instrument container
    /// reads it.
    /// </summary>
    public interface IStorage
    {
    }

    /// <summary>
    /// An object that reads its state from a stream.
    /// </summary>
    public interface IPersistStream
    {
        /// <summary>
        /// Reads the object's state from <paramref name="stream"/>.
        /// </summary>
        void Load(IStream stream);
    }

    /// <summary>
    /// An object that reads its state from a stream and can be initialized without one.
    /// </summary>
    public interface IPersistStreamInit
    {
        /// <summary>
        /// Reads the object's state from <paramref name="stream"/>.
        /// </summary>
        void Load(IStream stream);
    }
}
