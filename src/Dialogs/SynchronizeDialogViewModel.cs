/*
 * Backs the layout synchronization dialog by reading the local layout file and its linked layout
 * file from a LayoutDocument once, at construction, and exposing their paths and last write times
 * as bindable properties. Commands generated from the private methods open either file's folder in
 * Explorer, overwrite one copy with the other, open help or close the dialog. Both overwrite
 * commands call the public methods, which then mark the matching project navigator item as
 * unchanged and refresh its external link.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using torneTec.Common.Help;
using torneTec.Common.Types.Utilities;
using MessageBox = System.Windows.MessageBox;

namespace torneTec.Visualization.Layouter.Dialogs
{
    public partial class SynchronizeDialogViewModel : ObservableObject
    {
        /// <summary>
        /// Passed as the second argument to the help desk's Open call in HelpButton.
        /// </summary>
        private const string HelpId = "2633";

        /// <summary>
        /// Stays null when the document passed in is not a LayoutDocument, and then every bound
        /// property keeps its default.
        /// </summary>
        private readonly LayoutDocument layout;

        // the dialog (a Window), kept as object so that the view model also loads where WPF is missing (Mono)
        private readonly object window;

        #region For MVVM Bindings

        [ObservableProperty]
        private string? pathLocalLayout;

        [ObservableProperty]
        private string? lastModifiedLocalLayout;

        [ObservableProperty]
        private string? pathReferencedLayout;

        [ObservableProperty]
        private string? lastModifiedLinkedLayout;

        /// <summary>
        /// True only when both the linked and the local layout file exist on disk; if either is
        /// missing, this is false.
        /// </summary>
        [ObservableProperty]
        private bool fileExists;
        #endregion

        public SynchronizeDialogViewModel(Window window, ILayoutDocument layoutDocument)
            : this(layoutDocument)
        {
            this.window = window;
        }

        internal SynchronizeDialogViewModel(ILayoutDocument layoutDocument)
        {
            if (layoutDocument is LayoutDocument layoutClass)
            {
                layout = layoutClass;

                if (File.Exists(layout.LinkedLayoutFilename) && File.Exists(layout.FileName))
                {
                    FileExists = true;
                }
                else
                {
                    FileExists = false;
                }

                // A path and timestamp are filled in only for a file that has a name and exists,
                // so a missing file leaves both of its properties null.
                if (!string.IsNullOrEmpty(layout.FileName) && File.Exists(layout.FileName))
                {
                    PathLocalLayout = layout.FileName;
                    // The format gives month/day/two-digit year and 24-hour time; the '/' and ':'
                    // separators are replaced by those of the current culture.
                    LastModifiedLocalLayout = File.GetLastWriteTime(layout.FileName).ToString("MM/dd/yy HH:mm:ss");

                }

                if (!string.IsNullOrEmpty(layout.LinkedLayoutFilename) && File.Exists(layout.LinkedLayoutFilename))
                {
                    PathReferencedLayout = layout.LinkedLayoutFilename;
                    LastModifiedLinkedLayout = File.GetLastWriteTime(layout.LinkedLayoutFilename).ToString("MM/dd/yy HH:mm:ss");
                    
                }
            }
        }

        #region RelayCommands

        [RelayCommand]
        private void OpenLocalLayoutInExplorer()
        {
            if (layout != null && !string.IsNullOrEmpty(layout.FileName))
            {
                // Explorer opens on the folder that holds the file, not on the file itself; for a
                // layout at D:\Layouts\a.lay the argument is D:\Layouts.
                var directoryInfo = Directory.GetParent(layout.FileName);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = @$"{directoryInfo}",
                });
            }
        }

        [RelayCommand]
        private void OpenReferencedLayoutInExplorer()
        {
            if (layout != null && !string.IsNullOrEmpty(layout.LinkedLayoutFilename))
            {
                var directoryInfo = Directory.GetParent(layout.LinkedLayoutFilename);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = @$"{directoryInfo}",
                });
            }
        }

        [RelayCommand]
        private void OverwriteReferenced()
        {
            try
            {
                // The window closes only after a successful overwrite; if it throws, the message
                // is shown and the dialog stays open.
                OverwriteReferencedLayout();
                ((Window)window).Close();
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Overwriting Referenced Layout Failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        [RelayCommand]
        private void OverwriteLocal()
        {
            try
            {
                // As in OverwriteReferenced, a failure leaves the dialog open after the warning.
                OverwriteLocalLayout();
                ((Window)window).Close();
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Overwriting Local Layout Failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        [RelayCommand]
        private void HelpButton()
        {
            var helpDesk = torneTec.Common.Types.Utilities.ServiceAccess.GetService<IHelpDesk>();
            // If no help desk service is registered, the button does nothing; only a
            // NullReferenceException from Open is caught and passed to the message handler.
            if (helpDesk is not null)
            {
                try
                {
                    helpDesk.Open(string.Empty, HelpId);
                }
                catch (NullReferenceException ex)
                {
                    _ = MessageHandlerAccess.Instance.DisplayMessages(this, ex);
                }

            }
        }

        [RelayCommand]
        private void WindowClose()
        {
            ((Window)window).Close();
        }

        #endregion

        #region Public Functions

        public void OverwriteReferencedLayout()
        {
            // OnExportLayout takes its targets as a list, so the single linked filename is wrapped
            // in one and the local layout is exported over it.
            var linkLocations = new List<object> { layout.LinkedLayoutFilename };
            layout.OnExportLayout(linkLocations);
            // The navigator item is looked up by the layout title; if none is bound, no icon or
            // link is updated.
            ProjectNavigatorLayoutItem? navigatorItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(layout.Title);
            if (navigatorItem != null)
            {
                // With both copies now alike, the item's state image is set to no changes and its
                // external link is refreshed.
                navigatorItem.Item.StateImage = torneTec.ProjectExperimentInternalLib5.DSLayoutState.cDSLayoutNoChanges;
                navigatorItem.Item.UpdateExternalLink();
            }
        }

        public void OverwriteLocalLayout()
        {
            try
            {
                // The static flag is set only around the overwrite and cleared in finally, so it
                // does not stay set for later imports when the overwrite throws.
                XDeskLayouterHelpers.ImportLayoutWithoutExperiment = true;
                layout.OverwriteLocalLayout();
            }
            finally
            {
                XDeskLayouterHelpers.ImportLayoutWithoutExperiment = false;
            }
            ProjectNavigatorLayoutItem? navigatorItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(layout.Title);
            if (navigatorItem != null)
            {
                navigatorItem.Item.StateImage = torneTec.ProjectExperimentInternalLib5.DSLayoutState.cDSLayoutNoChanges;
                navigatorItem.Item.UpdateExternalLink();
            }
        }

        #endregion
    }
}
