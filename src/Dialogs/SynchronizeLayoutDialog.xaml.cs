using System.Windows;
using System.Windows.Input;

namespace torneTec.Visualization.Layouter.Dialogs
{
    /// <summary>
    /// Interaction logic for SynchronizeLayoutDialog.xaml
    /// </summary>
    public partial class SynchronizeLayoutDialog : Window
    {
        public SynchronizeLayoutDialog(ILayoutDocument layoutDocument)
        {
            this.InitializeComponent();
            // The view model receives this window as well as the layout document.
            this.DataContext = new SynchronizeDialogViewModel(this, layoutDocument);
        }

        /// <summary>
        /// Handling of keys pressed within this dialog.
        /// </summary>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the dialog the same way the window's close button does.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
