/*
 * Top-level merge item that exposes the merge items it reports as changed.
 */
using System.Collections.Generic;

namespace MuseUI
{
    public interface ITopLevelMergeItemInfo : IMergeItemInfo
    {
        IEnumerable<IMergeItemInfo> changedItems { get; }
    }
}
