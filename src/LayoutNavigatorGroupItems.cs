namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// Implementation of the layout navigator items.
  /// </summary>
  internal class LayoutNavigatorGroupItems : LayoutNavigatorItems
  {
    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LayoutNavigatorGroupItems"/> class.
    /// </summary>
    /// <remarks>
    /// @since 7.7
    /// </remarks>
    public LayoutNavigatorGroupItems()
    {
    }

    #endregion Public Constructors
  }
}
