/*
 * Shows the layouter's two confirmation prompts as standard message boxes captioned with the
 * product name, and returns the clicked button so callers can branch on it.
 */
using System.Windows.Forms;
using torneTec.Visualization.Layouter.Properties;


namespace torneTec.Visualization.Layouter.Dialogs
{

	internal static class MessageBoxHelpers
	{
		/// <summary>
		/// Read once, when the class is first used. Both prompts share this caption.
		/// </summary>
		private static readonly string AppName = XDeskFrameAccess.Instance.EnvironmentAccessor.ProductName;

		public static DialogResult QueryFileSave(LayoutDocument lay)
		{
			return MessageBox.Show(Resources.LAYOUT_SAVE_CHANGES + " \"" + lay.Title + "\"?", AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}

		public static DialogResult QueryOverwriteFile(string fileName)
		{
			return MessageBox.Show(Resources.OverwriteExistingFile + " \"" + fileName + "\"?", AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}
	}
}
