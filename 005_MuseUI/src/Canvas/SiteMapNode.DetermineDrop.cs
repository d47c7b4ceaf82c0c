/*
 * Works out what dropping a dragged page on this site map node would do. The result combines a
 * position (before, after, child or apply-master) with copy or move. A drop counts only when the
 * dragged page belongs to the same site as this node and the point falls inside the node's layout
 * bounds. Those bounds are stretched along one axis to this view's full height or width. The
 * chosen gesture then goes through the duplicate, move and master-apply checks, and any failed
 * check turns it into kNone.
 */
using System;
using Common.UI;
using Common.Geometry;
using MuseCore;
using MuseCore.Site;
using Common.Actionscript;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse;

using NativeEvent = global::System.Object;
using MuseUI.Canvas;

namespace MuseUI.Canvas {
    internal partial class SiteMapNode : DropTargetContainerView {
        //////////////////////////////////////////////////////////////////////
        //
        //  Drag and drop
        //
        //////////////////////////////////////////////////////////////////////

        private PageGesture DetermineDrop(PointF32 dropPt, bool copyPage, dynamic draggingPagePageItem) {
            // Flags are ORed in below, so every path that adds nothing leaves the result as kNone.
            PageGesture pageGesture = PageGesture.kNone;

            // Dropping a page from a different site gives no gesture at all.
            var museSite = MuseCore.Site.Site.Wrap((Obj)mPagePageItem.museSite);
            if (museSite.Equals((Obj)draggingPagePageItem.museSite)) {
                bool dropPageIsMaster = draggingPagePageItem.pageIsMasterPage;

                RectF32 adjustedBounds = currentNodeLayout.bounds;

                // In list view only the horizontal extent of the layout limits the hit test; its
                // top and bottom become 0 and this view's height.
                if (viewMode == SiteMap.ViewMode.kList) {
                    adjustedBounds.top = 0;
                    adjustedBounds.bottom = bounds.height;
                }
                else {
                    adjustedBounds.left = 0;
                    adjustedBounds.right = bounds.width;
                }

                if (adjustedBounds.ContainsInclusive(dropPt)) {
                    // A master may be dropped on any node, but an ordinary page may only be
                    // dropped on a non-master node.
                    if (dropPageIsMaster || !isMaster) {
                        bool isGermaneMaster = dropPageIsMaster && isMaster;
                        bool isGermanePage = !dropPageIsMaster && !isMaster;
                        // This case is a master dragged onto an ordinary page.
                        bool isChildOfParent = dropPageIsMaster && !isMaster;

                        RectF32 dropArea = new RectF32();
                        if (viewMode == SiteMap.ViewMode.kList) {
                            dropArea = currentNodeLayout.buttonExclusionRegion;

                            // Inside the button region's horizontal span, vertical position
                            // decides the gesture. For example, with top 10 and bottom 30, y 5
                            // gives kBefore, y 35 gives kAfter, and y 20 gives apply or child.
                            if (dropPt.x > dropArea.left && dropPt.x < dropArea.right) {
                                if (dropPt.y <= dropArea.top)
                                    pageGesture |= PageGesture.kBefore;
                                else if (dropPt.y >= dropArea.bottom)
                                    pageGesture |= PageGesture.kAfter;
                                else if (isChildOfParent || isGermaneMaster)
                                    pageGesture |= PageGesture.kApply;
                                else if (isGermanePage)
                                    pageGesture |= PageGesture.kChild;
                            }
                            else if (dropPt.x >= dropArea.right && dropPt.y > dropArea.top && dropPt.y < dropArea.bottom && !isMaster)
                                pageGesture |= PageGesture.kChild;
                            else if (isChildOfParent && mParentMapNode == null)
                                pageGesture |= PageGesture.kAfter;
                        }
                        else {
                            // Thumbnail view mirrors list view with the axes swapped. Left or
                            // right of the thumbnail means before or after, and below it (on a
                            // non-master node) means child.
                            dropArea = currentNodeLayout.thumbnailRegion;

                            if (dropPt.y > dropArea.top && dropPt.y < dropArea.bottom) {
                                if (dropPt.x <= dropArea.left)
                                    pageGesture |= PageGesture.kBefore;
                                else if (dropPt.x >= dropArea.right)
                                    pageGesture |= PageGesture.kAfter;
                                else if (isChildOfParent || isGermaneMaster)
                                    pageGesture |= PageGesture.kApply;
                                else if (isGermanePage)
                                    pageGesture |= PageGesture.kChild;
                            }
                            else if (dropPt.y >= dropArea.bottom && dropPt.x > dropArea.left && dropPt.x < dropArea.right && !isMaster)
                                pageGesture |= PageGesture.kChild;
                            else if (isChildOfParent && mParentMapNode == null)
                                pageGesture |= PageGesture.kAfter;

                        }

                        // Apply never combines with copy or move. Even when no position flag was
                        // set, the gesture still gets kCopy or kMove here. A master dropped on a
                        // page without apply is always copied.
                        if (!pageGesture.HasFlag(PageGesture.kApply)) {
                            if (copyPage || isChildOfParent)
                                pageGesture |= PageGesture.kCopy;
                            else
                                pageGesture |= PageGesture.kMove;
                        }

                        // Each failed check replaces the whole gesture with kNone rather than
                        // removing one flag.
                        if (pageGesture.HasFlag(PageGesture.kCopy) && !draggingPagePageItem.canDuplicatePage())
                            pageGesture = PageGesture.kNone;

                        // The position flags chosen above go with the gesture, so the relationship
                        // check sees where the page would land.
                        if (pageGesture.HasFlag(PageGesture.kMove) && !CanMoveToRelationship(draggingPagePageItem, pageGesture))
                            pageGesture = PageGesture.kNone;

                        // Only an apply gesture reaches this check, with this node's page passed
                        // first and the dragged page second.
                        if (pageGesture.HasFlag(PageGesture.kApply) &&
                            !PageFacade.CanApplyMasterToPage(mPagePageItem, draggingPagePageItem))
                        {
                            pageGesture = PageGesture.kNone;
                        }
                    }
                }
            }

            // The caller receives kNone when the drop is refused or lands outside the node.
            return pageGesture;
        } // DetermineDrop
    } // class SiteMapNode
} // namespace MuseUI.Canvas
