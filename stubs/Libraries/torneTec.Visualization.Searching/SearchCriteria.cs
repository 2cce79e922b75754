// Stand-in for torneTec.Visualization.Searching (the instrument library's navigator search): the search criteria a
// navigator entry can answer (each matches a name of the entry against a search phrase).
namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// Matches the entry's texts against a phrase.
    /// </summary>
    public interface ISearchFullText
    {
        /// <summary>
        /// Gets whether the entry's texts contain the phrase.
        /// </summary>
        bool Search(string searchPhrase);
    }

    /// <summary>
    /// Matches the entry's texts against a phrase or a regular expression.
    /// </summary>
    public interface ISearchFullText2
    {
        /// <summary>
        /// Gets whether the entry's texts match.
        /// </summary>
        bool Search(string searchPattern, bool withRegularExpressions);
    }

    /// <summary>
    /// Matches the name of a layout (open or closed).
    /// </summary>
    public interface ISearchCriterionLayoutName
    {
        /// <summary>
        /// Gets whether the layout name matches.
        /// </summary>
        bool Search(string searchPhrase, bool regularExpression);
    }

    /// <summary>
    /// Matches the name of an open layout.
    /// </summary>
    public interface ISearchCriterionOpenLayoutName
    {
        /// <summary>
        /// Gets whether the layout is open and its name matches.
        /// </summary>
        bool Search(string searchPhrase, bool regularExpression);
    }

    /// <summary>
    /// Matches the name of a closed layout.
    /// </summary>
    public interface ISearchCriterionClosedLayoutName
    {
        /// <summary>
        /// Gets whether the layout is closed and its name matches.
        /// </summary>
        bool Search(string searchPhrase, bool regularExpression);
    }

    /// <summary>
    /// Matches the name of a layout group.
    /// </summary>
    public interface ISearchCriterionGroupName
    {
        /// <summary>
        /// Gets whether the group name matches.
        /// </summary>
        bool Search(string searchPhrase, bool regularExpression);
    }
}
