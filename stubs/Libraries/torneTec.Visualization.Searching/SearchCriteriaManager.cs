// Stand-in for torneTec.Visualization.Searching (the instrument library's navigator search): the service that knows
// the search criteria by name and searches navigator entries with them.
using System.Reflection;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// Searches navigator entries by named criteria (a service).
    /// </summary>
    public interface ISearchCriteriaManager
    {
        /// <summary>
        /// Gets the names of the known criteria.
        /// </summary>
        IEnumerable<string> CriterionNames { get; }

        /// <summary>
        /// Gets whether an object answers a criterion and matches the phrase.
        /// </summary>
        bool Matches(object item, string criterionName, string searchPhrase, bool regularExpression);

        /// <summary>
        /// Searches entries and their children, marks each with <see cref="INavigatorInfo.IsMatching"/> and returns
        /// the matching ones.
        /// </summary>
        IList<INavigatorInfo> Search(INavigatorInfos infos, string criterionName, string searchPhrase, bool regularExpression);
    }

    /// <summary>
    /// Searches navigator entries by the criteria of the Searching namespace.
    /// </summary>
    public class SearchCriteriaManager : ISearchCriteriaManager
    {
        private readonly Dictionary<string, Type> criteria = new Dictionary<string, Type>
        {
            { "Layout name", typeof(ISearchCriterionLayoutName) },
            { "Open layout name", typeof(ISearchCriterionOpenLayoutName) },
            { "Closed layout name", typeof(ISearchCriterionClosedLayoutName) },
            { "Group name", typeof(ISearchCriterionGroupName) },
            { "Full text", typeof(ISearchFullText2) },
        };

        /// <inheritdoc/>
        public IEnumerable<string> CriterionNames
        {
            get { return this.criteria.Keys.ToList(); }
        }

        /// <inheritdoc/>
        public bool Matches(object item, string criterionName, string searchPhrase, bool regularExpression)
        {
            if (item == null || criterionName == null || !this.criteria.TryGetValue(criterionName, out Type criterion))
            {
                return false;
            }

            if (criterion.IsInstanceOfType(item))
            {
                MethodInfo search = criterion.GetMethod("Search", [typeof(string), typeof(bool)]);
                return (bool)search.Invoke(item, [searchPhrase, regularExpression]);
            }

            return criterion == typeof(ISearchFullText2) && item is ISearchFullText fullText && !regularExpression && fullText.Search(searchPhrase);
        }

        /// <inheritdoc/>
        public IList<INavigatorInfo> Search(INavigatorInfos infos, string criterionName, string searchPhrase, bool regularExpression)
        {
            List<INavigatorInfo> found = [];
            this.Search(infos, criterionName, searchPhrase, regularExpression, found, 0);
            return found;
        }

        private void Search(INavigatorInfos infos, string criterionName, string searchPhrase, bool regularExpression, List<INavigatorInfo> found, int depth)
        {
            if (infos == null || depth > 64)
            {
                return;
            }

            foreach (INavigatorInfo info in infos.ToList())
            {
                if (info == null)
                {
                    continue;
                }

                bool matching = this.Matches(info, criterionName, searchPhrase, regularExpression);
                info.IsMatching = matching;
                if (matching)
                {
                    found.Add(info);
                }

                this.Search(info.Children, criterionName, searchPhrase, regularExpression, found, depth + 1);
            }
        }
    }
}
