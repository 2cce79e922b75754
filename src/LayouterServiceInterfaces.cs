using System;
using System.Collections.Generic;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The project and experiment events the Layouter raises to its parts.
    /// </summary>
    public interface IProjectExperimentEvents : IProjectEvents, IExperimentEvents
    {
    }

    /// <summary>
    /// The states of the Layouter that instruments ask for (loading, copying, closing, ...).
    /// </summary>
    public interface ILayoutStateProvider
    {
        /// <summary>Gets whether an experiment is being loaded.</summary>
        bool IsExperimentLoading { get; }

        /// <summary>Gets whether a layout is being loaded.</summary>
        bool IsLoading { get; }

        /// <summary>Gets whether a layout is being copied.</summary>
        bool IsCopying { get; }

        /// <summary>Gets whether the experiment is being closed.</summary>
        bool IsClosing { get; }

        /// <summary>Gets whether a layout is being removed.</summary>
        bool IsRemoving { get; }

        /// <summary>Gets whether a layout is being imported.</summary>
        bool IsImporting { get; }
    }

    /// <summary>
    /// The services of the layout management for other components.
    /// </summary>
    public interface ILayoutManagementServices
    {
        /// <summary>
        /// Creates instruments for the given variables in the active layout.
        /// </summary>
        /// <param name="variableInfos">The variables.</param>
        /// <returns><c>true</c> if instruments were created.</returns>
        bool VisualizeVariables(IVaVariableInfos variableInfos);
    }

    /// <summary>
    /// Handles an event that passes the names of layouts.
    /// </summary>
    /// <param name="layouts">The layout names.</param>
    public delegate void StringArrayEventHandler(string[] layouts);

    /// <summary>
    /// The Instrument Navigator tool window.
    /// </summary>
    public interface IInstrumentNavigatorWindow
    {
        /// <summary>Shows and activates the Instrument Navigator.</summary>
        void ShowWindow();
    }

    /// <summary>
    /// What was dragged from the bus tree to generate instruments of a layout.
    /// </summary>
    public class LayoutGenerationDragDropInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutGenerationDragDropInfo"/> class.
        /// </summary>
        /// <param name="text">The text shown for the entry in the drop list.</param>
        /// <param name="data">The dragged element.</param>
        public LayoutGenerationDragDropInfo(string text, object data)
        {
            // ToString returns Text, so a drop list that shows its items by their string shows
            // this text. A null text is stored as null.
            Text = text;
            // Stored as given, with no check, so Data may be null. Code that reads it has to test
            // its type before using it.
            Data = data;
        }

        /// <summary>Gets the text shown for the entry in the drop list.</summary>
        public string Text { get; }

        /// <summary>Gets the dragged element.</summary>
        public object Data { get; }

        /// <inheritdoc/>
        public override string ToString() => Text;
    }

    /// <summary>
    /// The arguments of the event raised when an instrument was created from a bus tree drop.
    /// </summary>
    public class InstrumentCreatedFromBusTreeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentCreatedFromBusTreeEventArgs"/> class.
        /// </summary>
        /// <param name="instrument">The created instrument.</param>
        /// <param name="info">What was dropped.</param>
        public InstrumentCreatedFromBusTreeEventArgs(object instrument, LayoutGenerationDragDropInfo info)
        {
            // Neither argument is checked. Handlers of InstrumentCreatedFromBusTree must therefore
            // cope with a null Instrument or a null Info.
            Instrument = instrument;
            // Info is the same object that was dropped. Handlers can reach the dropped element
            // through Info.Data and the shown entry text through Info.Text.
            Info = info;
        }

        /// <summary>Gets the created instrument.</summary>
        public object Instrument { get; }

        /// <summary>Gets what was dropped.</summary>
        public LayoutGenerationDragDropInfo Info { get; }
    }

    /// <summary>
    /// Generation of instruments from elements dragged out of the bus tree.
    /// </summary>
    public interface ILayoutGenerationDragDrop
    {
        /// <summary>Occurs when an instrument was created from a bus tree drop.</summary>
        event EventHandler<InstrumentCreatedFromBusTreeEventArgs> InstrumentCreatedFromBusTree;

        /// <summary>Raises <see cref="InstrumentCreatedFromBusTree"/>.</summary>
        void FireInstrumentCreatedFromBusTree(object instrument, LayoutGenerationDragDropInfo layoutGenerationDragDropInfo);

        /// <summary>Returns the menu of instruments that can be generated for the dropped elements.</summary>
        System.Windows.Forms.ContextMenuStrip GetDropListForLayoutGeneration(IEnumerable<LayoutGenerationDragDropInfo> items, object instrument);
    }
}
