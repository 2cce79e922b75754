// Stand-in for the Windows window manager's message delivery (user32 SendMessage) on Mono: the plug-in sends window
// messages through P/Invoke; stubs/Mono/user32.c hands them to this handler, which delivers them to Mono's Windows
// Forms windows as user32 would deliver them to Windows' windows.
using System.Reflection;
using System.Runtime.InteropServices;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// Delivers the window messages the plug-in sends through user32.
    /// </summary>
    internal static class WindowMessages
    {
        private static readonly SendMessageHandler Handler = Deliver;

        private static readonly Type MsgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");

        private static readonly MethodInfo XplatSendMessage = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
            ?.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), MsgType, typeof(IntPtr), typeof(IntPtr) }, null);

        private delegate IntPtr SendMessageHandler(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Registers the delivery with the user32 stand-in; returns false where there is none (Windows has user32).
        /// </summary>
        public static bool Register()
        {
            try
            {
                XDeskSetSendMessageHandler(Handler);
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        [DllImport("libxdeskuser32.so")]
        private static extern void XDeskSetSendMessageHandler(SendMessageHandler handler);

        private static IntPtr Deliver(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam)
        {
            return (IntPtr)XplatSendMessage.Invoke(null, new object[] { hwnd, Enum.ToObject(MsgType, (int)msg), wparam, lparam });
        }
    }
}
