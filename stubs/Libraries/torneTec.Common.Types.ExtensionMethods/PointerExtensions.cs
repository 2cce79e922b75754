// Stand-in for torneTec.Common.Types.ExtensionMethods (the XDesk frame's common extension methods): handing a native
// handle to a COM-style method that takes a VARIANT.
namespace torneTec.Common.Types.ExtensionMethods
{
    /// <summary>
    /// Helpers for native pointers and handles.
    /// </summary>
    public static class PointerExtensions
    {
        /// <summary>
        /// Returns the handle as an object, as COM-style methods taking a VARIANT expect it.
        /// </summary>
        public static object ToObjectPtr(this IntPtr pointer)
        {
            return pointer;
        }
    }
}
