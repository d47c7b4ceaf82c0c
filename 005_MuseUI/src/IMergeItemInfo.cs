/*
 * Base merge item contract holding a caption; several item interfaces here extend it.
 */
namespace MuseUI
{
    public interface IMergeItemInfo
    {
        string caption { get; }
    }
}
