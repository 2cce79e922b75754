/*
 * Exposes one shared factory holding internal loading state and a new-document name.
 */
namespace torneTec.Visualization.Layouter;

public class LayoutDocumentFactory
{
    /// <summary>
    /// Private, so Instance is the sole factory.
    /// </summary>
    private LayoutDocumentFactory()
    {
    }

    public static readonly LayoutDocumentFactory Instance = new LayoutDocumentFactory();

    internal bool IsLoading { get; set; }

    internal string NewDocumentName { get; set; }
}
