/*
 * Keeps one property-change listener on the node's page's master page, moving it when the master
 * changes: the old master is detached first, then a new callback is attached to the current master
 * if both the page and its master are still live.
 */
using MuseCore;
using Common.Actionscript;
using Common.UI;
using BCAPI;


namespace MuseUI.Canvas
{
    partial class SiteMapNode : DropTargetContainerView
    {
        private void UpdateMasterPage(dynamic propertyChangedEvent)
        {
            // A null event skips teardown, so only the attach step below runs.
            if (propertyChangedEvent != null) 
            {
                dynamic oldValue = propertyChangedEvent.oldValue;
                if (mMasterPagePropertyChangedCallback != null)
                {
                    // The old value can be null, for example when the page had no master before.
                    if (oldValue != null)
                    {
                        oldValue.removeEventListener(EventListener.propertyChange, mMasterPagePropertyChangedCallback);
                    }
                    // Clearing the field lets the check below attach a fresh callback.
                    mMasterPagePropertyChangedCallback.Dispose();
                    mMasterPagePropertyChangedCallback = null;
                }
            }
            // Requiring a null callback keeps a second listener from being added when one is
            // already attached.
            if (mPagePageItem != null && mPagePageItem.masterPage != null && !mPagePageItem.deleted
                && !mPagePageItem.masterPage.deleted && mMasterPagePropertyChangedCallback == null)
            {
                mMasterPagePropertyChangedCallback = new Callback(new PagePropertyChangedCallbackDelegate(MasterPagePropertyChanged));
                mPagePageItem.masterPage.addEventListener(EventListener.propertyChange, mMasterPagePropertyChangedCallback);
            }
        }
    }
}
