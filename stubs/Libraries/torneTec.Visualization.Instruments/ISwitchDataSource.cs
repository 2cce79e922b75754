// Stand-in for torneTec.Visualization.Instruments (the instrument library's instrument interfaces): switching the
// data source (online data or a recorded measurement) of all instruments of a layout.
namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// Switches the data source of all instruments of a layout.
    /// </summary>
    public interface ISwitchDataSource
    {
        /// <summary>Switches all instruments to the current (online) data.</summary>
        void AllToCurrentMeasurement();

        /// <summary>Switches all instruments to the given measurement.</summary>
        /// <param name="measurementName">The measurement.</param>
        void AllToMeasurement(string measurementName);

        /// <summary>Switches the instruments showing current data to the given measurement.</summary>
        /// <param name="measurementName">The measurement.</param>
        void FromCurrentMeasurementToMeasurement(string measurementName);

        /// <summary>Switches the instruments showing the given measurement to current data.</summary>
        /// <param name="measurementName">The measurement.</param>
        void FromMeasurementToCurrentMeasurement(string measurementName);

        /// <summary>Switches the instruments showing one measurement to another.</summary>
        /// <param name="sourceMeasurementName">The measurement shown now.</param>
        /// <param name="targetMeasurementName">The measurement to show.</param>
        void FromMeasurementToMeasurement(string sourceMeasurementName, string targetMeasurementName);
    }
}
