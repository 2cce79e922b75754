// Stand-in for torneTec.ControlDesk.VariableAccessManager (the host's variable access manager library): the switch
// that tells the variable access manager whether the clipboard's content may be pasted as variables.
namespace torneTec.ControlDesk.VariableAccessManager
{
    /// <summary>
    /// Transport of variables through the clipboard and drag and drop.
    /// </summary>
    public static class DataObjectTransport
    {
        /// <summary>
        /// Whether the clipboard's content may be pasted as variables; a component that puts plain text on the
        /// clipboard switches it off.
        /// </summary>
        public static bool PasteAllowed { get; set; } = true;
    }
}
