using torneTec.Test.ControlDesk.Instrumentation;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The public API of the Layouter component (<see cref="XDeskLayouter"/>): its documents, navigators,
    /// automation objects and the connection conversions.
    /// </summary>
    public interface IXDeskLayouter
    {
        /// <summary>Gets the application object of the frame.</summary>
        object Application { get; }

        /// <summary>Gets the component's commands.</summary>
        ICommandTarget CommandTarget { get; }

        /// <summary>Gets the display name of the component.</summary>
        string DisplayName { get; }

        /// <summary>Gets the document manager of the layouts.</summary>
        ILayoutDocumentManager DocumentManager { get; }

        /// <summary>Gets the automation object of the Instrument Selector.</summary>
        object InstrumentSelector { get; }

        /// <summary>Gets the automation object of the Instrument Navigator.</summary>
        object InstrumentNavigator { get; }

        /// <summary>Gets the automation object of the Layout Navigator.</summary>
        object LayoutNavigator { get; }

        /// <summary>Gets the automation object of the layout management.</summary>
        object LayoutManagement { get; }

        /// <summary>Gets the ids of the supported menus.</summary>
        int[] MenuResources { get; }

        /// <summary>Gets the identifier name of the component.</summary>
        string Name { get; }

        /// <summary>Gets the project manager of the frame.</summary>
        object ProjectManager { get; }

        /// <summary>Replaces the mapping connections of the active layout with platform variables.</summary>
        void ConvertMappingsActiveLayout();

        /// <summary>Replaces the mapping connections of all open layouts with platform variables.</summary>
        void ConvertMappingsOpenLayouts();

        /// <summary>Replaces the mapping connections of all layouts of the experiment with platform variables.</summary>
        void ConvertMappingsExperimentLayouts();

        /// <summary>Replaces the variable connections of the active layout with mappings.</summary>
        void ConvertVariablesActiveLayout();

        /// <summary>Replaces the variable connections of all open layouts with mappings.</summary>
        void ConvertVariablesOpenLayouts();

        /// <summary>Replaces the variable connections of all layouts of the experiment with mappings.</summary>
        void ConvertVariablesExperimentLayouts();
    }

    /// <summary>
    /// The component seen by the application's tests: the layout generation test API.
    /// </summary>
    public interface ILayouterComponentApp
    {
        /// <summary>Gets the API tests use to generate layouts.</summary>
        ILayoutGenerationTestApi TestApi { get; }
    }
}
