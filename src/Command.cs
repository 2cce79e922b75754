/*
 * Wraps one layouter command id with two delegates, one that runs the command and one that reports
 * whether it is enabled, both receiving the shared CommandParams list. A frame command binding
 * calls FrameCommandExecuted and FrameCommandUpdateCommandState, which route into Execute with
 * update false or true. The display name, icon and toggle status are all derived from the id: the
 * name lazily through Configuration, the icon and toggle flag once in the constructor. The checked
 * state comes from GetCheckedMethod when one is set, otherwise from the outcome of the last real
 * execution.
 */
using System;
using System.Collections.Generic;
using torneTec.Common;
using torneTec.Common.FrameComponent;
using torneTec.Visualization.Layouter.Properties;
using Image = System.Drawing.Image;

namespace torneTec.Visualization.Layouter
{
    internal class Command : ICommand
    {
        private readonly CommandDelegate commandMethod;
        private readonly UpdateCommandDelegate updateCommandMethod;
        /// <summary>
        /// May stay null from the constructor; DisplayName then fills it from the configuration on
        /// first read.
        /// </summary>
        private string displayName;
        /// <summary>
        /// Cached checked state, written by Execute(false) and by Checked whenever GetCheckedMethod
        /// is set.
        /// </summary>
        private bool isChecked;

        public Command(string id, CommandDelegate commandMethod, UpdateCommandDelegate updateCommandMethod, string displayName = null)
        {
            this.Id = id;
            this.commandMethod = commandMethod;
            this.updateCommandMethod = updateCommandMethod;
            this.displayName = displayName;
            // Toggle status and icon depend only on the id, so they are fixed for the lifetime of
            // the command.
            this.IsToogleCommand = this.IsToggleCommand(id);
            this.Icon = Command.GetImage(id);
        }

        #region Properties

        public bool Active
        {
            get
            {
                var result = false;

                // Without an update delegate the command reports inactive; otherwise the delegate
                // decides, given the current CommandParams.
                if (this.updateCommandMethod != null)
                {
                    result = this.updateCommandMethod.Invoke(this.CommandParams);
                }

                return result;
            }
        }

        public bool Checked
        {
            get
            {
                // Once assigned, the callback takes precedence and its answer overwrites the
                // cached value, so the state written by Execute is replaced on every read.
                if (this.GetCheckedMethod != null)
                {
                    this.isChecked = this.GetCheckedMethod.Invoke();
                }

                return this.isChecked;
            }
        }

        /// <summary>
        /// One list instance for the command's lifetime; whatever callers put into it is passed to
        /// both delegates on every call.
        /// </summary>
        public List<object> CommandParams { get; } = new List<object>();

        public string DisplayName
        {
            get
            {
                // Looked up when no name was given or a previous lookup returned an empty string,
                // so an empty result is requested again on the next read.
                if (string.IsNullOrEmpty(this.displayName))
                {
                    this.displayName = Configuration.Instance.GetCommandDisplayName(this.Id);
                }

                return this.displayName;
            }
        }

        public Image Icon { get; }

        public string Id { get; }

        public bool IsToogleCommand { get; }

        /// <summary>
        /// Assigned through CommandManager.ConfigureToggleCommand; stays null for commands that
        /// never receive one.
        /// </summary>
        internal GetCheckedDelegate GetCheckedMethod { get; set; }

        #endregion

        #region Methods



