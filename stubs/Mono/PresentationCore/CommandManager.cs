// Stand-in for the Windows assembly PresentationCore (System.Windows.Input), which Mono does not ship: the WPF
// command manager, which the Layouter asks to re-query its commands' states when the instrument selection changed.
namespace System.Windows.Input
{
    /// <summary>
    /// The WPF command manager: tells command sources to query their commands' states again.
    /// </summary>
    public sealed class CommandManager
    {
        private CommandManager()
        {
        }

        /// <summary>Raised when the command states may have changed.</summary>
        public static event EventHandler RequerySuggested;

        /// <summary>Asks the command sources to query their commands' states again.</summary>
        public static void InvalidateRequerySuggested()
        {
            RequerySuggested?.Invoke(null, EventArgs.Empty);
        }
    }
}
