// Stand-in for torneTec.Visualization.DragAndDrop (the instrument library's drag and drop): the service through which
// components offer extractors of dropped data; the plug-in only creates and registers it.
namespace torneTec.Visualization.DragAndDrop
{
    /// <summary>
    /// The registry of drop data extractors (a service).
    /// </summary>
    public interface IDropDataExtractorCollection
    {
    }

    /// <summary>
    /// The registry of drop data extractors.
    /// </summary>
    public class DropDataExtractorCollection : IDropDataExtractorCollection
    {
    }
}
