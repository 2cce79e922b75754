// Stand-in for torneTec.Visualization.UIAutomation (the instrument library's UI Automation support):
// the UI Automation core functions a window uses to hand out its provider (Windows only).
using System.Runtime.InteropServices;
using System.Windows.Automation.Provider;

namespace torneTec.Visualization.UIAutomation
{
    /// <summary>
    /// Functions of UIAutomationCore.dll.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Gets the provider UI Automation itself supplies for a window.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <param name="provider">The window's provider.</param>
        /// <returns>An HRESULT.</returns>
        [DllImport("UIAutomationCore.dll", CharSet = CharSet.Unicode)]
        public static extern int UiaHostProviderFromHwnd(IntPtr hwnd, [MarshalAs(UnmanagedType.Interface)] out IRawElementProviderSimple provider);

        /// <summary>
        /// Answers a WM_GETOBJECT message with a provider.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <param name="wParam">The wParam of the message.</param>
        /// <param name="lParam">The lParam of the message.</param>
        /// <param name="provider">The provider of the window's content.</param>
        /// <returns>The message result.</returns>
        [DllImport("UIAutomationCore.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr UiaReturnRawElementProvider(IntPtr hwnd, IntPtr wParam, IntPtr lParam, [MarshalAs(UnmanagedType.Interface)] IRawElementProviderSimple provider);
    }
}
