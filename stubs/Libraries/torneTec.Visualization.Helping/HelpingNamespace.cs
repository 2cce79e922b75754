// Stand-in for torneTec.Visualization.Helping (the instrument library's help support). src/ imports this namespace
// (XDeskLayouter/NavigatorItem/LayoutNavigatorToolWindow.cs) but uses none of its types; this marker makes the
// namespace exist so the using directive compiles.
namespace torneTec.Visualization.Helping
{
    /// <summary>
    /// Marks the namespace of the instrument library's help support.
    /// </summary>
    public static class HelpingNamespace
    {
    }
}
