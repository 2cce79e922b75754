/*
 * Looks up the user-facing texts of the component's commands and holds the ordered command lists
 * for the layout navigator and the document tab context menu. Each command id in Texts maps to an
 * array of caption, description and, for a few commands only, an info text. All three public
 * lookups go through Get, which returns an empty string for a null id, an unknown id or a missing
 * array slot, so callers never receive null. InfoText builds on DisplayName when no third text
 * exists. The command lists are plain id arrays in display order, with the Separator id marking
 * where a divider goes; nothing in the class changes after static initialization.
 */
namespace torneTec.Visualization.Layouter.ProductConfiguration
{
    /// <summary>
    /// The texts of the component's commands and the command lists of the navigators and the document tab.
    /// Captions follow the plug-in's resource texts where it has one for the command.
    /// </summary>
    internal static class CommandTexts
    {
        /// <summary>Marks a separator in a navigator command list.</summary>
        private const string Separator = "Layouter.ItemSeparator";

        /// <summary>
        /// Caption, description and info text (tooltip; also the name of the command's undo step) per command id.
        /// An empty info text means the caption without a trailing "...".
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            // Layouts
            ["Layouter.OpenLayout"] = new[] { "Open Layout", "Opens the layout." },
            ["Layouter.InsertLayout"] = new[] { "New Layout", "Creates a new layout in the active experiment." },
            ["Layouter.ProjectExperiment.CreateNewLayout"] = new[] { "New Layout", "Creates a new layout in the active experiment." },
            ["Layouter.ImportLayout"] = new[] { "Import Layout...", "Imports a layout file into the active experiment." },
            ["Layouter.ImportLinkedLayout"] = new[] { "Import Linked Layout...", "Imports a layout file into the active experiment and keeps it linked to its source file." },
            ["Layouter.ExportLayout"] = new[] { "Export Layout...", "Exports the layout to a layout file." },
            ["Layouter.SaveLayout"] = new[] { "Save Layout", "Saves the layout." },
            ["Layouter.RemoveLayout"] = new[] { "Remove Layout", "Removes the layout from the experiment." },
            ["Layouter.RenameLayout"] = new[] { "Rename Layout", "Renames the layout." },
            ["Layouter.ActivateLayout"] = new[] { "Activate Layout", "Brings the layout window to the front." },
            ["Layouter.CloseLayout"] = new[] { "Close Layout", "Closes the layout window." },
            ["Layouter.CreateLayoutCopy"] = new[] { "Create Layout Copy", "Creates a copy of the layout in the experiment." },
            ["Layouter.CreatePyhtonReference"] = new[] { "Create Python Reference", "Copies the Python expression that refers to the layout to the clipboard." },
            ["Layouter.Synchronize"] = new[] { "Synchronize Layout...", "Synchronizes the layout with the layout file it is linked to." },
            ["Layouter.SwitchDataSource"] = new[] { "Switch Data Source...", "Switches the data source the layout's instruments show." },
            ["Layouter.ToggleLockLayout"] = new[] { "Lock Layout", "Locks the layout against editing or unlocks it." },
            ["Layouter.ToggleGrid"] = new[] { "Grid", "Switches the layout grid on or off." },
            ["Visualization.UipBase.ViewProperties"] = new[] { "Properties", "Shows the properties of the layout or of the selected instruments." },

            // Options
            ["Layouter.HighlightDisconnectedInstruments"] = new[] { "Highlight Disconnected Instruments", "Marks instruments whose connections are missing or invalid with a red border." },
            ["Layouter.AutoSelectVariablesInVariableBrowser"] = new[] { "Auto-Select Variables in Variable Browser", "Selects the variables connected to the selected instrument in the variable browser." },
            ["Layouter.Instruments.AssignProperties"] = new[] { "Assign Properties", "Applies the properties of the selected instrument to the instruments clicked next." },

            // Connections
            ["Layouter.ImportConnections"] = new[] { "Import Connections...", "Imports connections from a connection file into the layouts of the experiment." },
            ["Layouter.ExportConnections"] = new[] { "Export Connections...", "Exports the connections of the experiment's layouts to a connection file." },
            ["Layouter.ExportConnectionsLayout"] = new[] { "Export Layout Connections...", "Exports the connections of the layout to a connection file." },
            ["Layouter.DeleteInvalidConnections"] = new[] { "Delete Invalid Connections", "Deletes the connections of the layout's instruments whose variables do not exist." },

