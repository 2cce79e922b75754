// Stand-in for torneTec.Common.FrameComponent (the XDesk frame's component API): the frame's keyboard contexts,
// which select the keyboard shortcuts that apply; the frame stand-in implements them.
namespace torneTec.Common.FrameComponent
{
    /// <summary>
    /// A keyboard context of the frame; a child context refines its parent.
    /// </summary>
    public interface IKeyboardContext
    {
        /// <summary>Creates a child context with the given id.</summary>
        IKeyboardContext CreateChild(string name);
    }
}
