/*
 * Wraps layout commands for entries of the layout navigator. Initialize binds the command to a
 * layout item and copies its display name, icon, execution delegate and update delegate from a
 * source that depends on the command ID: the layout document's command manager, the document's
 * paste support or the navigator's command target. Execute then either calls the target command
 * directly, with parameters taken from the item, or falls back to the stored delegate. For data
 * source switching, Initialize builds a nested menu of child commands, one per data source.
 */
using System.Collections.Generic;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Command item for layout navigator. This command base handles commands for type layout.
    /// </summary>
    internal class LayoutNavigatorLayoutCommand : LayoutNavigatorCommand
    {

        #region Constructors
        #endregion

        #region Properties

        /// <summary>
        /// Reports checked only for toggle commands. It is false when there is no command target,
        /// when the command is missing or when the command is not a toggle.
        /// </summary>
        public override bool Checked
        {
            get
            {
                bool isChecked = false;
                Command command = LayoutNavigatorAccess.Instance.CommandTarget?.GetCommand(CommandId) as Command;
                if (command is not null)
                {
                    if (command.IsToogleCommand)
                    {
                        isChecked = command.GetCheckedMethod();
                    }
                }
                return isChecked;
            }
        }

        /// <summary>
        /// The commands listed here accept a selection of several layouts. Every other command,
        /// such as rename or the paste commands, supports no multi-selection.
        /// </summary>
        public override MultiSelectionMode SupportedMultiSelectionMode
        {
            get
            {
                MultiSelectionMode mode = MultiSelectionMode.None;
                switch (CommandId)
                {
                    case "Layouter.ActivateLayout":
                    case "Layouter.CloseLayout":
                    case "Layouter.OpenLayout":
                    case "Layouter.RemoveLayout":
                    case "Layouter.ExportLayout":
                    case "Layouter.ToggleLockLayout":
                    case "Layouter.SwitchDataSource":
                    case "Layouter.CreateLayoutCopy":
                        mode = MultiSelectionMode.All;
                        break;
                }
                return mode;
            }
        }
        #endregion

        #region Methods

        #region Dispose methods implementation

        /// <summary>
        /// The base call clears the name, the icon and the execution method. Item is then null too,
        /// so the Item-based branches of Execute and Enabled have no item left to work with.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Item = null;
        }
        #endregion

        /// <summary>
        /// The navigator's own commands are looked up by ID on the command target at call time and
        /// fed the item's data as parameters. Any other ID falls back to the delegate stored by
        /// Initialize.
        /// </summary>
        public override void Execute(NavigatorCommandContext context)
        {
            if (CommandId == "Layouter.OpenLayout")
            {
                Command cmd = LayoutNavigatorAccess.Instance.CommandTarget.GetCommand(CommandId) as Command;
                if (cmd is not null)
                {
                    // The parameter list is filled, the command is run and the list is cleared, so
                    // no parameter is left over for the next caller. Open passes the full path,
                    // while Remove passes the title.
                    cmd.CommandParams.Add(Item.FullPath);
                    cmd.Execute();
                    cmd.CommandParams.Clear();
                }
                // Refreshes the navigator so that the open state shown for the item follows the
                // change.
                LayoutNavigatorAccess.Instance.Update();
            }
            else if (CommandId == "Layouter.CloseLayout")
            {
                // Close runs the document's template delegate and then also refreshes the
                // navigator.
                base.Execute(context);
                LayoutNavigatorAccess.Instance.Update();
            }
            else if (CommandId == "Layouter.RemoveLayout")
            {
                Command cmd = LayoutNavigatorAccess.Instance.CommandTarget.GetCommand(CommandId) as Command;
                if (cmd is not null)
                {
                    cmd.CommandParams.Add(Item.Title);
                    cmd.Execute();
                    cmd.CommandParams.Clear();
                }
            }
            else if (CommandId == "Layouter.CreateLayoutCopy")
            {
                Command cmd = LayoutNavigatorAccess.Instance.CommandTarget.GetCommand("Layouter.CreateLayoutCopy") as Command;
                if (cmd is not null)
                {
                    LayoutNavigatorLayoutItem layoutNaviItem = Item as LayoutNavigatorLayoutItem;
                    // The copy is made from the layout document object itself, so an item without
                    // a document does nothing here.
                    if (layoutNaviItem?.LayoutDocument is not null)
                    {
                        cmd.CommandParams.Add(layoutNaviItem.LayoutDocument);
                        cmd.Execute();
                        cmd.CommandParams.Clear();
                    }
                }
            }
            else if (CommandId == "Layouter.RenameLayout")
            {
                // Unlike the base class, rename only starts label editing when the item has a
                // layout document.
                LayoutNavigatorLayoutItem layoutNaviItem = Item as LayoutNavigatorLayoutItem;
                if (layoutNaviItem?.LayoutDocument is not null)
                {
                    layoutNaviItem.BeginEdit();
                }
            }
            else if (CommandId == "Visualization.UipBase.ViewProperties")
            {
                Command cmd = LayoutNavigatorAccess.Instance.CommandTarget.GetCommand("Visualization.UipBase.ViewProperties") as Command;
                if (cmd != null)
                {
                    // Passes true as the only parameter before running the properties command.
                    cmd.CommandParams.Add(true);
                    cmd.Execute();
                    cmd.CommandParams.Clear();
                }
            }
            else
            {
                // This branch covers the data source entries and the paste and template-backed
                // commands, which run their stored ExcecutionMethod. Entries that have sub-entries
                // have no execution method, so they do nothing.
                base.Execute(context);
            }
        }

        /// <summary>
        /// Two commands are compatible when both are LayoutNavigatorCommand instances with the same
        /// command ID. Data source entries therefore count as compatible with their parent switch
        /// command.
        /// </summary>
        public override bool IsCompatible(INavigatorCommand command)
        {
            bool compatible = false;
            LayoutNavigatorCommand commandDerived = command as LayoutNavigatorCommand;
            if (commandDerived is not null)
            {
                compatible = commandDerived.CommandId == CommandId;
            }
            return compatible;
        }

        /// <summary>
        /// Returns false, leaving the command without delegates, when the item is not a layout
        /// item, when the ID is not handled or when no template is found. For a layout item, Item
        /// and CommandId are set even when the result is false.
        /// </summary>
        internal override bool Initialize(NavigatorInfoItem navigatorInfoItem, string command)
        {
            bool initialized = false;
            LayoutNavigatorLayoutItem layoutNaviItem = navigatorInfoItem as LayoutNavigatorLayoutItem;
            if (layoutNaviItem != null)
            {
                Item = layoutNaviItem;
                CommandId = command;
                switch (command)
                {
                    case "Layouter.ActivateLayout":
                    case "Layouter.ExportLayout":
                    case "Layouter.CloseLayout":
                    case "Layouter.CreateLayoutCopy":
                    case "Layouter.ToggleLockLayout":
                    case "Layouter.SwitchDataSource":
                    case "Layouter.CreatePyhtonReference":
                    case "Visualization.UipBase.ViewProperties":

                        // These commands come from the document's own command manager, so nothing
                        // is bound for an item whose document is not loaded.
                        if (layoutNaviItem.LayoutDocument is not null)
                        {
                            Command commandTemplate = GetCommand(layoutNaviItem.LayoutDocument, CommandId);

                            if (commandTemplate is not null)
                            {
                                // Sub-entries are built only when the switch is currently
                                // possible. The parent still gets its template delegates below in
                                // either case.
                                if ((command == "Layouter.SwitchDataSource") && (commandTemplate.ExecuteUpdate()))
                                {
                                    List<INavigatorCommand> naviCommands = new List<INavigatorCommand>();
                                    // Example: data source A with children A1 and A2, plus data
                                    // source B without children, give entries A (with a submenu of
                                    // A1 and A2) and B. Choosing A1 calls A1's SwitchTo, and
                                    // choosing B calls B's SwitchTo.
                                    foreach (ISwitchDataSourceItem dataSourceItem in layoutNaviItem.LayoutDocument.Uip.SwitchDataSourceProvider.DataSources)
                                    {
                                        LayoutNavigatorLayoutCommand navicommand = new LayoutNavigatorLayoutCommand
                                        {
                                            DisplayNameInternal = dataSourceItem.Name
                                        };
                                        naviCommands.Add(navicommand);
                                        navicommand.UpdateMethod = new UpdateMethodDelegate(commandTemplate.ExecuteUpdate);
                                        // Entries reuse the parent's ID and the template's update
                                        // method, so they are enabled together with the switch
                                        // command.
                                        navicommand.CommandId = CommandId;

                                        List<ISwitchDataSourceItem> subDataSources = dataSourceItem.Children;
                                        if (subDataSources is not null && subDataSources.Count > 0)
                                        {
                                            List<INavigatorCommand> subNaviCommands = new List<INavigatorCommand>();
                                            foreach (ISwitchDataSourceItem dataSubSourceItem in dataSourceItem.Children)
                                            {
                                                LayoutNavigatorLayoutCommand subNavicommand = new LayoutNavigatorLayoutCommand
                                                {
                                                    DisplayNameInternal = dataSubSourceItem.Name
                                                };
                                                subNaviCommands.Add(subNavicommand);
                                                // Each sub-entry switches directly to its own data
                                                // source when it is executed.
                                                subNavicommand.ExcecutionMethod = new ExcecutionMethodDelegate(dataSubSourceItem.SwitchTo);
                                                subNavicommand.UpdateMethod = new UpdateMethodDelegate(commandTemplate.ExecuteUpdate);
                                                subNavicommand.CommandId = CommandId;
                                            }
                                            navicommand.Commands = subNaviCommands;
                                        }
                                        else
                                        {
                                            // A source without children becomes a leaf that
                                            // switches itself. Sources with children get no
                                            // execution method of their own.
                                            navicommand.ExcecutionMethod = new ExcecutionMethodDelegate(dataSourceItem.SwitchTo);
                                        }
                                    }
                                    Commands = naviCommands;
                                }
                                // These assignments also run for the switch command, after its
                                // sub-entries have been built.
                                initialized = true;
                                DisplayNameInternal = commandTemplate.DisplayName;
                                Image = commandTemplate.Icon;
                                ExcecutionMethod = new ExcecutionMethodDelegate(commandTemplate.Execute);
                                UpdateMethod = new UpdateMethodDelegate(commandTemplate.ExecuteUpdate);
                            }
                        }
                        break;
                    case "Layouter.PasteInstruments":
                    case "Layouter.PasteInstrumentsWithoutConnection":
                    case "Layouter.PasteVariable":
                        // The paste commands bind to the layout document's paste support, so
                        // nothing is bound when the item has no document.
                        INavigatorPasteSupport2 layoutUip = layoutNaviItem.LayoutDocument?.Uip;
                        if (layoutUip is not null)
                        {
                            initialized = true;
                            // Each paste ID binds its own paste method and its own enabled check,
                            // and all three share the paste icon.
                            if (command == "Layouter.PasteInstruments")
                            {
                                ExcecutionMethod = new ExcecutionMethodDelegate(layoutUip.PasteWithConnections);
                                DisplayNameInternal = Properties.Resources.DISPLAYNAME_CommandPasteInstrument;
                                Image = Properties.Resources.PasteImage;
                                UpdateMethod = new UpdateMethodDelegate(layoutUip.IsPasteWithConnectionsEnabled);
                            }
                            if (command == "Layouter.PasteInstrumentsWithoutConnection")
                            {
                                ExcecutionMethod = new ExcecutionMethodDelegate(layoutUip.Paste);
                                DisplayNameInternal = Properties.Resources.DISPLAYNAME_CommandPasteInstrumentWithoutConnection;
                                UpdateMethod = new UpdateMethodDelegate(layoutUip.IsPasteEnabled);
                                Image = Properties.Resources.PasteImage;
                            }
                            if (command == "Layouter.PasteVariable")
                            {
                                ExcecutionMethod = new ExcecutionMethodDelegate(layoutUip.PasteVariable);
                                DisplayNameInternal = Properties.Resources.DISPLAYNAME_CommandPasteConnection;
                                UpdateMethod = new UpdateMethodDelegate(layoutUip.IsPasteVariableEnabled);
                                Image = Properties.Resources.PasteImage;
                            }
                        }
                        break;
                    case "Layouter.RemoveLayout":
                    case "Layouter.RenameLayout":
                    case "Layouter.OpenLayout":

                        // Remove, rename and open are taken from the navigator's command target
                        // rather than from a document, so they can be bound even when the item has
                        // no document.
                        Command layoutNavigatorCommand = LayoutNavigatorAccess.Instance.CommandTarget?.GetCommand(CommandId) as Command;
                        if (layoutNavigatorCommand is not null)
                        {
                            initialized = true;
                            DisplayNameInternal = layoutNavigatorCommand.DisplayName;
                            ExcecutionMethod = new ExcecutionMethodDelegate(layoutNavigatorCommand.Execute);
                            UpdateMethod = new UpdateMethodDelegate(layoutNavigatorCommand.ExecuteUpdate);
                            Image = layoutNavigatorCommand.Icon;
                        }
                        break;
                }
            }
            return initialized;
        }
        #endregion
    }
}
