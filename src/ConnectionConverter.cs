/*
 * Replaces mapping connections of layout instruments by variable connections or the reverse, for
 * the active layout, all open layouts, or a list of layout files. Each public method asks the
 * user, shows an indeterminate progress window, logs a start message, walks top-level instruments
 * and nested groups converting each connectable instrument, saves each layout, refreshes the
 * active one, closes the window in a finally block and reports. The question and window are
 * skipped under automation. Per-layout failure counts are summed; a method returns true when the
 * sum is zero.
 */
using System.Text;
using System.Windows.Forms;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter.Messages;
using System.Collections.Generic;
using torneTec.Common.Automation;
using torneTec.Common.FrameComponent;
using torneTec.Common.MessageHandler;
using torneTec.ControlDesk.ProgressBar;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Class for conversion of mappings to variables or vice versa.
    /// </summary>
    public class ConnectionConverter
    {
        /// <summary>
        /// Per-layout failure tally shared between the top-level walk and its recursive helper;
        /// reset at the start of each layout, so the public methods add up the returned values
        /// themselves.
        /// </summary>
        private int failedConversionCounter = 0;

        /// <summary>
        /// Selects the window title and status text in ShowProgressBar.
        /// </summary>
        private enum ConversionType
        {
            MappingsToVariables,
            VariablesToMappings
        }
        public bool ConvertMappingsActiveLayout(LayoutDocumentManager documentManager)
        {
            var failedConversions = 0;

            var userAnswer = this.ShowQuestionToUser(new QuestionMappingConversionActiveLayout());
            // Under automation ShowQuestionToUser returns OK without asking, so the IsAutomated
            // test is what lets the conversion run; interactively only an explicit Yes proceeds.
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                var activeDocument = documentManager.ActiveDocument as LayoutDocument;
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.MappingsToVariables);
                try
                {
                    // Logged before converting, so the log shows this start message ahead of the
                    // finished message from ReportConversionFinished.
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoMappingConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    failedConversions = this.ConvertMappingsToVariables(activeDocument);
                    // Save and refresh happen only if the conversion did not throw; the progress
                    // window is closed either way.
                    activeDocument.SaveChanges(SaveBehavior.SaveChanges);
                    activeDocument.Refresh();
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                // Built even with zero failures, but ReportConversionFinished shows it only when
                // the count is positive. Example: 3 unconverted mappings in layout 'A' give the
                // line Layout 'A': 3 mapping connection(s) could not be replaced.
                var warningText = $"The replacement of mappings finished with warnings:" +
                                  $"\nLayout '{activeDocument.Title}': {failedConversions} mapping connection(s) could not be replaced.";
                this.ReportConversionFinished(failedConversions, warningText);
            }

            // Also true when the user answered anything but Yes, because no conversion ran and the
            // count stayed 0.
            return failedConversions == 0;
        }

        public bool ConvertMappingsOpenLayout(LayoutDocumentManager documentManager)
        {
            var failedConversions = 0;

            var userAnswer =
                this.ShowQuestionToUser(new QuestionMappingConversionOpenLayouts());
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                var warningText = new StringBuilder();
                warningText.AppendLine("The replacement of mappings finished with warnings:");
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.MappingsToVariables);
                try
                {
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoMappingConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    // Only entries that are LayoutDocument instances are converted and saved;
                    // other ILayoutDocument implementations are passed over.
                    foreach (ILayoutDocument layout in documentManager.OpenLayoutDocuments)
                    {
                        if (layout is LayoutDocument layoutDocument)
                        {
                            var conversions = this.ConvertMappingsToVariables(layoutDocument);
                            // A layout without failures adds no line, so the warning lists only
                            // affected layouts; every converted layout is saved either way.
                            if (conversions > 0)
                            {
                                warningText.AppendLine($"Layout '{layout.Title}': {conversions} mapping connection(s) could not be replaced.");
                            }
                            failedConversions += conversions;
                            layoutDocument.SaveChanges(SaveBehavior.SaveChanges);
                        }
                    }

                    // Refreshed once, after all layouts are converted, so the visible layout shows
                    // the new connections.
                    if (documentManager.ActiveDocument is LayoutDocument layoutBehindDialog)
                    {
                        layoutBehindDialog.Refresh();
                    }
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                this.ReportConversionFinished(failedConversions, warningText.ToString());
            }

            return failedConversions == 0;
        }

        /// <summary>
        /// Example: paths for layout A, already open, and layout B, not open, with 0 and 2
        /// failures: A is converted and saved, B is loaded, converted, saved and closed, the
        /// warning lists only B, the total is 2 and the method returns false.
        /// </summary>
        public bool ConvertMappingsExperiment(LayoutDocumentManager documentManager, IEnumerable<string> layoutPaths)
        {
            var failedConversions = 0;

            var userAnswer =
                this.ShowQuestionToUser(new QuestionMappingConversionInExperiment());
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                var warningText = new StringBuilder();
                warningText.AppendLine("The replacement of mappings finished with warnings:");
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.MappingsToVariables);
                try
                {
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoMappingConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    foreach (var path in layoutPaths)
                    {
                        // Records whether this method opened the layout, so only layouts it loaded
                        // itself are closed again; layouts already open stay open.
                        var closeAfter = false;
                        var layout = documentManager.GetDocument(path);
                        if (layout == null)
                        {
                            closeAfter = true;
                            documentManager.LoadDocument(path);
                            layout = documentManager.GetDocument(path);
                        }

                        // A path that still yields no document after loading is skipped with no
                        // warning line and no failure count.
                        if (layout != null)
                        {
                            var conversions = this.ConvertMappingsToVariables(layout);
                            if (conversions > 0)
                            {
                                warningText.AppendLine($"Layout '{layout.Title}': {conversions} mapping connection(s) could not be replaced.");
                            }
                            failedConversions += conversions;
                            layout.SaveChanges(SaveBehavior.SaveChanges);
                            if (closeAfter)
                            {
                                // Closed only after the save above, so the converted connections
                                // are written first.
                                layout.Close(false);
                            }
                        }
                    }

                    if (documentManager.ActiveDocument is LayoutDocument layoutBehindDialog)
                    {
                        layoutBehindDialog.Refresh();
                    }
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                this.ReportConversionFinished(failedConversions, warningText.ToString());
            }

            return failedConversions == 0;
        }

        public bool ConvertVariablesActiveLayout(LayoutDocumentManager documentManager)
        {
            // Despite its name this holds the count ConvertVariablesToMappings returns, which the
            // warning reports as variable connections that could not be replaced.
            var conversions = 0;

            var userAnswer = this.ShowQuestionToUser(new QuestionVariableConversionActiveLayout());
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                // Conversion, save and refresh act on this one layout only.
                var activeDocument = documentManager.ActiveDocument as LayoutDocument;
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.VariablesToMappings);
                try
                {
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoVariableConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    conversions = this.ConvertVariablesToMappings(activeDocument);
                    activeDocument.SaveChanges(SaveBehavior.SaveChanges);
                    activeDocument.Refresh();
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                var warningText = $"The replacement of variables finished with warnings:" +
                                  $"\nLayout '{activeDocument.Title}': {conversions} variable connection(s) could not be replaced.";
                this.ReportConversionFinished(conversions, warningText);
            }

            return conversions == 0;
        }

        /// <summary>
        /// Same sequence as ConvertMappingsOpenLayout, with the direction reversed and the
        /// variable-specific question and info messages.
        /// </summary>
        public bool ConvertVariablesOpenLayouts(LayoutDocumentManager documentManager)
        {
            var conversions = 0;

            var userAnswer = this.ShowQuestionToUser(new QuestionVariableConversionOpenLayouts());
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                var warningText = new StringBuilder();
                warningText.AppendLine("The replacement of variables finished with warnings:");
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.VariablesToMappings);
                try
                {
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoVariableConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    foreach (ILayoutDocument layout in documentManager.OpenLayoutDocuments)
                    {
                        if (layout is LayoutDocument layoutDocument)
                        {
                            var layoutConversions = this.ConvertVariablesToMappings(layoutDocument);
                            if (layoutConversions > 0)
                            {
                                warningText.AppendLine($"Layout '{layout.Title}': {layoutConversions} variable connection(s) could not be replaced.");
                            }
                            conversions += layoutConversions;
                            layoutDocument.SaveChanges(SaveBehavior.SaveChanges);
                        }
                    }

                    if (documentManager.ActiveDocument is LayoutDocument layoutBehindDialog)
                    {
                        layoutBehindDialog.Refresh();
                    }
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                this.ReportConversionFinished(conversions, warningText.ToString());
            }

            return conversions == 0;
        }

        /// <summary>
        /// Same load, convert, save and close-if-loaded handling as ConvertMappingsExperiment, for
        /// the reverse direction.
        /// </summary>
        public bool ConvertVariablesExperiment(LayoutDocumentManager documentManager, IEnumerable<string> layoutPaths)
        {
            var conversions = 0;

            var userAnswer = this.ShowQuestionToUser(new QuestionVariableConversionInExperiment());
            if (userAnswer == DialogResult.Yes || AutomationFlag.IsAutomated)
            {
                var warningText = new StringBuilder();
                warningText.AppendLine("The replacement of variables finished with warnings:");
                var progressWindow = this.ShowProgressBar(documentManager, ConversionType.VariablesToMappings);
                try
                {
                    var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoVariableConversion(), null);
                    MessageHandlerAccess.Instance.SubmitMessage(convertMsg);
                    foreach (var path in layoutPaths)
                    {
                        var closeAfter = false;
                        var layout = documentManager.GetDocument(path);
                        if (layout == null)
                        {
                            closeAfter = true;
                            documentManager.LoadDocument(path);
                            layout = documentManager.GetDocument(path);
                        }

                        if (layout != null)
                        {
                            var layoutConversions = this.ConvertVariablesToMappings(layout);
                            if (layoutConversions > 0)
                            {
                                warningText.AppendLine($"Layout '{layout.Title}': {layoutConversions} variable connection(s) could not be replaced.");
                            }
                            conversions += layoutConversions;
                            layout.SaveChanges(SaveBehavior.SaveChanges);
                            if (closeAfter)
                            {
                                layout.Close(false);
                            }
                        }
                    }

                    if (documentManager.ActiveDocument is LayoutDocument layoutBehindDialog)
                    {
                        layoutBehindDialog.Refresh();
                    }
                }
                finally
                {
                    progressWindow?.SafeClose();
                }

                this.ReportConversionFinished(conversions, warningText.ToString());
            }

            return conversions == 0;
        }

        /// <summary>
        /// Returns null under automation, so no window appears; callers close it with a
        /// null-conditional call for that case.
        /// </summary>
        private IProgressWindow ShowProgressBar(LayoutDocumentManager documentManager, ConversionType conversionType)
        {
            IProgressWindow progressBar = null;
            if (!AutomationFlag.IsAutomated)
            {
                var windowTitle = string.Empty;
                var statusText = string.Empty;

                if (conversionType == ConversionType.MappingsToVariables)
                {
                    windowTitle = "Replace Mappings by Variables";
                    statusText = "Replacing mapping connections by variable connections...";
                }
                else if (conversionType == ConversionType.VariablesToMappings)
                {
                    windowTitle = "Replace Variables by Mappings";
                    statusText = "Replacing variable connections by mapping connections...";
                }

                // The window is created from the application reached through the document
                // manager's owner, set to indeterminate, and not updated by the conversion loops.
                var progressWindowFactory = new ProgressWindowFactory(documentManager.Owner.FrameAccess.Application);
                progressBar = progressWindowFactory.CreateProgressWindow(StartBehavior.WithoutWait);
                var context = progressBar.GetContext();
                context.Title = windowTitle;
                context.IsIndeterminate = true;
                context.Status = statusText;

                progressBar.SafeShow();
            }
            return progressBar;
        }

        private DialogResult ShowQuestionToUser(BaseMessage message)
        {
            var dialogResult = DialogResult.OK;
            if (!AutomationFlag.IsAutomated)
            {
                var answer = MessageHandlerAccess.Instance.AddMessage(message, null);
                // The message handler's answer is cast to DialogResult; the choice is then logged
                // under the question as Yes for Yes and No for every other answer, such as Cancel.
                dialogResult = (DialogResult)MessageHandlerAccess.Instance.DisplayMessages(answer);

                var decition = dialogResult == DialogResult.Yes ? "Yes" : "No";
                var info = MessageHandlerAccess.Instance.AddMessage(new InfoUserSelected(decition), answer);
                MessageHandlerAccess.Instance.SubmitMessage(info, answer);
            }
            return dialogResult;
        }

        private void ReportConversionFinished(int totalFailedConversions, string text)
        {
            // The finished message is submitted every time; a warning follows only when at least
            // one connection failed, shown as a dialog interactively and only logged under
            // automation.
            var convertMsg = MessageHandlerAccess.Instance.AddMessage(new InfoActionFinished(), null);
            MessageHandlerAccess.Instance.SubmitMessage(convertMsg);

            if (totalFailedConversions > 0)
            {
                var warningMsg = MessageHandlerAccess.Instance.AddMessage(new WarningInfoText(text), null);

                if (!AutomationFlag.IsAutomated)
                {
                    MessageHandlerAccess.Instance.DisplayMessages(warningMsg);
                }
                else
                {
                    MessageHandlerAccess.Instance.SubmitMessage(warningMsg);
                }
            }
        }

        private int ConvertMappingsToVariables(ILayoutDocument layoutDocument)
        {
            this.failedConversionCounter = 0;
            // A layout whose container is not an InstrumentManager, or that has no top-level list,
            // yields 0 failures.
            if (layoutDocument.InstrumentContainer is InstrumentManager instrumentContainer && instrumentContainer.ToplevelInstruments != null)
            {
                foreach (InstrumentCore instrument in instrumentContainer.ToplevelInstruments)
                {
                    // A top-level instrument counts as a group only if its runtime type is exactly
                    // GroupInstrumentCore; a derived type falls through to the
                    // IConnectableInstrument check, whereas the recursive helper matches derived
                    // groups with 'is'.
                    if (instrument.GetType() == typeof(GroupInstrumentCore))
                    {
                        this.ConvertMappingsToVariablesInternal(instrument);
                    }
                    else if (instrument is IConnectableInstrument connectableInstrument)
                    {
                        // The returned integer is added to the tally as that connection's failure
                        // count.
                        this.failedConversionCounter += connectableInstrument.ConnectionObject.ConvertMappingToVariable();
                    }
                }
            }
            return this.failedConversionCounter;
        }

        private void ConvertMappingsToVariablesInternal(IInstrumentCore groupInstrument)
        {
            // Recurses through nested groups of any depth, adding to the shared field instead of
            // returning a value, so it depends on the caller having reset it.
            foreach (IInstrumentCore childInstrument in groupInstrument.Childs)
            {
                if (childInstrument is GroupInstrumentCore childGroupInstrument)
                {
                    this.ConvertMappingsToVariablesInternal(childGroupInstrument);
                }
                else if (childInstrument is IConnectableInstrument childConnectableInstrument)
                {
                    this.failedConversionCounter += childConnectableInstrument.ConnectionObject.ConvertMappingToVariable();
                }
            }
        }

        /// <summary>
        /// Mirror of ConvertMappingsToVariables that calls ConvertVariableToMapping on each
        /// connection object, with the same reset, exact-type group test and recursion.
        /// </summary>
        private int ConvertVariablesToMappings(ILayoutDocument layoutDocument)
        {
            this.failedConversionCounter = 0;
            if (layoutDocument.InstrumentContainer is InstrumentManager instrumentContainer && instrumentContainer.ToplevelInstruments != null)
            {
                foreach (InstrumentCore instrument in instrumentContainer.ToplevelInstruments)
                {
                    if (instrument.GetType() == typeof(GroupInstrumentCore))
                    {
                        this.ConvertVariablesToMappingsInternal(instrument);
                    }
                    else if (instrument is IConnectableInstrument connectableInstrument)
                    {
                        this.failedConversionCounter += connectableInstrument.ConnectionObject.ConvertVariableToMapping();
                    }
                }
            }
            return this.failedConversionCounter;
        }

        private void ConvertVariablesToMappingsInternal(IInstrumentCore groupInstrument)
        {
            // Same recursion as ConvertMappingsToVariablesInternal for the reverse direction,
            // accumulating into failedConversionCounter.
            foreach (IInstrumentCore childInstrument in groupInstrument.Childs)
            {
                if (childInstrument is GroupInstrumentCore childGroupInstrument)
                {
                    this.ConvertVariablesToMappingsInternal(childGroupInstrument);
                }
                else if (childInstrument is IConnectableInstrument childConnectableInstrument)
                {
                    this.failedConversionCounter += childConnectableInstrument.ConnectionObject.ConvertVariableToMapping();
                }
            }
        }
    }
}
