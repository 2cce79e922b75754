using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// LayoutNavigator layout image for both XDesk layouts.
    /// </summary>
    internal sealed class NaviElementLayoutImage : NavigatorItemImageElement
    {
        private readonly LayoutNavigatorLayoutItem layoutNavigatorItem;

        /// <summary>
        /// Constructs a new NaviElementLayoutImage element for ControlDesk layouts.
        /// </summary>
        public NaviElementLayoutImage(LayoutNavigatorLayoutItem layoutNavigatorItem) : base(Properties.Resources.LayoutImage, string.Empty)
        {
            this.layoutNavigatorItem = layoutNavigatorItem;
            // The item must not be null, because its title is read here.
            ToolTipText = this.layoutNavigatorItem.Title;
        }

        #region Methods

        /// <summary>
        /// Updates the content.
        /// </summary>
        public override void UpdateContent()
        {
            // The base content is updated first. The overlay and tooltip are then refreshed from
            // the item.
            base.UpdateContent();

            if (layoutNavigatorItem is not null)
            {
                LayoutDocument layoutDocument = layoutNavigatorItem.LayoutDocument;
                // The alert overlay shows only for a loaded read-only document. An item without a
                // document shows none.
                EnableAlertOverlay = layoutDocument is not null && layoutDocument.IsReadOnly;
                ToolTipText = layoutNavigatorItem.Title;
            }
        }
        #endregion
    }
}
