/*
 * Declares a callback that receives the sender and the DialogResult the dialog closed with.
 */
namespace torneTec.Visualization.Layouter.Dialogs
{
    internal delegate void DialogClosedEventHandler(object sender, System.Windows.Forms.DialogResult result);
}
