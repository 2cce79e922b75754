// Stand-in for torneTec.Common.MessageHandler (the XDesk frame's message handler library):
// the message classes the plug-in's messages derive from.
namespace torneTec.Common.MessageHandler
{
    /// <summary>
    /// The severity of a message.
    /// </summary>
    public enum Severity
    {
        Info,
        Warning,
        Error,
        Question,
    }

    /// <summary>
    /// How the message handler presents a message.
    /// </summary>
    public enum DialogFormat
    {
        NoDialog,
        LogWindow,
        DialogOnly,
        OptionSelectMessageBox,
    }

    /// <summary>
    /// A message submitted to the message handler.
    /// </summary>
    public interface IMessage
    {
        /// <summary>The severity.</summary>
        Severity Severity { get; }

        /// <summary>The text shown in the log.</summary>
        string Text { get; }

        /// <summary>Messages added below this one.</summary>
        IList<IMessage> SubMessages { get; }
    }

    /// <summary>
    /// Base of all messages: module, numbers, code and parameters identify the text.
    /// </summary>
    public class BaseMessage : IMessage
    {
        private readonly List<string> parameters = new List<string>();

        public BaseMessage(Severity severity)
        {
            Severity = severity;
        }

        public Severity Severity { get; }

        public string ModuleName { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public IList<IMessage> SubMessages { get; } = new List<IMessage>();

        /// <summary>
        /// The message's text: its class name, code and parameters.
        /// </summary>
        public virtual string Text
        {
            get
            {
                string text = $"{ModuleName} {MainModuleNumber}/{SubModuleNumber}/{MessageCode} {GetType().Name}";
                return parameters.Count == 0 ? text : text + ": " + string.Join(", ", parameters);
            }
        }

        public void AddParameter(object parameter)
        {
            parameters.Add(Convert.ToString(parameter));
        }

        public override string ToString() => Text;
    }
}
