using torneTec.ProjectExperimentInternalLib5;
using System.Drawing;

/// <summary>
/// Internal Delegates defined in this file.
/// </summary>
namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Hands over a navigator item together with the key of its parent.
    /// </summary>
    internal delegate void NavigatorItemHandler(IDSNavigatorItem6 item, string parentKey);
    /// <summary>
    /// Delegate to be fired on change of grid enabled state.
    /// </summary>
    internal delegate void GridEnabledEventHandler(bool enabledState);
    /// <summary>
    /// Delegate for firing a grid size changing event.
    /// </summary>
    /// <param name="gridSize">Corresponding Grid Size in current Unit</param>
    internal delegate void GridSizeEventHandler(Size gridSize);
}
