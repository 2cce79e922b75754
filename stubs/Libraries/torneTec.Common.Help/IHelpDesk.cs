// Stand-in for torneTec.Common.Help (the XDesk frame's help library): the help viewer; the frame stand-in
// implements it and registers it as a service.
namespace torneTec.Common.Help
{
    /// <summary>
    /// Opens the program's help.
    /// </summary>
    public interface IHelpDesk
    {
        /// <summary>Opens the help topic with the given id in the given help file (the main help when empty).</summary>
        void Open(string helpFile, string helpId);
    }
}
