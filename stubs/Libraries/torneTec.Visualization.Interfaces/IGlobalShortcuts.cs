// Stand-in for torneTec.Visualization.Interfaces (the instrument library's service interfaces): the service that
// lets windows hand key strokes to the application's shortcuts.
using System.Windows.Forms;

namespace torneTec.Visualization.Interfaces
{
    /// <summary>
    /// Handles the application's keyboard shortcuts for key strokes a window did not use.
    /// </summary>
    public interface IGlobalShortcuts
    {
        /// <summary>
        /// Runs the application command bound to the pressed key, if any.
        /// </summary>
        /// <param name="e">The key event.</param>
        /// <returns>True when a command handled the key.</returns>
        bool HandleGlobalShortcuts(KeyEventArgs e);
    }
}
