/*
 * Defines the layout navigator tool window: its caption, image, the navigator type it hosts, and
 * its command handling. When the frame sets the site, the window builds its command bindings and
 * decorates four frame commands with icons and configured texts. Command lookups try the window's
 * own command manager first and then the owner's command target. Small handlers map frame
 * callbacks to fixed command ids.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using CmnDS;
using torneTec.Common.FrameComponent;
using torneTec.Visualization.Base;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Helping;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Layouter.Navigator;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Denotation of a layout navigator tool window
    /// </summary>
    partial class LayoutNavigatorToolWindow : XDeskLayouterToolWindow, ICommandTarget
    {
        #region private member

        /// <summary>
        /// While this is null, GetCommand returns null without consulting the owner.
        /// </summary>
        CommandManager? commandManager;
        /// <summary>
        /// Created in SetSite and returned by Commands; null until a site leaves a tool window site
        /// set.
        /// </summary>
        FrameCommandBindings? frameCommandBindings;

        /// <summary>
        /// List of layout navigator commands (id)
        /// </summary>
        private static readonly string[] LayoutNavigatorCommands =
        [
            "Layouter.ToggleLockLayout",
            "Layouter.ExportLayout",
            "Layouter.ExportConnectionsLayout",
            "Layouter.RenameLayout"
        ];

        #endregion private member

        #region overrides

        /// <summary>
        /// Properties
        /// </summary>
        protected override string Caption
        {
            get
            {
                return Resources.DISPLAYNAME_LayoutNavigator;
            }
        }

        protected override Type ClassType
        {
            get
            {
                return typeof(LayoutNavigator);
            }
        }

        protected override Bitmap Image
        {
            get
            {
                return Resources.LayNaviImage;
            }
        }

        /// <summary>
        /// Get command for a command id.
        /// </summary>
        /// <param name="id">the id</param>
        /// <returns>the command</returns>
        /// <seealso cref="CmnDS.ICommandTarget.GetCommand(string)"/>
        public ICommand? GetCommand(string id)
        {
            ICommand? cmd = null;
            if (this.commandManager != null)
            {
                cmd = this.commandManager.GetCommand(id);
                // Ids unknown to the local manager fall back to the command target of the
                // navigator's owner.
                if (cmd == null)
                {
                    cmd = ((XDeskLayouter)LayoutNavigatorAccess.Instance.Owner).CommandTarget.GetCommand(id);
                }
            }
            return cmd;
        }

        /// <summary>
        /// Override the base set site implementation. Set the command target when site is set.
        /// </summary>
        public override void SetSite(IToolWindowSite site)
        {
            base.SetSite(site);

            // Bindings and command decoration happen only when the base call left a tool window
            // site.
            if (this.ToolWindowSite != null)
            {
                this.frameCommandBindings = [];
                this.AddLayoutNavigatorCommands();

                foreach (string id in LayoutNavigatorCommands)
                {
                    // The frame command is taken from the site argument. Icon, caption,
                    // description and tooltip are applied only when present, so blank
                    // configuration texts keep the frame's own values.
                    IFrameCommand fc = site.GetCommand(id);

                    var image = Command.GetImage(id);
                    if (image != null)
                    {
                        fc.AddIcon(image);
                    }

                    // Update the texts from the toolbar config file
                    var caption = Configuration.Instance.GetCommandDisplayName(id);
                    if (!string.IsNullOrWhiteSpace(caption))
                    {
                        fc.Caption = caption;
                    }
                    var description = Configuration.Instance.GetCommandDescriptionText(id);
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        fc.Description = description;
                    }
                    var tooltip = Configuration.Instance.GetCommandInfoText(id);
                    if (!string.IsNullOrWhiteSpace(tooltip))
                    {
                        fc.Tooltip = tooltip;
                    }
                }
            }
        }

        /// <summary>
        /// Property read access to the frame commands
        /// </summary>
        public override FrameCommandBindings? Commands
        {
            get
            {
                return this.frameCommandBindings;
            }
        }

        #endregion overrides

        #region command methods

        /// <summary>
        /// The handlers ignore their parameter list and forward a fixed command id; the update
        /// variants report availability through OnUpdateCommand.
        /// </summary>
        private bool OnExportConnections(List<object> paramList)
        {
            return this.OnCommand("Layouter.ExportConnectionsLayout");
        }

        private bool OnExportLayout(List<object> paramList)
        {
            return this.OnCommand("Layouter.ExportLayout");
        }

        private bool OnToggleLockedMode(List<object> paramList)
        {
            return this.OnCommand("Layouter.ToggleLockLayout");
        }

        private bool OnUpdateExportConnections(List<object> paramList)
        {
            return this.OnUpdateCommand("Layouter.ExportConnectionsLayout");
        }

        private bool OnUpdateExportLayout(List<object> paramList)
        {
            return this.OnUpdateCommand("Layouter.ExportLayout");
        }

        private bool OnUpdateToggleLockedMode(List<object> paramList)
        {
            return this.OnUpdateCommand("Layouter.ToggleLockLayout");
        }

        #endregion command methods
    }
}
