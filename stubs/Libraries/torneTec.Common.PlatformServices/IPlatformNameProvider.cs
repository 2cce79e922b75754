// Stand-in for torneTec.Common.PlatformServices (the XDesk frame's platform services): the names of the platforms of
// the experiment; the frame stand-in implements it and registers it as a service.
namespace torneTec.Common.PlatformServices
{
    /// <summary>
    /// Provides the names of the experiment's platforms.
    /// </summary>
    public interface IPlatformNameProvider
    {
        /// <summary>The display names of the platforms of the experiment.</summary>
        IList<string> PlatformDisplayNames { get; }
    }
}
