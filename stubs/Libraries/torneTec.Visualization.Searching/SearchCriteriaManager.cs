// Stand-in for torneTec.Visualization.Searching (the instrument library's navigator search): the search service the
// plug-in registers (XDeskLayouter.cs); nothing in the solution asks it for anything, so it has no members.
namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// Searches navigator entries by named criteria (a service).
    /// </summary>
    public interface ISearchCriteriaManager
    {
    }

    /// <summary>
    /// Searches navigator entries by the criteria of the Searching namespace.
    /// </summary>
    public class SearchCriteriaManager : ISearchCriteriaManager
    {
    }
}
