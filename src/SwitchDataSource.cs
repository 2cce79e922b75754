namespace torneTec.Visualization.Layouter
{
    using System;
    using torneTec.Common;
    using torneTec.Visualization.Instruments;
    using torneTec.Visualization.Layouter.Properties;

    /// <summary>
    /// Class to switch the data source of all instruments.
    /// </summary>
    public class SwitchDataSource : ISwitchDataSource
    {
        private readonly LayoutDocument layout;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchDataSource"/> class.
        /// </summary>
        /// <param name="layout">The layout document containing all instruments.</param>
        public SwitchDataSource(LayoutDocument layout)
        {
            this.layout = layout;
        }

        /// <summary>
        /// Switch all data sources of all instruments to the current measurement.
        /// </summary>
        public void AllToCurrentMeasurement()
        {
            // The notifier brackets the whole recursive switch in one PropertyChange modification.
            // The using block makes sure EndConnectionModification runs even if a SwitchVariables
            // call throws.
            using (var connectionModification = new ConnectionModification())
            {
                this.SwitchDataSourceInInstruments(this.layout.InstrumentContainerInternal.ToplevelInstruments, string.Empty);
            }
        }

        /// <summary>
        /// Switch all data sources of all instruments to the given measurement.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The given measurement does not exist.</exception>
        /// <param name="measurementName">The measurement, which should be used.</param>
        public void AllToMeasurement(string measurementName)
        {
            // Validation runs before the modification is opened. An unknown name therefore throws
            // without any start or end notification and leaves every instrument unchanged.
            if (!this.MeasurementExists(measurementName))
            {
                throw new InvalidOperationException(string.Format(Resources.Error_MeasurementDoesNotExist, measurementName));
            }

            using (var connectionModification = new ConnectionModification())
            {
                this.SwitchDataSourceInInstruments(this.layout.InstrumentContainerInternal.ToplevelInstruments, measurementName);
            }
        }

        /// <summary>
        /// Switch all data sources of all instruments, which are connected to the current measurement, to the given measurement.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The given measurement does not exist.</exception>
        /// <param name="measurementName">The measurement, which should be used.</param>
        public void FromCurrentMeasurementToMeasurement(string measurementName)
        {
            if (!this.MeasurementExists(measurementName))
            {
                throw new InvalidOperationException(string.Format(Resources.Error_MeasurementDoesNotExist, measurementName));
            }

            using (var connectionModification = new ConnectionModification())
            {
                this.SwitchDataSourceInInstruments(this.layout.InstrumentContainerInternal.ToplevelInstruments, string.Empty, measurementName);
            }
        }

        /// <summary>
        /// Switch all data sources of all instruments, which are connected to the given measurement, to the current measurement.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The given measurement does not exist.</exception>
        /// <param name="measurementName">The measurement, which is used.</param>
        public void FromMeasurementToCurrentMeasurement(string measurementName)
        {
            if (!this.MeasurementExists(measurementName))
            {
                throw new InvalidOperationException(string.Format(Resources.Error_MeasurementDoesNotExist, measurementName));
            }

            using (var connectionModification = new ConnectionModification())
            {
                this.SwitchDataSourceInInstruments(this.layout.InstrumentContainerInternal.ToplevelInstruments, measurementName, string.Empty);
            }
        }

        /// <summary>
        /// Switch all data sources of all instruments, which are connected to the source measurement, to the target measurement.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The given measurement does not exist.</exception>
        /// <param name="sourceMeasurementName">The source measurement, which is used.</param>
        /// <param name="targetMeasurementName">The target measurement, to which the data sources should be switched.</param>
        public void FromMeasurementToMeasurement(string sourceMeasurementName, string targetMeasurementName)
        {
            // Both names are checked before anything is switched. A valid source with an invalid
            // target changes nothing.
            if (!this.MeasurementExists(sourceMeasurementName))
            {
                throw new InvalidOperationException(string.Format(Resources.Error_MeasurementDoesNotExist, sourceMeasurementName));
            }

            if (!this.MeasurementExists(targetMeasurementName))
            {
                throw new InvalidOperationException(string.Format(Resources.Error_MeasurementDoesNotExist, targetMeasurementName));
            }

            using (var connectionModification = new ConnectionModification())
            {
                this.SwitchDataSourceInInstruments(this.layout.InstrumentContainerInternal.ToplevelInstruments, sourceMeasurementName, targetMeasurementName);
            }
        }

        /// <summary>
        /// Linear scan over the recorded data item names that returns on the first match. An empty
        /// name list makes every name unknown.
        /// </summary>
        private bool MeasurementExists(string measurementName)
        {
            foreach (var item in this.layout.GetVariableAccessManager().RecordedDataItemNames)
            {
                if (item.Equals(measurementName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk over the instrument tree. Children are visited even when their parent
        /// is not connectable, so nested connectable instruments are still switched. A null list,
        /// such as an instrument without children, ends the recursion.
        /// </summary>
        private void SwitchDataSourceInInstruments(IInstrumentList instrumentList, string target)
        {
            if (instrumentList != null)
            {
                foreach (IInstrumentCore instrument in instrumentList)
                {
                    if (instrument is IConnectableInstrument)
                    {
                        ((IConnectableInstrument)instrument).ConnectionObject.SwitchVariables(target);
                    }

                    this.SwitchDataSourceInInstruments(instrument.Childs, target);
                }
            }
        }

        /// <summary>
        /// Same traversal as the single-target overload. It passes source and target to
        /// SwitchVariables, so the connection object decides which variables actually change.
        /// </summary>
        private void SwitchDataSourceInInstruments(IInstrumentList instrumentList, string source, string target)
        {
            if (instrumentList != null)
            {
                foreach (IInstrumentCore instrument in instrumentList)
                {
                    if (instrument is IConnectableInstrument)
                    {
                        ((IConnectableInstrument)instrument).ConnectionObject.SwitchVariables(source, target);
                    }

                    this.SwitchDataSourceInInstruments(instrument.Childs, source, target);
                }
            }
        }

        /// <summary>
        /// Scope object whose constructor starts and whose Dispose ends one PropertyChange
        /// connection modification. It is meant to be used only in a using block.
        /// </summary>
        private sealed class ConnectionModification : IDisposable
        {
            private readonly IConnectionModificationNotifier connectionModificationNotifier;

            public ConnectionModification()
            {
                // The notifier service may be missing from the service provider. In that case both
                // the start and end notifications are skipped, and the switch still runs.
                this.connectionModificationNotifier = ModeBase.GetServiceFromServiceProvider<IConnectionModificationNotifier>();
                this.connectionModificationNotifier?.StartConnectionModification(ConnectionModificationType.PropertyChange);
            }

            public void Dispose()
            {
                this.connectionModificationNotifier?.EndConnectionModification(ConnectionModificationType.PropertyChange);
            }
        }
    }
}
