/*
 * Builds an error-severity message for a failed file copy and sends it to the log window, with the
 * source path and then the target path as its two parameters.
 */
using torneTec.Common.MessageHandler;

namespace torneTec.Visualization.Layouter.Messages
{
    /// <summary>
    /// ErrorFileCopy Message.
    /// </summary>
    public class ErrorFileCopy : BaseMessage
    {
        /// <summary>
        /// ErrorFileCopy constructor.
        /// </summary>
        public ErrorFileCopy(string source_full_path, string target_full_path) : base(Severity.Error)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 3004;
            DialogFormat = DialogFormat.LogWindow;
            // The source path is added before the target path, so the parameter order is fixed.
            AddParameter(source_full_path);
            AddParameter(target_full_path);
        }
    }
}
