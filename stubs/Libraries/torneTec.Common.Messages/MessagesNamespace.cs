// Stand-in for torneTec.Common.Messages (the XDesk frame's common messages).
// src/ only imports the namespace; no type of it is used. This type only makes the namespace exist.
namespace torneTec.Common.Messages
{
    /// <summary>
    /// Marks the namespace of the frame's common messages (imported only).
    /// </summary>
    public static class MessagesNamespace
    {
    }
}
