// Stand-in for the Windows assembly UIAutomationProvider (System.Windows.Automation.Provider), which Mono does not ship.
// The plug-in's layout window implements these provider interfaces; on this platform no UI Automation client asks
// for them, so only the interfaces and values the provider names are here.
namespace System.Windows.Automation.Provider
{
    /// <summary>
    /// How a provider works.
    /// </summary>
    [Flags]
    public enum ProviderOptions
    {
        ClientSideProvider = 1,
        ServerSideProvider = 2,
        NonClientAreaProvider = 4,
        OverrideProvider = 8,
        ProviderOwnsSetFocus = 16,
        UseComThreading = 32,
    }

    /// <summary>
    /// The directions of navigation in the element tree.
    /// </summary>
    public enum NavigateDirection
    {
        Parent,
        NextSibling,
        PreviousSibling,
        FirstChild,
        LastChild,
    }

    /// <summary>
    /// A UI Automation element.
    /// </summary>
    public interface IRawElementProviderSimple
    {
        ProviderOptions ProviderOptions { get; }

        IRawElementProviderSimple HostRawElementProvider { get; }

        object GetPatternProvider(int patternId);

        object GetPropertyValue(int propertyId);
    }

    /// <summary>
    /// An element inside a fragment of the element tree.
    /// </summary>
    public interface IRawElementProviderFragment : IRawElementProviderSimple
    {
        Rect BoundingRectangle { get; }

        IRawElementProviderFragmentRoot FragmentRoot { get; }

        IRawElementProviderSimple[] GetEmbeddedFragmentRoots();

        int[] GetRuntimeId();

        IRawElementProviderFragment Navigate(NavigateDirection direction);

        void SetFocus();
    }

    /// <summary>
    /// The root element of a fragment.
    /// </summary>
    public interface IRawElementProviderFragmentRoot : IRawElementProviderFragment
    {
        IRawElementProviderFragment ElementProviderFromPoint(double x, double y);

        IRawElementProviderFragment GetFocus();
    }
}
