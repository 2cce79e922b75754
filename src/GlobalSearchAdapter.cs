/*
 * Feeds the global search index with the instrument connections of layouts, and turns search
 * results back into display text, icons, navigation and drag-and-drop data. The add methods gather
 * connections flagged for indexing, build one IndexableItemDto per connection in
 * CreateIndexableItem, and dispatch an AddToSearchIndexCommand on a background task. The
 * cancellation source and task of that work are stored on the layout, instrument or connection.
 * The remove methods cancel and wait for that task, then dispose and clear it, and dispatch a
 * RemoveFromSearchIndexCommand filtered by component name, category and one AdditionalData key.
 * Connect registers the result callback and the category, and the AdditionalData keys written in
 * CreateIndexableItem are the ones that OnSearchResultAvailable and the removal filters read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torneTec.Common.Types.Utilities;
using torneTec.ControlDesk.GlobalSearch.Interfaces.Commands;
using torneTec.ControlDesk.GlobalSearch.Interfaces.Dtos;
using torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands;
using torneTec.ControlDesk.VariablesManagementInterfaces.Identifier;
using torneTec.ControlDesk.Windows.Extensions;
using torneTec.Visualization.Layouter.Properties;
using Microsoft.Extensions.DependencyInjection;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Adapter for the logic of the Global Search feature of ControlDesk.
    /// </summary>
    internal class GlobalSearchAdapter : IGlobalSearchAdapter, ILayouterComponent
    {
        /// <summary>
        /// The singleton instance of the <see cref="GlobalSearchAdapter"/>.
        /// </summary>
        public static readonly GlobalSearchAdapter Instance = new GlobalSearchAdapter();

        /// <summary>
        /// The category name for variables in the Global Search result view. 
        /// </summary>
        private const string VariablesCategoryName = "Instrument Connections";

        /// <summary>
        /// Backing field for CommandDispatcher, filled on first access of that property. The remove
        /// methods read this field directly, so they dispatch only once the dispatcher has been
        /// resolved by Connect or by an earlier add.
        /// </summary>
        private IApplicationCommandDispatcher commandDispatcher = null;

        /// <summary>
        /// Backing field for VariablesManagement, filled lazily and used only while building search
        /// results.
        /// </summary>
        private torneTec.ControlDesk.VariablesManagementInterfaces.IVariablesManagement variablesManagement;

        // avoid external instantiation for singleton implementation
        private GlobalSearchAdapter()
        {
        }

        /// <summary>
        /// The owning layouter.
        /// </summary>
        public IXDeskLayouter Owner { get; set; }

        /// <summary>
        /// The <see cref="IApplicationCommandDispatcher"/> instance of ControlDesk.
        /// </summary>
        private IApplicationCommandDispatcher CommandDispatcher
        {
            get
            {
                // The dispatcher is resolved only once and then reused. The first access can come
                // from the background task started by an add method.
                if (this.commandDispatcher == null)
                {
                    var serviceProvider = ServiceAccess.GetService<IServiceProvider>();
                    // GetRequiredService throws if no dispatcher is registered, so a missing
                    // registration surfaces here rather than as a null dispatch.
                    commandDispatcher = serviceProvider.GetRequiredService<IApplicationCommandDispatcher>();
                }

                return this.commandDispatcher;
            }
        }

        /// <summary>
        /// The <see cref="IVariablesManagement"/> instance of ControlDesk. 
        /// </summary>
        private torneTec.ControlDesk.VariablesManagementInterfaces.IVariablesManagement VariablesManagement
        {
            get
            {
                // Caches the service through the assignment inside the null-coalescing expression.
                // If GetService returns null, nothing is cached and the lookup is repeated on the
                // next access.
                return this.variablesManagement ?? (this.variablesManagement = ServiceProvider.Instance.GetService<torneTec.ControlDesk.VariablesManagementInterfaces.IVariablesManagement>());
            }
        }

        /// <summary>
        /// Indexes all searchable items of <paramref name="layout"/>.
        /// </summary>
        /// <param name="layout"></param>
        public void AddToIndex(IGlobalSearchLayout layout)
        {
            // A null layout is ignored and nothing is indexed.
            if (layout != null)
            {
                List<IGlobalSearchInstrumentConnection> instrumentConnections = new List<IGlobalSearchInstrumentConnection>();
                // Connections of all instruments are collected into one list first, so the whole
                // layout goes to the index as a single command.
                IEnumerable<IGlobalSearchInstrument> instruments = layout.GetAllInstruments();
                if (instruments != null)
                {
                    foreach (IGlobalSearchInstrument instrument in instruments)
                    {
                        IEnumerable<IGlobalSearchInstrumentConnection> connections = instrument.GetAllIndexableConnections();
                        // Instruments that return no connection enumeration are skipped rather
                        // than failing the whole layout.
                        if (connections != null)
                        {
                            instrumentConnections.AddRange(connections);
                        }
                    }

                    if (instrumentConnections.Count > 0)
                    {
                        List<IndexableItemDto> indexableItems = new List<IndexableItemDto>();
                        foreach (IGlobalSearchInstrumentConnection instrumentConnection in instrumentConnections)
                        {
                            // Only connections flagged for indexing are used. CreateIndexableItem
                            // can still return null, for an instrument with an empty name, and
                            // such connections are dropped.
                            if (instrumentConnection.AddToIndex)
                            {
                                IndexableItemDto indexableItem = this.CreateIndexableItem(instrumentConnection);
                                if (indexableItem != null)
                                {
                                    indexableItems.Add(indexableItem);
                                }
                            }
                        }

                        // When nothing is indexable, no task or cancellation source is created,
                        // and the layout keeps whatever it held before.
                        if (indexableItems.Count > 0)
                        {
                            // The source is stored on the layout so that RemoveFromIndex can
                            // cancel it. The token passed to StartNew only keeps the task from
                            // starting if it is cancelled first; once the dispatch runs, the token
                            // does not stop it.
                            CancellationTokenSource addToGlobalSearchIndexCancellationTokenSource = new CancellationTokenSource();
                            layout.AddToGlobalSearchIndexCancellationTokenSource = addToGlobalSearchIndexCancellationTokenSource;
                            layout.AddToGlobalSearchIndexTask = Task.Factory.StartNew(() =>
                            {
                                // The item list is captured by the lambda, so the background task
                                // sends exactly the items built above.
                                AddToSearchIndexCommand cmd = new AddToSearchIndexCommand(XDeskLayouterHelpers.ComponentName, indexableItems);
                                this.CommandDispatcher.Dispatch(cmd);
                            }, addToGlobalSearchIndexCancellationTokenSource.Token);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes all searchable items from the global search index that belong to <paramref name="layout"/>.
        /// </summary>
        /// <param name="layout"></param>
        public void RemoveFromIndex(IGlobalSearchLayout layout)
        {
            if (layout != null)
            {
                // Cancelling before waiting means that an add task which has not started yet never
                // runs. The removal therefore cannot be followed by a late add of the same items.
                layout.AddToGlobalSearchIndexCancellationTokenSource?.Cancel();
                try
                {
                    // A task cancelled before it started makes Wait throw an AggregateException
                    // whose inner exception is a TaskCanceledException; only that case is
                    // swallowed. A task that is already dispatching is waited for until it
                    // finishes.
                    layout.AddToGlobalSearchIndexTask?.Wait();
                }
                catch (AggregateException ex) when (ex.InnerException is TaskCanceledException)
                {
                }

                // The source and task are disposed and cleared, so a later AddToIndex starts with
                // fresh objects.
                layout.AddToGlobalSearchIndexCancellationTokenSource?.Dispose();
                layout.AddToGlobalSearchIndexCancellationTokenSource = null;
                layout.AddToGlobalSearchIndexTask?.Dispose();
                layout.AddToGlobalSearchIndexTask = null;

                // The filter matches this component's items in the connections category. The
                // LayoutName entry narrows it to every item stored with that layout name by
                // CreateIndexableItem.
                SearchFilterDto searchFilter = new SearchFilterDto
                {
                    ClientName = XDeskLayouterHelpers.ComponentName,
                    CategoryId = VariablesCategoryName,
                };
                searchFilter.AdditionalData.Add("LayoutName", layout.LayoutName);

                var cmd = new RemoveFromSearchIndexCommand(searchFilter);
                // Nothing is dispatched when the dispatcher has not been resolved yet.
                this.commandDispatcher?.Dispatch(cmd);
            }
        }

        /// <summary>
        /// Indexes all searchable items of <paramref name="instrument"/>.
        /// </summary>
        /// <param name="instrument"></param>
        public void AddToIndex(IGlobalSearchInstrument instrument)
        {
            // A null instrument, or one that returns no connections, leads to no indexing at all.
            IEnumerable<IGlobalSearchInstrumentConnection> connections = instrument?.GetAllIndexableConnections();
            if (connections != null)
            {
                List<IndexableItemDto> indexableItems = new List<IndexableItemDto>();
                foreach (IGlobalSearchInstrumentConnection instrumentConnection in connections)
                {
                    if (instrumentConnection.AddToIndex)
                    {
                        IndexableItemDto indexableItem = this.CreateIndexableItem(instrumentConnection);
                        if (indexableItem != null)
                        {
                            indexableItems.Add(indexableItem);
                        }
                    }
                }

                if (indexableItems.Count > 0)
                {
                    // The same cancel-and-wait contract as for layouts applies, but here the
                    // source and task are stored on the instrument.
                    CancellationTokenSource addToGlobalSearchIndexCancellationTokenSource = new CancellationTokenSource();
                    instrument.AddToGlobalSearchIndexCancellationTokenSource = addToGlobalSearchIndexCancellationTokenSource;
                    instrument.AddToGlobalSearchIndexTask = Task.Factory.StartNew(() =>
                    {
                        AddToSearchIndexCommand cmd = new AddToSearchIndexCommand(XDeskLayouterHelpers.ComponentName, indexableItems);
                        this.CommandDispatcher.Dispatch(cmd);
                    }, addToGlobalSearchIndexCancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Removes all searchable items from the global search index that belong to <paramref name="instrument"/>.
        /// </summary>
        /// <param name="instrument"></param>
        public void RemoveFromIndex(IGlobalSearchInstrument instrument)
        {
            if (instrument != null)
            {
                instrument.AddToGlobalSearchIndexCancellationTokenSource?.Cancel();
                try
                {
                    instrument.AddToGlobalSearchIndexTask?.Wait();
                }
                catch (AggregateException ex) when (ex.InnerException is TaskCanceledException)
                {
                }

                instrument.AddToGlobalSearchIndexCancellationTokenSource?.Dispose();
                instrument.AddToGlobalSearchIndexCancellationTokenSource = null;
                instrument.AddToGlobalSearchIndexTask?.Dispose();
                instrument.AddToGlobalSearchIndexTask = null;

                // The filter combines LayoutName and InstrumentUniqueID, so only this instrument's
                // items in this layout are removed. Other instruments of the same layout stay
                // indexed.
                SearchFilterDto searchFilter = new SearchFilterDto
                {
                    ClientName = XDeskLayouterHelpers.ComponentName,
                    CategoryId = VariablesCategoryName,
                };
                searchFilter.AdditionalData.Add("LayoutName", instrument.LayoutName);
                searchFilter.AdditionalData.Add("InstrumentUniqueID", instrument.InstrumentUniqueID);

                var cmd = new RemoveFromSearchIndexCommand(searchFilter);
                this.commandDispatcher?.Dispatch(cmd);
            }
        }

        /// <summary>
        /// Indexes <paramref name="instrumentConnection"/>.
        /// </summary>
        /// <param name="instrumentConnection"></param>
        public void AddToIndex(IGlobalSearchInstrumentConnection instrumentConnection)
        {
            // The connection is dereferenced without a null check, so callers must pass a non-null
            // connection. Unflagged connections return without creating a task.
            if (!instrumentConnection.AddToIndex)
            {
                return;
            }

            IndexableItemDto indexableItem = this.CreateIndexableItem(instrumentConnection);
            if (indexableItem != null)
            {
                CancellationTokenSource addToGlobalSearchIndexCancellationTokenSource = new CancellationTokenSource();
                instrumentConnection.AddToGlobalSearchIndexCancellationTokenSource = addToGlobalSearchIndexCancellationTokenSource;
                instrumentConnection.AddToGlobalSearchIndexTask = Task.Factory.StartNew(() =>
                {
                    // Uses the single-item form of the command, because only one connection is
                    // indexed.
                    AddToSearchIndexCommand cmd = new AddToSearchIndexCommand(XDeskLayouterHelpers.ComponentName, indexableItem);
                    this.CommandDispatcher.Dispatch(cmd);
                }, addToGlobalSearchIndexCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Removes <paramref name="instrumentConnection"/> from the global search index.
        /// </summary>
        /// <param name="instrumentConnection"></param>
        public void RemoveFromIndex(IGlobalSearchInstrumentConnection instrumentConnection)
        {
            // Follows the same cancel, wait and clear sequence as the other removals, on the
            // connection's own task. This overload also has no null check.
            instrumentConnection.AddToGlobalSearchIndexCancellationTokenSource?.Cancel();
            try
            {
                instrumentConnection.AddToGlobalSearchIndexTask?.Wait();
            }
            catch (AggregateException ex) when (ex.InnerException is TaskCanceledException)
            {
            }

            instrumentConnection.AddToGlobalSearchIndexCancellationTokenSource?.Dispose();
            instrumentConnection.AddToGlobalSearchIndexCancellationTokenSource = null;
            instrumentConnection.AddToGlobalSearchIndexTask?.Dispose();
            instrumentConnection.AddToGlobalSearchIndexTask = null;

            SearchFilterDto searchFilter = new SearchFilterDto
            {
                ClientName = XDeskLayouterHelpers.ComponentName,
                CategoryId = VariablesCategoryName,
            };
            // Removal is keyed by the variable manager GUID in the same ToString form that
            // CreateIndexableItem stores. Every indexed item carrying that GUID is removed.
            searchFilter.AdditionalData.Add("VariableManagerGuid", instrumentConnection.VariableManagerGuid.ToString());

            var cmd = new RemoveFromSearchIndexCommand(searchFilter);
            this.commandDispatcher?.Dispatch(cmd);
        }

        #region ILayouterComponent

        /// <summary>
        /// Called when the <see cref="Layouter"/> has been loaded and initialized.
        /// </summary>
        void ILayouterComponent.Connect()
        {
            // The result callback is registered before the category. Both dispatches use the
            // CommandDispatcher property, which resolves the dispatcher field that the remove
            // methods depend on.
            this.RegisterSearchResultCallback();
            this.RegisterVariablesCategory();
        }

        /// <summary>
        /// Called before the <see cref="Layouter"/> will be destroyed.
        /// </summary>
        void ILayouterComponent.Disconnect()
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Part of the callback provided when registering for search result availability.
        /// </summary>
        /// <param name="searchResult"></param>
        private void OnSearchResultAvailable(SearchResultDto searchResult)
        {
            // A result is decorated only when all five keys are present. Results missing any of
            // them keep their default text, icon and actions.
            if (searchResult.SearchableItem.HasAdditionalData &&
                searchResult.SearchableItem.AdditionalData.TryGetValue("LayoutName", out string layoutName) &&
                searchResult.SearchableItem.AdditionalData.TryGetValue("InstrumentType", out string instrumentType) &&
                searchResult.SearchableItem.AdditionalData.TryGetValue("InstrumentName", out string instrumentName) &&
                searchResult.SearchableItem.AdditionalData.TryGetValue("Uri", out string connectionUri) &&
                searchResult.SearchableItem.AdditionalData.TryGetValue("ConnectionName", out string connectionName))
            {
                // BlockGroup is optional because CreateIndexableItem adds it only when it is set,
                // so TryGetValue leaves blockGroup null otherwise.
                searchResult.SearchableItem.AdditionalData.TryGetValue("BlockGroup", out string blockGroup);
                if (blockGroup != null)
                {
                    // Joins the block group and connection name, for example "G1" and "Speed"
                    // become "G1/Speed". DetailText is set here too but is replaced right after by
                    // the layout and instrument text.
                    searchResult.MainText = searchResult.DetailText = $"{blockGroup}/{connectionName}";
                }
                else
                {
                    searchResult.MainText = searchResult.DetailText = connectionName ?? string.Empty;
                }

                // For a layout "Layout1" and an instrument "Gauge 1", this gives "Layout1 - Gauge
                // 1".
                searchResult.DetailText = $"{layoutName} - {instrumentName}";
                // Instrument types not listed in GetInstrumentImage yield a null icon.
                searchResult.Icon = this.GetInstrumentImage(instrumentType);
                if (searchResult.SearchableItem.AdditionalData.TryGetValue("InstrumentUniqueID", out string uniqueIdAsText) &&
                    searchResult.SearchableItem.AdditionalData.TryGetValue("VariableManagerGuid", out string variableManagerGuid))
                {
                    // The automation factory is set only when the layout is currently open and the
                    // instrument is still found in it.
                    if (this.GetLayoutDocument(layoutName) is LayoutDocument layoutDocument)
                    {
                        // The stored unique ID is parsed back to an int; int.Parse throws if the
                        // stored text is not numeric. The search starts at the layout's top-level
                        // instruments.
                        if (layoutDocument.InstrumentContainerInternal.FindInstrument(layoutDocument.InstrumentContainerInternal.ToplevelInstruments, int.Parse(uniqueIdAsText)) is IInstrumentCore instrument)
                        {
                            // The factory is deferred, so the GUID is parsed and the automation
                            // object is created only when the factory is called.
                            searchResult.AutomationFacadeFactory = () => ((IGlobalSearchInstrument)instrument).GetAutomationObject(Guid.Parse(variableManagerGuid));
                        }
                    }
                }

                // The keys are read again and the layout is looked up again when the result is
                // selected, because the document may have been closed or reopened since the result
                // was built. The action returns true in every case, including when the layout or
                // instrument is no longer found.
                searchResult.SelectedAction = () =>
                {
                    if (searchResult.SearchableItem.AdditionalData.TryGetValue("LayoutName", out string searchableItemLayoutName) &&
                        searchResult.SearchableItem.AdditionalData.TryGetValue("InstrumentUniqueID", out string searchableItemInstrumentIDAsText) &&
                        searchResult.SearchableItem.AdditionalData.TryGetValue("VariableManagerGuid", out string searchableItemVariableManagerGuid))
                    {
                        if (this.GetLayoutDocument(searchableItemLayoutName) is LayoutDocument layoutDocument)
                        {
                            // The layout document is activated before the instrument handles the
                            // callback, so the instrument can act inside a visible document.
                            layoutDocument.Activate();
                            if (layoutDocument.InstrumentContainerInternal.FindInstrument(layoutDocument.InstrumentContainerInternal.ToplevelInstruments, int.Parse(searchableItemInstrumentIDAsText)) is IInstrumentCore instrument)
                            {
                                ((IGlobalSearchInstrument)instrument).HandleSearchResultCallback(Guid.Parse(searchableItemVariableManagerGuid));
                            }
                        }
                    }

                    return true;
                };

                // The stored connection Uri is deserialized into a signal identifier once per
                // result, outside the drag-and-drop action.
                torneTec.ControlDesk.VariablesManagementInterfaces.Identifier.SignalIdentifier signalIdentifier = this.VariablesManagement.IdentifierSerializer.Deserialize(connectionUri);

                // Drag-and-drop data is offered only when the identifier names a platform, a
                // variable mapping or a measurement file, or is a calculated variable; otherwise
                // GetDragDropDataAction is left unset.
                if (signalIdentifier.VariableIdentifier.PlatformId != null ||
                    signalIdentifier.VariableIdentifier.VariableMappingName != null ||
                    signalIdentifier.VariableIdentifier.IsCalculatedVariable || signalIdentifier.VariableIdentifier.MeasurementFileName != null)
                {
                    searchResult.GetDragDropDataAction = () =>
                    {
                        try
                        {
                            // Any exception from the converter is turned into null, so a failed
                            // conversion yields no drag data rather than an error.
                            return this.VariablesManagement.DataObjectConverter.FromSignalIdentifier(new SignalIdentifier[] { signalIdentifier });
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Returns an instrument image by the given instrument type.
        /// </summary>
        /// <param name="instrumentType"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapSource GetInstrumentImage(string instrumentType)
        {
            // The case labels must equal the InstrumentType strings stored in AdditionalData
            // exactly, including spaces and casing. For example, "Static Text" matches but
            // "StaticText" does not.
            switch (instrumentType)
            {
                case "Frame":
                    return Resources.Frame.ToBitmap().ToBitmapSource();
                case "Animated Needle":
                    return Resources.AnimatedNeedle.ToBitmap().ToBitmapSource();
                case "Altimeter":
                    // Some resources are converted with ToBitmapSource directly and others through
                    // ToBitmap first, following the kind of each resource.
                    return Resources.Altimeter.ToBitmapSource();
                case "AirspeedIndicator":
                    return Resources.AirspeedIndicator.ToBitmapSource();
                case "HeadingIndicator":
                    return Resources.HeadingIndicator.ToBitmapSource();
                case "ArtificialHorizon":
                    return Resources.ArtificialHorizon.ToBitmapSource();
                case "Browser":
                    return Resources.Browser.ToBitmapSource();
                case "Check Button":
                    return Resources.CheckButton.ToBitmap().ToBitmapSource();
                case "OnOff Button":
                    return Resources.OnOffButton.ToBitmap().ToBitmapSource();
                case "Push Button":
                    return Resources.PushButton.ToBitmap().ToBitmapSource();
                case "Radio Button":
                    return Resources.RadioButton.ToBitmap().ToBitmapSource();
                case "Display":
                    return Resources.Display.ToBitmap().ToBitmapSource();
                case "Invisible Switch":
                    return Resources.InvisibleSwitch.ToBitmap().ToBitmapSource();
                case "Multistate Display":
                    return Resources.MultiStateDisplay.ToBitmap().ToBitmapSource();
                case "Multiswitch":
                    return Resources.MultiSwitch.ToBitmap().ToBitmapSource();
                case "Numeric Input":
                    return Resources.NumericInput.ToBitmap().ToBitmapSource();
                case "Bar":
                    return Resources.Bar.ToBitmap().ToBitmapSource();
                case "Slider":
                    return Resources.Slider.ToBitmap().ToBitmapSource();
                case "Gauge":
                    return Resources.Gauge.ToBitmap().ToBitmapSource();
                case "Knob":
                    return Resources.Knob.ToBitmap().ToBitmapSource();
                case "Selectionbox":
                    return Resources.SelectionBox.ToBitmap().ToBitmapSource();
                case "SoundController":
                    return Resources.SoundController.ToBitmapSource();
                case "Static Text":
                    return Resources.StaticText.ToBitmap().ToBitmapSource();
                case "3-D Viewer":
                    return Resources.Viewer3D.ToBitmap().ToBitmapSource();
                case "Hierarchy Array":
                    return Resources.HierarchyArray.ToBitmap().ToBitmapSource();
                case "Index Plotter":
                    return Resources.IndexPlotter.ToBitmap().ToBitmapSource();
                case "Time Plotter":
                    return Resources.TimePlotter.ToBitmap().ToBitmapSource();
                case "SteeringController":
                    return Resources.SteeringController.ToBitmap().ToBitmapSource();
                case "Table Editor":
                    return Resources.TableEditor.ToBitmap().ToBitmapSource();
                case "XY Plotter":
                    return Resources.XYPlotter.ToBitmap().ToBitmapSource();
                case "Variable Array":
                    return Resources.VariableArray.ToBitmap().ToBitmapSource();
                // Unknown or null types give no image rather than throwing.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the <see cref="LayoutDocument"/> of <paramref name="layoutName"/>.
        /// </summary>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        private LayoutDocument GetLayoutDocument(string layoutName)
        {
            // Open documents are compared by exact Title match, and the first match wins. Owner
            // must be set before this runs.
            foreach (ILayoutDocument layoutDocument in this.Owner.DocumentManager.OpenLayoutDocuments)
            {
                if (layoutDocument.Title == layoutName)
                {
                    // A matching document that is not a LayoutDocument yields null, the same as no
                    // match.
                    return layoutDocument as LayoutDocument;
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the <see cref="OnSearchResultAvailable(SearchResultDto)"/> callback for this component.
        /// </summary>
        private void RegisterSearchResultCallback()
        {
            // OnSearchResultAvailable is registered under the same component name that is used
            // when indexing, so it receives this component's results.
            AddSearchResultCallbackCommand cmd = new AddSearchResultCallbackCommand(XDeskLayouterHelpers.ComponentName, OnSearchResultAvailable);
            this.CommandDispatcher.Dispatch(cmd);
        }

        /// <summary>
        /// Registers the <see cref="VariablesCategoryName"/> category. 
        /// </summary>
        private void RegisterVariablesCategory()
        {
            // The category name is used both as ID and as display name. It must match the
            // CategoryId used by the removal filters and the category given to each
            // IndexableItemDto.
            AddCategoryCommand cmd = new AddCategoryCommand(new SearchCategoryDto(VariablesCategoryName, VariablesCategoryName,
                        torneTec.Visualization.Layouter.Properties.Resources.InstrumentConnectionsCategory.ToBitmapSource()));
            this.CommandDispatcher.Dispatch(cmd);
        }

        /// <summary>
        /// Returns an <see cref="IndexableItemDto"/> for the <see cref="IGlobalSearchInstrumentConnection"/>.
        /// </summary>
        /// <param name="instrumentConnection"></param>
        /// <returns></returns>
        private IndexableItemDto CreateIndexableItem(IGlobalSearchInstrumentConnection instrumentConnection)
        {
            // Connections of instruments without a name are not indexed; callers drop the null
            // result.
            if (string.IsNullOrEmpty(instrumentConnection.Instrument.InstrumentName))
            {
                return null;
            }

            // The searchable text appends the block group after a space, for example "Speed" with
            // "G1" becomes "Speed G1". The result display shows it as "G1/Speed" instead.
            var connectionName = instrumentConnection.ConnectionName;
            if (instrumentConnection.BlockGroup != null)
            {
                connectionName += $" {instrumentConnection.BlockGroup}";
            }

            // The layout and instrument names are searchable with lower weight, for example
            // "Layout1 Gauge 1".
            IndexableItemDto indexableItem = new IndexableItemDto(connectionName, VariablesCategoryName)
            {
                LowWeightSearchTerm = instrumentConnection.Instrument.LayoutName + " " + instrumentConnection.Instrument.InstrumentName
            };
            // These keys are read back by OnSearchResultAvailable and by the removal filters, so
            // renaming any of them breaks decoration or removal.
            indexableItem.AdditionalData.Add("InstrumentUniqueID", instrumentConnection.Instrument.InstrumentUniqueID.ToString());
            indexableItem.AdditionalData.Add("InstrumentName", instrumentConnection.Instrument.InstrumentName);
            indexableItem.AdditionalData.Add("InstrumentType", instrumentConnection.Instrument.InstrumentType);
            indexableItem.AdditionalData.Add("LayoutName", instrumentConnection.Instrument.LayoutName);
            indexableItem.AdditionalData.Add("Uri", instrumentConnection.Uri);
            indexableItem.AdditionalData.Add("VariableManagerGuid", instrumentConnection.VariableManagerGuid.ToString());
            indexableItem.AdditionalData.Add("ConnectionName", instrumentConnection.ConnectionName);
            if (instrumentConnection.BlockGroup != null)
            {
                // BlockGroup is added only when set, which OnSearchResultAvailable relies on to
                // choose between "group/name" and the plain connection name.
                indexableItem.AdditionalData.Add("BlockGroup", instrumentConnection.BlockGroup);
            }

            return indexableItem;
        }

        #endregion
    }
}
