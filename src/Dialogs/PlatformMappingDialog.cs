using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using torneTec.Common.PlatformServices;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Layouter.Framework;
using torneTec.Visualization.Layouter.Framework.Controls;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.Layouter.Properties;


namespace torneTec.Visualization.Layouter.Dialogs
{
    /// <summary>
    /// Implements a dialog for Bulk Assign Platforms / Replace Platforms
    /// </summary>
	internal class PlatformMappingDialog : Form
	{
		// WPF Dialog Content Control
		private PlatformDialogWPFDataGrid platformMappingDlg;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlatformMappingDialog"/> class.
		/// </summary>
		/// <param name="layouts">involved layouts</param>
		/// <param name="platformInfo">platform info</param>
		/// <param name="existing">provider of the existing platform names</param>
		/// <param name="deviceNameReplacement">device name replacement</param>
		public PlatformMappingDialog(string[] layouts, PlatformItemInfo platformInfo, IPlatformNameProvider existing, IVaDeviceNameReplacement deviceNameReplacement)
		{
			// Runs first so that the sizes below replace the designer's 179 by 150 client size.
			InitializeComponent();
			this.MinimumSize = new System.Drawing.Size(270, 350);
			this.Size = new System.Drawing.Size(270, 350);

			// Set Title
			if (layouts != null && layouts.Length == 1 && !string.IsNullOrWhiteSpace(layouts[0]))
			{
				// Only exactly one non-blank layout names the title; null, empty, several or blank
				// entries fall back to the generic suffix.
				Text += " for " + layouts[0];
			}
			else
			{
				// platform mapping dialog for more than one layout is not intended !!
				Text += " for layouts";
			}

			// WPF UI-Content with given layouts and platform info
			this.platformMappingDlg = new PlatformDialogWPFDataGrid(layouts, platformInfo, existing, deviceNameReplacement);
			platformMappingDlg.ApplyResolvePlatform += PlatformMapping_ApplyResolvePlatform;
			platformMappingDlg.CloseRequested += PlatformMapping_CloseRequested;

			// WPF UIElement to Host
			var dialogHost = new ElementHost() {Dock = DockStyle.Fill};
			this.Controls.Add(dialogHost);
			dialogHost.Child = platformMappingDlg;

			// GrowOnly lets the form grow to fit the hosted content but never shrink below the 270
			// by 350 set above.
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
		}

		public event StringArrayEventHandler ApplyResolvePlatform;

		/// <summary>
		/// Relays the WPF control's request unchanged; the dialog itself applies nothing.
		/// </summary>
		void PlatformMapping_ApplyResolvePlatform(string[] layouts)
		{
			if (ApplyResolvePlatform != null)
			{
				ApplyResolvePlatform(layouts);
			}
		}

		void PlatformMapping_CloseRequested(object sender, DialogResult result)
		{
			// The result is assigned before Close so the caller of ShowDialog receives it; layouts
			// are applied only on OK with pending changes.
			this.DialogResult = result;
			if (result == DialogResult.OK && platformMappingDlg.Dirty)
			{
				PlatformMapping_ApplyResolvePlatform(platformMappingDlg.InvolvedLayouts);
			}
			// InvolvedLayouts has already been read above, before the reference is dropped.
			platformMappingDlg = null;
			this.Close();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// PlatformMappingDialog
			// 
			this.ClientSize = new System.Drawing.Size(179, 150);
			this.Name = "PlatformMappingDialog";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Text = "Assign Platfoms";
			this.ShowInTaskbar = false;
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
