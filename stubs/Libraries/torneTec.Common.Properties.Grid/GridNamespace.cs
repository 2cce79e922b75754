// Stand-in for torneTec.Common.Properties.Grid (the XDesk frame's property grid helpers).
// src/ only imports the namespace; no type of it is used. This type only makes the namespace exist.
namespace torneTec.Common.Properties.Grid
{
    /// <summary>
    /// Marks the namespace of the frame's property grid helpers (imported only).
    /// </summary>
    public static class GridNamespace
    {
    }
}
