// Stand-in for torneTec.Visualization.Messages (the instrument library's messages): the messages reported while a
// Python 2 script is converted to Python 3.
using torneTec.Common.MessageHandler;

namespace torneTec.Visualization.Messages
{
    /// <summary>
    /// The script converter could not convert a part of a script.
    /// </summary>
    public class ScriptConversionError : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptConversionError"/> class.
        /// </summary>
        /// <param name="text">The converter's text.</param>
        public ScriptConversionError(string text)
            : base(Severity.Error)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 30;
            MessageCode = 1001;
            DialogFormat = DialogFormat.LogWindow;
            AddParameter(text);
        }
    }

    /// <summary>
    /// The script converter converted a part of a script with a warning.
    /// </summary>
    public class ScriptConversionWarning : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptConversionWarning"/> class.
        /// </summary>
        /// <param name="text">The converter's text.</param>
        public ScriptConversionWarning(string text)
            : base(Severity.Warning)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 30;
            MessageCode = 2001;
            DialogFormat = DialogFormat.LogWindow;
            AddParameter(text);
        }
    }
}
