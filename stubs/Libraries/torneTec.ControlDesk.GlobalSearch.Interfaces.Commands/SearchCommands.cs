// Stand-in for torneTec.ControlDesk.GlobalSearch.Interfaces.Commands (the host's global search): the commands a
// component sends through the application command dispatcher to fill and query the search index.
using torneTec.ControlDesk.GlobalSearch.Interfaces.Dtos;
using torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands;

namespace torneTec.ControlDesk.GlobalSearch.Interfaces.Commands
{
    /// <summary>
    /// Adds items of a component to the search index.
    /// </summary>
    public class AddToSearchIndexCommand : IApplicationCommand
    {
        /// <summary>Initializes a new command for several items.</summary>
        public AddToSearchIndexCommand(string clientName, IEnumerable<IndexableItemDto> items)
        {
            ClientName = clientName;
            Items = new List<IndexableItemDto>(items ?? Enumerable.Empty<IndexableItemDto>());
        }

        /// <summary>Initializes a new command for one item.</summary>
        public AddToSearchIndexCommand(string clientName, IndexableItemDto item)
            : this(clientName, new[] { item })
        {
        }

        /// <summary>The name of the component the items belong to.</summary>
        public string ClientName { get; }

        /// <summary>The items to add.</summary>
        public IList<IndexableItemDto> Items { get; }
    }

    /// <summary>
    /// Removes the items selected by a filter from the search index.
    /// </summary>
    public class RemoveFromSearchIndexCommand : IApplicationCommand
    {
        /// <summary>Initializes a new command.</summary>
        public RemoveFromSearchIndexCommand(SearchFilterDto filter)
        {
            Filter = filter;
        }

        /// <summary>Selects the items to remove.</summary>
        public SearchFilterDto Filter { get; }
    }

    /// <summary>
    /// Registers the callback that completes the search results of a component's items.
    /// </summary>
    public class AddSearchResultCallbackCommand : IApplicationCommand
    {
        /// <summary>Initializes a new command.</summary>
        public AddSearchResultCallbackCommand(string clientName, Action<SearchResultDto> callback)
        {
            ClientName = clientName;
            Callback = callback;
        }

        /// <summary>The name of the component.</summary>
        public string ClientName { get; }

        /// <summary>Called for each result found among the component's items.</summary>
        public Action<SearchResultDto> Callback { get; }
    }

    /// <summary>
    /// Adds a category of search results.
    /// </summary>
    public class AddCategoryCommand : IApplicationCommand
    {
        /// <summary>Initializes a new command.</summary>
        public AddCategoryCommand(SearchCategoryDto category)
        {
            Category = category;
        }

        /// <summary>The category to add.</summary>
        public SearchCategoryDto Category { get; }
    }
}
