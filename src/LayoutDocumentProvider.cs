using System;
using System.Drawing;
using System.Windows;
using System.Windows.Automation.Provider;

namespace torneTec.Visualization.UIAutomation
{
    /// <summary>
    /// A <see cref="BaseProvider"/> implementation for a Layouter.LayoutDocument object.
    /// This class is for internal use only. 
    /// </summary>
    internal class LayoutDocumentProvider : BaseProvider, IRawElementProviderFragmentRoot
    {
        /// <summary>
        /// Set once in the constructor. Every member except SetFocus assumes it is not null.
        /// </summary>
        private readonly Layouter.LayoutDocument layoutDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutDocumentProvider"/> class.
        /// </summary>
        /// <param name="layoutDocument">The layout document to provide.</param>
        internal LayoutDocumentProvider(Layouter.LayoutDocument layoutDocument)
        {
            this.layoutDocument = layoutDocument;
        }

        /// <summary>
        /// Gets the bounding rectangle of this element.
        /// </summary>
        public override System.Windows.Rect BoundingRectangle
        {
            // Screen coordinates of the document's client area.
            get { return GetBounds().ToRect(); }
        }

        /// <summary>
        /// Gets a description of this provider.
        /// </summary>
        public override string Description
        {
            get { return "Layouter.LayoutDocument"; }
        }

        /// <summary>
        /// Gets the highest node in the provider tree which is at the base
        /// of the current fragment.
        /// </summary>
        /// <value>A <see cref="IRawElementProviderFragmentRoot"/> object which represents the root element.</value>
        public override IRawElementProviderFragmentRoot FragmentRoot
        {
            // Exposes no child fragments, so the document is its own fragment root.
            get { return this; }
        }

        /// <summary>
        /// Gets a provider for a parent window which host this provider.
        /// </summary>
        /// <value>The window <see cref="IRawElementProviderSimple"/> instance.</value>
        public override IRawElementProviderSimple HostRawElementProvider
        {
            get
            {
                // Read on the UI thread. A zero handle means there is no host window and hence no
                // host provider.
                var winHandle = GetWindowHandle();

                if (winHandle != IntPtr.Zero)
                {
                    IRawElementProviderSimple provider;

                    NativeMethods.UiaHostProviderFromHwnd(winHandle, out provider);
                    return provider;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets status text that represents the visualization state.
        /// </summary>
        public override string ItemStatus
        {
            // These two strings are the only status values.
            get { return layoutDocument.IsActive ? "Active" : "Inactive"; }
        }

        /// <summary>Gets a name of this instance.</summary>
        /// <returns>The name of this instance shown in the configuration tree.</returns>
        public override string Name
        {
            get { return layoutDocument.Name; }
        }

        /// <summary>
        /// Returns the element in the UI automation tree at the specified coordinates. 
        /// This override always returns this instance.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>The <see cref="IRawElementProviderFragment"/> at the specified location.</returns>
        public IRawElementProviderFragment ElementProviderFromPoint(double x, double y)
        {
            // With no children exposed, every point resolves to the document itself.
            return this;
        }

        /// <summary>
        /// Retrieves the IRawElementProviderFragment that has keyboard focus.
        /// </summary>
        /// <returns>Always returns <c>null</c>.</returns>
        public IRawElementProviderFragment GetFocus()
        {
            return null;
        }

        /// <summary>
        /// Sets the focus control to the layout object.
        /// </summary>
        public override void SetFocus()
        {
            layoutDocument?.Focus();
        }

        /// <summary>
        /// Gets the bounds of the layout document.
        /// </summary>
        /// <returns>A <see cref="Rectangle"/>.</returns>
        private Rectangle GetBounds()
        {
            // Control members must be used on the creating thread. Invoke blocks until the call
            // returns there, where InvokeRequired is false and the recursion ends.
            if (layoutDocument.InvokeRequired)
            {
                return (Rectangle)layoutDocument.Invoke(new Func<Rectangle>(GetBounds));
            }
            else
            {
                // We get a screen-relative Rectangle instance.
                return layoutDocument.RectangleToScreen(layoutDocument.ClientRectangle);
            }
        }

        /// <summary>
        /// Gets the window handle of the layout document.
        /// </summary>
        private IntPtr GetWindowHandle()
        {
            if (layoutDocument.InvokeRequired)
            {
                return (IntPtr)layoutDocument.Invoke(new Func<IntPtr>(GetWindowHandle));
            }
            else
            {
                // Reading Handle creates the window handle if it does not exist yet.
                return layoutDocument.Handle;
            }
        }
    }

}
