/*
 * Page merge item combining the top-level, caption and breakpoint contracts with a ShowPage
 * action.
 */
namespace MuseUI
{
    public interface IPageMergeInfo : ITopLevelMergeItemInfo, IMergeItemInfo, IBreakpointListInfo
    {
        void ShowPage();
    }
}