            // Instruments
            ["Layouter.InsertInstrument"] = new[] { "Insert Instrument...", "Shows the Instrument Selector to insert an instrument into the layout." },
            ["Layouter.SelectionDelete"] = new[] { "Delete", "Deletes the selected instruments.", "Delete Instruments" },
            ["Layouter.SelectionAll"] = new[] { "Select All", "Selects all instruments of the layout." },
            ["Layouter.PasteInstruments"] = new[] { "Paste Instrument", "Pastes the copied instruments with their connections." },
            ["Layouter.PasteInstrumentsWithoutConnection"] = new[] { "Paste Instrument without Connection", "Pastes the copied instruments without their connections." },
            ["Layouter.PasteVariable"] = new[] { "Paste Connection", "Connects the selected instrument to the copied variable." },
            ["Visualization.UipBase.EditCut"] = new[] { "Cut", "Cuts the selected instruments." },
            ["Visualization.UipBase.EditCopy"] = new[] { "Copy", "Copies the selected instruments." },
            ["Visualization.UipBase.EditPaste"] = new[] { "Paste", "Pastes the copied instruments." },
            ["Visualization.UipBase.InstrumentDelete"] = new[] { "Delete", "Deletes the selected instruments.", "Delete Instruments" },
            ["Visualization.UipBase.SelectAllInstruments"] = new[] { "Select All", "Selects all instruments of the layout." },

            // Format
            ["Layouter.Instruments.MakeSameHeight"] = new[] { "Make Same Height", "Gives the selected instruments the height of the primary selection." },
            ["Layouter.Instruments.MakeSameWidth"] = new[] { "Make Same Width", "Gives the selected instruments the width of the primary selection." },
            ["Layouter.Instruments.MakeSameSize"] = new[] { "Make Same Size", "Gives the selected instruments the size of the primary selection." },
            ["Layouter.Instruments.AlignHorizontalCenter"] = new[] { "Align Centers Horizontally", "Aligns the horizontal centers of the selected instruments with the primary selection." },
            ["Layouter.Instruments.AlignVerticalCenter"] = new[] { "Align Centers Vertically", "Aligns the vertical centers of the selected instruments with the primary selection." },
            ["Layouter.Instruments.CenterHorizontal"] = new[] { "Center Horizontally", "Centers the selected instruments horizontally in the layout." },
            ["Layouter.Instruments.CenterVertical"] = new[] { "Center Vertically", "Centers the selected instruments vertically in the layout." },
            ["Layouter.Instruments.AlignLeft"] = new[] { "Align Left", "Aligns the left edges of the selected instruments with the primary selection." },
            ["Layouter.Instruments.AlignTop"] = new[] { "Align Top", "Aligns the top edges of the selected instruments with the primary selection." },
            ["Layouter.Instruments.AlignRight"] = new[] { "Align Right", "Aligns the right edges of the selected instruments with the primary selection." },
            ["Layouter.Instruments.AlignBottom"] = new[] { "Align Bottom", "Aligns the bottom edges of the selected instruments with the primary selection." },
            ["Layouter.Instruments.SpaceEvenlyAcross"] = new[] { "Space Evenly Across", "Spaces the selected instruments evenly from left to right." },
            ["Layouter.Instruments.SpaceEvenlyDown"] = new[] { "Space Evenly Down", "Spaces the selected instruments evenly from top to bottom." },
            ["Layouter.GroupInstruments"] = new[] { "Group", "Groups the selected instruments.", "Group Instruments" },
            ["Layouter.UngroupInstruments"] = new[] { "Ungroup", "Dissolves the selected groups.", "Ungroup Instruments" },
            ["Layouter.Instruments.BringToFront"] = new[] { "Bring to Front", "Brings the selected instruments in front of all others." },
            ["Layouter.Instruments.SendToBack"] = new[] { "Send to Back", "Sends the selected instruments behind all others." },
            ["Layouter.Instruments.MoveUp"] = new[] { "Move Up", "Moves the selected instruments one step to the front." },
            ["Layouter.Instruments.MoveDown"] = new[] { "Move Down", "Moves the selected instruments one step to the back." },

            // Platforms, mappings and variables
            ["Layouter.AssignPlatforms"] = new[] { "Platform Mapping...", "Assigns the platforms used by the layout's connections to platforms of the experiment." },
            ["Layouter.ResolvePlatforms"] = new[] { "Resolve Platforms...", "Assigns the platforms used by the layout's connections to platforms of the experiment." },
            ["Layouter.ReplaceMappingsActiveLayout"] = new[] { "Replace Mappings in Active Layout", "Replaces the mapping connections of the active layout with platform variables." },
            ["Layouter.ReplaceMappingsOpenLayouts"] = new[] { "Replace Mappings in Open Layouts", "Replaces the mapping connections of all open layouts with platform variables." },
            ["Layouter.ReplaceMappingsExperimentLayouts"] = new[] { "Replace Mappings in Experiment Layouts", "Replaces the mapping connections of all layouts of the experiment with platform variables." },
            ["Layouter.ReplaceVariablesActiveLayout"] = new[] { "Replace Variables in Active Layout", "Replaces the variable connections of the active layout with mappings." },
            ["Layouter.ReplaceVariablesOpenLayouts"] = new[] { "Replace Variables in Open Layouts", "Replaces the variable connections of all open layouts with mappings." },
            ["Layouter.ReplaceVariablesExperimentLayouts"] = new[] { "Replace Variables in Experiment Layouts", "Replaces the variable connections of all layouts of the experiment with mappings." },
        };

