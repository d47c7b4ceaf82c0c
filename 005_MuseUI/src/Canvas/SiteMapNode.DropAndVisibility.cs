/*
 * Turns the node's drag gesture into a drop action, reads a dragged page out of transfer data, and
 * syncs which of the node's buttons, badge, name field and child nodes are shown, repainting only
 * when one of them changed.
 */
using System;

using Common.Actionscript;
using Common.UI;
using static Common.UI.DataTypes;

namespace MuseUI.Canvas
{
    internal partial class SiteMapNode : DropTargetContainerView
    {
        /// <summary>
        /// Flags are checked in a fixed order, so move beats copy and copy beats apply; a gesture
        /// with both kMove and kCopy yields kMove, and apply maps to kLink.
        /// </summary>
        private DropAction activeDropAction {
            get {
                if (activeDragGesture.HasFlag(PageGesture.kMove)) {
                    return DropAction.kMove;
                }
                else if (activeDragGesture.HasFlag(PageGesture.kCopy)) {
                    return DropAction.kCopy;
                }
                else if (activeDragGesture.HasFlag(PageGesture.kApply)) {
                    return DropAction.kLink;
                }
                else {
                    return DropAction.kNone;
                }
            }
        }

        /// <summary>
        /// Yields null unless the data holds page-item bytes; the first eight bytes are read as a
        /// 64-bit pointer and wrapped as an Atom.
        /// </summary>
        private dynamic GetReceivedPage(ReceiveData data) {
            object page = null;
            byte[] valueBits;
            if (data.DataAvailable(TransferType.Muse_PagePageItem) &&
                data.GetAsBytes(TransferType.Muse_PagePageItem, out valueBits)) {
                page = Obj.Wrap(
                    new Atom(new IntPtr(BitConverter.ToInt64(valueBits, 0))));
            }
            return page;
        }

        private void UpdateChildVisibility() {
            // Starts true if the name field is hidden or the badge disagrees with the layout; each
            // loop below then ORs in whether its item is about to flip.
            bool needInvalidate = !mPageNameEdit.visible ||
                mMasterLabel.visible != currentNodeLayout.showMasterBadge;
            foreach (var button in activeButtons) {
                needInvalidate = needInvalidate || !button.visible;
                button.visible = true;
            }
            foreach (var button in inactiveButtons) {
                needInvalidate = needInvalidate || button.visible;
                button.visible = false;
            }
            mMasterLabel.visible = currentNodeLayout.showMasterBadge;
            mPageNameEdit.visible = true;
            if (mChildMapNodes != null) {
                foreach (var childNode in mChildMapNodes) {
                    needInvalidate = needInvalidate || childNode.visible != showChildPages;
                    childNode.visible = showChildPages;
                }
            }
            // Repaint only when some visibility actually changed, so repeated calls with the same
            // state draw nothing.
            if (needInvalidate) {
                base.Invalidate();
            }
        }
    }
}
