/*
 * Builds a warning-severity message for the log window that reports an expected original file as
 * missing. Its only parameter is the file path, and its module fields match the info and error
 * messages.
 */
using torneTec.Common.MessageHandler;

namespace torneTec.Visualization.Layouter.Messages
{
    /// <summary>
    /// WarningFileOriginalMissing Message.
    /// </summary>
    public class WarningFileOriginalMissing : BaseMessage
    {
        /// <summary>
        /// WarningFileOriginalMissing constructor.
        /// </summary>
        public WarningFileOriginalMissing(string filepath) : base(Severity.Warning)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 2001;
            DialogFormat = DialogFormat.LogWindow;
            AddParameter(filepath);
        }
    }
}