        /// <summary>
        /// Maps a command id to its image; several ids share one image, for example
        /// ResolvePlatforms and AssignPlatforms both get ResolvePlatformMappingImage, and any id
        /// not listed, such as Layouter.ToggleGrid, yields null.
        /// </summary>
        public static Image GetImage(string command)
        {
            switch (command)
            {
                case "Layouter.Instruments.AlignLeft":
                    return Resources.AlignLeftImage;
                case "Layouter.Instruments.AlignRight":
                    return Resources.AlignRightImage;
                case "Layouter.Instruments.AlignTop":
                    return Resources.AlignTopImage;
                case "Layouter.Instruments.AlignBottom":
                    return Resources.AlignBottomImage;
                case "Layouter.Instruments.SendToBack":
                    return Resources.SendToBackImage;
                case "Layouter.Instruments.BringToFront":
                    return Resources.BringToFrontImage;
                case "Layouter.GroupInstruments":
                    return Resources.GroupInstrumentsImage;
                case "Layouter.UngroupInstruments":
                    return Resources.UngroupInstrumentsImage;
                case "Layouter.Instruments.SpaceEvenlyAcross":
                    return Resources.SpaceHorizontalImage;
                case "Layouter.Instruments.SpaceEvenlyDown":
                    return Resources.SpaceVerticalImage;
                case "Layouter.Instruments.MakeSameSize":
                    return Resources.SameSizeImage;
                case "Layouter.Instruments.MakeSameHeight":
                    return Resources.SameHeightImage;
                case "Layouter.Instruments.MakeSameWidth":
                    return Resources.SameWidthImage;
                case "Layouter.Instruments.CenterHorizontal":
                    return Resources.HorizontalCenterImage;
                case "Layouter.Instruments.CenterVertical":
                    return Resources.VerticalCenterImage;
                case "Layouter.Instruments.AlignHorizontalCenter":
                    return Resources.HorizontalAlignImage;
                case "Layouter.Instruments.AlignVerticalCenter":
                    return Resources.VerticalAlignImage;
                case "Layouter.Instruments.MoveDown":
                    return Resources.MoveDownImage;
                case "Layouter.Instruments.MoveUp":
                    return Resources.MoveUpImage;
                case "Layouter.ImportConnections":
                    return Resources.ImportConnectionsImage;
                case "Layouter.ExportConnections":
                    return Resources.ExportConnectionsImage;
                case "Layouter.ResolvePlatforms":
                case "Layouter.AssignPlatforms":
                    return Resources.ResolvePlatformMappingImage;
                case "Layouter.ExportLayout":
                    return Resources.ExportLayoutImage;
                case "Layouter.ImportLinkedLayout":
                case "Layouter.ImportLayout":
                    return Resources.ImportLayoutImage;
                case "Layouter.DeleteInvalidConnections":
                    return Resources.DeleteInvalidConnectionsImage;
                case "Layouter.ToggleLockLayout":
                    return Resources.LockedLayoutModeImage;
                case "Layouter.ProjectExperiment.CreateNewLayout":
                case "Layouter.InsertLayout":
                    return Resources.NewLayoutBigImage;
                case "Visualization.UipBase.ViewProperties":
                    return Resources.PropertiesImage;
                case "Layouter.CreatePyhtonReference":
                    return Resources.PythonImage;
                case "Layouter.Instruments.AssignProperties":
                    return Resources.AssignPropertiesImage;
                case "Layouter.InsertInstrument":
                    return Resources.InsertInstrumentImage;
                case "Layouter.HighlightDisconnectedInstruments":
                    return Resources.HighlightMissingConnectionsImage;
                case "Layouter.ReplaceMappingsActiveLayout":
                case "Layouter.ReplaceMappingsOpenLayouts":
                case "Layouter.ReplaceMappingsExperimentLayouts":
                    return Resources.ReplaceMappingsWithVariables;
                case "Layouter.ReplaceVariablesOpenLayouts":
                case "Layouter.ReplaceVariablesActiveLayout":
                case "Layouter.ReplaceVariablesExperimentLayouts":
                    return Resources.ReplaceVariablesWithMappings;
                default:
                    return null;
            }
        }

        /// <summary>
        /// With update true only the update delegate runs and the cached checked state is left
        /// alone; with update false the command delegate runs and its boolean result is returned.
        /// </summary>
        public bool Execute(bool update)
        {
            var result = false;

            if (update)
            {
                result = this.updateCommandMethod.Invoke(this.CommandParams);
            }
            else
            {
                result = this.commandMethod.Invoke(this.CommandParams);
                // The cached state becomes true only for a toggle id whose run returned true; any
                // other outcome, and every run of a non-toggle command, clears it. Example:
                // ToggleLockLayout returning false leaves isChecked false.
                if (this.IsToogleCommand && result)
                {
                    this.isChecked = true;
                }
                else
                {
                    this.isChecked = false;
                }
            }

            return result;
        }

        internal bool ExecuteUpdate()
        {
            return this.Execute(true);
        }

        internal void Execute()
        {
            this.Execute(false);
        }

        /// <summary>
        /// Handler for the binding's Executed event; the boolean result of the run is discarded.
        /// </summary>
        internal void FrameCommandExecuted(object sender, EventArgs e)
        {
            this.Execute();
        }

        internal void FrameCommandUpdateCommandState(object sender, UpdateCommandStateEventArgs e)
        {
            // IsChecked is written only while the command is enabled; for a disabled command the
            // event args keep the value they arrived with.
            e.IsEnabled = this.ExecuteUpdate();
            if (e.IsEnabled)
            {
                e.IsChecked = this.Checked;
            }
        }

        /// <summary>
        /// Exactly five ids count as toggle commands; the comparison is ordinal and case-sensitive,
        /// so any other spelling returns false.
        /// </summary>
        private bool IsToggleCommand(string item)
        {
            var result = false;

            if (item == "Layouter.ToggleLockLayout" ||
                item == "Layouter.HighlightDisconnectedInstruments" ||
                item == "Layouter.ToggleGrid" ||
                item == "Layouter.AutoSelectVariablesInVariableBrowser" ||
                item == "Layouter.Instruments.AssignProperties")
            {
                result = true;
            }

            return result;
        }

        #endregion
    }
}
