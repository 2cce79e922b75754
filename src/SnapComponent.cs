/*
 * Snaps an instrument rectangle, given as a start corner (x0, y0) and an end corner (x1, y1), to
 * the layout document's grid. GetSnapCoordinates rejects inverted rectangles and passes valid ones
 * to AdjustRect. AdjustRect picks the edges to snap from the dragged region, clamps negative
 * starts to zero and applies an optional one-cell nudge direction. It then rounds the chosen edges
 * with SnapValue, pulls the rectangle back inside a fixed content area and keeps it from
 * collapsing to zero width or height. All grid, property and container-size reads go through the
 * document given to the constructor.
 */
namespace torneTec.Visualization.Layouter
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Provides methods for snapping the instrument rectangle.
    /// </summary>
    internal class SnapComponent : ISnapComponent, IClientComponent, IDisposable
    {
        /// <summary>
        /// Source of the layout properties, the grid size and the container window read during
        /// snapping; cleared by Dispose.
        /// </summary>
        private LayoutDocument layoutDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapComponent"/> class.
        /// </summary>
        /// <param name="layoutDocument">The layout document.</param>
        public SnapComponent(LayoutDocument layoutDocument)
        {
            this.layoutDocument = layoutDocument;
        }

        /// <summary>
        /// Performs a cleanup operation of the component.
        /// </summary>
        public void Dispose()
        {
            // Only drops the document reference; no events or other resources are released here.
            this.layoutDocument = null;
        }

        /// <summary>
        /// Converts the coordinates without a lower limit using a specified region.
        /// The coordinates can be changed by an offset before they are converted.
        /// </summary>
        /// <param name="x0">A x-coordinate of the desired snap rectangle.</param>
        /// <param name="y0">A y-coordinate of the desired snap rectangle.</param>
        /// <param name="x1">A x-coordinate of the desired snap rectangle.</param>
        /// <param name="y1">A y-coordinate of the desired snap rectangle.</param>
        /// <param name="region">The desired snap cursor shape(e.g. <see cref="InstrRegionType"/>.Center).</param>
        /// <param name="offset">An amount by which a coordinate is changed before it is converted (e.g. in x-direction, in y-direction).</param>
        public void GetSnapCoordinates(ref int x0, ref int y0, ref int x1, ref int y1, InstrRegionType region, InstrRegionType offset)
        {
            // A rectangle whose start lies past its end on either axis is returned unchanged, so
            // every later step can assume x0 <= x1 and y0 <= y1.
            if (x0 > x1 || y0 > y1)
            {
                // return if coordinates are not valid
            }
            else
            {
                this.AdjustRect(ref x0, ref y0, ref x1, ref y1, region, offset);
            }
        }

        /// <summary>
        /// Works on all four coordinates in place through ref parameters; the four flags decide
        /// which edges take part in grid snapping and in the content-size correction.
        /// </summary>
        private void AdjustRect(ref int x0, ref int y0, ref int x1, ref int y1, InstrRegionType region, InstrRegionType offset)
        {
            // Every edge starts enabled, and the region switch turns off the edges the dragged
            // region does not touch; for example, Right leaves only x1 snapping.
            bool snapTopLeftX = true;
            bool snapBottomRightX = true;
            bool snapTopLeftY = true;
            bool snapBottomRightY = true;

            // region size 1x1
            switch (region)
            {
                case InstrRegionType.TopLeft:
                    snapBottomRightX = false;
                    snapBottomRightY = false;
                    break;
                case InstrRegionType.TopRight:
                    snapTopLeftX = false;
                    snapBottomRightY = false;
                    break;
                case InstrRegionType.BottomRight:
                    snapTopLeftX = false;
                    snapTopLeftY = false;
                    break;
                case InstrRegionType.BottomLeft:
                    snapBottomRightX = false;
                    snapTopLeftY = false;
                    break;
                case InstrRegionType.Up:
                    snapTopLeftX = false;
                    snapBottomRightX = false;
                    snapBottomRightY = false;
                    break;
                case InstrRegionType.Right:
                    snapTopLeftX = false;
                    snapTopLeftY = false;
                    snapBottomRightY = false;
                    break;
                case InstrRegionType.Down:
                    snapTopLeftX = false;
                    snapBottomRightX = false;
                    snapTopLeftY = false;
                    break;
                case InstrRegionType.Left:
                    snapBottomRightX = false;
                    snapTopLeftY = false;
                    snapBottomRightY = false;
                    break;
                // Center and any unlisted region land here: only the start edges snap, and later
                // steps shift x1 and y1 by the same amount so the size is kept.
                default:
                    snapBottomRightX = false;
                    snapBottomRightY = false;
                    break;
            }

            // check for valid start coordinates
            if (0 > x0)
            {
                // For Center the whole rectangle moves so its width survives, e.g. x0=-5, x1=45
                // becomes 0..50; for other regions only the start is clamped, which shrinks the
                // rectangle.
                if (region == InstrRegionType.Center)
                {
                    int width = Math.Abs(x1 - x0);
                    x0 = 0;
                    x1 = width;
                }
                else
                {
                    x0 = 0;
                }
            }

            if (0 > y0)
            {
                if (region == InstrRegionType.Center)
                {
                    int height = Math.Abs(y1 - y0);
                    y0 = 0;
                    y1 = height;
                }
                else
                {
                    y0 = 0;
                }
            }

            // offset points
            Point offsetPoint = Point.Empty;
            // A direction in offset pushes the snapped edges a whole cell toward that side (see
            // SnapValue) and turns off snapping on the other axis, so a vertical nudge leaves x0
            // and x1 untouched.
            switch (offset)
            {
                case InstrRegionType.Up:
                    offsetPoint.Y = -1;
                    snapTopLeftX = false;
                    snapBottomRightX = false;
                    break;
                case InstrRegionType.Right:
                    offsetPoint.X = 1;
                    snapTopLeftY = false;
                    snapBottomRightY = false;
                    break;
                case InstrRegionType.Down:
                    offsetPoint.Y = 1;
                    snapTopLeftX = false;
                    snapBottomRightX = false;
                    break;
                case InstrRegionType.Left:
                    offsetPoint.X = -1;
                    snapTopLeftY = false;
                    snapBottomRightY = false;
                    break;
                default:
                    break;
            }

            // snap rect to grid
            LayoutProperties layProp = this.layoutDocument.Properties as LayoutProperties;

            // Without LayoutProperties, nothing after the clamping step runs, including the
            // zero-size widening.
            if (layProp != null)
            {
                if (layProp.GridEnabled)
                {
                    int sizeX = this.layoutDocument.Grid.Size.Width;
                    int sizeY = this.layoutDocument.Grid.Size.Height;

                    if (snapTopLeftX)
                    {
                        // Remembering the old start lets a Center move shift x1 by the same delta,
                        // e.g. x0 going from 23 to 20 on a grid of 10 moves x1 from 73 to 70.
                        int oldStart = x0;
                        this.SnapValue(ref x0, sizeX, offsetPoint.X);
                        if (region == InstrRegionType.Center)
                        {
                            x1 = x1 + (x0 - oldStart);
                        }
                    }

                    if (snapBottomRightX)
                    {
                        this.SnapValue(ref x1, sizeX, offsetPoint.X);
                    }

                    if (snapTopLeftY)
                    {
                        int oldStart = y0;
                        this.SnapValue(ref y0, sizeY, offsetPoint.Y);
                        if (region == InstrRegionType.Center)
                        {
                            y1 = y1 + (y0 - oldStart);
                        }
                    }

                    if (snapBottomRightY)
                    {
                        this.SnapValue(ref y1, sizeY, offsetPoint.Y);
                    }
                }

                // check, if content size is fixed
                var conSizeManager = layProp.ContentSize?.ContentSizeManager;
                // With a fixed content size, an end edge beyond the client area steps back one
                // grid cell at a time (one pixel when the grid is off). The start edge moves along
                // when it also snaps. Example: client width 100, grid 10, x1=115 becomes 105, then
                // 95. The loops require the end-edge flag, so Center moves are never pulled back
                // here.
                if (conSizeManager != null && conSizeManager.ContentSizeFixed)
                {
                    Size clientSize = this.layoutDocument.InstrumentContainerInternal.ContainerWindow.ContentSize;
                    int sizeX = 1;
                    int sizeY = 1;
                    ILayoutGrid layGrid = this.layoutDocument.Grid;
                    if (layGrid != null && layGrid.Enabled)
                    {
                        sizeX = this.layoutDocument.Grid.Size.Width;
                        sizeY = this.layoutDocument.Grid.Size.Height;
                    }

                    while (x1 > clientSize.Width && snapBottomRightX)
                    {
                        if (snapTopLeftX)
                        {
                            x0 = x0 - sizeX;
                        }

                        if (snapBottomRightX)
                        {
                            x1 = x1 - sizeX;
                        }
                    }

                    while (y1 > clientSize.Height && snapBottomRightY)
                    {
                        if (snapTopLeftY)
                        {
                            y0 = y0 - sizeY;
                        }

                        if (snapBottomRightY)
                        {
                            y1 = y1 - sizeY;
                        }
                    }
                }

                // check if start and end x coordinates are the same
                if (x0 == x1)
                {
                    // A rectangle that ended up with zero width is widened by one grid cell; the
                    // grid size is read here whether or not snapping was enabled.
                    var sizeX = this.layoutDocument.Grid.Size.Width;

                    x1 = x1 + sizeX;
                }

                // check if start and end y coordinates are the same
                if (y0 == y1)
                {
                    var sizeY = this.layoutDocument.Grid.Size.Height;

                    y1 = y1 + sizeY;
                }
            }
        }

        /// <summary>
        /// Rounds snapValue to a multiple of dim, which must be non-zero because the remainder is
        /// taken by it. Direction -1 moves to the next lower multiple (23 to 20, 20 to 10), and 1
        /// moves to the next higher one (23 to 30, 20 to 30). Direction 0 moves to the nearest
        /// multiple, with halfway rounding up (24 to 20, 25 to 30).
        /// </summary>
        private void SnapValue(ref int snapValue, int dim, int direction = 0)
        {
            int mod = snapValue % dim;

            if (direction == -1)
            {   // move down
                if (mod == 0)
                {
                    mod = dim;
                }

                snapValue += -mod;
            }
            else if (direction == 1)
            {   // move up
                snapValue += dim - mod;
            }
            else
            {
                // In C# the remainder of a negative value is negative, e.g. -3 % 10 = -3, so -3
                // becomes 0 and -13 becomes -10, which the clamp below then raises to 0.
                snapValue += mod < (dim / 2) ? -mod : dim - mod;
            }

            if (0 > snapValue)
            {
                snapValue = 0;
            }
        }
    }
}
