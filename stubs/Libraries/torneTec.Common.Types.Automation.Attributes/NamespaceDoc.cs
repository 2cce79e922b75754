// Stand-in for torneTec.Common.Types.Automation.Attributes (the XDesk frame's automation attributes). The layout
// script files import this namespace but use none of its types; this type only keeps the import resolvable.
namespace torneTec.Common.Types.Automation.Attributes
{
    /// <summary>
    /// The attributes that describe automation interfaces (none of them is used by the Layouter).
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
