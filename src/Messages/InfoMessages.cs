/*
 * Defines the info-severity messages the layouter writes to the log window: a copied file, a
 * closing file, layout saving, layout loading and a started component. All five classes set the
 * same module name and module numbers, so only the message code and the parameters tell them
 * apart. Parameters are added in constructor order.
 */
using torneTec.Common.MessageHandler;

namespace torneTec.Visualization.Layouter.Messages
{

    /// <summary>
    /// InfoFileCopied Message.
    /// </summary>
    public class InfoFileCopied : BaseMessage
    {
        /// <summary>
        /// InfoFileCopied constructor.
        /// </summary>
        public InfoFileCopied(string source_full_path, string target_full_path) :
            base(Severity.Info)
        {
            // The module name and numbers here match every other message class in these files,
            // including the warning and error messages.
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            // Each class in this file uses its own message code, and that code is the only field
            // that separates it from its siblings.
            MessageCode = 1001;
            DialogFormat = DialogFormat.LogWindow;
            // The source path goes in first and the target path second, the same order the error
            // message for a failed copy uses.
            AddParameter(source_full_path);
            AddParameter(target_full_path);
        }
    }

    /// <summary>
    /// InfoFileClosing Message.
    /// </summary>
    public class InfoFileClosing : BaseMessage
    {
        /// <summary>
        /// InfoFileClosing constructor.
        /// </summary>
        public InfoFileClosing(string filepath) : base(Severity.Info)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 1002;
            DialogFormat = DialogFormat.LogWindow;
            AddParameter(filepath);
        }
    }

    /// <summary>
    /// InfoLayoutSaving Message.
    /// </summary>
    public class InfoLayoutSaving : BaseMessage
    {
        /// <summary>
        /// InfoLayoutSaving constructor.
        /// </summary>
        public InfoLayoutSaving() : base(Severity.Info)
        {
            // The saving and loading messages carry no parameters, so only their code identifies
            // them.
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 1006;
            DialogFormat = DialogFormat.LogWindow;
        }
    }

    /// <summary>
    /// InfoLayoutLoading Message.
    /// </summary>
    public class InfoLayoutLoading : BaseMessage
    {
        /// <summary>
        /// InfoLayoutLoading constructor.
        /// </summary>
        public InfoLayoutLoading() : base(Severity.Info)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 1007;
            DialogFormat = DialogFormat.LogWindow;
        }
    }
    /// <summary>
    /// InfoWildcardsStarted Message.
    /// </summary>
    public class InfoWildcardStarted : BaseMessage
    {
        /// <summary>
        /// InfoWildcardsStarted constructor.
        /// </summary>
        public InfoWildcardStarted(string componentname) : base(Severity.Info)
        {
            ModuleName = "Visualization";
            MainModuleNumber = 57;
            SubModuleNumber = 10;
            MessageCode = 1019;
            DialogFormat = DialogFormat.LogWindow;
            // The single parameter is the component name, passed on exactly as the caller gave it.
            AddParameter(componentname);
        }
    }
}
