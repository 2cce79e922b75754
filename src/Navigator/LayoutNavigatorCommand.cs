using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Base item for layout navigator commands
    /// </summary>
    internal class LayoutNavigatorCommand : NavigatorCommandBase, INavigatorCommandVisibility, IDisposable
    {
        #region Constructs and Distructors

        /// <summary>
        /// Creates a LayoutNavigatorCommand.
        /// </summary>
        public LayoutNavigatorCommand()
        {
        }

        #endregion

        #region Enumerator

        /// <summary>
        /// Delegate for performing an navigator command.
        /// </summary>
        protected delegate void ExcecutionMethodDelegate();
        /// <summary>
        /// Delegatefor methods returning a boolean.
        /// </summary>
        /// <returns></returns>
        protected delegate bool UpdateMethodDelegate();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the command ID this command is responsible for.
        /// </summary>
        public string CommandId { get; protected set; }

        /// <summary>
        /// Gets the DisplayName of this navigator command.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return DisplayNameInternal;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command is executable.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // A command without an update method reports disabled.
                bool enabled = false;
                if (CommandId == "Layouter.RenameLayout")
                {
                    // Rename is looked up on the global command target. If it is not found there,
                    // the command stays disabled.
                    Command command = LayoutNavigatorAccess.Instance.CommandTarget?.GetCommand(CommandId) as Command;
                    if (command is not null)
                    {
                        // The item title is pushed only while the update method runs, so the
                        // enable state reflects this item. Removing it afterwards leaves the
                        // shared parameter list as it was.
                        command.CommandParams.Add(Item.Title);
                        enabled = UpdateMethod();
                        command.CommandParams.Remove(Item.Title);
                    }
                }
                else if (UpdateMethod != null)
                {
                    enabled = UpdateMethod();
                }
                return enabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command has separator before in context menu.
        /// </summary>
        public override bool HasContextMenuSeperatorBefore
        {
            get
            {
                return HasContextMenuBefore;
            }
        }

        /// <summary>
        /// Gets the icon of the command.
        /// </summary>
        public override Bitmap Icon
        {
            get
            {
                // Icon is null when the image is not a Bitmap.
                return Image as Bitmap;
            }
        }

        /// <summary>
        /// Gets the short cut of the command.
        /// </summary>
        public override Keys ShortCut
        {
            get
            {
                Keys shortCut;
                // Open, Remove and Rename have fixed keys. All other commands keep the base
                // shortcut.
                switch (CommandId)
                {
                    case "Layouter.OpenLayout":
                        shortCut = Keys.Enter;
                        break;
                    case "Layouter.RemoveLayout":
                        shortCut = Keys.Delete;
                        break;
                    case "Layouter.RenameLayout":
                        shortCut = Keys.F2;
                        break;
                    default:
                        shortCut = base.ShortCut;
                        break;
                }
                return shortCut;
            }
        }

        /// <summary>
        /// Gets the visibility of this command.
        /// </summary>
        public CommandVisibility Visibility
        {
            get
            {
                CommandVisibility visible = CommandVisibility.Visibility_Always;
                // Open and Close never appear in the context menu. Open can still be reached
                // through its Enter shortcut.
                switch (CommandId)
                {
                    //Context Menu invisible commands
                    case "Layouter.OpenLayout":
                    case "Layouter.CloseLayout":
                        visible = CommandVisibility.Visibility_Never;
                        break;
                }
                return visible;
            }
        }

        /// <summary>
        /// Gets the displayName.
        /// </summary>
        protected string DisplayNameInternal { get; set; }
        /// <summary>
        /// Gets or sets the execution method of the command.
        /// </summary>
        protected ExcecutionMethodDelegate ExcecutionMethod { get; set; }

        /// <summary>
        /// Gets whether the command has a menu seperator before.
        /// </summary>
        protected bool HasContextMenuBefore { get; set; }

        /// <summary>
        /// Gets the Icon.
        /// </summary>
        protected Image Image { get; set; }

        /// <summary>
        /// Gets the Navigator Info Item the navigator command is created for.
        /// </summary>
        protected NavigatorInfoItem Item { get; set; }

        /// <summary>
        /// Gets the Updatemethod for the command.
        /// </summary>
        protected UpdateMethodDelegate UpdateMethod { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Performs a task defined by the deriving class.
        /// </summary>
        public override void Execute(NavigatorCommandContext context)
        {
            // Rename skips the execution method and starts in-place editing on the item. The new
            // name is then checked by the layout edit box.
            if (CommandId == "Layouter.RenameLayout")
            {
                Item?.BeginEdit();
            }
            else
            {
                ExcecutionMethod?.Invoke();
            }
        }

        /// <summary>
        /// This passes a null context, so overrides of Execute must accept null.
        /// </summary>
        internal void Execute()
        {
            Execute(null);
        }

        /// <summary>
        /// Gets an object that contains information about the default command defined by the XDesk Layouter.
        /// To add further commands or override the behaviour the ICommandManager interface of the LayoutDocument delegate
        /// needs to be used.
        /// </summary>
        /// <param name="doc">LayoutDocument, commands are associated with.</param>
        /// <param name="command">Command ID of command to request.</param>
        /// <returns>Command object or null</returns>
        internal Command GetCommand(LayoutDocument doc, string command)
        {
            Command commandTemplate = null;
            // A null document, or one without a command manager, yields null.
            if (doc?.CommandManager is not null)
            {
                commandTemplate = doc.CommandManager.GetCommand(command) as Command;
            }
            return commandTemplate;
        }

        /// <summary>
        /// Initializes the layout navigator command.
        /// </summary>
        /// <param name="navigatorInfoItem"></param>
        /// <param name="command"></param>
        internal virtual bool Initialize(NavigatorInfoItem navigatorInfoItem, string command)
        {
            // Returns false when the item is null or the command is not one of the defaults below.
            // Item and CommandId are already set for an unknown command, so callers must check the
            // result.
            bool initialized = false;
            if (navigatorInfoItem != null)
            {
                Item = navigatorInfoItem;
                CommandId = command;

                //some default commands
                if (command == "Layouter.RenameLayout" || command == "Layouter.SelectionDelete")
                {
                    // These defaults come from the global command target, not from a document.
                    Command layoutNavigatorCommand = LayoutNavigatorAccess.Instance.CommandTarget?.GetCommand(CommandId) as Command;
                    if (layoutNavigatorCommand is not null)
                    {
                        initialized = true;
                        DisplayNameInternal = layoutNavigatorCommand.DisplayName;
                        ExcecutionMethod = new ExcecutionMethodDelegate(layoutNavigatorCommand.Execute);
                        UpdateMethod = new UpdateMethodDelegate(layoutNavigatorCommand.ExecuteUpdate);
                        Image = layoutNavigatorCommand.Icon;
                    }
                }
            }
            return initialized;
        }

        /// <summary>
        /// Sets the menu seperator before flag.
        /// </summary>
        /// <param name="value">True, separator, false no separator.</param>
        internal void SetContextMenuSeperatorBefore(bool value)
        {
            HasContextMenuBefore = value;
        }
        #endregion

        #region Dispose methods implementation

        /// <summary>
        /// Releases the display name, the icon and the execution method.
        /// </summary>
        public virtual void Dispose()
        {
            DisplayNameInternal = string.Empty;
            // The image is disposed and cleared, so a second Dispose does not dispose it again.
            if(Image is not null)
            {
                Image.Dispose();
                Image = null;
            }
            ExcecutionMethod = null;
        }

        #endregion
    }
}
