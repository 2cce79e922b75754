// Stand-in for torneTec.Common.DialogHelpers (the XDesk frame's dialog helpers).
// src/ only imports the namespace; no type of it is used. This type only makes the namespace exist.
namespace torneTec.Common.DialogHelpers
{
    /// <summary>
    /// Marks the namespace of the frame's dialog helpers (imported only).
    /// </summary>
    public static class DialogHelpersNamespace
    {
    }
}
