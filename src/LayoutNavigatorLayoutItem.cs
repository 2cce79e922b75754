/*
 * Represents one layout file as a navigator entry and links the navigator tree to the layout
 * document opened for that file. The document is looked up lazily by the item's title through the
 * object tracker. Its Closed and TitleChanged events keep the link and the displayed name current.
 * Copy, cut, drag and drop, paste and the command list are forwarded to the document or its Uip
 * and do nothing when no document is bound. Search criteria split items into open and closed
 * layouts by the document's IsOpen state.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using torneTec.Visualization.Layouter.Navigator;
using torneTec.Visualization.DragAndDrop;
using System.Linq;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    internal class LayoutNavigatorLayoutItem : LayoutNavigatorItem
                                               , ISearchCriterionLayoutName
                                               , ISearchCriterionClosedLayoutName
                                               , ISearchCriterionOpenLayoutName
                                               , INavigatorMultipleSelectionSupport
                                               , INavigatorCopySupport
    {
        #region fields

        /// <summary>
        /// Cached document binding filled by LayoutDocument; it is reset to null, with its event
        /// handlers removed, when the document closes or this item is disposed.
        /// </summary>
        private LayoutDocument? layoutDocument;
        private NaviElementLayoutText? naviTextElement;

        #endregion fields

        #region properties

        public override INavigatorInfos? Children
        {
            get
            {
                INavigatorInfos? children = null;
                // Children are the navigator infos of the document's top-level instruments;
                // without a bound document, container or INavigatorInfosAccess implementation the
                // item has none.
                INavigatorInfosAccess? niac = this.LayoutDocument?.InstrumentContainerInternal?.ToplevelInstruments as INavigatorInfosAccess;
                if (niac != null)
                {
                    children = niac.NavigatorInfos;
                }
                return children;
            }
        }

        public override INavigatorCommand[] Commands
        {
            get
            {
                return CommandsList.ToArray();
            }
        }

        public override bool IsActive
        {
            get
            {
                return this.LayoutDocument != null && this.LayoutDocument.IsOpen;
            }
        }

        /// <summary>
        /// Reports the Uip's answer only when the full feature set is enabled and a document is
        /// bound; otherwise false, and IsCutPossible below works the same way.
        /// </summary>
        public bool IsCopyPossible
        {
            get
            {
                bool result = false;
                if (VisualizationFeatures.Full)
                {
                    INavigatorCopySupport? ncs = this.LayoutDocument?.Uip;
                    if (ncs != null)
                    {
                        result = ncs.IsCopyPossible;
                    }
                }
                return result;
            }
        }

        public bool IsCutPossible
        {
            get
            {
                bool result = false;
                if (VisualizationFeatures.Full)
                {
                    INavigatorCopySupport? ncs = this.LayoutDocument?.Uip;
                    if (ncs != null)
                    {
                        result = ncs.IsCutPossible;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Mirrors the document's own active state, not this item's Selected flag.
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                return this.LayoutDocument != null && this.LayoutDocument.IsActive;
            }
        }

        internal Image Icon
        {
            set
            {
                // Sets the bitmap of the first layout image element and stops; a value that is not
                // a Bitmap becomes a null image, and with no such element the set does nothing.
                foreach (INavigatorItemElement element in this.Elements)
                {
                    NaviElementLayoutImage? naviLayoutImage = element as NaviElementLayoutImage;
                    if (naviLayoutImage != null)
                    {
                        naviLayoutImage.Image = value as Bitmap;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by title, the same value used for the object tracker binding.
        /// </summary>
        internal override string Key
        {
            get
            {
                return this.Title;
            }
        }

        internal LayoutDocument? LayoutDocument
        {
            get
            {
                // The first read after creation or after a close asks the tracker for a document
                // bound to this title. On success it subscribes once to Closed and TitleChanged,
                // so the cache can be released and the name refreshed.
                if (this.layoutDocument == null)
                {
                    this.layoutDocument = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(this.Title);
                    if (this.layoutDocument != null)
                    {
                        this.layoutDocument.Closed += LayoutDocument_Closed;
                        this.layoutDocument.TitleChanged += LayoutDocument_TitleChanged;
                    }
                }
                return this.layoutDocument;
            }
        }

        private List<INavigatorCommand> CommandsList
        {
            get
            {
                // A fresh list is built on every read, so each caller gets new command objects.
                List<INavigatorCommand> commands = new List<INavigatorCommand>();
                LayoutDocument? ld = this.LayoutDocument;
                // Open documents take the open-layout command ids from configuration; unbound or
                // closed ones take the closed-layout ids.
                List<string>? commandIds = ld != null && ld.IsOpen ? Configuration.Instance.NavigatorOpenLayoutCommands : Configuration.Instance.NavigatorClosedLayoutCommands;

                if (commandIds != null && commands.Count == 0)
                {
                    for (int i = 0; i < commandIds.Count; i++)
                    {
                        string id = commandIds[i];

                        // Separator ids produce no command but mark the next command. When the
                        // file no longer exists (IsValid false), only the remove command is built.
                        // Example: ids [Layouter.OpenLayout, Layouter.ItemSeparator,
                        // Layouter.RemoveLayout] on an existing file yield two commands, the
                        // second flagged with a separator before it; on a missing file only the
                        // remove command remains.
                        if (commandIds[i] != "Layouter.ItemSeparator" && (IsValid || id == "Layouter.RemoveLayout"))
                        {
                            var layoutCommand = new LayoutNavigatorLayoutCommand();
                            if (layoutCommand.Initialize(this, id))
                            {
                                if (i > 0 && commandIds[i - 1] == "Layouter.ItemSeparator")
                                {
                                    layoutCommand.SetContextMenuSeperatorBefore(true);
                                }
                                commands.Add(layoutCommand);
                            }
                            else
                            {
                                // A command that fails Initialize is disposed and left out of the
                                // list.
                                layoutCommand.Dispose();
                            }
                        }
                    }
                }

                return commands;
            }
        }

        #endregion properties

        #region methods

        #region INavigatorCopySupport

        /// <summary>
        /// Forwards to the bound document's Uip; with no document nothing is copied, and Cut below
        /// behaves the same.
        /// </summary>
        public void Copy()
        {
            INavigatorCopySupport? nics = this.LayoutDocument?.Uip;
            if (nics == null)
            {
                return;
            }
            nics.Copy();
        }

        public void Cut()
        {
            INavigatorCopySupport? nics = this.LayoutDocument?.Uip;
            if (nics == null)
            {
                return;
            }
            nics.Cut();
        }

        #endregion INavigatorCopySupport

        #region INavigatorItem

        /// <summary>
        /// React on the drop
        /// </summary>
        public override void OnDragDrop(DragEventArgs e)
        {
            // Drops are handled only with the full feature set and a bound document, by the
            // document's Uip cast to INavigatorDropSupport; enter and leave below follow the same
            // pattern.
            if (VisualizationFeatures.Full)
            {
                ModeBase? uip = (this.LayoutDocument != null) ? this.LayoutDocument.Uip : null;
                if (uip == null)
                {
                    return;
                }
                ((INavigatorDropSupport)uip).OnDragDrop(e);
            }
        }

        /// <summary>
        /// React on the drag enter.
        /// </summary>
        public override void OnDragEnter(DragEventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                ModeBase? uip = (this.LayoutDocument != null) ? this.LayoutDocument.Uip : null;
                if (uip == null)
                {
                    return;
                }
                ((INavigatorDropSupport)uip).OnDragEnter(e);
            }
        }

        /// <summary>
        /// React on the drag leave.
        /// </summary>
        public override void OnDragLeave(EventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                ModeBase? uip = (this.LayoutDocument != null) ? this.LayoutDocument.Uip : null;
                if (uip == null)
                {
                    return;
                }
                ((INavigatorDropSupport)uip).OnDragLeave(e);
            }
        }

        /// <summary>
        /// React on the drag-over
        /// </summary>
        /// <remarks>
        /// the uip will call the containerwindow OnDragStatus with e.Effect == 0, which stops the scrolling
        /// when the cursor moves from within Layout (ContainerWindow) to the navigator
        /// </remarks>
        public override void OnDragOver(DragEventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                // Unlike the other drag handlers, this one also skips a locked layout, and in
                // every skipped case the event's effect is left as it came in.
                LayoutDocument? layDoc = LayoutDocument;
                if (layDoc != null && !layDoc.Locked)
                {
                    ((INavigatorDropSupport?)layDoc.Uip)?.OnDragOver(e);
                }
            }
        }

        /// <summary>
        /// React on a key-pressed message
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            // Matches only Ctrl alone with V, because ModifierKeys must equal Control exactly;
            // Ctrl+Shift+V does not paste.
            if ((Control.ModifierKeys == Keys.Control) && e.KeyCode == Keys.V)
            {
                LayoutDocument? layDoc = LayoutDocument;
                if (layDoc != null && layDoc.IsOpen)
                {
                    // The paste command is looked up in a freshly built command list and runs only
                    // if it exists for the open layout and is enabled.
                    INavigatorCommand? pasteCommand = this.CommandsList.Find(c => { LayoutNavigatorLayoutCommand? toUse = c as LayoutNavigatorLayoutCommand; return toUse != null && toUse.CommandId == "Layouter.PasteInstruments"; });
                    if (pasteCommand != null && pasteCommand.Enabled)
                    {
                        pasteCommand.Execute(null);
                    }
                }
            }
            // The base handler runs whether or not the shortcut pasted.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// React on a double click mouse message
        /// </summary>
        public override void OnMouseDoubleClick()
        {
            //if LayoutDocument is null, layout is not open
            if (this.layoutDocument == null && this.IsValid)
            {
                // The test above reads the backing field rather than the property, so no tracker
                // lookup happens. An item with no cached document and an existing file runs every
                // command whose id is the open-layout command.
                foreach (var item in this.Commands)
                {
                    var layCom = item as LayoutNavigatorCommand;
                    if (layCom != null && layCom.CommandId == "Layouter.OpenLayout")
                    {
                        layCom.Execute();
                    }
                }
            }
        }

        public override void Select()
        {
            base.Select();
            LayoutDocument? lay = LayoutDocument;
            // The layout is activated only when it is open and this is the single selected
            // navigator item, so range selections do not switch layouts.
            if (lay != null && lay.IsOpen && LayoutNavigatorAccess.Instance.Selection.Length == 1)
            {
                lay.OnActivateLayout(null);
            }
        }

        #endregion INavigatorItem

        #region INavigatorMultipleSelectionSupport

        public void SelectRange(INavigatorInfo[] items)
        {
            InstrumentManager? instrumentManager = this.LayoutDocument.InstrumentContainer as InstrumentManager;
            if (instrumentManager != null)
            {
                // Invalidation of the transparent window is suspended while each item joins the
                // selection, then re-enabled with one region update at the end instead of one per
                // item.
                instrumentManager.ContainerWindow.TransparentWindow.AllowInvalidate = false;
                foreach (INavigatorInfo item in items)
                {
                    item.AddToSelection();
                }
                instrumentManager.ContainerWindow.TransparentWindow.AllowInvalidate = true;
                instrumentManager.ContainerWindow.TransparentWindow.UpdateRegions();
            }
        }

        #endregion INavigatorMultipleSelectionSupport

        #region ISearchCriterion

        bool ISearchCriterionClosedLayoutName.Search(string searchPhrase, bool regularExpression)
        {
            bool result = false;
            // Closed-name search matches only items with no bound document or a document that is
            // not open; the open-name variant below matches exactly the other case.
            if (this.LayoutDocument == null || this.LayoutDocument.IsOpen == false)
            {
                result = this.Search(searchPhrase, regularExpression);
            }
            return result;
        }

        bool ISearchCriterionLayoutName.Search(string searchPhrase, bool regularExpression)
        {
            return this.Search(searchPhrase, regularExpression);
        }

        bool ISearchCriterionOpenLayoutName.Search(string searchPhrase, bool regularExpression)
        {
            bool result = false;
            if (this.LayoutDocument != null && this.LayoutDocument.IsOpen == true)
            {
                result = this.Search(searchPhrase, regularExpression);
            }
            return result;
        }

        #endregion ISearchCriterion

        internal void Initialize(LayoutDocument lay)
        {
            // Clears the selected flag first; a null document leaves the item uninitialized.
            this.Selected = false;

            if (lay != null)
            {
                // Splits the document file name into folder and file name; the base Initialize
                // recombines them into FullPath and strips the extension for Title, so a file
                // Main.lay gives the title Main.
                this.Initialize(Path.GetDirectoryName(lay.FileName), Path.GetFileName(lay.FileName));
            }
        }

        internal override void RemoveFromNavigator(bool removeFromObjectTracker = false)
        {
            if (removeFromObjectTracker)
            {
                // Drops the tracker binding under the current title before the item leaves its
                // parent or the navigator.
                VirtualObjectTracker.Instance.RemoveBinding(this.Title, this);
            }

            base.RemoveFromNavigator(removeFromObjectTracker);
        }

        internal void Update(string name, string title)
        {
            // Assigns only changed values; setting Title already refreshes the elements, and the
            // call below refreshes them again, which covers a changed FullPath.
            if (this.FullPath != name)
            {
                this.FullPath = name;
            }

            if (this.Title != title)
            {
                this.Title = title;
            }

            this.UpdateElements();
        }

        protected internal override void BeginEdit()
        {
            this.naviTextElement?.StartEdit();
        }

        protected override void AddNavigatorItemElements()
        {
            // The image element is added before the text element so the Icon setter below can find
            // it; without an image element the locked image would be ignored.
            this.naviTextElement = new NaviElementLayoutText(this);
            this.naviTextElement.TextChanging += this.NavigatorItemText_TextChanging;
            this.ItemElements.Add(new NaviElementLayoutImage(this));
            this.ItemElements.Add(this.naviTextElement);

            // locked layout?
            if (this.LayoutDocument != null && this.LayoutDocument.Locked)
            {
                this.Icon = Resources.LockedLayoutModeImage;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal removes the item from the navigator first; then the text element is
            // released and the document handlers are detached through the close handler.
            base.Dispose(disposing);

            if (this.naviTextElement != null)
            {
                this.naviTextElement.Dispose();
                this.naviTextElement = null;
            }

            this.LayoutDocument_Closed(this.layoutDocument);
        }

        /// <summary>
        /// Called by the document on close and from Dispose; detaching and clearing the cache lets
        /// the next LayoutDocument read look the document up again.
        /// </summary>
        private void LayoutDocument_Closed(ILayoutDocument lay)
        {
            if (this.layoutDocument != null)
            {
                this.layoutDocument.Closed -= LayoutDocument_Closed;
                this.layoutDocument.TitleChanged -= LayoutDocument_TitleChanged;
                this.layoutDocument = null;
            }
        }

        /// <summary>
        /// Refreshes FullPath from the document file name and Title from the new value, then
        /// reports the content change to the navigator callback.
        /// </summary>
        private void LayoutDocument_TitleChanged(string value)
        {
            this.Update(this.layoutDocument.FileName, value);
            this.OnContentChanged();
        }

        /// <summary>
        /// Writes the edited text to the document name before deciding. The edit is reported
        /// cancelled whenever the text differs from the previous name, and always when there is no
        /// document or properties. Example: name A edited to B sets the name to B and cancel to
        /// true; editing A to A leaves cancel false.
        /// </summary>
        private void NavigatorItemText_TextChanging(string text, ref bool cancel)
        {
            if (this.LayoutDocument != null && this.LayoutDocument.Properties != null)
            {
                string currentName = this.LayoutDocument.Properties.Name;

                this.LayoutDocument.Properties.Name = text;
                cancel = currentName != text;
                LayoutNavigatorAccess.Instance.Update();
            }
            else
            {
                cancel = true;
            }
        }

        #endregion methods
    }
}
