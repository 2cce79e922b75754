// Stand-in for torneTec.Common.MessageHandler (the XDesk frame's message handler library): the user's answers and
// the host's message handler, to which the plug-in hands its messages; the frame stand-in implements it.
namespace torneTec.Common.MessageHandler
{
    /// <summary>
    /// The user's answer to a message shown in a dialog. The values of the names that
    /// <see cref="System.Windows.Forms.DialogResult"/> also has are the same as there.
    /// </summary>
    public enum DialogResultCode
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        YesToAll = 8,
        NoToAll = 9,
        Rename = 10,
    }

    /// <summary>
    /// The host's message handler: it logs messages and shows them to the user.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Adds a message below the given parent (or at the top when null) without showing it yet.
        /// </summary>
        IMessage AddMessage(IMessage message, IMessage parent);

        /// <summary>
        /// Adds a message below the given parent (or at the top when null) and writes it to the log.
        /// </summary>
        IMessage SubmitMessage(IMessage message, IMessage parent);

        /// <summary>
        /// Shows the message and its sub-messages in a dialog and returns the user's answer
        /// (a <see cref="DialogResultCode"/>).
        /// </summary>
        object DisplayMessages(IMessage message);
    }
}
