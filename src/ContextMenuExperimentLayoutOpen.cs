/*
 * Builds the right-click menu for a layout entry in the explorer. The constructor lets
 * InitializeComponent create all thirteen items and then empties Items, so each instance re-adds
 * only the items that apply. If the navigator is not supported, the menu stays empty. If the
 * layout is null or not open, the menu shows only Open. Otherwise the constructor adds the full
 * set of layout commands and stores a command name in each item's Tag. It sets Enabled from
 * feature flags, from the layout's dirty and linked state, and from Execute(true) results of
 * commands. It then removes each item whose name is missing from the configured list of supported
 * entries. The order of the Add calls sets the order of the menu.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Represents the context menu when right-clicking on an open experiment layout in the Explorer
    /// </summary>
    internal sealed class ContextMenuExperimentLayoutOpen : ContextMenuStrip
    {
        /// <summary>
        /// These fields are created in InitializeComponent; the constructor decides which of them
        /// end up in Items.
        /// </summary>
        private ToolStripMenuItem toolStripMenuItemActivate;

        private ToolStripMenuItem toolStripMenuItemClose;

        private ToolStripMenuItem toolStripMenuItemCreateCopy;

        private ToolStripMenuItem toolStripMenuItemExport;

        private ToolStripMenuItem toolStripMenuItemExportConnections;

        private ToolStripMenuItem toolStripMenuItemOpen;

        private ToolStripMenuItem toolStripMenuItemProperties;

        private ToolStripMenuItem toolStripMenuItemRename;

        private ToolStripMenuItem toolStripMenuItemResolvePlatformMapping;

        private ToolStripMenuItem toolStripMenuItemSave;

        private ToolStripMenuItem toolStripMenuItemSynchronize;

        private ToolStripSeparator toolStripSeparatorProperties;

        private ToolStripSeparator toolStripSeparatorSynchronize;

        /// <summary>
        /// A null lay goes to the Open-only branch through the null-conditional check. With
        /// isMultiItem true, Synchronize stays disabled, because both places that enable it require
        /// isMultiItem to be false.
        /// </summary>
        public ContextMenuExperimentLayoutOpen(LayoutDocument lay, bool isMultiItem = false)
        {
            this.InitializeComponent();
            // Clears the items that InitializeComponent added, so only the items re-added below
            // appear, in the order they are added.
            this.Items.Clear();

            if (!Configuration.Instance.NavigatorSupported)
            {
                // Without navigator support the menu stays empty.
                return;
            }

            if (lay?.IsOpen == true)
            {
                var supportedEntries = Configuration.Instance.GetDocumentTabContextMenuEntries();
                // A null entry list empties the menu even for an open layout.
                if (supportedEntries == null)
                {
                    this.Items.Clear();
                    return;
                }

                this.Items.Add(this.toolStripMenuItemSynchronize);
                this.Items.Add(this.toolStripSeparatorSynchronize);
                this.Items.Add(this.toolStripMenuItemActivate);
                this.Items.Add(this.toolStripMenuItemClose);
                this.Items.Add(this.toolStripMenuItemSave);
                this.Items.Add(this.toolStripMenuItemRename);
                this.Items.Add(this.toolStripMenuItemResolvePlatformMapping);
                this.Items.Add(this.toolStripMenuItemCreateCopy);
                this.Items.Add(this.toolStripMenuItemExport);
                this.Items.Add(this.toolStripMenuItemExportConnections);
                this.Items.Add(this.toolStripSeparatorProperties);
                this.Items.Add(this.toolStripMenuItemProperties);

                // These three depend on the full feature set; the Rename value set here is
                // overwritten later by the rename command's result.
                this.toolStripMenuItemRename.Enabled = VisualizationFeatures.Full;
                this.toolStripMenuItemExport.Enabled = VisualizationFeatures.Full;
                this.toolStripMenuItemExportConnections.Enabled = VisualizationFeatures.Full;
                this.toolStripMenuItemSynchronize.Enabled = lay.CommandManager.GetCommand("Layouter.Synchronize").Execute(true) && !isMultiItem;

                this.toolStripMenuItemActivate.Tag = "Layouter.ActivateLayout";
                this.toolStripMenuItemClose.Tag = "Layouter.CloseLayout";
                this.toolStripMenuItemExport.Tag = "Layouter.ExportLayout";
                this.toolStripMenuItemProperties.Tag = "Visualization.UipBase.ViewProperties";
                this.toolStripMenuItemRename.Tag = "Layouter.RenameLayout";
                this.toolStripMenuItemSynchronize.Tag = "Layouter.Synchronize";
                this.toolStripMenuItemExportConnections.Tag = "Layouter.ExportConnections";
                this.toolStripMenuItemResolvePlatformMapping.Tag = "Layouter.AssignPlatforms";
                this.toolStripMenuItemCreateCopy.Tag = "Layouter.CreateLayoutCopy";
                this.toolStripMenuItemSave.Tag = "Layouter.SaveLayout";

                // Save is enabled only when the full feature set is on and the layout has unsaved
                // changes (Dirty is true).
                if (!VisualizationFeatures.Full || !lay.Dirty)
                {
                    this.toolStripMenuItemSave.Enabled = false;
                }

                if (!VisualizationFeatures.Full)
                {
                    this.toolStripMenuItemCreateCopy.Enabled = false;
                }

                // This can turn Synchronize on even when Execute(true) returned false. For
                // example, a linked layout whose linked file name and own file name are both set,
                // in a single selection, gets Synchronize enabled.
                if (supportedEntries.Contains("Layouter.Synchronize") || lay.IsLinked)
                {
                    if (!String.IsNullOrEmpty(lay.LinkedLayoutFilename) && !String.IsNullOrEmpty(lay.FileName) && !isMultiItem)
                    {
                        this.toolStripMenuItemSynchronize.Enabled = true;
                    }
                }

                // The layout is added to the command's parameters only for the Execute(true) call
                // and removed right after it, so the shared command keeps its earlier parameter
                // list. The item's text is replaced with the command's display name.
                var resolvePlatformCommand = PlatformMapping.Instance.Owner.CommandTarget.GetCommand("Layouter.AssignPlatforms") as Command;
                if (resolvePlatformCommand != null)
                {
                    resolvePlatformCommand.CommandParams.Add(lay);
                    this.toolStripMenuItemResolvePlatformMapping.Enabled = PlatformMapping.Instance.Owner.CommandTarget.GetCommand("Layouter.AssignPlatforms").Execute(true);
                    resolvePlatformCommand.CommandParams.Remove(lay);
                    this.toolStripMenuItemResolvePlatformMapping.Text = resolvePlatformCommand.DisplayName;
                }

                // Uses the same add, query and remove pattern, with the layout title as the
                // parameter.
                var renameCommand = PlatformMapping.Instance.Owner.CommandTarget.GetCommand("Layouter.RenameLayout") as Command;
                if (renameCommand != null)
                {
                    renameCommand.CommandParams.Add(lay.Title);
                    this.toolStripMenuItemRename.Enabled = PlatformMapping.Instance.Owner.CommandTarget.GetCommand("Layouter.RenameLayout").Execute(true);
                    renameCommand.CommandParams.Remove(lay.Title);
                }

                this.toolStripSeparatorProperties.Tag = String.Empty;

                // Removes each item whose command name the entry list lacks. Activate, Close,
                // Save, Synchronize and its separator are never removed here.
                if (!supportedEntries.Contains("Layouter.ExportLayout"))
                {
                    this.Items.Remove(this.toolStripMenuItemExport);
                }

                if (!supportedEntries.Contains("Layouter.RenameLayout"))
                {
                    this.Items.Remove(this.toolStripMenuItemRename);
                }

                if (!supportedEntries.Contains("Layouter.ExportConnections"))
                {
                    this.Items.Remove(this.toolStripMenuItemExportConnections);
                }

                if (!supportedEntries.Contains("Layouter.ResolvePlatforms"))
                {
                    this.Items.Remove(this.toolStripMenuItemResolvePlatformMapping);
                }

                if (!supportedEntries.Contains("Layouter.CreateLayoutCopy"))
                {
                    this.Items.Remove(this.toolStripMenuItemCreateCopy);
                }

                // Without the properties entry, both the separator and Properties are removed, and
                // the constructor returns early.
                if (!supportedEntries.Contains("Visualization.UipBase.ViewProperties"))
                {
                    this.Items.Remove(this.toolStripSeparatorProperties);
                    this.Items.Remove(this.toolStripMenuItemProperties);
                    return;
                }

                if (this.Items.Count == 2)
                {
                    this.Items.Remove(this.toolStripSeparatorProperties);
                }
            }
            else
            {
                // when the layout file is not open, we only show the open menu item
                this.Items.Add(this.toolStripMenuItemOpen);
                // Reached for a closed layout and for a null one alike.
                this.toolStripMenuItemOpen.Enabled = true;

                this.toolStripMenuItemOpen.Tag = "Layouter.OpenLayout";
            }
        }

        #region Generated code

        /// <summary>
        /// Creates every item with its name, size and text. Activate and Open use a bold font,
        /// Synchronize starts disabled and Save starts checked. The constructor empties the
        /// AddRange list right away.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // toolStripMenuItemRename
            this.toolStripMenuItemRename = new ToolStripMenuItem();
            this.toolStripMenuItemRename.Name = "toolStripMenuItemRename";
            this.toolStripMenuItemRename.Size = new Size(208, 22);
            this.toolStripMenuItemRename.Text = "Rename";
            // toolStripMenuItemClose
            this.toolStripMenuItemClose = new ToolStripMenuItem();
            this.toolStripMenuItemClose.Name = "toolStripMenuItemClose";
            this.toolStripMenuItemClose.Size = new Size(208, 22);
            this.toolStripMenuItemClose.Text = "Close";
            // toolStripMenuItemProperties
            this.toolStripMenuItemProperties = new ToolStripMenuItem();
            this.toolStripMenuItemProperties.Name = "toolStripMenuItemProperties";
            this.toolStripMenuItemProperties.Size = new Size(208, 22);
            this.toolStripMenuItemProperties.Text = "Properties";
            // toolStripMenuItemActivate
            this.toolStripMenuItemActivate = new ToolStripMenuItem();
            this.toolStripMenuItemActivate.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.toolStripMenuItemActivate.Name = "toolStripMenuItemActivate";
            this.toolStripMenuItemActivate.Size = new Size(208, 22);
            this.toolStripMenuItemActivate.Text = "Activate";
            // toolStripMenuItemExport
            this.toolStripMenuItemExport = new ToolStripMenuItem();
            this.toolStripMenuItemExport.Name = "toolStripMenuItemExport";
            this.toolStripMenuItemExport.Size = new Size(208, 22);
            this.toolStripMenuItemExport.Text = "Export";
            // toolStripMenuItemOpen
            this.toolStripMenuItemOpen = new ToolStripMenuItem();
            this.toolStripMenuItemOpen.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.toolStripMenuItemOpen.Name = "toolStripMenuItemOpen";
            this.toolStripMenuItemOpen.Size = new Size(208, 22);
            this.toolStripMenuItemOpen.Text = "Open";
            // toolStripMenuItemSynchronize
            this.toolStripMenuItemSynchronize = new ToolStripMenuItem();
            this.toolStripMenuItemSynchronize.Name = "toolStripMenuItemSynchronize";
            this.toolStripMenuItemSynchronize.Size = new Size(208, 22);
            this.toolStripMenuItemSynchronize.Text = "S&ynchronize...";
            this.toolStripMenuItemSynchronize.Enabled = false;
            // toolStripMenuItemExportConnections
            this.toolStripMenuItemExportConnections = new ToolStripMenuItem();
            this.toolStripMenuItemExportConnections.Name = "toolStripMenuItemExportConnections";
            this.toolStripMenuItemExportConnections.Size = new Size(208, 22);
            this.toolStripMenuItemExportConnections.Text = "Export Connections";
            // toolStripSeparatorProperties
            this.toolStripSeparatorProperties = new ToolStripSeparator();
            this.toolStripSeparatorProperties.Name = "toolStripSeparatorProperties";
            this.toolStripSeparatorProperties.Size = new Size(205, 6);
            // toolStripMenuItemResolvePlatformMapping
            this.toolStripMenuItemResolvePlatformMapping = new ToolStripMenuItem();
            this.toolStripMenuItemResolvePlatformMapping.Name = "toolStripMenuItemResolvePlatformMapping";
            this.toolStripMenuItemResolvePlatformMapping.Size = new Size(208, 22);
            this.toolStripMenuItemResolvePlatformMapping.Text = "ResolvePlatformMapping";
            // toolStripMenuItemCreateCopy
            this.toolStripMenuItemCreateCopy = new ToolStripMenuItem();
            this.toolStripMenuItemCreateCopy.Name = "toolStripMenuItemCreateCopy";
            this.toolStripMenuItemCreateCopy.Size = new Size(208, 22);
            this.toolStripMenuItemCreateCopy.Text = "Create Copy";
            // toolStripMenuItemSave
            this.toolStripMenuItemSave = new ToolStripMenuItem();
            this.toolStripMenuItemSave.Checked = true;
            this.toolStripMenuItemSave.CheckState = CheckState.Checked;
            this.toolStripMenuItemSave.Name = "toolStripMenuItemSave";
            this.toolStripMenuItemSave.Size = new Size(208, 22);
            this.toolStripMenuItemSave.Text = "Save";
            // toolStripSeparatorSynchronize
            this.toolStripSeparatorSynchronize = new ToolStripSeparator();
            this.toolStripSeparatorSynchronize.Tag = String.Empty;
            this.toolStripSeparatorSynchronize.Name = "toolStripSeparatorSynchronize";
            this.toolStripSeparatorSynchronize.Size = new Size(205, 6);

            this.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItemOpen, this.toolStripMenuItemActivate, this.toolStripMenuItemClose, this.toolStripMenuItemSave, this.toolStripMenuItemRename, this.toolStripMenuItemSynchronize, this.toolStripMenuItemResolvePlatformMapping, this.toolStripMenuItemCreateCopy, this.toolStripMenuItemExport, this.toolStripMenuItemExportConnections, this.toolStripSeparatorProperties, this.toolStripMenuItemProperties, this.toolStripSeparatorSynchronize });
            this.Size = new Size(209, 274);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
