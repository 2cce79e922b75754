using System;
using System.Collections.Generic;

using torneTec.Common.FrameComponent;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// The singleton manager for instrument navigator tool window control access.
  /// </summary>
  /// <remarks>
  /// @since 5.6
  /// </remarks>
  internal sealed class InstrumentNavigatorAccess : IDisposable, IInstrumentNavigatorWindow
  {
    /// <summary>
    /// Created once when the type is first used. The private constructor keeps this the only
    /// instance.
    /// </summary>
    public static readonly InstrumentNavigatorAccess Instance = new InstrumentNavigatorAccess();
    private bool disposed;

    private InstrumentNavigatorToolWindow instrumentNavigatorToolWindow;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentNavigatorAccess" /> class.
    /// </summary>
    private InstrumentNavigatorAccess()
    {
    }

    #region IInstrumentNavigatorWindow Members

    /// <summary>
    /// The instance of <see cref="InstrumentNavigator"/>.
    /// </summary>
    /// <remarks>
    /// May be null if there is no navigator instantiated.
    /// @since 5.6
    /// </remarks>
    public InstrumentNavigatorToolWindow InstrumentNavigator
    {
      get { return this.instrumentNavigatorToolWindow; }
    }

    /// <summary>
    /// Add the XDesk Layouter Instrument Navigator Toolwindow
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void AddControlBar(ref List<IToolWindow> list)
    {
      // After Dispose, no window is created and the list is left unchanged.
      if (!this.disposed)
      {
        // Each call replaces the stored window, so InstrumentNavigator and ShowWindow refer to the
        // most recently added one.
        this.instrumentNavigatorToolWindow = new InstrumentNavigatorToolWindow();
        // The content control comes from the LayoutNavigatorAccess singleton, so every window
        // created here shows the same control.
        this.instrumentNavigatorToolWindow.WindowContent = LayoutNavigatorAccess.Instance.InstrumentNavigatorControl;
        list.Add(this.instrumentNavigatorToolWindow);
      }
    }

    /// <summary>
    /// Dispose the instrument navigator tool window w/o calling dispose. This is done by the xDesk platform that owns this instance.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void Dispose()
    {
      // This only sets the flag. The stored window stays referenced, so ShowWindow can still
      // activate it afterwards.
      this.disposed = true;
    }

    /// <summary>
    /// Toggle the visibility of xDesk Layouter Instrument Navigator control.
    /// </summary>
    /// <remarks>
    /// @since 5.6
    /// </remarks>
    public void ShowWindow()
    {
      // Does nothing until AddControlBar has created a window.
      this.instrumentNavigatorToolWindow?.ToolWindowSite.Activate();
    }

    #endregion IInstrumentNavigatorWindow Members
  }
}
