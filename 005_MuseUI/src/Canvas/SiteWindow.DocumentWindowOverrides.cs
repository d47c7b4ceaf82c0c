/*
 * Wires a SiteWindow to its site. It tears down the site event listeners and the shim when the
 * window is disposed, and exposes the site object and the current rendition as values the base
 * window can use. Zoom requests become idle-queue tasks, and any pending resize task is replaced
 * by the newest request.
 */
using System;
using AS;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.utils;
using AS.com.adobe.muse.site;
using Common.Actionscript;
using Common.UI;
using MuseCore;
using System.Web;
using MuseCore.Framework.Queue;
using MuseCore.Site;

namespace MuseUI.Canvas
{
    public partial class SiteWindow : DocumentWindow
    {
        #region IDocumentWindow

        /// <summary>
        /// The base class is disposed first. Each callback is then removed from the object it
        /// listens on (the site or the site's db) before it is disposed. Each field is set to null,
        /// so a second dispose skips it.
        /// </summary>
        protected override void DoDispose()
        {
            base.DoDispose();

            if (mPropertyChangedCallback != null)
            {
                mSite.asSite.removeEventListener(EventListener.propertyChange, mPropertyChangedCallback);
                mPropertyChangedCallback.Dispose();
                mPropertyChangedCallback = null;
            }
            if (mDBPropertyChangedCallback != null)
            {
                mSite.asSite.db.removeEventListener(EventListener.propertyChange, mDBPropertyChangedCallback);
                mDBPropertyChangedCallback.Dispose();
                mDBPropertyChangedCallback = null;
            }
            if (mSaveAsCompleteCallback != null)
            {
                mSite.asSite.db.removeEventListener(EventListener.saveAsComplete, mSaveAsCompleteCallback);
                mSaveAsCompleteCallback.Dispose();
                mSaveAsCompleteCallback = null;
            }
            if (mSiteRenditionDeletedCallback != null)
            {
                mSite.asSite.removeEventListener(EventListener.museSiteDeleteSiteRendition, mSiteRenditionDeletedCallback);
                mSiteRenditionDeletedCallback.Dispose();
                mSiteRenditionDeletedCallback = null;
            }
            if (mSiteClosedCallback != null)
            {
                mSite.asSite.removeEventListener(EventListener.documentClosed, mSiteClosedCallback);
                mSiteClosedCallback.Dispose();
                mSiteClosedCallback = null;
            }
            if (mShim != null)
            {
                // The shim is released through the static Shim.Release, keyed by its guid string,
                // instead of being disposed as an instance.
                Shim.Release(mShim.guidString);
                mShim = null;
            }
            if (mShimCanvas != null)
            {
                mShimCanvas.Dispose();
                mShimCanvas = null;
            }
        }

        /// <summary>
        /// Returns the ActionScript object behind mSite.
        /// </summary>
        protected override Common.Actionscript.Obj site
        {
            get { return mSite.asSite.obj; }
        }

        /// <summary>
        /// Int view of siteRenditionDevice. The setter only assigns when the value differs, so
        /// setting the current device again does not run PopulatePages again.
        /// </summary>
        protected override int siteRendition
        {
            get { return (int)siteRenditionDevice; }
            set
            {
                if ((int)siteRenditionDevice != value)
                {
                    siteRenditionDevice = (SiteMap.Device)value;
                }
            }
        }

        /// <summary>
        /// The size only takes effect when the site's idle queue is empty; otherwise the call is
        /// ignored.
        /// </summary>
        protected void PreviewThumbnailSize(int size)
        {
            IdleTaskQueue queue = IdleTaskQueue.QueueForSite(mSite);
            if (queue.empty)
                thumbSize = size;
        }

        /// <summary>
        /// Any pending resize task is removed before a new one is queued, so at most one is
        /// pending. The task reads thumbSize when it runs, so two ZoomIn calls before the queue
        /// runs raise the size by one step, not two. The task clears mThumbnailSizeTask once it has
        /// run.
        /// </summary>
        protected override void ZoomIn()
        {
            if (mThumbnailSizeTask != null)
            {
                IdleTaskQueue.QueueForSite(mSite).RemoveIf(task =>
                {
                    return task == mThumbnailSizeTask;
                });
                mThumbnailSizeTask = null;
            }

            mThumbnailSizeTask = new IdleTaskQueue.ActionTask(() =>
            {
                this.ChangeThumbnailSize(this.thumbSize + 1);
                mThumbnailSizeTask = null;
            });

            IdleTaskQueue.QueueForSite(mSite).Add(mThumbnailSizeTask);
        }

        /// <summary>
        /// Mirrors ZoomIn, but steps the size down by one.
        /// </summary>
        protected override void ZoomOut()
        {
            if (mThumbnailSizeTask != null)
            {
                IdleTaskQueue.QueueForSite(mSite).RemoveIf(task =>
                {
                    return task == mThumbnailSizeTask;
                });
                mThumbnailSizeTask = null;
            }

            mThumbnailSizeTask = new IdleTaskQueue.ActionTask(() =>
            {
                this.ChangeThumbnailSize(this.thumbSize - 1);
                mThumbnailSizeTask = null;
            });

            IdleTaskQueue.QueueForSite(mSite).Add(mThumbnailSizeTask);
        }

        #endregion

        #region Site

        /// <summary>
        /// The getter reads the device from mPagesMap. The setter stores nothing here: it looks up
        /// a rendition by the enum's name and calls PopulatePages only when one is found. Otherwise
        /// it does nothing.
        /// </summary>
        protected SiteMap.Device siteRenditionDevice
        {
            get { return mPagesMap.siteRenditionDevice; }

            set
            {
                AS.com.adobe.muse.site.model.SiteRendition siteRendition = AS.com.adobe.muse.site.model.SiteRendition.FindByDeviceAndScreenWidth(mSite.asSite, value.ToString());

                if (siteRendition != null)
                {
                    this.PopulatePages(siteRendition);
                }
            }
        }
        #endregion

        #region MuseUIView

        /// <summary>
        /// Fixed type name reported for this view.
        /// </summary>
        protected override String nativeTypeName { get { return "SiteWindow"; } }

        #endregion
    }
}
