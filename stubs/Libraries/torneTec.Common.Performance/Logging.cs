// Stand-in for torneTec.Common.Performance (the XDesk frame's performance measurement library): the log of timed
// events (e.g. "Layout-Opened"), written as trace lines with a time stamp.
using System.Diagnostics;
using System.Globalization;

namespace torneTec.Common.Performance
{
    /// <summary>
    /// Writes timed events to the performance log.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Writes an event of a component with its detail (e.g. the name of the layout) to the log.
        /// </summary>
        public static void WriteMessage(string component, string eventName, string detail)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Trace.WriteLine($"{time} [{component}] {eventName}: {detail}", "Performance");
        }
    }
}
