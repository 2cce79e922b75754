using System.Drawing;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// Snapping of instrument rectangles to the layout grid (<see cref="SnapComponent.GetSnapCoordinates"/>).
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class SnapComponentTests : IDisposable
    {
        private readonly LayoutDocument layout;
        private readonly ISnapComponent snap;

        /// <summary>
        /// Creates a layout with a 10 x 10 grid switched on and takes its snap component as the instrument container does.
        /// </summary>
        public SnapComponentTests()
        {
            layout = LayoutDocumentCollection.NewLayout();
            // The expected values below are multiples of this 10 x 10 grid.
            layout.Grid.Size = new Size(10, 10);
            layout.Properties.GridEnabled = true;
            snap = layout.ClientComponents.Component<ISnapComponent>();
        }

        /// <summary>
        /// Disposes the layout.
        /// </summary>
        public void Dispose()
        {
            layout.Dispose();
        }

        /// <summary>
        /// Moving snaps the top left corner to the nearest grid point and keeps the size.
        /// </summary>
        [Fact]
        public void MoveSnapsTopLeftAndKeepsSize()
        {
            // 23 rounds to 20 and 37 to 40; width 86 - 23 = 63 and height 58 - 37 = 21 are kept,
            // giving 83 and 61.
            Assert.Equal(new[] { 20, 40, 83, 61 }, Snap(new[] { 23, 37, 86, 58 }, InstrRegionType.Center, InstrRegionType.None));
        }

        /// <summary>
        /// Resizing at a corner snaps exactly the dragged corner; the opposite corner stays where it is.
        /// </summary>
        [Theory]
        [InlineData(InstrRegionType.TopLeft, 20, 40, 86, 58)]
        [InlineData(InstrRegionType.TopRight, 23, 40, 90, 58)]
        [InlineData(InstrRegionType.BottomLeft, 20, 37, 86, 60)]
        [InlineData(InstrRegionType.BottomRight, 23, 37, 90, 60)]
        public void ResizeSnapsTheDraggedCornerOnly(InstrRegionType corner, int x0, int y0, int x1, int y1)
        {
            // For TopRight, x1 86 goes to 90 and y0 37 to 40, while x0 23 and y1 58 stay.
            Assert.Equal(new[] { x0, y0, x1, y1 }, Snap(new[] { 23, 37, 86, 58 }, corner, InstrRegionType.None));
        }

        /// <summary>
        /// A moving key moves the rectangle to the next grid line in its direction, also from a grid line.
        /// </summary>
        [Theory]
        [InlineData(InstrRegionType.Right, 30, 40, 90, 80)]
        [InlineData(InstrRegionType.Left, 10, 40, 70, 80)]
        [InlineData(InstrRegionType.Down, 20, 50, 80, 90)]
        [InlineData(InstrRegionType.Up, 20, 30, 80, 70)]
        public void MovingKeySnapsToNextGridLine(InstrRegionType direction, int x0, int y0, int x1, int y1)
        {
            // The rectangle already lies on grid lines, yet Right gives x0 30, not 20, so a key
            // step always reaches the next line; the size of 60 x 40 is kept.
            Assert.Equal(new[] { x0, y0, x1, y1 }, Snap(new[] { 20, 40, 80, 80 }, InstrRegionType.Center, direction));
        }

        /// <summary>
        /// A rectangle snapped to no width or height keeps one grid cell.
        /// </summary>
        [Fact]
        public void SnappedRectangleKeepsOneGridCell()
        {
            // Rounding gives 22 to 20 and 43 to 40, which would leave no width or height, so the
            // corner ends one cell (10) from the top left, at 30, 50.
            Assert.Equal(new[] { 20, 40, 30, 50 }, Snap(new[] { 20, 40, 22, 43 }, InstrRegionType.BottomRight, InstrRegionType.None));
        }

        /// <summary>
        /// InstrRegionType.None as offset means no moving key is pressed.
        /// </summary>
        private int[] Snap(int[] rectangle, InstrRegionType region, InstrRegionType offset)
        {
            int x0 = rectangle[0], y0 = rectangle[1], x1 = rectangle[2], y1 = rectangle[3];
            snap.GetSnapCoordinates(ref x0, ref y0, ref x1, ref y1, region, offset);
            return new[] { x0, y0, x1, y1 };
        }
    }
}
