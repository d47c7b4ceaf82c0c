/*
 * Queues thumbnail generation for this node on its site's idle task queue, and handles text,
 * button-visibility, hover and inline-edit events by refreshing, relaying out or repainting the
 * node.
 */
using System.Linq;
using Common.UI;
using MuseCore.Framework.Queue;
using MuseCore.Site;

namespace MuseUI.Canvas
{
    internal partial class SiteMapNode : DropTargetContainerView
    {
        #region Thumbnail

        private void GetThumbnailBitmap()
        {
            // Thumbnails are requested only once, and only while the parent map is active and the
            // node has a non-null page item.
            if (!mThumbnailGenerated && mParentMap != null && mParentMap.isActive && mPagePageItem != null && !mPagePageItem.IsNull())
            {
                IdleTaskQueue queue = IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite));
                // Skips queuing if a thumbnail task for this same node is already pending, so
                // repeated calls add no duplicates.
                if (queue.Any(task => task is ThumbnailQueueTask && ((ThumbnailQueueTask)task).IsForNode(this), false) == false)
                {
                    queue.Add(new ThumbnailQueueTask(this));
                }
            }
        }

        #endregion

        private void onTextChanged(int newSize)
        {
            // Something changed
            UpdateUI();
        }

        private void onShowButtonsChanged(bool show)
        {
            // Something changed
            UpdateUI();

            // Reflow (because the space for the number and title expands)
            LayoutChildren();
        }

        private void onHoveringChanged(bool show)
        {
            Invalidate();
        }

        private bool onInlineEditingFinished(Widget sender)
        {
            // Hides the node's buttons once inline editing ends.
            showButtons = false;
            return false;
        }
    }
}
