/*
 * Draws an optional background grid for a layout document and keeps its enabled flag and cell size
 * as serializable state. Changing Enabled or Size raises an event only when the stored value
 * actually changes, and Size is clamped to the range 2 to 1000 first. Draw shifts the grid by the
 * scroll offset so the dots move with the scrolled content.
 */
using torneTec.Visualization;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace torneTec.Visualization.Layouter
{
    [Serializable]
    internal class LayoutGrid : ILayoutGrid, ISerializable
    {
        /// <summary>
        /// The constructor stores the size as given, without clamping and without raising
        /// SizeChanged; the grid starts disabled.
        /// </summary>
        public LayoutGrid(Size gridSize)
        {
            this.gridSize = gridSize;
        }

        #region ILayoutGrid members
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // The event fires only on a real change, so setting the same value twice notifies
                // listeners once.
                if (enabled != value)
                {
                    enabled = value;
                    FireEnabledStateChanged();
                }
            }
        }

        public Size Size
        {
            get { return gridSize; }
            set
            {
                // ensure that size is within [min, max]
                value.Width = (value.Width < minGridSize) ? minGridSize : (value.Width > maxGridSize) ? maxGridSize : value.Width;
                value.Height = (value.Height < minGridSize) ? minGridSize : (value.Height > maxGridSize) ? maxGridSize : value.Height;
                if ((gridSize.Width != value.Width) || (gridSize.Height != value.Height))
                {
                    gridSize = value;
                    FireSizeChanged();
                }
            }
        }

        public event GridEnabledEventHandler EnabledStateChanged;
        public event GridSizeEventHandler SizeChanged;

        public void Draw(PaintEventArgs e, LayoutDocument lay)
        {
            // Drawing is skipped for a null or closed document, so callers can invoke it on every
            // paint.
            if (Enabled && lay != null && lay.IsOpen)
            {
                Point ptPos = new Point(gridSize.Width, gridSize.Height);
                // The offset is the scroll offset modulo the cell size; with 10x10 cells and a
                // scroll offset of (25, 7) it is (5, 7), and the grid is drawn shifted by (-5,
                // -7).
                Point ptOffsetDummy = new Point(lay.ScrollOffset.X % ptPos.X, lay.ScrollOffset.Y % ptPos.Y);

                // dummy values to avoid first line
                if (ptOffsetDummy != Point.Empty)
                {
                    using (Matrix previousTransform = e.Graphics.Transform)
                    using (Matrix offsetTransform = new Matrix())
                    {
                        offsetTransform.Translate(-ptOffsetDummy.X, -ptOffsetDummy.Y, MatrixOrder.Prepend);
                        // The graphics transform is replaced by this translation alone, not
                        // combined with the current one, and the saved transform is put back right
                        // after drawing.
                        e.Graphics.Transform = offsetTransform;
                        ControlPaint.DrawGrid(e.Graphics, new Rectangle(ptPos.X, ptPos.Y, lay.Size.Width, lay.Size.Height), gridSize, lay.BackgroundColor);
                        e.Graphics.Transform = previousTransform;
                    }
                }
                else
                {
                    ControlPaint.DrawGrid(e.Graphics, new Rectangle(ptPos.X, ptPos.Y, lay.Size.Width, lay.Size.Height), gridSize, lay.BackgroundColor);
                }
            }
        }
        #endregion

        #region Events by internal use only
        private void FireEnabledStateChanged()
        {
            EnabledStateChanged?.Invoke(enabled);
        }

        private void FireSizeChanged()
        {
            SizeChanged?.Invoke(gridSize);
        }
        #endregion

        #region Serialization
        protected LayoutGrid(SerializationInfo info, StreamingContext context)
        {
            // The key strings here must match those written in GetObjectData exactly, or data
            // saved earlier can no longer be read back.
            gridSize = info.GetValue<Size>("LayoutGridSize");
            enabled = info.GetBoolean("LayouEnabled");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LayoutGridSize", gridSize);
            info.AddValue("LayouEnabled", enabled);
        }
        #endregion

        internal bool GetCheckedState()
        {
            return Enabled;
        }

        private bool enabled = false;
        private Size gridSize;
        private readonly int maxGridSize = 1000;
        private readonly int minGridSize = 2;
    }
}
