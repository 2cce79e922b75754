/*
 * Tool window for the instrument navigator that only supplies its caption, class type and image to
 * the XDeskLayouterToolWindow base through overrides, each a fixed resource or type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using torneTec.Common.FrameComponent;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// Represents the tool window for the Instrument navigator.
  /// </summary>
  /// <remarks>
  /// @since 5.6
  /// </remarks>
  internal class InstrumentNavigatorToolWindow : XDeskLayouterToolWindow
  {
    protected override string Caption
    {
      get { return Properties.Resources.DISPLAYNAME_InstumentNavigator; }
    }

    /// <summary>
    /// Returns InstrumentNavigator; the window's content itself is set by InstrumentNavigatorAccess
    /// from LayoutNavigatorAccess.InstrumentNavigatorControl.
    /// </summary>
    protected override Type ClassType
    {
      get { return typeof(InstrumentNavigator); }
    }

    protected override Bitmap Image
    {
      get { return Properties.Resources.InstrNaviImage; }
    }
  }
}
