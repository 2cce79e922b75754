// Stand-in for torneTec.Visualization.PropertyGrid (the instrument library's property grid helpers):
// a size shown in the property grid with its width and height as sub-properties.
using System.Drawing;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Wraps a <see cref="Size"/> so that the property grid shows and edits its width and height.
    /// </summary>
    public struct LocalizableSize
    {
        private Size size;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableSize"/> struct.
        /// </summary>
        /// <param name="size">The size to wrap.</param>
        public LocalizableSize(Size size)
        {
            this.size = size;
        }

        /// <summary>Gets or sets the width.</summary>
        public int Width
        {
            get { return size.Width; }
            set { size.Width = value; }
        }

        /// <summary>Gets or sets the height.</summary>
        public int Height
        {
            get { return size.Height; }
            set { size.Height = value; }
        }

        /// <summary>Gets the wrapped size.</summary>
        public Size WrappedSize
        {
            get { return size; }
        }

        /// <summary>
        /// Returns "width; height" as the grid shows it.
        /// </summary>
        public override string ToString()
        {
            return size.Width + "; " + size.Height;
        }
    }
}
