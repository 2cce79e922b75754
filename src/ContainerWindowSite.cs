using System;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Manages the activation logic for an associated <see cref="ILayoutDocument"/>.
    /// Supports disposal and safe activation of the layout.
    /// </summary>
    internal sealed class ContainerWindowSite : IContainerWindowSite, IDisposable
    {
        /// <summary>
        /// Indicates if this instance has been disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The <see cref="ILayoutDocument"/> associated with this site.
        /// </summary>
        private ILayoutDocument layoutDocument = null;

        /// <summary>
        /// Activates the associated layout document,
        /// but only if this instance has not been disposed.
        /// </summary>
        public void ActivateWindow()
        {
            // Does nothing after Dispose, and also does nothing when no layout was set.
            if (this.disposed == false)
            {
                this.layoutDocument?.Activate();
            }
        }

        /// <summary>
        /// Disposes the site, detaching from the layout document and
        /// marking itself as a no-op for future calls.
        /// </summary>
        public void Dispose()
        {
            // Once set, SetLayout ignores further calls, so the document cannot be reattached and
            // stay referenced after disposal. Repeated calls are harmless.
            this.disposed = true;
            this.layoutDocument = null;
        }

        /// <summary>
        /// Associates this site with a layout document, unless disposed.
        /// </summary>
        /// <param name="layout">The <see cref="ILayoutDocument"/> to associate with this site.</param>
        internal void SetLayout(ILayoutDocument layout)
        {
            if (this.disposed == false)
            {
                this.layoutDocument = layout;
            }
        }
    }
}
