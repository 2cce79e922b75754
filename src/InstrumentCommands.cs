namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The ids of the keyboard commands of the instruments in a layout. The component reads them by reflection
    /// (all public string constants) to give the frame's commands their descriptions; a layout passes them on to its
    /// instrument container.
    /// </summary>
    internal static class InstrumentCommands
    {
        /// <summary>Cuts the selected instruments.</summary>
        public const string EditCut = "Visualization.UipBase.EditCut";

        /// <summary>Copies the selected instruments.</summary>
        public const string EditCopy = "Visualization.UipBase.EditCopy";

        /// <summary>Pastes instruments.</summary>
        public const string EditPaste = "Visualization.UipBase.EditPaste";

        /// <summary>Deletes the selected instruments.</summary>
        public const string InstrumentDelete = "Visualization.UipBase.InstrumentDelete";

        /// <summary>Selects all instruments of the layout.</summary>
        public const string SelectAllInstruments = "Visualization.UipBase.SelectAllInstruments";
    }
}
