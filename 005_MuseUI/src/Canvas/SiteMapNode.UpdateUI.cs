/*
 * Refreshes a site map node's displayed text and size. UpdateUI applies the node font size to both
 * text controls, refreshes the labels and child visibility, then reports and redraws only when the
 * desired size has changed.
 */
using Common.UI;
using Common;

namespace MuseUI.Canvas
{
    partial class SiteMapNode : DropTargetContainerView
    {
        void UpdateMasterBadge()
        {
            // Shows the master title in brackets, or a localized no-master string when the title
            // equals the none sentinel.
            mMasterLabel.text = "[" + (masterTitle == kNoneMasterName ? LocStrings.Get(StrIDS.IDS__SitePlan__NoMaster) : masterTitle) + "]";
 
        }

        // The parameter "force" is to bypass the TextEdit having focus.
        private void UpdateLabels(bool force = false)
        {
            // With no page item, both the name and the badge keep their current text.
            if (mPagePageItem != null && !mPagePageItem.IsNull())
            {
                // Don't stomp changes in progress.
                if (force || !mPageNameEdit.HasFocus(false))
                {
                    mPageNameEdit.text = (string)mPagePageItem.title;
                }

                UpdateMasterBadge();
            }
        }

        private void UpdateUI()
        {
            mMasterLabel.fontSize = fontSize;
            mPageNameEdit.fontSize = fontSize;

            UpdateLabels();
            UpdateChildVisibility();

            // Skipping the notification when the size matches the bounds avoids needless relayout
            // and redraw.
            if (desiredWidth != bounds.width || desiredHeight != bounds.height)
            {
                desiredSizeChanged(this, desiredWidth, desiredHeight);
                Invalidate();
            }
        }
    }
}
