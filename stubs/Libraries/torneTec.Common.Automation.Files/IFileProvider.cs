// Stand-in for torneTec.Common.Automation.Files (the XDesk frame's file automation): the service a component hands
// out for a navigator item whose file it manages (IDSProjectExperimentSupport.GetService, asked for by this
// interface's GUID). No member of it is called by the component's code.
namespace torneTec.Common.Automation.Files
{
    /// <summary>
    /// Provides the file of a navigator item.
    /// </summary>
    public interface IFileProvider
    {
    }
}
