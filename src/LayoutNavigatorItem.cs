using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// A navigator item at the root level.
  /// </summary>
  /// <remarks>
  /// Represents an item that is included by default in the root level
  /// Can be either a group item, a document item, or a change log item (representing the change log desk).
  /// </remarks>
  internal abstract class LayoutNavigatorItem : NavigatorInfoItem
  {
    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LayoutNavigatorItem"/> class.
    /// </summary>
    /// <remarks>
    /// @since 5.1
    /// @change{7.7} Method does nothing any more.
    /// </remarks>
    protected LayoutNavigatorItem()
    {
    }

    #endregion Public Constructors

    #region Internal Properties

    /// <summary>
    /// Gets the command execution key (for example a ControlDesk command name or a layout name without the prefix).
    /// </summary>
    /// <since>5.6.3</since>
    internal abstract string Key { get; }

    #endregion Internal Properties
  }
}
