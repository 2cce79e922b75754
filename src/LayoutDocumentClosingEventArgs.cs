/*
 * Carries a closing layout document plus flags handlers may change: cancel the close, show a
 * prompt, save changes.
 */
namespace torneTec.Visualization.Layouter;

internal class LayoutDocumentClosingEventArgs(ILayoutDocument lay, bool cancel, bool prompt, bool save)
    : ILayoutDocumentClosingEventArgs
{
    public bool Cancel { get; set; } = cancel;
    public ILayoutDocument Layout { get; } = lay;
    public bool PromptDialog { get; set; } = prompt;
    public bool SaveChanges { get; set; } = save;
}
