namespace torneTec.Visualization.Layouter
{
    using System;
    using torneTec.Common;
    using torneTec.Common.FrameComponent;
    using torneTec.Visualization.Layouter.Messages;
    using torneTec.Visualization.Layouter.Properties;

    /// <summary>
    /// Site to communicate with the ControlDesk infrastructure.
    /// </summary>
    internal sealed class LayoutDocumentSite : ILayoutDocumentSite, IDisposable
    {
        private IWindowSite parentWindowSite;

        /// <summary>
        /// Occurs when the visibility from outside changed.
        /// </summary>
        public event EventHandler<VisibilityChangedEventArgs> VisibilityChanged;

        /// <summary>
        /// Gets a value indicating whether this <see cref="ILayoutDocumentSite"/> is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                // Without a parent window site, either before SetWindowSite or after Dispose, the
                // site always reports itself as not visible.
                bool result = false;
                if (this.parentWindowSite != null)
                {
                    result = !this.parentWindowSite.IsCovered;
                }

                return result;
            }
        }

        /// <summary>
        /// Detaches from the parent window site.
        /// </summary>
        public void Dispose()
        {
            if (this.parentWindowSite != null)
            {
                // Unsubscribing stops the parent window site from calling back into a disposed
                // site. A second Dispose call finds the field null and does nothing.
                this.parentWindowSite.IsCoveredChanged -= ParentWindowSite_IsCoveredChanged;
            }

            this.parentWindowSite = null;
        }

        /// <summary>
        /// Checks, if the given instrument list version is still supported from the ControlDesk part.
        /// </summary>
        /// <param name="version">The instrument list version, which should be checked.</param>
        /// <returns><c>true</c> if the version is still supported, otherwise <c>false</c>.</returns>
        public bool InstrumentListVersionSupported(int version)
        {
            string toolVersion = string.Empty;
            // toolVersion is only used to build the warning text when the version is rejected.
            bool result = Configuration.Instance.InstrumentListVersionSupported(version, out toolVersion);

            if (result == false)
            {
                MessageHandlerAccess.Instance.SubmitMessage(new WarningInfoText(string.Format(Resources.WARNING_LAYOUT_VERSION_TO_OLD, toolVersion)));

                // hide two messages in this case ("Load failed!" and "connections are not active")
                XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError = true;
            }

            return result;
        }

        internal void SetWindowSite(IWindowSite windowSite)
        {
            this.parentWindowSite = windowSite;
            if (this.parentWindowSite != null)
            {
                this.parentWindowSite.IsCoveredChanged += ParentWindowSite_IsCoveredChanged;
            }
        }

        private void ParentWindowSite_IsCoveredChanged(object sender, EventArgs e)
        {
            // Visible is read again when the event fires, so the arguments carry the covered state
            // at that moment. The null check covers the case of no subscribers.
            this.VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs(this.Visible));
        }
    } //// end class LayoutDocumentSite
} //// end namespace torneTec.Visualization.Layouter
