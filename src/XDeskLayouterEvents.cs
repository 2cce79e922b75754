/*
 * Declares handlers and event interfaces for project and experiment updates, each split into an
 * updating and an updated event carrying an UpdateReason, plus a handler that takes a
 * LayoutDocument and a string key.
 */
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
    #region Events

    public delegate void ProjectEventHandler(IDSProject project, UpdateReason reason);
    public delegate void ExperimentEventHandler(IDSExperiment experiment, UpdateReason reason);

    public interface IProjectEvents
    {
        event ProjectEventHandler ProjectUpdatedEvent;

        event ProjectEventHandler ProjectUpdatingEvent;
    }

    public interface IExperimentEvents
    {

        event ExperimentEventHandler ExperimentUpdatedEvent;

        event ExperimentEventHandler ExperimentUpdatingEvent;
    }

    public delegate void DocumentStringEventHandler(LayoutDocument lay, string key);

    #endregion
}
