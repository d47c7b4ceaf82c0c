namespace MuseUI
{
    // The row interfaces that the merge dialog picks its list item classes by (IBEMergeDialog.CreateListItem).
    public interface IContentCollectionMergeInfo : ITopLevelMergeItemInfo
    {
    }

    public interface ITopLevelErrorInfo : ITopLevelMergeItemInfo, IMergeChangeError
    {
    }

    public interface IPageItemMergeInfo : IMergeItemInfo, IMergeChangeList
    {
        double itemX { get; }
        double itemY { get; }
    }

    public interface IPageItemErrorInfo : IMergeItemInfo, IMergeChangeError
    {
    }

    public interface IFieldItemErrorInfo : IMergeItemInfo, IMergeChangeError
    {
    }
}
