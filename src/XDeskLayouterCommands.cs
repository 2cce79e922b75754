/*
 * Builds a command table for the instrument layouter and answers lookups against it, falling back
 * to the active layout document's own command manager for ids it does not hold. The constructor
 * fills the table; each command pairs an execute handler with an update handler that reports
 * whether it is available, and four of them also get a state function that makes them toggles.
 * Many handlers forward to the command of the same id on one or more layout documents through
 * OnLayoutCommand, passing update = true when only availability is asked. Edits to the selected
 * instruments are wrapped in StartUndo/EndUndo on the active LayoutDocument. Most checks read
 * shared singletons (VisualizationFeatures.Full, LayouterExperimentAccess, GlobalLayoutSelection),
 * so results change as the experiment, the open documents and the selection change.
 */
namespace torneTec.Visualization.Layouter
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    using torneTec.Common.Automation;
    using torneTec.Common.FrameComponent;
    using torneTec.ProjectExperimentInternalLib5;
    using torneTec.Visualization.Layouter.Messages;
    using torneTec.Visualization.Layouter.Properties;
    #endregion

    /// <summary>
    ///     Handles commands for the instrument layouter.
    /// </summary>
    internal class XDeskLayouterCommandTarget : ICommandTarget, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Toggle state for "Layouter.AutoSelectVariablesInVariableBrowser". It starts false and is
        /// flipped only by OnAutoSelectInVariableBrowser; AutoSelectInVariableBrowserEnabled reads
        /// it back as the toggle's checked state.
        /// </summary>
        private bool autoSelectInVarBrowserEnabled;
        /// <summary>
        /// Holds every command this target registers. It is created in the constructor and set to
        /// null in Dispose, so GetCommand and the handlers must not run after Dispose.
        /// </summary>
        private CommandManager commandManager;
        /// <summary>
        /// The document manager is only referenced here, not owned: Dispose drops the reference but
        /// does not dispose it. Most handlers read ActiveDocument or OpenLayoutDocuments from it
        /// each time they run, so they always see the current document state.
        /// </summary>
        private LayoutDocumentManager documentManager;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="XDeskLayouterCommandTarget" /> class.
        /// </summary>
        /// <param name="docManager">The doc manager.</param>
        /// <param name="componentSite">The component site.</param>
        public XDeskLayouterCommandTarget(LayoutDocumentManager docManager, IFrameComponentSite componentSite)
        {
            // The manager is given the site's GetCommand delegate and its Commands collection.
            // AddLayouterCommands fills it, and Dispose later calls RemoveCommands on it.
            this.commandManager = new CommandManager(componentSite.GetCommand, componentSite.Commands);

            this.documentManager = docManager;

            // This must run last, because Add and ConfigureToggleCommand need commandManager to
            // exist. The handlers bound here read documentManager when they are invoked, so that
            // field has to be set first as well.
            this.AddLayouterCommands();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The layouts currently selected across the application, read fresh on every access.
        /// LockedModeEnabled and the non-multi path of OnLayoutCommand treat a selection of exactly
        /// one layout as the layout to act on.
        /// </summary>
        private LayoutDocument[] CurrentLayouts
        {
            get
            {
                return GlobalLayoutSelection.Instance.Items;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        ///     Removes the commands and releases the references.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose call harmless: commands are removed only once.
            // After that, documentManager is simply cleared.
            if (this.commandManager != null)
            {
                this.commandManager.RemoveCommands();
                this.commandManager = null;
            }

            this.documentManager = null;
        }

        #endregion

        #region ICommandTarget

        /// <summary>
        ///     Gets the command.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The command.</returns>
        public ICommand GetCommand(string id)
        {
            // Commands registered by this target take precedence. The same id on the active
            // document is reached only when no command here has that id.
            var command = this.commandManager.GetCommand(id);

            if (command == null)
            {
                // first get active layout
                var activeDocument = this.documentManager.ActiveDocument as LayoutDocument;
                // When there is no active document, or it is not a LayoutDocument, the lookup ends
                // here and null is returned.
                if (activeDocument != null)
                {
                    command = activeDocument.CommandManager.GetCommand(id);
                }
            }

            return command;
        }

        #endregion
        #region Private Methods

        #region Additional Methodes

        /// <summary>
        ///     Determines whether [locked mode enabled].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [locked mode enabled]; otherwise, <c>false</c>.
        /// </returns>
        private bool LockedModeEnabled()
        {
            // This is the state function of the "Layouter.ToggleLockLayout" toggle. The toggle
            // shows checked only when exactly one layout is selected and that layout reports
            // locked mode. With no layout or two selected layouts, it shows unchecked even if each
            // of them is locked.
            var isLocked = false;
            if (this.CurrentLayouts.Length == 1)
            {
                var currentLayout = this.CurrentLayouts[0];
                if (currentLayout != null)
                {
                    isLocked = currentLayout.LockedModeEnabled();
                }
            }
            return isLocked;
        }

        /// <summary>
        /// Determines whether [assign properties enabled.
        /// </summary>
        /// <returns></returns>
        private bool AssignPropertiesEnabled()
        {
            // This is the state function of the AssignProperties toggle. It mirrors the provider's
            // Checked flag, but only while an experiment is active; without a provider or an
            // experiment the toggle reads false.
            var enabled = false;
            var prov = ServiceProvider.Instance.GetService<IApplyPropertiesProvider>();
            if (prov != null && LayouterExperimentAccess.Instance.ActiveExperiment != null)
            {
                enabled = prov.Checked;
            }
            return enabled;
        }
        #endregion

        #region Command Methods

        /// <summary>
        ///     Called when it should execute the command AlignHorizontal.
        /// </summary>
        private bool OnAlignHorizontalCenter(List<object> paramList)
        {
            // Alignment handlers share one pattern. They do nothing when the active document has
            // no SelectionList or the selection is empty, and they return true in every case.
            // Whether the command is offered at all is decided separately by the matching OnUpdate
            // handler.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                // The SelectionList method is passed as an AlignmentDelegate, so ExecuteAlignment
                // can call it between StartUndo and EndUndo on the active document.
                this.ExecuteAlignment("Layouter.Instruments.AlignHorizontalCenter", list.AlignHorizontalCenter);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command AlignVertical.
        /// </summary>
        private bool OnAlignVerticalCenter(List<object> paramList)
        {
            // Same pattern as the horizontal variant, using the vertical-center method of the
            // selection.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.AlignVerticalCenter", list.AlignVerticalCenter);
            }

            return true;
        }

        /// <summary>
        /// Handles command AssignProperties.
        /// </summary>
        private bool OnAssignProperties(List<object> paramList)
        {
            // Returns the new checked state of the toggle, or false when there is no provider or
            // no active experiment, in which case nothing is flipped.
            var check = false;
            var prov = ServiceProvider.Instance.GetService<IApplyPropertiesProvider>();

            if (prov != null && LayouterExperimentAccess.Instance.ActiveExperiment != null)
            {
                // The assignment flips Checked and keeps the flipped value in check, so the return
                // value always matches the new provider state.
                check = (prov.Checked = !prov.Checked);

                // set MainItem only if setting checked is true; otherwise error may occur
                // (e. g. unused layout is opened when checked is false)
                //to avoid nullreferenceexceptions first get InstrumentManager then assign properties
                //only if there is a mainItem
                var im = this.documentManager?.ActiveDocument?.InstrumentContainer as InstrumentManager;
                // Source is updated only when the active document's container is an
                // InstrumentManager. Otherwise Checked is still flipped but Source keeps its
                // previous value. For example, switching on sets Source to the MainItem, and
                // switching off sets it back to null.
                if (im != null)
                {
                    prov.Source = prov.Checked ? im.MainItem : null;
                }
            }
            return check;
        }

        /// <summary>
        /// Toggles the automatic selection in the variable browser.
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        private bool OnAutoSelectInVariableBrowser(List<object> paramList)
        {
            // Returns the new state. The same field is read by AutoSelectInVariableBrowserEnabled,
            // so the toggle display follows this flip.
            this.autoSelectInVarBrowserEnabled = !this.autoSelectInVarBrowserEnabled;

            return this.autoSelectInVarBrowserEnabled;
        }

        /// <summary>
        ///     Handles command BringToFront.
        /// </summary>
        private bool OnBringToFront(List<object> paramList)
        {
            // Runs the "Layouter.Instruments.BringToFront" command of the target layout (the
            // single selected layout, otherwise the active document) and returns that command's
            // result. It returns false when there is no such layout or command.
            return this.OnLayoutCommand("Layouter.Instruments.BringToFront");
        }

        /// <summary>
        ///     Called when it should execute the command CenterInViewHorizontal.
        /// </summary>
        private bool OnCenterInViewHorizontal(List<object> paramList)
        {
            // Same empty-selection guard as the alignment handlers; the centring is delegated to
            // the selection's CenterHorizontalInView.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.CenterHorizontal", list.CenterHorizontalInView);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command CenterInViewVertical.
        /// </summary>
        private bool OnCenterInViewVertical(List<object> paramList)
        {
            // Vertical counterpart of OnCenterInViewHorizontal.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.CenterVertical", list.CenterVerticalInView);
            }

            return true;
        }

        /// <summary>
        ///     Replaces Mappings in the active layout to variables
        /// </summary>
        public bool OnReplaceMappingsActiveLayout(List<object> paramList)
        {
            // Works only with the full feature set and an active document. The result is whatever
            // the converter reports; otherwise false.
            if (VisualizationFeatures.Full && this.documentManager?.ActiveDocument != null)
            {
                // A new converter is created per call, so no conversion state carries over between
                // invocations.
                var converter = new ConnectionConverter();
                return converter.ConvertMappingsActiveLayout(this.documentManager);
            }

            return false;
        }

        /// <summary>
        ///     Replaces Mappings in all opened layout to variables
        /// </summary>
        public bool OnReplaceMappingsOpenLayout(List<object> paramList)
        {
            // Requires at least one open layout document; with none the command returns false
            // without creating a converter.
            if (VisualizationFeatures.Full && this.documentManager != null && this.documentManager.OpenLayoutDocuments.Count > 0)
            {
                var converter = new ConnectionConverter();
                return converter.ConvertMappingsOpenLayout(this.documentManager);
            }

            return false;

        }

        /// <summary>
        ///     Replaces Mappings in all experiment layout to variables
        /// </summary>
        public bool OnReplaceMappingsExperiment(List<object> paramList)
        {
            // Works on the experiment's layout storage folder rather than on open documents. An
            // empty or null LayoutStoragePath makes the command return false.
            if (VisualizationFeatures.Full && !string.IsNullOrEmpty(LayouterExperimentAccess.Instance.LayoutStoragePath))
            {
                var converter = new ConnectionConverter();
                // Collects every file ending in .lay in the storage folder, without subfolders.
                // EnumerateFiles yields the names lazily while the converter iterates them.
                var layoutFiles = Directory.EnumerateFiles(
                    LayouterExperimentAccess.Instance.LayoutStoragePath,
                    "*.lay");
                return converter.ConvertMappingsExperiment(this.documentManager, layoutFiles);
            }

            return false;
        }

        /// <summary>
        ///     Replaces variables in the active layout to mappings
        /// </summary>
        public bool OnReplaceVariablesActiveLayout(List<object> paramList)
        {
            // Reverse direction of OnReplaceMappingsActiveLayout, with the same conditions.
            if (VisualizationFeatures.Full && this.documentManager?.ActiveDocument != null)
            {
                var converter = new ConnectionConverter();
                return converter.ConvertVariablesActiveLayout(this.documentManager);
            }

            return false;
        }

        /// <summary>
        ///     Replaces variables in all opened layout to mappings
        /// </summary>
        public bool OnReplaceVariablesOpenLayouts(List<object> paramList)
        {
            // Reverse direction of OnReplaceMappingsOpenLayout, with the same requirement of at
            // least one open layout.
            if (VisualizationFeatures.Full && this.documentManager != null && this.documentManager.OpenLayoutDocuments.Count > 0)
            {
                var converter = new ConnectionConverter();
                return converter.ConvertVariablesOpenLayouts(this.documentManager);
            }

            return false;
        }

        /// <summary>
        /// Replaces variables in all experiment layout to mappings
        /// </summary>
        public bool OnReplaceVariablesExperiment(List<object> paramList)
        {
            // Reverse direction of OnReplaceMappingsExperiment, enumerating the same *.lay files.
            if (VisualizationFeatures.Full && !string.IsNullOrEmpty(LayouterExperimentAccess.Instance.LayoutStoragePath))
            {
                var converter = new ConnectionConverter();
                var layoutFiles = Directory.EnumerateFiles(
                    LayouterExperimentAccess.Instance.LayoutStoragePath,
                    "*.lay");
                return converter.ConvertVariablesExperiment(this.documentManager, layoutFiles);
            }

            return false;
        }

        /// <summary>
        /// Create a new layout document.
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        private bool OnCreateNewLayout(List<object> paramList)
        {
            // The new document is created unconditionally. The result is always true; availability
            // is checked only in OnUpdateCreateNewLayout.
            this.documentManager.CreateNewDocument();

            return true;
        }

        /// <summary>
        ///     Handles command "Are all connections OK?".
        /// </summary>
        private bool OnDeleteInvalidConnections(List<object> paramList)
        {
            // Forwards to the layout's own "Layouter.DeleteInvalidConnections" command and returns
            // its result.
            return this.OnLayoutCommand("Layouter.DeleteInvalidConnections");
        }

        /// <summary>
        ///     Handles command ExportConnections.
        /// </summary>
        private bool OnExportConnections(List<object> paramList)
        {
            // Returns true only if at least one LayoutDocument was exported and no export so far
            // has failed. It returns false when no path is chosen, the dialog is cancelled, or the
            // feature set is not full.
            var check = false;

            if (VisualizationFeatures.Full)
            {
                var filePath = string.Empty;
                // Under automation, a single parameter supplies the target path. A parameter that
                // is not a string yields null, so nothing is exported. With any other parameter
                // count, the save dialog is shown even when automated.
                if (paramList != null && (paramList.Count == 1) && AutomationFlag.IsAutomated)
                {
                    filePath = paramList[0] as string;
                }
                else
                {
                    // Ask for the path to store the connection file
                    using var fileDialog = new SaveFileDialog
                                         {
                                             Title = Resources.CAPTION_ExportConnections_Dialog,
                                             AutoUpgradeEnabled = true,
                                             AddExtension = true,
                                             Filter =
                                                 "Connection File (*" + ConnectionFileStrings.ConnectionFileExtension
                                                 + ") | *" + ConnectionFileStrings.ConnectionFileExtension,
                                             FileName =
                                                 Path.GetFileNameWithoutExtension(
                                                     LayouterExperimentAccess.Instance.ActiveExperiment.Name)
                                         };
                    // The default file name is taken from the active experiment's name, so this
                    // path needs an active experiment; OnUpdateExportConnections enables the
                    // command only then. Cancelling leaves filePath empty.
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        filePath = fileDialog.FileName;
                    }
                }

                // An empty or whitespace path skips the export entirely, and check stays false.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // Export the connections to the given file
                    var fileExporter = new ConnectionFileExporter();
                    try
                    {
                        // The "exporting" message is submitted before Initialize, and
                        // InfoActionFinished only after every layout has been handled. An
                        // exception skips the finished message and submits an error message
                        // instead.
                        MessageHandlerAccess.Instance.SubmitMessage(new InfoConnectionExporting(filePath));

                        fileExporter.Initialize(filePath);

                        // failed accumulates across layouts and check is recomputed after each
                        // export. For example, if three layouts export as true, false, true, then
                        // failed is true after the second and check stays false. Entries that are
                        // not LayoutDocument are skipped and do not change check.
                        var failed = false;
                        foreach (var layoutDocument in this.documentManager.OpenLayoutDocuments)
                        {
                            var layout = layoutDocument as LayoutDocument;
                            if (layout != null)
                            {
                                failed |= !fileExporter.Export(layout);
                                check = !failed;
                            }
                        }

                        MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
                    }
                    catch (Exception ex)
                    {
                        // On any exception, the caller's parameter list is emptied and the
                        // exception message is submitted as an error.
                        paramList?.Clear();
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(ex.Message));

                        // Under automation, the exporter is disposed and the exception is rethrown
                        // to the caller. Interactively, the error message is the only report and
                        // execution continues to the Dispose below.
                        if (torneTec.Visualization.AutomationFlag.IsAutomated)
                        {
                            fileExporter.Dispose();
                            throw;
                        }
                    }

                    // Reached after a successful export or a swallowed exception; the rethrow path
                    // disposes the exporter before leaving.
                    fileExporter.Dispose();
                }
            }

            return check;
        }

        /// <summary>
        ///     Handles command ExportConnectionsLayout.
        /// </summary>
        private bool OnExportConnectionsLayout(List<object> paramList)
        {
            // Delegates to the active layout's own "Layouter.ExportConnectionsLayout" command,
            // executed with false, and returns its result. It returns false when there is no
            // active LayoutDocument or it lacks that command.
            var check = false;
            if (VisualizationFeatures.Full)
            {
                // Export the connections to the given file
                if (this.documentManager != null)
                {
                    var activeLayoutDoc = documentManager.ActiveDocument as LayoutDocument;
                    var comm = activeLayoutDoc?.CommandManager.GetCommand("Layouter.ExportConnectionsLayout");
                    if (comm != null)
                    {
                        check = comm.Execute(false);
                    }

                }

            }

            return check;
        }

        /// <summary>
        ///     Handles command ExportLayout.
        /// </summary>
        private bool OnExportLayout(List<object> paramList)
        {
            return this.OnLayoutCommand("Layouter.ExportLayout");
        }

        /// <summary>
        ///     Handles command GroupInstruments.
        /// </summary>
        private bool OnGroupInstruments(List<object> paramList)
        {
            // No count check is made here. Whether grouping makes sense is decided by
            // OnUpdateGroupInstruments through IsGroupable.
            var list = this.GetSelectionList();
            if (list != null)
            {
                var lDoc = this.documentManager.ActiveDocument as LayoutDocument;
                if (lDoc != null)
                {
                    // Group is bracketed between StartUndo and EndUndo, with the command's info
                    // text as the label. This is the same bracketing that ExecuteAlignment applies
                    // to alignments.
                    lDoc.StartUndo(Configuration.Instance.GetCommandInfoText("Layouter.GroupInstruments"));
                    list.Group();
                    lDoc.EndUndo();
                }
            }

            return true;
        }

        /// <summary>
        ///     Handles command HighlightMissingConnections.
        /// </summary>
        private bool OnHighlightMissingConnections(List<object> paramList)
        {
            var show = false;

            // The previous cursor is saved so it can be restored after the toggle. The wait cursor
            // is shown only while the provider is looked up and flipped.
            var curs = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            // The RedBorderInfo service carries the checked state of the "highlight disconnected
            // instruments" toggle. HighlightMissingConnectionsEnabled and the update handler read
            // the same service.
            var prov = ServiceProvider.Instance.GetService<RedBorderInfo>();

            if (prov != null && LayouterExperimentAccess.Instance.ActiveExperiment != null)
            {
                // Flips the provider and returns the new value. Without a provider or an active
                // experiment, nothing changes and false is returned.
                show = (prov.Checked = !prov.Checked);
            }
            Cursor.Current = curs;

            return show;
        }

        /// <summary>
        ///     Handles command ImportConnections.
        /// </summary>
        private bool OnImportConnections(List<object> paramList)
        {
            // With exactly one parameter, it is passed to Import as a path (null if it is not a
            // string). Otherwise the parameterless Import overload is used. The importer's result
            // is returned, and false without the full feature set.
            var check = false;
            if (VisualizationFeatures.Full)
            {
                var fileImporter = new ConnectionFileImporter();
                check = paramList != null && paramList.Count == 1
                            ? fileImporter.Import(paramList[0] as string)
                            : fileImporter.Import();
            }

            return check;
        }

        /// <summary>
        /// Handles the command "Import..."
        /// </summary>
        private bool OnImportLayout(List<object> paramList)
        {
            // Plain import: ImportLayout with linked = false.
            return this.ImportLayout(paramList, false);
        }

        /// <summary>
        /// Linked import: ImportLayout with linked = true. The flag only affects the interactive
        /// dialog path.
        /// </summary>
        private bool OnImportLayoutAsLink(List<object> paramList)
        {
            return this.ImportLayout(paramList, true);
        }

        /// <summary>
        ///     Handles command InsertInstrument.
        /// </summary>
        private bool OnInsertInstrument(List<object> paramList)
        {
            // Only shows the instrument selector window. The return value is always false.
            InstrumentSelectorAccess.Instance.ShowWindow();

            return false;
        }

        /// <summary>
        ///     Called when it should execute the command AlignBottom.
        /// </summary>
        private bool OnInstrumentsAlignBottom(List<object> paramList)
        {
            // Same guard-then-align pattern; the selection's AlignBottom runs inside the undo
            // bracket.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.AlignBottom", list.AlignBottom);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command AlignLeft.
        /// </summary>
        private bool OnInstrumentsAlignLeft(List<object> paramList)
        {
            // Same guard-then-align pattern, here with AlignLeft.
            var alignmentList = this.GetSelectionList();
            if ((alignmentList != null) && (alignmentList.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.AlignLeft", alignmentList.AlignLeft);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command AlignRight.
        /// </summary>
        private bool OnInstrumentsAlignRight(List<object> paramList)
        {
            // Same guard-then-align pattern, here with AlignRight.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.AlignRight", list.AlignRight);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command AlignTop.
        /// </summary>
        private bool OnInstrumentsAlignTop(List<object> paramList)
        {
            // Same guard-then-align pattern, here with AlignTop.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.AlignTop", list.AlignTop);
            }

            return true;
        }

        /// <summary>
        ///     Handles command MoveLayoutDown .
        /// </summary>
        private bool OnInstrumentsMoveDown(List<object> paramList)
        {
            // Forwards "Layouter.Instruments.MoveDown" to the target layout's command (single
            // selected layout, else active document).
            return this.OnLayoutCommand("Layouter.Instruments.MoveDown");
        }

        /// <summary>
        ///     Handles command MoveLayoutUp .
        /// </summary>
        private bool OnInstrumentsMoveUp(List<object> paramList)
        {
            // Forwards "Layouter.Instruments.MoveUp" the same way as OnInstrumentsMoveDown.
            return this.OnLayoutCommand("Layouter.Instruments.MoveUp");
        }

        /// <summary>
        /// Handles command LabelEdit.
        /// </summary>
        private bool OnLabelEditRenameLayout(List<object> paramList)
        {
            // Label-edit rename. The first parameter names the layout and the second carries the
            // new title. Unlike OnRenameLayout, no dialog is shown and no exception is thrown: an
            // empty title or a taken name simply leaves the layout unchanged.
            string title;
            List<string> invalidNames;
            LayoutDocument layout;

            // PrepareRenameLayout reads paramList.Count, so the list must not be null. It returns
            // false when no layout can be found, and then nothing happens.
            if (this.PrepareRenameLayout(paramList, out title, out invalidNames, out layout))
            {
                // check the new title from the second param
                if (paramList.Count > 1)
                {
                    var newTitle = paramList[1] as string;
                    if (string.IsNullOrWhiteSpace(newTitle))
                    {
                        return false;
                    }
                    // A title already used by another open layout, a layout file or an unused
                    // navigator item is ignored silently. SetLayoutName's result is also ignored,
                    // so the command returns false in every case.
                    if (!invalidNames.Contains(newTitle))
                    {
                        this.SetLayoutName(layout, newTitle);
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///     Handles command Locked Mode.
        /// </summary>
        private bool OnLockedLayoutMode(List<object> paramList)
        {
            // multi = true applies ToggleLockLayout to every layout in the global selection, or to
            // the active document if nothing is selected.
            return this.OnLayoutCommand("Layouter.ToggleLockLayout", false, true);
        }

        /// <summary>
        ///     Called when it should execute the command MakeSameHeight.
        /// </summary>
        private bool OnMakeSameHeight(List<object> paramList)
        {
            // The selection is read directly from the active LayoutDocument. A missing document or
            // a non-SelectionList selection leaves list null, and the method returns true without
            // doing anything.
            var doc = this.documentManager.ActiveDocument as LayoutDocument;
            var list = doc?.InstrumentContainerInternal.Selection as SelectionList;
            if ((list != null) && (list.Count > 0))
            {
                // The resize is bracketed in StartUndo/EndUndo with the command's info text, like
                // ExecuteAlignment does.
                doc.StartUndo(Configuration.Instance.GetCommandInfoText("Layouter.Instruments.MakeSameHeight"));
                list.MakeSameHeight();
                doc.EndUndo();
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command MakeSameSize.
        /// </summary>
        private bool OnMakeSameSize(List<object> paramList)
        {
            // Same pattern as OnMakeSameHeight, using MakeSameSize.
            var doc = this.documentManager.ActiveDocument as LayoutDocument;
            var list = doc?.InstrumentContainerInternal.Selection as SelectionList;
            if ((list != null) && (list.Count > 0))
            {
                doc.StartUndo(Configuration.Instance.GetCommandInfoText("Layouter.Instruments.MakeSameSize"));
                list.MakeSameSize();
                doc.EndUndo();
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command MakeSameWidth.
        /// </summary>
        private bool OnMakeSameWidth(List<object> paramList)
        {
            // Same pattern as OnMakeSameHeight, using MakeSameWidth.
            var doc = this.documentManager.ActiveDocument as LayoutDocument;
            var list = doc?.InstrumentContainerInternal.Selection as SelectionList;
            if ((list != null) && (list.Count > 0))
            {
                doc.StartUndo(Configuration.Instance.GetCommandInfoText("Layouter.Instruments.MakeSameWidth"));
                list.MakeSameWidth();
                doc.EndUndo();
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command MakeSpaceEvenlyAcross.
        /// </summary>
        private bool OnMakeSpaceEvenlyAcross(List<object> paramList)
        {
            // Spacing uses the same guard-then-align pattern. OnUpdateMakeSpaceEvenlyAcross
            // enables it only for three or more selected instruments.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.SpaceEvenlyAcross", list.MakeSpaceEvenlyAcross);
            }

            return true;
        }

        /// <summary>
        ///     Called when it should execute the command MakeSpaceEvenlyDown.
        /// </summary>
        private bool OnMakeSpaceEvenlyDown(List<object> paramList)
        {
            // Vertical counterpart of OnMakeSpaceEvenlyAcross.
            var list = this.GetSelectionList();
            if ((list != null) && (list.Count > 0))
            {
                this.ExecuteAlignment("Layouter.Instruments.SpaceEvenlyDown", list.MakeSpaceEvenlyDown);
            }

            return true;
        }

        /// <summary>
        ///     Handles command Open...
        /// </summary>
        private bool OnOpenLayout(List<object> paramList)
        {
            var check = false;

            // Needs exactly one parameter, which is the layout name or path. The result is true
            // whenever that parameter is present, even if it is empty or not a string and nothing
            // gets opened.
            if (this.documentManager != null && paramList != null && (paramList.Count == 1))
            {
                check = true;
                var layoutName = paramList[0] as string;
                if (!string.IsNullOrEmpty(layoutName))
                {
                    // A layout already bound in the tracker is looked up first by name without
                    // extension, then by the full file name. For "Main.lay", the lookups are
                    // "Main" and then "Main.lay".
                    var docBinding = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(Path.GetFileNameWithoutExtension(layoutName))
                                     ?? VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(Path.GetFileName(layoutName));
                    if (docBinding == null)
                    {
                        // Layouts listed in FileProvider.LayoutsToReimport are synchronized with
                        // their recorded import name instead of being loaded. The entry is removed
                        // afterwards, so a later open of the same file goes through LoadDocument.
                        if (FileProvider.LayoutsToReimport.ContainsKey(Path.GetFileName(layoutName)))
                        {
                            string importName;
                            if (FileProvider.LayoutsToReimport.TryGetValue(Path.GetFileName(layoutName), out importName))
                            {
                                this.documentManager.SynchronizeLayout(layoutName, importName);
                                FileProvider.LayoutsToReimport.Remove(Path.GetFileName(layoutName));
                            }
                        }
                        else
                        {
                            this.documentManager.LoadDocument(layoutName);
                        }
                    }
                    else
                    {
                        // An already bound layout is not reloaded. The layout navigator is
                        // refreshed with it and it is passed to SetAsPGridObject(false).
                        LayoutNavigatorAccess.Instance.Update(docBinding);
                        docBinding.SetAsPGridObject(false);
                    }
                }
            }

            return check;
        }

        /// <summary>
        /// removing layout file from project.
        /// </summary>
        /// <param name="paramList">list of parameters. Only the first is used which is the full filename from (or to be) removed.</param>
        /// <returns><value langword="true"/> if no error occured. Otherwise <value langword="false"/>.</returns>
        private bool OnRemoveLayout(List<object> paramList)
        {
            // Returns true only when the project navigator path finds an item and removes it. The
            // layout-navigator path always leaves the result false.
            var check = false;
            if (VisualizationFeatures.Full && this.documentManager != null)
            {
                if (paramList != null && (paramList.Count >= 1))
                {
                    // The first parameter must be a string: the direct cast throws
                    // InvalidCastException for any other type.
                    var layoutName = (string)paramList[0];
                    if (Configuration.Instance.NavigatorSupported)
                    {
                        var removeContent = false;
                        if (paramList.Count > 1)
                        {
                            // An optional second parameter must be a bool, because of the direct
                            // cast. It chooses whether the layout's content is removed as well.
                            removeContent = (bool)paramList[1];
                        }
                        IDSNavigatorItem6 navItem = null;
                        // A loaded layout is found through the tracker. Otherwise the project
                        // navigator's unused items are searched for an item whose name, without
                        // extension, matches. For "Main", an unused item named "Main.lay" matches.
                        var docBinding = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(layoutName);
                        if (docBinding == null)
                        {
                            foreach (IDSNavigatorItem item in ProjectNavigatorAccess.Instance.UnusedNavigatorItems)
                            {
                                if (Path.GetFileNameWithoutExtension(item.Name) == layoutName)
                                {
                                    navItem = item as IDSNavigatorItem6;
                                    break;
                                }
                            }
                        }
                        //if item was already loaded, get it directly from VirtualObjectTracker
                        if (docBinding?.Item != null)
                        {
                            navItem = docBinding.Item;
                        }

                        if (navItem != null)
                        {
                            if (paramList.Count > 1)
                            {
                                // RemoveExtended receives 1 when content removal was requested and
                                // 0 otherwise. With a single parameter, plain Remove is called
                                // instead.
                                navItem.RemoveExtended(removeContent ? 1 : 0);
                            }
                            else
                            {
                                //call remove in any case to avoid a message if not used anymore
                                navItem.Remove();
                            }

                            check = true;
                        }
                    }
                    else if (Configuration.Instance.LayoutNavigatorSupported)
                    {
                        // Used when only the layout navigator is supported. The tracked item is
                        // removed from that navigator with true as the argument; a missing binding
                        // is skipped through the null-conditional call.
                        var layout = VirtualObjectTracker.Instance.GetBinding<LayoutNavigatorLayoutItem>(layoutName);
                        layout?.RemoveFromNavigator(true);
                    }
                }
            }

            return check;
        }

        /// <summary>
        /// Rename the layout.
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        private bool OnRenameLayout(List<object> paramList)
        {
            // Interactive runs show a rename dialog. Automated runs take the new title from the
            // second parameter and throw ArgumentException on an empty or already used title. Both
            // paths return false.
            if (this.PrepareRenameLayout(paramList, out var title, out var invalidNames, out var layout))
            {
                if (!AutomationFlag.IsAutomated)
                {
                    var dlg = new torneTec.Common.DSCSingleLineEditDialogWrapper
                                  {
                                      Caption = Resources.RENAMEDIALOG_Caption,
                                      Description = title,
                                      Text = title
                                  };
                    // The dialog is restricted to names without special characters and 1 to 251
                    // characters. Every name collected by PrepareRenameLayout is also added as a
                    // validation string.
                    dlg.EnableValidation(torneTec.Common.DSCSingleLineEditDialogWrapper.ValidationTypes.NoSpecial);
                    dlg.MinTextLength = 1;
                    dlg.MaxTextLength = 251;
                    foreach (var invalidName in invalidNames)
                    {
                        dlg.AddValidationString(invalidName);
                    }

                    bool end;
                    // The dialog is shown again only when SetLayoutName reports that the property
                    // did not accept the new name. OK with an unchanged title, compared
                    // culture-sensitively, and Cancel both end the loop without renaming.
                    do
                    {
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            end = true;
                            if (!string.Equals(layout.Title, dlg.Text, StringComparison.CurrentCulture))
                            {
                                end = this.SetLayoutName(layout, dlg.Text);
                            }
                        }
                        else
                        {
                            end = true;
                        }
                    }
                    while (!end);
                }
                else
                {
                    // In automation, a single parameter makes the rename a no-op, because the new
                    // title must come from the second parameter.
                    if (paramList.Count > 1)
                    {
                        var newTitle = paramList[1] as string;
                        if (string.IsNullOrWhiteSpace(newTitle))
                        {
                            throw new ArgumentException();
                        }

                        // The exception message is fixed text, even when the name is reserved by a
                        // layout file or an unused navigator item rather than by an open layout.
                        if (invalidNames.Contains(newTitle))
                        {
                            throw new ArgumentException("The layout name already exists!");
                        }

                        // The result of SetLayoutName is not checked here; a rejected name is
                        // reverted inside SetLayoutName without an error.
                        this.SetLayoutName(layout, newTitle);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves platform mappings for the given layouts, passed as names. A single parameter
        /// may be a layout name, a LayoutDocument, or exactly a List&lt;string&gt;. No parameters,
        /// a null list, or two or more parameters mean all open layouts. The result is always true.
        /// </summary>
        private bool OnResolvePlatform(List<object> paramList)
        {

            if (paramList != null && (paramList.Count == 1))
            {

                // A string goes through this branch, and also reaches the else below. That else is
                // harmless for it, because a string's type is never List<string>.
                if (paramList[0] is string layoutName)
                {
                    PlatformMapping.Instance.ResolvePlatformMapping(new[] { layoutName });
                }

                if (paramList[0] is LayoutDocument layout)
                {
                    PlatformMapping.Instance.ResolvePlatformMapping(new[] { layout.Title });
                }
                else
                {
                    // This is an exact type comparison, so a type derived from List<string> does
                    // not match. A parameter of any other type is ignored without error.
                    if (paramList[0].GetType() == typeof(List<string>))
                    {
                        PlatformMapping.Instance.ResolvePlatformMapping(((List<string>)paramList[0]).ToArray());
                    }
                }

            }
            else // if no layout is given either in paramList or all opened layouts
            {
                // Collects the titles of all open layout documents. With none open,
                // ResolvePlatformMapping receives an empty array.
                var docs = new List<string>();
                foreach (var doc in this.documentManager.OpenLayoutDocuments)
                {
                    docs.Add(doc.Title);
                }
                PlatformMapping.Instance.ResolvePlatformMapping(docs.ToArray());
            }

            return true;
        }

        /// <summary>
        ///     Handles command SaveLayout.
        /// </summary>
        private bool OnSaveLayout(List<object> paramList)
        {
            // Returns true as soon as Save is called on the active document. The value does not
            // reflect Save's own outcome.
            var save = false;

            if (VisualizationFeatures.Full)
            {
                if (this.documentManager?.ActiveDocument != null)
                {
                    save = true;

                    // The saving message is submitted before Save, so it appears even if Save
                    // fails.
                    MessageHandlerAccess.Instance.SubmitMessage(new InfoLayoutSaving());
                    this.documentManager.ActiveDocument.Save();
                }
            }

            return save;
        }

        /// <summary>
        ///     Handles command SendToBack.
        /// </summary>
        private bool OnSendToBack(List<object> paramList)
        {
            return this.OnLayoutCommand("Layouter.Instruments.SendToBack");
        }

        /// <summary>
        ///     Handles command UngroupInstruments.
        /// </summary>
        private bool OnUngroupInstruments(List<object> paramList)
        {
            // The selected groups are collected before DeselectAll is called, so the list reflects
            // the selection as it was when the command started.
            var lDoc = this.documentManager.ActiveDocument as LayoutDocument;
            if (lDoc != null)
            {
                var groupList = new List<GroupInstrumentCore>();

                foreach (InstrumentCore instrument in lDoc.InstrumentContainerInternal.Selection)
                {
                    var grpInst = instrument as GroupInstrumentCore;
                    if (grpInst != null)
                    {
                        groupList.Add(grpInst);
                    }
                }

                lDoc.InstrumentContainerInternal.Selection.DeselectAll();

                // The undo bracket starts after the deselection, so the deselection is not part of
                // the recorded step.
                lDoc.StartUndo(Configuration.Instance.GetCommandInfoText("Layouter.UngroupInstruments"));

                foreach (var group in groupList)
                {
                    // break stops the whole loop, not just this group: groups later in the list
                    // stay grouped once a group with a parent is met.
                    if (group.Parent != null)
                    {
                        // that shouldn't happen at all, but occurs very rarely
                        break;
                    }

                    group.Ungroup();
                }

                // This loop runs inside the undo bracket, over whatever selection exists after
                // ungrouping.
                foreach (InstrumentCore inst in lDoc.InstrumentContainerInternal.Selection)
                {
                    inst.Name = inst.Name; // this updates the property grid
                }

                lDoc.EndUndo();
            }

            return true;
        }

        /// <summary>
        ///     Called when it should update the command AlignHorizontal.
        /// </summary>
        private bool OnUpdateAlignHorizontalCenter(List<object> paramList)
        {
            // UpdateAlignment(n) enables a command when more than n instruments are selected. With
            // 1, two or more are needed; one instrument alone has nothing to align against.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command AlignVertical.
        /// </summary>
        private bool OnUpdateAlignVerticalCenter(List<object> paramList)
        {
            // Same threshold as the horizontal variant: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        /// Updates the command AssignProperties.
        /// </summary>
        private bool OnUpdateAssignProperties(List<object> paramList)
        {
            // Enabled only when a provider exists and reports Enabled, an experiment is active,
            // the feature set is full, and the active document's instrument container has a
            // MainItem.
            var enabled = false;
            var prov = ServiceProvider.Instance.GetService<IApplyPropertiesProvider>();
            if (prov != null && prov.Enabled && LayouterExperimentAccess.Instance.ActiveExperiment != null
                && VisualizationFeatures.Full)
            {
                // This is a hard cast, unlike the "as" in OnAssignProperties, so a container that
                // is not an InstrumentManager throws InvalidCastException. A missing document
                // manager, document or container yields null, and the command is disabled.
                enabled = ((InstrumentManager)this.documentManager?.ActiveDocument?.InstrumentContainer)?.MainItem != null;
            }

            return enabled;
        }

        /// <summary>
        ///     Updates the command AutoSelectVariablesInVariableBrowser.
        /// </summary>
        private bool OnUpdateAutoSelectInVariableBrowser(List<object> paramList)
        {
            // The auto-select toggle is available whenever an experiment is active. Its checked
            // state comes separately from AutoSelectInVariableBrowserEnabled.
            return LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        /// <summary>
        ///     Updates command BringToFront.
        /// </summary>
        private bool OnUpdateBringToFront(List<object> paramList)
        {
            // update = true asks the layout's BringToFront command for its availability instead of
            // running it.
            return this.OnLayoutCommand("Layouter.Instruments.BringToFront", true);
        }

        /// <summary>
        ///     Called when it should update the command CenterInViewHorizontal.
        /// </summary>
        private bool OnUpdateCenterInViewHorizontal(List<object> paramList)
        {
            // Threshold 0: centring in the view needs only one selected instrument.
            return this.UpdateAlignment(0);
        }

        /// <summary>
        ///     Called when it should update the command CenterInViewVertical.
        /// </summary>
        private bool OnUpdateCenterInViewVertical(List<object> paramList)
        {
            // Same one-instrument threshold as the horizontal centring.
            return this.UpdateAlignment(0);
        }

        /// <summary>
        ///     Update all commands for conversion of mappings to variables.
        /// </summary>
        private bool OnUpdateReplaceActiveLayout(List<object> paramList)
        {
            // This check counts OpenDocuments, while the matching execute handler counts
            // OpenLayoutDocuments. It is used for both the mappings and the variables conversion
            // of the active layout.
            return VisualizationFeatures.Full && VariableAccessManager.Instance.IsConnectionConversionPossible
                   && this.documentManager != null && this.documentManager.OpenDocuments.Count > 0;
        }

        /// <summary>
        ///     Update all commands for conversion of mappings to variables.
        /// </summary>
        private bool OnUpdateReplaceOpenLayouts(List<object> paramList)
        {
            // Same conditions as OnUpdateReplaceActiveLayout. It serves both conversions of the
            // open layouts.
            return VisualizationFeatures.Full && VariableAccessManager.Instance.IsConnectionConversionPossible
                   && this.documentManager != null && this.documentManager.OpenDocuments.Count > 0;
        }

        /// <summary>
        ///     Update all commands for conversion of mappings to variables.
        /// </summary>
        private bool OnUpdateReplaceExperimentLayouts(List<object> paramList)
        {
            // The experiment conversions require an active experiment here, while their execute
            // handlers check LayoutStoragePath instead.
            return VisualizationFeatures.Full && VariableAccessManager.Instance.IsConnectionConversionPossible
                   && LayouterExperimentAccess.Instance.ActiveExperiment != null && this.documentManager != null;
        }

        /// <summary>
        ///     Updates command CreateNewLayout if an experiment is active.
        /// </summary>
        private bool OnUpdateCreateNewLayout(List<object> paramList)
        {
            // Shared by both create-layout ids registered in AddLayouterCommands.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        /// <summary>
        ///     Updates command "Are all connections OK?".
        /// </summary>
        private bool OnUpdateDeleteInvalidConnections(List<object> paramList)
        {
            // Availability comes from the layout's own DeleteInvalidConnections command, queried
            // in update mode.
            return this.OnLayoutCommand("Layouter.DeleteInvalidConnections", true);
        }

        /// <summary>
        ///     Updates command "ExportConnections" if an experiment is active.
        /// </summary>
        private bool OnUpdateExportConnections(List<object> paramList)
        {
            // Enabled with the full feature set and an active experiment; the export dialog uses
            // that experiment's name.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        /// <summary>
        ///     Updates command "ExportConnectionsLayout" if there is an active layout.
        /// </summary>
        private bool OnUpdateExportConnectionsLayout(List<object> paramList)
        {
            // Also needs an active document, because the execute handler forwards to that
            // document's command.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null && this.documentManager?.ActiveDocument != null;
        }

        /// <summary>
        ///     Updates command ExportLayout.
        /// </summary>
        private bool OnUpdateExportLayout(List<object> paramList)
        {
            // Availability comes from the layout's own ExportLayout command, queried in update
            // mode.
            return this.OnLayoutCommand("Layouter.ExportLayout", true);
        }

        /// <summary>
        ///     Called when it should update the command GroupInstruments.
        /// </summary>
        private bool OnUpdateGroupInstruments(List<object> paramList)
        {
            var groupable = false;
            // At least one selected, editable instrument is required. The selection must then also
            // report IsGroupable; the actual grouping rule sits in SelectionList.
            if (this.UpdateAlignment(0))
            {
                var selection = this.GetSelectionList();
                if (selection != null)
                {
                    if (selection.IsGroupable)
                    {
                        groupable = true;
                    }
                }
            }

            return groupable;
        }

        /// <summary>
        ///     Updates command HighlightMissingConnections.
        /// </summary>
        private bool OnUpdateHighlightMissingConnections(List<object> paramList)
        {
            var enabled = false;
            // The highlight toggle is available when the RedBorderInfo provider exists, reports
            // Enabled, and an experiment is active.
            var prov = ServiceProvider.Instance.GetService<RedBorderInfo>();
            if (prov != null && prov.Enabled && LayouterExperimentAccess.Instance.ActiveExperiment != null)
            {
                enabled = true;
            }

            return enabled;
        }

        /// <summary>
        ///     Updates command ImportConnections.
        /// </summary>
        private bool OnUpdateImportConnections(List<object> paramList)
        {
            // Enabled with the full feature set and an active experiment.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        /// <summary>
        ///     Updates command ImportLayout.
        /// </summary>
        private bool OnUpdateImportLayout(List<object> paramList)
        {
            // Enabled with the full feature set and an active experiment; shares its condition
            // with the linked import.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        private bool OnUpdateImportLayoutAsLink(List<object> paramList)
        {
            // Same condition as OnUpdateImportLayout.
            return VisualizationFeatures.Full && LayouterExperimentAccess.Instance.ActiveExperiment != null;
        }

        /// <summary>
        ///     Update command InsertInstrument.
        /// </summary>
        private bool OnUpdateInsertInstrument(List<object> paramList)
        {
            // The command needs an active document with a container and instrument selector
            // support. When the container is an InstrumentManager, it also needs a client whose
            // user input processor is not in locked mode, plus the full feature set.
            var enabled = false;
            if (this.IsDocumentActive())
            {
                enabled = Configuration.Instance.InstrumentSelectorSupported;
                if (enabled)
                {
                    // A container that is not an InstrumentManager skips the client checks, so the
                    // support setting alone decides.
                    var instrumentManager = this.documentManager.ActiveDocument.InstrumentContainer as InstrumentManager;
                    if (instrumentManager != null)
                    {
                        if (instrumentManager.Client != null)
                        {
                            if ((instrumentManager.Client.Component<IUserInputProcessor>() as ILockedMode != null)
                                || !VisualizationFeatures.Full)
                            {
                                enabled = false;
                            }
                        }
                        else
                        {
                            enabled = false;
                        }
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        ///     Called when it should update the command AlignBottom.
        /// </summary>
        private bool OnUpdateInstrumentsAlignBottom(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command AlignLeft.
        /// </summary>
        private bool OnUpdateInstrumentsAlignLeft(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command AlignRight.
        /// </summary>
        private bool OnUpdateInstrumentsAlignRight(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command AlignTop.
        /// </summary>
        private bool OnUpdateInstrumentsAlignTop(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Updates command MoveLayoutDown .
        /// </summary>
        private bool OnUpdateInstrumentsMoveDown(List<object> paramList)
        {
            // Availability comes from the target layout's MoveDown command, queried in update
            // mode.
            return this.OnLayoutCommand("Layouter.Instruments.MoveDown", true);
        }

        /// <summary>
        ///     Updates command MoveLayoutUp .
        /// </summary>
        private bool OnUpdateInstrumentsMoveUp(List<object> paramList)
        {
            // Availability comes from the target layout's MoveUp command, queried in update mode.
            return this.OnLayoutCommand("Layouter.Instruments.MoveUp", true);
        }

        /// <summary>
        ///     Updates command OnSelectedRename.
        /// </summary>
        private bool OnUpdateLabelEditRenameLayout(List<object> paramList)
        {
            // Label-edit rename follows the same availability rule as the rename command.
            return this.OnUpdateRenameLayout(paramList);
        }

        /// <summary>
        ///     Updates command ToggleLockLayout.
        /// </summary>
        private bool OnUpdateLockedLayoutMode(List<object> paramList)
        {
            // With multi and update both true, OnLayoutCommand stops at the first layout whose
            // result is still false. So the toggle is offered only if the selected layouts that
            // are checked report true.
            return this.OnLayoutCommand("Layouter.ToggleLockLayout", true, true);
        }

        /// <summary>
        ///     Called when it should update the command MakeSameHeight.
        /// </summary>
        private bool OnUpdateMakeSameHeight(List<object> paramList)
        {
            // Threshold 1: resizing needs at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command MakeSameSize.
        /// </summary>
        private bool OnUpdateMakeSameSize(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command MakeSameWidth.
        /// </summary>
        private bool OnUpdateMakeSameWidth(List<object> paramList)
        {
            // Threshold 1: at least two selected instruments.
            return this.UpdateAlignment(1);
        }

        /// <summary>
        ///     Called when it should update the command MakeSpaceEvenlyAcross.
        /// </summary>
        private bool OnUpdateMakeSpaceEvenlyAcross(List<object> paramList)
        {
            // Threshold 2: even spacing needs three or more selected instruments. For example,
            // with three selected, 3 > 2 and the command is enabled; with two, it is disabled.
            return this.UpdateAlignment(2);
        }

        /// <summary>
        ///     Called when it should update the command MakeSpaceEvenlyDown.
        /// </summary>
        private bool OnUpdateMakeSpaceEvenlyDown(List<object> paramList)
        {
            // Threshold 2: three or more selected instruments, as for the horizontal spacing.
            return this.UpdateAlignment(2);
        }

        /// <summary>
        /// Updates command OnOpenLayout.
        /// </summary>
        private bool OnUpdateOpenLayout(List<object> paramList)
        {
            // cannot assure the state => always activated
            return true;
        }

        /// <summary>
        /// Enabled with the full feature set and a document manager; which layout to remove is
        /// decided only when the command runs.
        /// </summary>
        private bool OnUpdateRemoveLayout(List<object> paramList)
        {
            return VisualizationFeatures.Full && this.documentManager != null;
        }

        /// <summary>
        /// paramList.Count is read without a null check, so callers must pass a list. A layout
        /// named in the first parameter that the tracker reports as shared cannot be renamed. With
        /// no parameter, only the configuration switches and the feature set decide.
        /// </summary>
        private bool OnUpdateRenameLayout(List<object> paramList)
        {
            var isUsedLayout = false;
            if (paramList.Count > 0)
            {
                // this is the case for the project navigator, used = true if at least one layout is used in the experiment
                if (paramList[0] is string layoutName)
                {
                    var docBinding = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(layoutName);
                    if (docBinding != null)
                    {
                        isUsedLayout = docBinding.IsShared;
                    }
                }
            }
            return !isUsedLayout && Configuration.Instance.PropertyGridSupported && Configuration.Instance.PropertySwitch.LayoutName && VisualizationFeatures.Full;

        }

        /// <summary>
        /// Returns whether platforms are still unassigned, either for the single LayoutDocument
        /// parameter or for any open layout. It also registers "Layouter.AssignPlatforms" with that
        /// flag on every call.
        /// </summary>
        private bool OnUpdateResolvePlatform(List<object> paramList)
        {
            var unresolved = false;
            if (Configuration.Instance.PlatformMappingSupported)
            {
                // A single parameter that is not a LayoutDocument leaves unresolved false. The
                // open layouts are checked only when the parameter count is not exactly one.
                if (paramList != null && (paramList.Count == 1))
                {
                    if (paramList[0] is LayoutDocument layout)
                    {
                        unresolved = PlatformMapping.Instance.UnassignedPlatformsForLayout(layout);
                    }
                }
                else if (this.documentManager != null)
                {
                    // The scan stops at the first open layout that has unassigned platforms. Each
                    // entry is cast directly to LayoutDocument.
                    foreach (var layout in this.documentManager.OpenLayoutDocuments)
                    {
                        unresolved = PlatformMapping.Instance.UnassignedPlatformsForLayout((LayoutDocument)layout);
                        if (unresolved)
                        {
                            break;
                        }
                    }
                }

            }

            // This runs even when platform mapping is unsupported; in that case false is passed
            // along.
            var cmd = new CommandInfo("Layouter.AssignPlatforms", "Layouter.AssignPlatforms", unresolved, false);
            LayouterExperimentAccess.Instance.CreateCommand(cmd);

            return unresolved;
        }

        private bool OnUpdateSaveLayout(List<object> paramList)
        {
            // Enabled only with an active document and the full feature set, matching the checks
            // in OnSaveLayout.
            return this.documentManager?.ActiveDocument != null && VisualizationFeatures.Full;
        }

        /// <summary>
        ///     Updates command SendToBack.
        /// </summary>
        private bool OnUpdateSendToBack(List<object> paramList)
        {
            // Availability comes from the target layout's SendToBack command, queried in update
            // mode.
            return this.OnLayoutCommand("Layouter.Instruments.SendToBack", true);
        }

        /// <summary>
        ///     Called when it should update the command UngroupInstruments.
        /// </summary>
        private bool OnUpdateUngroupInstruments(List<object> paramList)
        {
            var condition = false;

            // The ungroup rule, once at least one editable instrument is selected: a single
            // instrument counts only as a top-level group. Several instruments count only if all
            // are top-level groups. A selection that contains no instrument with a parent is
            // rejected.
            if (this.UpdateAlignment(0))
            {
                var doc = this.documentManager.ActiveDocument as LayoutDocument;
                if(doc != null)
                {
                    var count = doc.InstrumentContainerInternal.Selection.Count;
                    if (count == 0)
                    {
                        return false;
                    }

                    // One instrument: a top-level group gives true, and a group inside another
                    // group gives false. A plain top-level instrument gives false. A plain
                    // instrument inside a group falls through to condition, which is false.
                    if (count == 1)
                    {
                        var instrument = doc.InstrumentContainerInternal.Selection.GetItem(0);
                        if (!(instrument is GroupInstrumentCore) && (instrument.Parent == null))
                        {
                            return false;
                        }

                        if (instrument is GroupInstrumentCore)
                        {
                            return instrument.Parent == null;
                        }
                    }
                    else
                    {
                        // more than one instrument selected
                        var onlyGroups = true;
                        // The first loop keeps onlyGroups true only if every selected instrument
                        // is a group without a parent. For example, two top-level groups give
                        // true.
                        foreach (InstrumentCore instrument in doc.InstrumentContainerInternal.Selection)
                        {
                            if (!(instrument is GroupInstrumentCore))
                            {
                                onlyGroups = false;
                                break;
                            }

                            if (instrument is GroupInstrumentCore && (instrument.Parent != null))
                            {
                                onlyGroups = false;
                                break;
                            }
                        }

                        // all instruments are groups => return true
                        if (onlyGroups)
                        {
                            return true;
                        }

                        // no instrument is group => return false
                        var noGroups = true;
                        // This loop is reached when some instrument is not a top-level group. If
                        // no selected instrument has a parent, for example a top-level group next
                        // to a plain instrument, the command is disabled.
                        foreach (InstrumentCore instrument in doc.InstrumentContainerInternal.Selection)
                        {
                            if (instrument.Parent != null)
                            {
                                noGroups = false;
                                break;
                            }
                        }

                        if (noGroups)
                        {
                            return false;
                        }

                        // check child instruments inside a group => return false
                        var haveGroupChild = false;
                        var haveNormalChild = false;
                        // Reaching this loop means at least one selected instrument has a parent.
                        // The first such instrument sets one of the two flags, so the result here
                        // is false.
                        foreach (InstrumentCore instrument in doc.InstrumentContainerInternal.Selection)
                        {
                            if (instrument.Parent != null)
                            {
                                if (instrument is GroupInstrumentCore)
                                {
                                    haveGroupChild = true;
                                    break;
                                }

                                haveNormalChild = true;
                                break;
                            }
                        }

                        return !haveGroupChild && !haveNormalChild;
                    }
                }
            }
            return condition;
        }

        #endregion

        /// <summary>
        ///     Adds the layouter commands.
        /// </summary>
        private void AddLayouterCommands()
        {
            // Four commands become toggles through ConfigureToggleCommand:
            // AutoSelectVariablesInVariableBrowser, HighlightDisconnectedInstruments,
            // AssignProperties and ToggleLockLayout. Each is given a parameterless function that
            // reports its checked state.
            this.commandManager.Add(
                new Command(
                    "Layouter.AutoSelectVariablesInVariableBrowser",
                    this.OnAutoSelectInVariableBrowser,
                    this.OnUpdateAutoSelectInVariableBrowser,
                    null));
            this.commandManager.ConfigureToggleCommand(
                "Layouter.AutoSelectVariablesInVariableBrowser",
                this.AutoSelectInVariableBrowserEnabled);
            // "Layouter.InsertLayout" and "Layouter.ProjectExperiment.CreateNewLayout" share the
            // same execute and update handlers. Only their ids and display names differ.
            this.commandManager.Add(
                new Command(
                    "Layouter.InsertLayout",
                    this.OnCreateNewLayout,
                    this.OnUpdateCreateNewLayout,
                    "Layout"));

            this.commandManager.Add(
                new Command(
                    "Layouter.ProjectExperiment.CreateNewLayout",
                    this.OnCreateNewLayout,
                    this.OnUpdateCreateNewLayout,
                    Configuration.Instance.GetCommandDisplayName("Layouter.ProjectExperiment.CreateNewLayout")));

            this.commandManager.Add(
                new Command(
                    "Layouter.ImportLayout",
                    this.OnImportLayout,
                    this.OnUpdateImportLayout,
                    "Import Layout"));

            this.commandManager.Add(
                new Command(
                    "Layouter.ImportLinkedLayout",
                    this.OnImportLayoutAsLink,
                    this.OnUpdateImportLayoutAsLink,
                    "Import Linked Layout"));

            // Opening uses OnUpdateOpenLayout, which always reports true, so this command is never
            // disabled by this target.
            this.commandManager.Add(
                new Command(
                    "Layouter.OpenLayout",
                    this.OnOpenLayout,
                    this.OnUpdateOpenLayout,
                    Resources.DISPLAYNAME_CommandOpen));

            this.commandManager.Add(
                new Command("Layouter.SaveLayout", this.OnSaveLayout, this.OnUpdateSaveLayout, "Layout"));

            this.commandManager.Add(
                new Command(
                    "Layouter.RemoveLayout",
                    this.OnRemoveLayout,
                    this.OnUpdateRemoveLayout,
                    Resources.DISPLAYNAME_CommandRemoveLayout));

            this.commandManager.Add(
                new Command(
                    "Layouter.RenameLayout",
                    this.OnRenameLayout,
                    this.OnUpdateRenameLayout,
                    Resources.DISPLAYNAME_CommandRenameLayout));

            // The toggle's checked state comes from HighlightMissingConnectionsEnabled, which
            // reads the same RedBorderInfo service that OnHighlightMissingConnections flips.
            this.commandManager.Add(
                new Command(
                    "Layouter.HighlightDisconnectedInstruments",
                    this.OnHighlightMissingConnections,
                    this.OnUpdateHighlightMissingConnections,
                    null));
            this.commandManager.ConfigureToggleCommand(
                "Layouter.HighlightDisconnectedInstruments",
                this.HighlightMissingConnectionsEnabled);

            // The execute handler flips the provider's Checked flag, and AssignPropertiesEnabled
            // reads that flag back as the toggle state.
            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AssignProperties",
                    this.OnAssignProperties,
                    this.OnUpdateAssignProperties,
                    Configuration.Instance.GetCommandDisplayName("Layouter.Instruments.AssignProperties")));
            this.commandManager.ConfigureToggleCommand(
                "Layouter.Instruments.AssignProperties",
                this.AssignPropertiesEnabled);

            this.commandManager.Add(
                new Command("Layouter.InsertInstrument", this.OnInsertInstrument, this.OnUpdateInsertInstrument, null));

            this.commandManager.Add(
                new Command("Layouter.ImportConnections", this.OnImportConnections, this.OnUpdateImportConnections, null));

            this.commandManager.Add(
                new Command("Layouter.ExportConnections", this.OnExportConnections, this.OnUpdateExportConnections, null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ExportConnectionsLayout",
                    this.OnExportConnectionsLayout,
                    this.OnUpdateExportConnectionsLayout,
                    null));

            // The MakeSame commands use their own handlers rather than ExecuteAlignment, but
            // bracket the change in the same undo calls.
            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.MakeSameHeight",
                    this.OnMakeSameHeight,
                    this.OnUpdateMakeSameHeight,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.MakeSameWidth",
                    this.OnMakeSameWidth,
                    this.OnUpdateMakeSameWidth,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.MakeSameSize",
                    this.OnMakeSameSize,
                    this.OnUpdateMakeSameSize,
                    null));

            // Alignment and spacing commands are each bound to one execute handler that runs
            // ExecuteAlignment and one update handler that calls UpdateAlignment with a threshold.
            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignHorizontalCenter",
                    this.OnAlignHorizontalCenter,
                    this.OnUpdateAlignHorizontalCenter,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignVerticalCenter",
                    this.OnAlignVerticalCenter,
                    this.OnUpdateAlignVerticalCenter,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.CenterHorizontal",
                    this.OnCenterInViewHorizontal,
                    this.OnUpdateCenterInViewHorizontal,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.CenterVertical",
                    this.OnCenterInViewVertical,
                    this.OnUpdateCenterInViewVertical,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignLeft",
                    this.OnInstrumentsAlignLeft,
                    this.OnUpdateInstrumentsAlignLeft,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignTop",
                    this.OnInstrumentsAlignTop,
                    this.OnUpdateInstrumentsAlignTop,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignRight",
                    this.OnInstrumentsAlignRight,
                    this.OnUpdateInstrumentsAlignRight,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.AlignBottom",
                    this.OnInstrumentsAlignBottom,
                    this.OnUpdateInstrumentsAlignBottom,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.SpaceEvenlyAcross",
                    this.OnMakeSpaceEvenlyAcross,
                    this.OnUpdateMakeSpaceEvenlyAcross,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.SpaceEvenlyDown",
                    this.OnMakeSpaceEvenlyDown,
                    this.OnUpdateMakeSpaceEvenlyDown,
                    null));

            // Group and Ungroup have separate update rules: IsGroupable on one side, the parent
            // and group analysis of OnUpdateUngroupInstruments on the other.
            this.commandManager.Add(
                new Command(
                    "Layouter.GroupInstruments",
                    this.OnGroupInstruments,
                    this.OnUpdateGroupInstruments,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.UngroupInstruments",
                    this.OnUngroupInstruments,
                    this.OnUpdateUngroupInstruments,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.MoveUp",
                    this.OnInstrumentsMoveUp,
                    this.OnUpdateInstrumentsMoveUp,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.MoveDown",
                    this.OnInstrumentsMoveDown,
                    this.OnUpdateInstrumentsMoveDown,
                    null));

            // Its update handler also registers a command info for this same id each time it is
            // evaluated.
            this.commandManager.Add(
                new Command(
                    "Layouter.AssignPlatforms",
                    this.OnResolvePlatform,
                    this.OnUpdateResolvePlatform,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ToggleLockLayout",
                    this.OnLockedLayoutMode,
                    this.OnUpdateLockedLayoutMode,
                    null));
            // The lock toggle's state comes from LockedModeEnabled, which looks only at a single
            // selected layout. Its execute and update handlers use multi mode across the whole
            // selection.
            this.commandManager.ConfigureToggleCommand("Layouter.ToggleLockLayout", this.LockedModeEnabled);

            this.commandManager.Add(
                new Command(
                    "Layouter.ExportLayout",
                    this.OnExportLayout,
                    this.OnUpdateExportLayout,
                    Resources.DISPLAYNAME_CommandExportLayout));

            this.commandManager.Add(
                new Command(
                    "Layouter.Instruments.BringToFront",
                    this.OnBringToFront,
                    this.OnUpdateBringToFront,
                    null));

            this.commandManager.Add(
                new Command("Layouter.Instruments.SendToBack", this.OnSendToBack, this.OnUpdateSendToBack, null));

            this.commandManager.Add(
                new Command(
                    "Layouter.DeleteInvalidConnections",
                    this.OnDeleteInvalidConnections,
                    this.OnUpdateDeleteInvalidConnections,
                    null));

            // The six replace commands share update handlers in pairs: active layout, open layouts
            // and experiment layouts. Mapping and variable conversions are therefore always
            // offered together.
            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceMappingsActiveLayout",
                    this.OnReplaceMappingsActiveLayout,
                    this.OnUpdateReplaceActiveLayout,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceMappingsOpenLayouts",
                    this.OnReplaceMappingsOpenLayout,
                    this.OnUpdateReplaceOpenLayouts,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceMappingsExperimentLayouts",
                    this.OnReplaceMappingsExperiment,
                    this.OnUpdateReplaceExperimentLayouts,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceVariablesActiveLayout",
                    this.OnReplaceVariablesActiveLayout,
                    this.OnUpdateReplaceActiveLayout,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceVariablesOpenLayouts",
                    this.OnReplaceVariablesOpenLayouts,
                    this.OnUpdateReplaceOpenLayouts,
                    null));

            this.commandManager.Add(
                new Command(
                    "Layouter.ReplaceVariablesExperimentLayouts",
                    this.OnReplaceVariablesExperiment,
                    this.OnUpdateReplaceExperimentLayouts,
                    null));
        }

        /// <summary>
        ///     Whether the AutoSelectInVariableBrowser command is enabled or not.
        /// </summary>
        /// <returns><code>true</code> if option AutoSelectInVariableBrowser is enabled.</returns>
        private bool AutoSelectInVariableBrowserEnabled()
        {
            // State function for the auto-select toggle; it just exposes the field flipped by
            // OnAutoSelectInVariableBrowser.
            return this.autoSelectInVarBrowserEnabled;
        }

        /// <summary>
        ///     Executes the alignment.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="alignMethod">The align method.</param>
        private void ExecuteAlignment(string command, AlignmentDelegate alignMethod)
        {
            // Does nothing when the active document is not a LayoutDocument. Otherwise the passed
            // method runs between StartUndo and EndUndo, labelled with the command's info text.
            var doc = this.documentManager.ActiveDocument as LayoutDocument;
            if (doc != null)
            {
                doc.StartUndo(Configuration.Instance.GetCommandInfoText(command));
                alignMethod();
                doc.EndUndo();
            }
        }

        /// <summary>
        /// Gets the SelectionList
        /// </summary>
        /// <returns></returns>
        private SelectionList GetSelectionList()
        {
            // Returns null when there is no active LayoutDocument or its selection is not a
            // SelectionList. documentManager is dereferenced directly, so it must not be null.
            SelectionList list = null;
            var doc = this.documentManager.ActiveDocument as LayoutDocument;

            if (doc != null)
            {
                list = doc.InstrumentContainerInternal.Selection as SelectionList;
            }
            return list;
        }

        /// <summary>
        /// Gets the status of the command HighlightMissingConnections
        /// </summary>
        /// <returns></returns>
        private bool HighlightMissingConnectionsEnabled()
        {
            // State function for the highlight toggle: the provider's Checked flag, or false
            // without a provider or an active experiment.
            var enabled = false;
            var prov = ServiceProvider.Instance.GetService<RedBorderInfo>();
            if (prov != null && LayouterExperimentAccess.Instance.ActiveExperiment != null)
            {
                enabled = prov.Checked;
            }

            return enabled;
        }

        /// <summary>
        ///     Determines whether the Layouter's active document has an instrument container.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is document active]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDocumentActive()
        {
            // Null-conditional throughout, so a missing manager, document or container all yield
            // false.
            return this.documentManager?.ActiveDocument?.InstrumentContainer != null;
        }

        /// <summary>
        ///     Executes the command with the passed name on the layout opened in the active document.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="update">if set to <code>true</code> updates documents.</param>
        /// <param name="multi">if set to <code>true</code> [multi].</param>
        /// <returns>
        ///     <c>true</c> if the command is successfully executed.
        /// </returns>
        private bool OnLayoutCommand(string command, bool update = false, bool multi = false)
        {
            // Without multi, the target is the single selected layout if exactly one is selected,
            // otherwise the active document. With multi, every selected layout is targeted, or the
            // active document if nothing is selected. The result is that of the last command
            // executed.
            var result = false;

            // if used with Multiselect, all selected LayoutDocuments executeit's command
            if (multi)
            {
                // Layouts without a container are skipped. A layout lacking the command does not
                // reset result. In update mode the loop stops once result is false after a layout;
                // for example true then false across two layouts gives false.
                if (GlobalLayoutSelection.Instance.Items.Length > 0)
                {
                    foreach (var ld in GlobalLayoutSelection.Instance.Items)
                    {
                        if (ld?.InstrumentContainer != null)
                        {
                            var layoutCommand = ld.CommandManager.GetCommand(command);
                            if (layoutCommand != null)
                            {
                                result = layoutCommand.Execute(update);
                            }

                            if (update && !result)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    var doc = this.documentManager?.ActiveDocument as LayoutDocument;
                    if (doc?.InstrumentContainer != null)
                    {
                        var layoutCommand = doc.CommandManager.GetCommand(command);
                        if (layoutCommand != null)
                        {
                            result = layoutCommand.Execute(update);
                        }
                    }
                }
            }
            // otherwise only active or in multiselect last selected layout
            else
            {
                LayoutDocument doc = null;
                // With two or more selected layouts, the command goes to the active document
                // instead, and only if that is a LayoutDocument.
                if (this.CurrentLayouts.Length == 1)
                {
                    doc = this.CurrentLayouts[0];
                }
                else if (this.documentManager?.ActiveDocument != null)
                {
                    doc = this.documentManager.ActiveDocument as LayoutDocument;
                }

                if (doc?.InstrumentContainer != null)
                {
                    var layoutCommand = doc.CommandManager.GetCommand(command);
                    if (layoutCommand != null)
                    {
                        result = layoutCommand.Execute(update);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Prepare rename of layout
        /// </summary>
        /// <param name="paramList"></param>
        /// <param name="title"></param>
        /// <param name="invalidNames"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        private bool PrepareRenameLayout(List<object> paramList, out string title, out List<string> invalidNames, out LayoutDocument layout)
        {
            // Finds the layout to rename and collects the titles it must not take. It returns
            // false, with all outputs null, without the full feature set or a document manager, or
            // when no layout is found.
            var check = false;
            title = null;
            layout = null;
            invalidNames = null;

            if (VisualizationFeatures.Full && this.documentManager != null)
            {
                // A string first parameter selects the layout by name through the tracker. An
                // empty list means the active document. A non-string first parameter finds no
                // layout.
                if (paramList.Count >= 1 && paramList[0] is string)
                {
                    // get the layout in paramList
                    var layoutName = (string)paramList[0];
                    layout = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(layoutName);
                }
                else
                {
                    // if no layout is given in paramList, get the activelayout
                    if (paramList.Count == 0)
                    {
                        layout = this.documentManager.ActiveDocument as LayoutDocument;
                    }
                }

                // if a layout is given either in paramList or is activeLayout
                if (layout != null)
                {
                    check = true;
                    title = layout.Title;
                    invalidNames = new List<string>();

                    // Titles of all other open layouts are reserved; the layout being renamed is
                    // excluded by reference.
                    foreach (var doc in this.documentManager.OpenLayoutDocuments)
                    {
                        var openLayout = doc as LayoutDocument;
                        if (openLayout != null && openLayout != layout)
                        {
                            invalidNames.Add(openLayout.Title);
                        }
                    }

                    if (LayouterExperimentAccess.Instance.ActiveExperiment != null)
                    {
                        // The experiment's layout folder is obtained for the ".lay" extension.
                        // Every layout file there whose extracted title differs from the current
                        // title is reserved too.
                        var extension = ".lay";
                        var layoutPath = LayouterExperimentAccess.Instance.GetDocumentPath(extension);

                        if (Directory.Exists(layoutPath))
                        {
                            var layouts = Directory.GetFiles(layoutPath, "*" + extension);

                            foreach (var layoutFile in layouts)
                            {
                                var fileTitle = XDeskLayouterHelpers.ExtractLayoutTitle(layoutFile);

                                if (layout.Title != fileTitle)
                                {
                                    invalidNames.Add(fileTitle);
                                }
                            }
                        }
                    }

                    //check unused layouts if layout can be aded into the project/experiment
                    foreach (IDSNavigatorItem navItem in ProjectNavigatorAccess.Instance.UnusedNavigatorItems)
                    {
                        var layoutTitle = Path.GetFileNameWithoutExtension(navItem.Name);
                        invalidNames.Add(layoutTitle);
                    }

                }
            }

            return check;
        }

        /// <summary>
        /// sets old/new name for the layout
        /// </summary>
        /// <param name="lay">Layout to modify</param>
        /// <param name="newName">new name of layout</param>
        /// <returns></returns>
        private bool SetLayoutName(LayoutDocument lay, string newName)
        {
            var check = false;
            // The old file name is captured before the rename, so it can be used to restore the
            // name if the property rejects the new one.
            var oldFileName = lay.FileName;

            ((LayoutProperties)lay.Properties).Name = newName;

            // Success is judged by reading the property back. If the stored value differs from
            // newName, the name is reset to the old file name without extension; for example
            // "Main.lay" becomes "Main".
            if (((LayoutProperties)lay.Properties).Name == newName)
            {
                check = true;
            }
            else
            {
                ((LayoutProperties)lay.Properties).Name = Path.GetFileNameWithoutExtension(oldFileName);
            }

            return check;
        }

        /// <summary>
        /// Updates the alignment.
        /// </summary>
        /// <param name="greaterValue">The count.</param>
        /// <returns></returns>
        private bool UpdateAlignment(int greaterValue)
        {
            // Returns true only if every condition holds: an active document whose container is an
            // InstrumentManager, more than greaterValue selected items, a LayoutDocument whose Uip
            // is set and not in locked mode, and the full feature set.
            var result = false;

            if (this.IsDocumentActive())
            {
                var instrumentManager = this.documentManager.ActiveDocument.InstrumentContainer as InstrumentManager;
                // For example, with greaterValue 1 and two selected instruments, 2 > 1 passes;
                // with one selected instrument the command stays disabled.
                if (instrumentManager != null && (instrumentManager.Selection.Count > greaterValue))
                {
                    var doc = this.documentManager.ActiveDocument as LayoutDocument;
                    if (doc?.Uip != null && !(doc.Uip is ILockedMode))
                    {
                        if (VisualizationFeatures.Full)
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Interactive runs show a multi-select file dialog and import each accepted file.
        /// Automated runs load the single path given in paramList. The result is true if at least
        /// one load made a new document active.
        /// </summary>
        private bool ImportLayout(List<object> paramList, bool linked)
        {
            var check = false;
            if (VisualizationFeatures.Full)
            {
                if (!AutomationFlag.IsAutomated)
                {
                    // show OpenFileDialog
                    using var fileDialog = new OpenFileDialog
                                         {
                                             Title = linked ? "Import Linked Layout" : "Import Layouts",
                                             Filter =
                                                 "Layout files (*.lax; *" + Configuration.Instance.DocumentExtension
                                                 + ")|*.lax;*.lay|All files (*.*)|*.*",
                                             FilterIndex = 1,
                                             Multiselect = true
                                         };
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var file in fileDialog.FileNames)
                        {
                            // The extension is lowercased before comparison and must equal
                            // Configuration.Instance.DocumentExtension or ".lax". Other files get
                            // an ErrorLayoutWrongExtensionImport message and are skipped.
                            var fileExt = Path.GetExtension(file)?.ToLower();
                            
                            if (!string.IsNullOrWhiteSpace(fileExt) && (fileExt.Equals(Configuration.Instance.DocumentExtension) || fileExt.Equals(".lax")))
                            {
                                // Success is detected by the active document changing. A load that
                                // leaves the previous document active counts as not imported.
                                var old = this.documentManager.ActiveDocument;

                                // In this path, the third LoadDocument argument is the linked
                                // flag.
                                this.documentManager.LoadDocument(file, true, linked, false);

                                if (this.documentManager.ActiveDocument != null && (old != this.documentManager.ActiveDocument))
                                {
                                    check = true;

                                    if (this.documentManager.ActiveDocument is LayoutDocument layout)
                                    {
                                        // A newly activated layout is pushed to the layout
                                        // navigator and passed to SetAsPGridObject(false), as
                                        // OnOpenLayout does for already bound layouts.
                                        LayoutNavigatorAccess.Instance.Update(layout);
                                        layout.SetAsPGridObject(false);
                                    }
                                }                              
                            }
                            else
                            {
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutWrongExtensionImport(fileExt));
                            }
                        }
                    }
                }
                else
                {
                    // check at first the paramList, at least one layoutname must be declared
                    if (paramList.Count >= 1)
                    {
                        // Automated parameters are: the layout path, an optional bool as the
                        // second entry, and an optional reimport bool that is read only when
                        // exactly three entries are given. Direct casts throw if those entries are
                        // not bools.
                        var reimport = false;
                        var monitoring = false;
                        var layoutName = paramList[0] as string;
                        if (paramList.Count >= 2)
                        {
                            monitoring = (bool)paramList[1];
                        }
                        if (paramList.Count == 3)
                        {
                            reimport = (bool)paramList[2];
                        }

                        // An empty or whitespace name throws ArgumentException rather than
                        // returning false.
                        if (string.IsNullOrWhiteSpace(layoutName))
                        {
                            throw new ArgumentException();
                        }

                        // When documents are configured to open inside the experiment, automated
                        // import without an active experiment throws.
                        if (Configuration.Instance.DocumentAction.OpenDocument == ItemLocation.Experiment
                            && LayouterExperimentAccess.Instance.ActiveExperiment == null)
                        {
                            throw new Exception("Creation of layouts is allowed only in open experiments");
                        }

                        var old = this.documentManager.ActiveDocument;

                        // In this path, the third LoadDocument argument comes from the second
                        // parameter, not from the linked flag, which is not read here.
                        this.documentManager.LoadDocument(layoutName, true, monitoring, reimport);

                        if (this.documentManager.ActiveDocument != null && (old != this.documentManager.ActiveDocument))
                        {
                            check = true;

                            if (this.documentManager.ActiveDocument is LayoutDocument layout)
                            {
                                LayoutNavigatorAccess.Instance.Update(layout);
                                layout.SetAsPGridObject(false);
                            }
                        }
                    }
                }
            }

            return check;
        }

        #endregion

        /// <summary>
        /// The signature matches the parameterless SelectionList methods passed to
        /// ExecuteAlignment, such as AlignLeft and MakeSpaceEvenlyAcross.
        /// </summary>
        private delegate void AlignmentDelegate();
    }
}
