/*
 * Change entry that extends the breakpoint list with description, link and info text, an error
 * flag, and link-click handling.
 */
namespace MuseUI
{
    public interface IChangeMergeInfo : IBreakpointListInfo
    {
        string description { get; }
        string linkText { get; }
        string info { get; }
        bool hasError { get; }
        void HandleLinkClicked();
        event IBEMergeDialog.LinkClickedHandler linkClicked;
    }
}
