// Stand-in for torneTec.Common.InterfaceDefinitions (interfaces shared by the XDesk frame's components): experiment
// events that come from outside the frame's project manager.
namespace torneTec.Common.InterfaceDefinitions
{
    /// <summary>
    /// Handles an event about an object (e.g. an experiment).
    /// </summary>
    /// <param name="value">The object, e.g. an IDSExperiment.</param>
    public delegate void ObjectEventHandler(object value);

    /// <summary>
    /// Handles a change of a switch.
    /// </summary>
    /// <param name="state">The new state.</param>
    public delegate void StateChangedEventHandler(bool state);

    /// <summary>
    /// Experiment events raised by an external project system instead of the frame's project manager. While
    /// <see cref="ConsiderExternalExperimentEvents"/> is true a component handles these events and ignores the
    /// project manager's experiment events.
    /// </summary>
    public interface IExternalProjectExperimentEvents
    {
        /// <summary>Gets a value indicating whether the external events are to be handled.</summary>
        bool ConsiderExternalExperimentEvents { get; }

        /// <summary>Occurs when <see cref="ConsiderExternalExperimentEvents"/> changes.</summary>
        event StateChangedEventHandler ConsiderExternalExperimentEventsState;

        /// <summary>Occurs after an experiment was created.</summary>
        event ObjectEventHandler ExperimentUpdatedCreate;

        /// <summary>Occurs before an experiment is loaded.</summary>
        event ObjectEventHandler ExperimentUpdatingLoad;

        /// <summary>Occurs after an experiment was loaded.</summary>
        event ObjectEventHandler ExperimentUpdatedLoad;

        /// <summary>Occurs after an experiment was saved.</summary>
        event ObjectEventHandler ExperimentUpdatedSave;

        /// <summary>Occurs before an experiment is closed.</summary>
        event ObjectEventHandler ExperimentUpdatingClose;

        /// <summary>Occurs after an experiment was closed.</summary>
        event ObjectEventHandler ExperimentUpdatedClose;
    }
}
