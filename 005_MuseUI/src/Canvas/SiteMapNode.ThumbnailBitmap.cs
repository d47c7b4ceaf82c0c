/*
 * Loads a page thumbnail into a site-map node as one step of an idle queue task.
 * GetThumbnailBitmap first checks for cancellation and for a closed site. While the owning site
 * has pending database processes, an undo or redo, or a user action, it registers a one-shot
 * Callback that unregisters itself and calls the method again, so all checks run afresh each time.
 * Once none of these hold, it asks the page item for an updated thumbnail at the layout's bitmap
 * size. The reply callback copies the pixels into the node's Image, redraws the node and calls
 * mComplete.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Geometry;
using Common.Actionscript;
using Common.UI;
using Common.Drawbot;
using AS;
using AS.flash.geom;
using AS.flash.utils;
using MuseCore.Framework.Queue;
using MuseCore.Site;

namespace MuseUI.Canvas
{
    #region SiteMapNode (Canvas Layer Node)
    
    partial class SiteMapNode : DropTargetContainerView
    {
        #region ThumbnailQueueTask (navigate to and query bitmap data from book)

        private partial class ThumbnailQueueTask : IdleTaskQueue.ITask
        {
            #region GetThumbnailBitmap

            private void GetThumbnailBitmap()
            {
                // A cancelled task reports completion at once without touching the site or the
                // node's image.
                if (mCancelled)
                {
                    mComplete();
                    return;
                }

                // get the thumbnail image

                var bitmapSize = mNode.currentNodeLayout.thumbBitmapSize;
                
                // not so nice solution to find out which site this node belongs to 
                Site site = Site.Wrap(mNode.mPagePageItem.museSite);

                // make sure that the the site has really finished loading
                Callback retryThumbnail = null;
                // A closed or closing site gets no thumbnail; the else branch only reports
                // completion.
                if (!site.isClosed && !site.isClosing)
                {
                    // The checks run in this order and only one wait is registered per call; after
                    // a retry a later condition can still cause another wait.
                    if (site.hasPendingProcesses)
                    {
                        // but wait, we still have unsaved and dirty pending processes e.g. loadPage
                        // so let's wait for them to complete before trying again 
                        retryThumbnail = new Callback(new Action<dynamic>((dynamic e) =>
                                                          {
                                                              // The event object is disposed once the handler
                                                              // finishes.
                                                              using ((IDisposable)e)
                                                              {
                                                                  // Removing the listener before retrying keeps the
                                                                  // handler one-shot, so a later completion event does
                                                                  // not start a second fetch.
                                                                  site.asSite.db.removeEventListener(
                                                                      EventListener.dataBaseAllPendingProcessesComplete,
                                                                      retryThumbnail);
                                                                  retryThumbnail.Dispose();
                                                                  GetThumbnailBitmap();
                                                              }
                                                          }));
                        // The lambda captures the variable retryThumbnail, which is why it is
                        // declared as null first; by the time the event fires it holds this same
                        // registered Callback.
                        site.asSite.db.addEventListener(EventListener.dataBaseAllPendingProcessesComplete, retryThumbnail);
                    }
                    else if (site.inUndoRedo)
                    {
                        // during undo/redo we may need to hold on until this operation completes
                        retryThumbnail = new Callback(new Action<dynamic>((dynamic e) =>
                            {
                                using ((IDisposable)e)
                                {
                                    site.asSite.undoMgr.removeEventListener(
                                        EventListener.afterUndoComplete,
                                        retryThumbnail);
                                    // The handler is registered for both undo and redo completion,
                                    // and whichever fires first removes both registrations so the
                                    // retry runs once.
                                    site.asSite.undoMgr.removeEventListener(
                                        EventListener.afterRedoComplete, retryThumbnail);
                                    retryThumbnail.Dispose();
                                    GetThumbnailBitmap();
                                }
                            }));
                        site.asSite.undoMgr.addEventListener(EventListener.afterUndoComplete, retryThumbnail);
                        site.asSite.undoMgr.addEventListener(EventListener.afterRedoComplete, retryThumbnail);
                    }
                    else if (site.inUserAction)
                    {
                        // some user actions may be in progress and not covered in above cases
                        retryThumbnail = new Callback(new Action<dynamic>((dynamic e) =>
                            {
                                using ((IDisposable)e)
                                {
                                    site.asSite.undoMgr.removeEventListener(
                                        EventListener.afterEndUserAction,
                                        retryThumbnail);
                                    retryThumbnail.Dispose();
                                    // Re-entering runs every check again, including cancellation,
                                    // which may have been set while waiting.
                                    GetThumbnailBitmap();
                                }
                            }));
                        site.asSite.undoMgr.addEventListener(EventListener.afterEndUserAction, retryThumbnail);
                    }
                    else
                    {
                        // Runs when the page item delivers the bitmap; the bitmap is disposed on
                        // every path through it.
                        Action<Obj> cb = new Action<Obj>((Obj bitmap) =>
                        {
                            using (bitmap)
                            {
                                // If the task was cancelled while the fetch was pending, the
                                // node's image is left unchanged but the callback is still cleaned
                                // up and completion still reported.
                                if (!mCancelled)
                                {
                                    // The pixels are read from a rectangle at 0,0 of the thumbnail
                                    // size, so a 120 by 90 size yields 120 × 90 × 4 = 43200 bytes
                                    // in the 32-bit ARGB layout used below.
                                    using (Atom pixelsAtom = bitmap.GetProperty(BitmapProperty.bitmapData))
                                    using (Obj bitmapData = Obj.Wrap(pixelsAtom))
                                    using (Obj rect = (Obj)(Wrapper)new AS.flash.geom.Rectangle(0f, 0f, (float)bitmapSize.x, (float)bitmapSize.y))
                                    using (Atom bitmapPixels = bitmapData.CallMethod(BitmapMethod.getPixels, rect))
                                    using (ByteArray pixels = new ByteArray(bitmapPixels))
                                        {
                                        byte[] bytes = pixels.data;

                                            mNode.mThumbnailGenerated = true;
                                            
                                            // The previous image is disposed before it is
                                            // replaced.
                                            if (mNode.mThumbnailImage != null) mNode.mThumbnailImage.Dispose();

                                        // if you get sharpening issues here, try RGB instead of ARGB
                                        mNode.mThumbnailImage = new Image((int)bitmapSize.x, (int)bitmapSize.y, PixelLayout.k32ARGB_Straight, bytes);
                                            // Medium anti-aliasing and interpolation apply when
                                            // the thumbnail is drawn at a scale other than its
                                            // bitmap size.
                                            mNode.mThumbnailImage.antiAliasPolicy = Image.AntiAliasPolicy.kMed;
                                            mNode.mThumbnailImage.interpolationPolicy = Image.InterpolationPolicy.kMed;

                                        // Invalidate marks the node for redraw so the new
                                        // thumbnail appears.
                                        mNode.Invalidate();
                                    }
                                }

                                // The stored callback is disposed and cleared after its single
                                // use, before completion is reported.
                                mThumbnailUpdatedCallback.Dispose(); mThumbnailUpdatedCallback = null;
                                mComplete();
                            }
                        });

                        // The callback is held in a field while the request is outstanding, and
                        // the reply handler releases it.
                        mThumbnailUpdatedCallback = new Callback(cb);
                        mNode.mPagePageItem.getUpdatedThumbnail(bitmapSize.x, bitmapSize.y, mThumbnailUpdatedCallback);
                    }
                }
                else
                {
                    mComplete();
                }
            }

            #endregion
        }

        #endregion
    }
    
    #endregion
}
