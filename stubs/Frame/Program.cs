// Stand-in for the XDesk frame program (placeholder until the frame stand-in is written).
namespace torneTec.XDeskFrame
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