        /// <summary>
        /// The context menu of a layout's workbook tab; also the entries the project navigator's menu of an open layout offers.
        /// </summary>
        internal static readonly string[] DocumentTabCommands =
        {
            "Layouter.Synchronize",
            "Layouter.SwitchDataSource",
            "Layouter.SaveLayout",
            "Layouter.CloseLayout",
            "Layouter.RenameLayout",
            "Layouter.CreateLayoutCopy",
            "Layouter.ExportLayout",
            "Layouter.ExportConnections",
            "Layouter.ExportConnectionsLayout",
            "Layouter.ResolvePlatforms",
            "Layouter.ToggleLockLayout",
            "Layouter.CreatePyhtonReference",
            "Visualization.UipBase.ViewProperties",
        };

        /// <summary>The commands of a group in the Layout Navigator.</summary>
        internal static readonly string[] NavigatorGroupCommands =
        {
            "Layouter.RenameLayout",
            "Layouter.SelectionDelete",
        };

        /// <summary>The commands of an open layout in the Layout Navigator (Close is hidden in the context menu).</summary>
        internal static readonly string[] NavigatorOpenLayoutCommands =
        {
            "Layouter.ActivateLayout",
            "Layouter.CloseLayout",
            Separator,
            "Layouter.PasteInstruments",
            "Layouter.PasteInstrumentsWithoutConnection",
            "Layouter.PasteVariable",
            Separator,
            "Layouter.RenameLayout",
            "Layouter.RemoveLayout",
            "Layouter.CreateLayoutCopy",
            "Layouter.ExportLayout",
            Separator,
            "Layouter.ToggleLockLayout",
            "Layouter.SwitchDataSource",
            "Layouter.CreatePyhtonReference",
            Separator,
            "Visualization.UipBase.ViewProperties",
        };

        /// <summary>The commands of a closed layout in the Layout Navigator (Open is hidden in the context menu and runs on Enter).</summary>
        internal static readonly string[] NavigatorClosedLayoutCommands =
        {
            "Layouter.OpenLayout",
            Separator,
            "Layouter.RenameLayout",
            "Layouter.RemoveLayout",
        };

        /// <summary>Returns the caption of a command, or an empty string for an unknown command.</summary>
        internal static string DisplayName(string commandId) => Get(commandId, 0);

        /// <summary>Returns the description of a command, or an empty string for an unknown command.</summary>
        internal static string Description(string commandId) => Get(commandId, 1);

        /// <summary>Returns the info text of a command, or an empty string for an unknown command.</summary>
        internal static string InfoText(string commandId)
        {
            // Only a handful of entries (Delete, Group and Ungroup, for example) carry a third
            // element, so for most commands Get returns an empty string here and the caption
            // fallback below is used; for "Layouter.GroupInstruments" the result is "Group
            // Instruments" directly.
            string text = Get(commandId, 2);
            // IsNullOrEmpty covers both cases that mean "no info text": an array with only two
            // elements, for which Get yields string.Empty, and a third element that is itself
            // empty.
            if (string.IsNullOrEmpty(text))
            {
                // DisplayName also goes through Get, so for an unknown or null id this is
                // string.Empty rather than null, and the EndsWith call below cannot throw.
                text = DisplayName(commandId);
                // Ordinal comparison matches the three literal dots exactly, independent of the
                // current culture's string rules.
                if (text.EndsWith("...", StringComparison.Ordinal))
                {
                    // Drops only the trailing ellipsis, so the tooltip and undo-step name read as
                    // plain actions: "Import Layout..." has 16 characters, Substring(0, 13) gives
                    // "Import Layout"; captions without "..." such as "Save Layout" pass through
                    // unchanged.
                    text = text.Substring(0, text.Length - 3);
                }
            }

            // Never null: either the stored info text, the trimmed caption, or string.Empty for an
            // unknown command.
            return text;
        }

        /// <summary>
        /// Index 0 is the caption, 1 the description and 2 the info text; the callers in this class
        /// pass only these three values.
        /// </summary>
        private static string Get(string commandId, int index)
        {
            // The null check comes first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key, and the Length check lets two-element entries
            // answer index 2 with string.Empty instead of throwing IndexOutOfRangeException; the
            // && chain stops at the first failing test, so texts is read only after a successful
            // lookup.
            return commandId != null && Texts.TryGetValue(commandId, out string[] texts) && index < texts.Length ? texts[index] : string.Empty;
        }
    }
}
