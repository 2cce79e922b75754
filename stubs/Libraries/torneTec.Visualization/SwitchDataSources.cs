// Stand-in for torneTec.Visualization (the instrument library): the data sources a mode offers for switching its
// container's instruments: the current measurement and the recorded data items of the variable access manager.
using torneTec.Common;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization
{
    /// <summary>
    /// Offers the current measurement and the variable access manager's recorded data items as data sources of the
    /// instruments in a mode's container.
    /// </summary>
    internal sealed class RecordedDataSourceProvider : ISwitchDataSourceProvider
    {
        private const string CurrentMeasurementName = "Current Measurement";
        private readonly ModeBase mode;

        /// <summary>
        /// Creates the provider for the instruments in the container of <paramref name="mode"/>.
        /// </summary>
        public RecordedDataSourceProvider(ModeBase mode)
        {
            this.mode = mode;
        }

        /// <summary>Gets whether the mode has a container and there are recorded data items to switch to.</summary>
        public bool Enabled
        {
            get { return mode.Container != null && RecordedDataItemNames.Length > 0; }
        }

        /// <summary>Gets the current measurement, then one data source per recorded data item.</summary>
        public List<ISwitchDataSourceItem> DataSources
        {
            get
            {
                List<ISwitchDataSourceItem> sources = new List<ISwitchDataSourceItem> { new DataSourceItem(this, CurrentMeasurementName, string.Empty) };
                sources.AddRange(RecordedDataItemNames.Select(name => new DataSourceItem(this, name, name)));
                return sources;
            }
        }

        private static string[] RecordedDataItemNames
        {
            get { return ServiceProvider.Instance.GetService<IVaVariableAccessManager>()?.RecordedDataItemNames ?? new string[0]; }
        }

        private void SwitchTo(string dataSource)
        {
            InstrumentManager container = mode.Container;
            if (container == null)
            {
                return;
            }
            IConnectionModificationNotifier notifier = ServiceProvider.Instance.GetService<IConnectionModificationNotifier>();
            notifier?.StartConnectionModification(ConnectionModificationType.PropertyChange);
            try
            {
                foreach (Instrument instrument in container.AllInstruments().OfType<Instrument>())
                {
                    instrument.ConnectionObject.SwitchVariables(dataSource);
                }
            }
            finally
            {
                notifier?.EndConnectionModification(ConnectionModificationType.PropertyChange);
            }
        }

        private sealed class DataSourceItem : ISwitchDataSourceItem
        {
            private readonly RecordedDataSourceProvider provider;
            private readonly string dataSource;

            public DataSourceItem(RecordedDataSourceProvider provider, string name, string dataSource)
            {
                this.provider = provider;
                this.dataSource = dataSource;
                Name = name;
            }

            public string Name { get; }

            public List<ISwitchDataSourceItem> Children
            {
                get { return null; }
            }

            public void SwitchTo()
            {
                provider.SwitchTo(dataSource);
            }
        }
    }
}
