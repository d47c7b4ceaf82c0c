/*
 * Change list contract: change entries plus accept, reject, select and view-original actions that
 * return bool.
 */
using System.Collections.Generic;

namespace MuseUI
{
    public interface IMergeChangeList
    {
        IEnumerable<IChangeMergeInfo> changes { get; }
        bool Accept();
        bool Reject();
        bool SelectItem();
        bool ViewOriginal(bool view);
        /// <summary>
        /// These handler delegate types are nested in IBEMergeDialog.
        /// </summary>
        event IBEMergeDialog.ChangeAcceptedHandler accepted;
        event IBEMergeDialog.ChangeRejectedHandler rejected;
        event IBEMergeDialog.ViewOriginalHandler viewOriginal;
    }
}
