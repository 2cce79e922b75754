using System.Windows.Input;
using torneTec.Visualization.Interfaces;
using System.Windows.Forms;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Provides a workaround by handling all key down messages of ControlDesk's Main Window.
    /// Used for ControlDesk's python editor and shortcuts of ControlDesk.
    /// </summary>
    public class GlobalShortcuts : IGlobalShortcuts
    {
        // avoid external instantiation for singleton implementation
        private GlobalShortcuts()
        {
        }

        /// <summary>
        /// Handles all key down messages of ControlDesk's Main Window.
        /// </summary>
        /// <param name="m">The message supplied</param>
        public bool HandleGlobalShortcuts(System.Windows.Forms.Message m)
        {
            // Returns false when no application commands are reachable, so the message is treated
            // as unhandled.
            if (XDeskFrameAccess.Instance?.Application?.ApplicationCommands is {} cmds)
            {
                // For key messages WParam carries the virtual key code. Going through ToInt64
                // avoids the overflow check of ToInt32 on 64-bit processes.
                return cmds.HandleKey(KeyInterop.KeyFromVirtualKey((int)m.WParam.ToInt64()), GetModifierKeys());
            }
            return false;
        }

        /// <inheritdoc/>
        public bool HandleGlobalShortcuts(System.Windows.Forms.KeyEventArgs e)
        {
            ModifierKeys modifierKeys = this.GetModifierKeys();
            // Modifiers are read from the current keyboard state, not from the event arguments.
            Key keyFromVirtualKey = KeyInterop.KeyFromVirtualKey(e.KeyValue);
            return XDeskFrameAccess.Instance?.Application?.ApplicationCommands?.HandleKey(keyFromVirtualKey, modifierKeys) ?? false;
        }

        /// <summary>
        /// Returns the currently pressed modifier keys.
        /// </summary>
        /// <returns></returns>
        private ModifierKeys GetModifierKeys()
        {
            // Only Shift, Alt and Control are mapped; other modifier keys are ignored.
            ModifierKeys result = ModifierKeys.None;
            if (Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                result |= ModifierKeys.Shift;
            }

            if (Control.ModifierKeys.HasFlag(Keys.Alt))
            {
                result |= ModifierKeys.Alt;
            }

            if (Control.ModifierKeys.HasFlag(Keys.Control))
            {
                result |= ModifierKeys.Control;
            }

            return result;
        }

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static readonly GlobalShortcuts Instance = new GlobalShortcuts();
    }
}
