// Stand-in for ControlDeskWpfUtilities.Localization (the host's WPF localization helpers).
// src/ only imports it with "using static"; no member is called.
namespace ControlDeskWpfUtilities
{
    /// <summary>
    /// Localization helpers of the host's WPF utilities.
    /// </summary>
    public static class Localization
    {
    }
}
