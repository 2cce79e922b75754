// Stand-in for torneTec.Visualization.UIAutomation (the instrument library's UI Automation support):
// conversion of Windows Forms rectangles to the WPF rectangles UI Automation reports.
namespace torneTec.Visualization.UIAutomation
{
    /// <summary>
    /// Conversions between rectangle types.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Converts a <see cref="System.Drawing.Rectangle"/> to a <see cref="System.Windows.Rect"/>.
        /// </summary>
        public static System.Windows.Rect ToRect(this System.Drawing.Rectangle rectangle)
        {
            return new System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }
    }
}
