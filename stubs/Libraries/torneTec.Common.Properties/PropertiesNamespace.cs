// Stand-in for torneTec.Common.Properties (the XDesk frame's property helpers).
// src/ only imports the namespace; no type of it is used. This type only makes the namespace exist.
namespace torneTec.Common.Properties
{
    /// <summary>
    /// Marks the namespace of the frame's property helpers (imported only).
    /// </summary>
    public static class PropertiesNamespace
    {
    }
}
