// Stand-in for the XDesk frame program: the host services the frame registers for its components (application,
// environment, settings, instrumentation options, "assign properties" switch, help, platform names, the message
// handler with its log, and the application command dispatcher with the global search index).
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Configuration;
using torneTec.Common.FrameComponent;
using torneTec.Common.Help;
using torneTec.Common.MessageHandler;
using torneTec.Common.PlatformServices;
using torneTec.ControlDesk.GlobalSearch.Interfaces.Commands;
using torneTec.ControlDesk.GlobalSearch.Interfaces.Dtos;
using torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands;
using torneTec.ControlDesk.VariablesManagementInterfaces;
using torneTec.ControlDesk.VariablesManagementInterfaces.Identifier;
using torneTec.Visualization;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// The frame application: raises the multiple-documents events. It has no application commands bound to keys:
    /// IApplicationCommands.HandleKey takes System.Windows.Input types, and the frame project does not reference
    /// WindowsBase.
    /// </summary>
    public sealed class FrameApplication : IApplication
    {
        /// <inheritdoc/>
        public event EventHandler ClosingMultipleDocuments;

        /// <inheritdoc/>
        public event EventHandler ClosedMultipleDocuments;

        /// <inheritdoc/>
        public IApplicationCommands ApplicationCommands => null;

        /// <summary>Raises <see cref="ClosingMultipleDocuments"/>.</summary>
        public void OnClosingMultipleDocuments() => ClosingMultipleDocuments?.Invoke(this, EventArgs.Empty);

        /// <summary>Raises <see cref="ClosedMultipleDocuments"/>.</summary>
        public void OnClosedMultipleDocuments() => ClosedMultipleDocuments?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Facts about the frame program.
    /// </summary>
    public sealed class FrameEnvironment : IEnvironmentAccessor
    {
        /// <inheritdoc/>
        public string ExecutablePath => Path.GetDirectoryName(typeof(FrameEnvironment).Assembly.Location);

        /// <inheritdoc/>
        public string ProductName => "XDesk";
    }

    /// <summary>
    /// The frame's settings by section and key, held in memory.
    /// </summary>
    public sealed class FrameSettings : IReadSettings
    {
        private readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

        /// <summary>Sets a setting.</summary>
        public void Write(string section, string key, string value) => values[(section, key)] = value;

        /// <inheritdoc/>
        public string ReadString(string section, string key, string defaultValue)
        {
            return values.TryGetValue((section, key), out string value) ? value : defaultValue;
        }

        /// <inheritdoc/>
        public int ReadInt32(string section, string key, int defaultValue)
        {
            return values.TryGetValue((section, key), out string value) && int.TryParse(value, out int number) ? number : defaultValue;
        }
    }

    /// <summary>
    /// The frame's instrumentation options.
    /// </summary>
    public sealed class FrameInstrumentationProperties : IInstrumentationProperties
    {
        /// <inheritdoc/>
        public bool UseCustomBackgroundColor { get; set; }

        /// <inheritdoc/>
        public Color CustomBackgroundColor { get; set; } = Color.White;

        /// <inheritdoc/>
        public Color InitialBackgroundColor { get; set; } = SystemColors.Control;

        /// <inheritdoc/>
        public bool AskOverwriteLayoutsWithSameName { get; set; } = true;
    }

    /// <summary>
    /// The "assign properties" switch of the frame.
    /// </summary>
    public sealed class FrameApplyPropertiesProvider : IApplyPropertiesProvider
    {
        /// <inheritdoc/>
        public bool Checked { get; set; }

        /// <inheritdoc/>
        public bool Enabled => true;

        /// <inheritdoc/>
        public object Source { get; set; }
    }

    /// <summary>
    /// The frame's help: there is no help viewer, so the requested topic is written to the message log.
    /// </summary>
    public sealed class FrameHelpDesk : IHelpDesk
    {
        private readonly MessageLog log;

        /// <summary>Initializes a new instance writing to the given log.</summary>
        public FrameHelpDesk(MessageLog log)
        {
            this.log = log;
        }

        /// <inheritdoc/>
        public void Open(string helpFile, string helpId)
        {
            log.Write(Severity.Info, "Help requested: topic " + helpId + (string.IsNullOrEmpty(helpFile) ? string.Empty : " of " + helpFile) + " (no help viewer in the frame stand-in).", 0);
        }
    }

    /// <summary>
    /// The names of the experiment's platforms (the stand-in experiment has none unless added).
    /// </summary>
    public sealed class FramePlatformNames : IPlatformNameProvider
    {
        /// <inheritdoc/>
        public IList<string> PlatformDisplayNames { get; } = new List<string>();
    }

    /// <summary>
    /// The frame's message handler: writes submitted messages to the message log and shows messages in message boxes,
    /// questions in a <see cref="QuestionDialog"/>; when the frame runs unattended, questions get <see cref="DefaultAnswer"/>.
    /// </summary>
    public sealed class MessageLog : IMessageHandler
    {
        private readonly Dictionary<IMessage, int> depth = new Dictionary<IMessage, int>();

        /// <summary>Raised for each line written to the log.</summary>
        public event Action<string> LineWritten;

        /// <summary>The lines of the log.</summary>
        public List<string> Lines { get; } = new List<string>();

        /// <summary>Whether messages are answered without dialogs.</summary>
        public bool Unattended { get; set; }

        /// <summary>The answer to questions when unattended.</summary>
        public DialogResultCode DefaultAnswer { get; set; } = DialogResultCode.Yes;

        /// <summary>Writes a line to the log.</summary>
        public void Write(Severity severity, string text, int level)
        {
            string line = new string(' ', 2 * level) + "[" + severity + "] " + text;
            Lines.Add(line);
            Console.WriteLine(line);
            LineWritten?.Invoke(line);
        }

        /// <inheritdoc/>
        public IMessage AddMessage(IMessage message, IMessage parent)
        {
            if (message != null)
            {
                Attach(message, parent);
            }

            return message;
        }

        /// <inheritdoc/>
        public IMessage SubmitMessage(IMessage message, IMessage parent)
        {
            if (message != null)
            {
                Attach(message, parent);
                Write(message.Severity, message.Text, depth[message]);
            }

            return message;
        }

        /// <inheritdoc/>
        public object DisplayMessages(IMessage message)
        {
            if (message == null)
            {
                return DialogResultCode.None;
            }

            string text = message.Text + string.Concat(message.SubMessages.Select(m => Environment.NewLine + m.Text));
            bool question = message.Severity == Severity.Question;
            DialogResultCode answer;
            if (Unattended)
            {
                answer = question ? DefaultAnswer : DialogResultCode.OK;
            }
            else if (question)
            {
                using (QuestionDialog dialog = new QuestionDialog(text, QuestionDialog.AnswersFor(message)))
                {
                    dialog.ShowDialog();
                    answer = dialog.Answer;
                }
            }
            else
            {
                MessageBoxIcon icon = message.Severity switch
                {
                    Severity.Error => MessageBoxIcon.Error,
                    Severity.Warning => MessageBoxIcon.Warning,
                    _ => MessageBoxIcon.Information,
                };
                answer = (DialogResultCode)(int)MessageBox.Show(text, "XDesk", MessageBoxButtons.OK, icon);
            }

            Write(message.Severity, text.Replace(Environment.NewLine, " / ") + " -> " + answer, 0);
            return answer;
        }

        private void Attach(IMessage message, IMessage parent)
        {
            if (parent != null && parent != message)
            {
                if (!parent.SubMessages.Contains(message))
                {
                    parent.SubMessages.Add(message);
                }

                depth[message] = (depth.TryGetValue(parent, out int d) ? d : 0) + 1;
            }
            else if (!depth.ContainsKey(message))
            {
                depth[message] = 0;
            }
        }
    }

    /// <summary>
    /// The application command dispatcher: hands the global search commands to the search index held in memory.
    /// </summary>
    public sealed class SearchIndexDispatcher : IApplicationCommandDispatcher
    {
        private readonly object gate = new object();
        private readonly List<(string Client, IndexableItemDto Item)> items = new List<(string, IndexableItemDto)>();

        /// <summary>The categories of search results.</summary>
        public Dictionary<string, SearchCategoryDto> Categories { get; } = new Dictionary<string, SearchCategoryDto>();

        /// <summary>The callbacks that complete the results of each client's items.</summary>
        public Dictionary<string, Action<SearchResultDto>> Callbacks { get; } = new Dictionary<string, Action<SearchResultDto>>();

        /// <summary>The items of the index (a copy).</summary>
        public IReadOnlyList<(string Client, IndexableItemDto Item)> Items
        {
            get
            {
                lock (gate)
                {
                    return items.ToList();
                }
            }
        }

        /// <inheritdoc/>
        public void Dispatch(IApplicationCommand command)
        {
            lock (gate)
            {
                switch (command)
                {
                    case AddToSearchIndexCommand add:
                        items.AddRange(add.Items.Select(item => (add.ClientName, item)));
                        break;
                    case RemoveFromSearchIndexCommand remove:
                        items.RemoveAll(entry => Matches(entry.Client, entry.Item, remove.Filter));
                        break;
                    case AddSearchResultCallbackCommand callback:
                        Callbacks[callback.ClientName] = callback.Callback;
                        break;
                    case AddCategoryCommand category:
                        Categories[category.Category.Id] = category.Category;
                        break;
                }
            }
        }

        /// <summary>
        /// Searches the index as the frame's search box does: every item whose search term, low-weight search term or
        /// component data contains <paramref name="text"/> (ignoring case) gives a result, completed by its component's
        /// callback; results of a search term match come first.
        /// </summary>
        public List<SearchResultDto> Search(string text)
        {
            List<(string Client, IndexableItemDto Item)> found;
            lock (gate)
            {
                found = items.Where(entry => Contains(entry.Item.SearchTerm, text) || Contains(entry.Item.LowWeightSearchTerm, text) || entry.Item.AdditionalData.Values.Any(value => Contains(value, text)))
                    .OrderBy(entry => Contains(entry.Item.SearchTerm, text) ? 0 : 1)
                    .ToList();
            }

            List<SearchResultDto> results = new List<SearchResultDto>();
            foreach ((string client, IndexableItemDto item) in found)
            {
                SearchResultDto result = new SearchResultDto(item);
                if (Callbacks.TryGetValue(client, out Action<SearchResultDto> callback))
                {
                    callback(result);
                }

                results.Add(result);
            }

            return results;
        }

        private static bool Contains(string value, string text)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf(text ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool Matches(string client, IndexableItemDto item, SearchFilterDto filter)
        {
            return filter != null
                && (filter.ClientName == null || filter.ClientName == client)
                && (filter.CategoryId == null || filter.CategoryId == item.CategoryId)
                && filter.AdditionalData.All(pair => item.AdditionalData.TryGetValue(pair.Key, out string value) && value == Convert.ToString(pair.Value));
        }
    }

    /// <summary>
    /// The frame's variables management: reads signal identifiers from the variables' serialization paths
    /// ("mapping:" prefix for mapping variables, else "device://path") and puts signals on the clipboard format of
    /// variable drags (the paths as text).
    /// </summary>
    public sealed class FrameVariablesManagement : IVariablesManagement, IIdentifierSerializer, IDataObjectConverter
    {
        private const string MappingPrefix = "mapping:";
        private const string Separator = "://";

        /// <inheritdoc/>
        public IIdentifierSerializer IdentifierSerializer => this;

        /// <inheritdoc/>
        public IDataObjectConverter DataObjectConverter => this;

        /// <inheritdoc/>
        public SignalIdentifier Deserialize(string text)
        {
            VariableIdentifier variable = new VariableIdentifier();
            string path = text ?? string.Empty;
            bool mapping = path.StartsWith(MappingPrefix, StringComparison.Ordinal);
            if (mapping)
            {
                path = path.Substring(MappingPrefix.Length);
            }

            int separator = path.IndexOf(Separator, StringComparison.Ordinal);
            string device = separator > 0 ? path.Substring(0, separator) : null;
            if (mapping)
            {
                variable.VariableMappingName = separator >= 0 ? path.Substring(separator + Separator.Length) : path;
            }
            else
            {
                variable.PlatformId = device;
            }

            return new SignalIdentifier(variable);
        }

        /// <inheritdoc/>
        public IDataObject FromSignalIdentifier(SignalIdentifier[] signalIdentifiers)
        {
            string text = string.Join(Environment.NewLine, (signalIdentifiers ?? new SignalIdentifier[0]).Select(signal => signal.VariableIdentifier.VariableMappingName ?? signal.VariableIdentifier.PlatformId));
            return new DataObject(DataFormats.UnicodeText, text);
        }
    }
}
