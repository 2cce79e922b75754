// Stand-in for torneTec.Visualization (the instrument library): where documents and connection files live.
namespace torneTec.Visualization
{
    /// <summary>
    /// Location of a document or of a connection file, and how a document action is offered.
    /// Names that stand for the same meaning share one value, so that callers and callees meet.
    /// </summary>
    public enum ItemLocation
    {
        /// <summary>The default handling (documents looked up in the physical project).</summary>
        Default = 0,

        /// <summary>The configured location (no override).</summary>
        CurrentFolder = 1,

        /// <summary>The configured location (no override); legacy name of <see cref="CurrentFolder"/>.</summary>
        Legacy = CurrentFolder,

        /// <summary>The experiment's storage in the project folder (one connection file per experiment).</summary>
        ProjectFolder = 2,

        /// <summary>The experiment's storage; same as <see cref="ProjectFolder"/>.</summary>
        Experiment = ProjectFolder,

        /// <summary>The project's storage; same as <see cref="ProjectFolder"/>.</summary>
        Project = ProjectFolder,

        /// <summary>Documents stored in the project storage; same as <see cref="ProjectFolder"/>.</summary>
        ProjectStorage = ProjectFolder,

        /// <summary>Connections kept outside the layout file; same as <see cref="ProjectFolder"/>.</summary>
        External = ProjectFolder,

        /// <summary>Inside the layout document itself (connections kept in memory and saved with the layout).</summary>
        LayoutFolder = 3,

        /// <summary>Inside the layout document; same as <see cref="LayoutFolder"/>.</summary>
        Document = LayoutFolder,

        /// <summary>In memory with the layout document; same as <see cref="LayoutFolder"/>.</summary>
        Memory = LayoutFolder,

        /// <summary>The action is done by the component itself together with the experiment.</summary>
        Local = 4,

        /// <summary>The action is done by the component itself; same as <see cref="Local"/>.</summary>
        Internal = Local,

        /// <summary>The action is not offered.</summary>
        NotSupported = 5,

        /// <summary>The action is not offered; same as <see cref="NotSupported"/>.</summary>
        Hidden = NotSupported,

        /// <summary>The action is offered by the application's menu and tool bar.</summary>
        AppModeAndToolBar = 6,
    }
}
