// Stand-in for torneTec.ControlDesk.GlobalSearch.Interfaces.Dtos (the host's global search): the data a component
// hands to the search index and the results the index hands back.
using System.Windows.Media;

namespace torneTec.ControlDesk.GlobalSearch.Interfaces.Dtos
{
    /// <summary>
    /// An item put into the search index.
    /// </summary>
    public class IndexableItemDto
    {
        /// <summary>
        /// Initializes a new item found by the given search term, in the given category.
        /// </summary>
        public IndexableItemDto(string searchTerm, string categoryId)
        {
            SearchTerm = searchTerm;
            CategoryId = categoryId;
        }

        /// <summary>The text the item is found by.</summary>
        public string SearchTerm { get; }

        /// <summary>The id of the item's category.</summary>
        public string CategoryId { get; }

        /// <summary>A further text the item is found by, ranked lower.</summary>
        public string LowWeightSearchTerm { get; set; }

        /// <summary>The component's data of the item.</summary>
        public IDictionary<string, string> AdditionalData { get; } = new Dictionary<string, string>();

        /// <summary>Whether the item carries component data.</summary>
        public bool HasAdditionalData => AdditionalData.Count > 0;
    }

    /// <summary>
    /// Selects index items: by client, category and component data (all given values must match).
    /// </summary>
    public class SearchFilterDto
    {
        /// <summary>The name of the component the items belong to.</summary>
        public string ClientName { get; set; }

        /// <summary>The id of the items' category.</summary>
        public string CategoryId { get; set; }

        /// <summary>Component data the items must carry (compared as text).</summary>
        public IDictionary<string, object> AdditionalData { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A category of the search results.
    /// </summary>
    public class SearchCategoryDto
    {
        /// <summary>
        /// Initializes a new category.
        /// </summary>
        public SearchCategoryDto(string id, string displayName, ImageSource icon)
        {
            Id = id;
            DisplayName = displayName;
            Icon = icon;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public ImageSource Icon { get; }
    }

    /// <summary>
    /// A search result: the index item found; the owning component fills in texts, icon and actions.
    /// </summary>
    public class SearchResultDto
    {
        /// <summary>
        /// Initializes a new result for the given index item.
        /// </summary>
        public SearchResultDto(IndexableItemDto searchableItem)
        {
            SearchableItem = searchableItem;
            MainText = searchableItem?.SearchTerm;
        }

        /// <summary>The index item found.</summary>
        public IndexableItemDto SearchableItem { get; }

        /// <summary>The first line shown for the result.</summary>
        public string MainText { get; set; }

        /// <summary>The second line shown for the result.</summary>
        public string DetailText { get; set; }

        /// <summary>The icon shown for the result.</summary>
        public ImageSource Icon { get; set; }

        /// <summary>Runs when the user selects the result; returns whether it was handled.</summary>
        public Func<bool> SelectedAction { get; set; }

        /// <summary>Creates the automation object of the result.</summary>
        public Func<object> AutomationFacadeFactory { get; set; }

        /// <summary>Creates the data dragged when the user drags the result.</summary>
        public Func<object> GetDragDropDataAction { get; set; }
    }
}
