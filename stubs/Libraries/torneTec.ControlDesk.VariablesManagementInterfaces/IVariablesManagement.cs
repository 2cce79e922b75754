// Stand-in for torneTec.ControlDesk.VariablesManagementInterfaces (the host's variables management): turning
// signal identifiers into text and into drag-and-drop data; the frame stand-in implements it.
using torneTec.ControlDesk.VariablesManagementInterfaces.Identifier;

namespace torneTec.ControlDesk.VariablesManagementInterfaces
{
    /// <summary>
    /// Turns signal identifiers into text and back.
    /// </summary>
    public interface IIdentifierSerializer
    {
        /// <summary>Reads a signal identifier from its text (a URI).</summary>
        SignalIdentifier Deserialize(string text);
    }

    /// <summary>
    /// Turns signal identifiers into drag-and-drop data.
    /// </summary>
    public interface IDataObjectConverter
    {
        /// <summary>Creates the data object that carries the given signals.</summary>
        System.Windows.Forms.IDataObject FromSignalIdentifier(SignalIdentifier[] signalIdentifiers);
    }

    /// <summary>
    /// The host's variables management.
    /// </summary>
    public interface IVariablesManagement
    {
        IIdentifierSerializer IdentifierSerializer { get; }

        IDataObjectConverter DataObjectConverter { get; }
    }
}
