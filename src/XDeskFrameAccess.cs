/*
 * Holds the frame component site handed to the layouter and derives the host application from it,
 * while environment data such as the executable path is read from the service provider on every
 * access. Initialize stores the site once. Dispose, or the finalizer, releases the application's
 * COM reference and clears the site, so Initialize can store a new one. AddMenuCommandItems
 * decorates the site's commands for the document and component command ids with icons, captions,
 * descriptions and tooltips taken from configuration.
 */
using torneTec.Common.Configuration;
using torneTec.Common.FrameComponent;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Provider for the ControlDesk Frame.
    /// </summary>
    internal class XDeskFrameAccess : IDisposable
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static XDeskFrameAccess Instance { get; } = new XDeskFrameAccess();

               /// <summary>
        /// Gets the component site.
        /// </summary>
        public IFrameComponentSite? ComponentSite { get; private set; }

        /// <summary>
        /// Gets the XDeskApplication Instance
        /// </summary>
        public IApplication? Application => ComponentSite?.Application;

        /// <summary>
        /// Gets the Path to the XDeskApplication executable
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                // Falls back to an empty string, not null, when no IEnvironmentAccessor service is
                // registered.
                var applicationPath = string.Empty;
                var environmentAccessor = ServiceProvider.Instance.GetService<IEnvironmentAccessor>();
                if (environmentAccessor != null)
                {
                    applicationPath = environmentAccessor.ExecutablePath;
                }

                return applicationPath;
            }
        }

        internal IEnvironmentAccessor? EnvironmentAccessor
        {
            get
            {
                // Resolved anew on each read, so it is null whenever the service is not
                // registered.
                return ServiceProvider.Instance.GetService<IEnvironmentAccessor>();
            }
        }

        private XDeskFrameAccess()
        {
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        internal void AddMenuCommandItems(IFrameComponentSite site)
        {
            IFrameCommand frameCommand;
            // For each document command id, the site's command gets an icon only when one exists,
            // and each text is set only when configuration returns a non-blank value, so blank
            // entries keep whatever the frame already shows.
            foreach (var id in LayoutDocument.DocumentCommands)
            {
                frameCommand = site.GetCommand(id);
                System.Drawing.Image img = Command.GetImage(id);
                if (img != null)
                {
                    frameCommand.AddIcon(img);
                }
                string displayName = Configuration.Instance.GetCommandDisplayName(id);
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    frameCommand.Caption = displayName;
                }
                string description = Configuration.Instance.GetCommandDescriptionText(id);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    frameCommand.Description = description;
                }
                string tooltip = Configuration.Instance.GetCommandInfoText(id);
                if (!string.IsNullOrWhiteSpace(tooltip))
                {
                    frameCommand.Tooltip = tooltip;
                }          

            }
            // Component commands get the same treatment, plus a checkable state for the three
            // toggle commands listed below.
            foreach (var id in XDeskLayouter.ComponentCommands)
            {
                frameCommand = site.GetCommand(id);
                System.Drawing.Image img = Command.GetImage(id);
                if (img != null)
                {
                    frameCommand.AddIcon(img);
                }
                string displayName = Configuration.Instance.GetCommandDisplayName(id);
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    frameCommand.Caption = displayName;
                }
               
                // Only these exact ids, compared case-sensitively, become checkable; any other
                // component command is left as the site created it.
                if (id == "Layouter.AutoSelectVariablesInVariableBrowser" ||
                    id == "Layouter.ToggleLockLayout" ||
                     id == "Layouter.HighlightDisconnectedInstruments")
                {
                    frameCommand.IsCheckable = true;
                }

                string description = Configuration.Instance.GetCommandDescriptionText(id);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    frameCommand.Description = description;
                }
                string tooltip = Configuration.Instance.GetCommandInfoText(id);
                if (!string.IsNullOrWhiteSpace(tooltip))
                {
                    frameCommand.Tooltip = tooltip;
                }

            }
        }

        internal void Initialize(IFrameComponentSite frameInterface)
        {
            // Later calls are ignored while initialized is true, so the first site stays in place
            // until Dispose resets the flag.
            if (!initialized)
            {
                ComponentSite = frameInterface;

                initialized = true;
            }
        }

        //// core of IDisposable
        private void Dispose(bool disposing)
        {
            // Does nothing once ComponentSite is null, so a repeated Dispose, or the finalizer
            // after Dispose, has no effect.
            if (ComponentSite != null)
            {
                // Application is read before ComponentSite is cleared, because it is derived from
                // the site and would otherwise be null.
                var application = Application;
                if ((null != application) && (Marshal.IsComObject(application)))
                {
                    // ReleaseComObject decrements the runtime callable wrapper's reference count;
                    // an application object that is not a COM object is left alone.
                    Marshal.ReleaseComObject(application);
                }

                ComponentSite = null;
                initialized = false;
            }
        }

        ~XDeskFrameAccess()
        {
            // Runs the same release steps as Dispose if the instance is collected without Dispose
            // having been called.
            Dispose(false);
        }

        private bool initialized = false;
    }
}
