/*
 * Merge item that is also a change list, exposing page captions, page UIDs and a settable visible
 * page UID.
 */
using System.Collections.Generic;

namespace MuseUI
{
    public interface IFieldItemMergeInfo : IMergeItemInfo, IMergeChangeList
    {
        IEnumerable<string> pageCaptions { get; }
        IEnumerable<string> pageUIDs { get; }
        string visiblePageUID { get; set; }
    }
}
