// Stand-in for torneTec.Visualization.Base (the instrument library's base classes). src/ imports this namespace
// (XDeskLayouter/NavigatorItem/LayoutNavigatorToolWindow.cs) but uses none of its types; this marker makes the
// namespace exist so the using directive compiles.
namespace torneTec.Visualization.Base
{
    /// <summary>
    /// Marks the namespace of the instrument library's base classes.
    /// </summary>
    public static class BaseNamespace
    {
    }
}
