/*
 * Keeps a site map node's child views in step with its child pages, and handles mouse input on the
 * node: double-click page switching, right-click menus, dragging and hover state. SyncChildNodes
 * compares child pages with existing child nodes by atom handle, removes and disposes stale nodes,
 * creates missing ones and reports a size change. The mouse handlers share mMouseDown,
 * mMouseDownPt and mDragging: a single left press inside the hit region arms a drag, a move past
 * the threshold starts it, and a click clears the press. NodeSizeChanged reruns the hover logic
 * after the layout changes.
 */
using AS;
using Common;
using Common.Actionscript;
using Common.Geometry;
using Common.UI;
using static Common.UI.DataTypes;
using Microsoft.CSharp.RuntimeBinder;
using MuseCore;
using MuseCore.Framework.Queue;
using MuseCore.Site;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MuseUI.Canvas
{
    partial class SiteMapNode: DropTargetContainerView
    {
        void SyncChildNodes()
        {
            // Nodes and pages are matched by raw atom handle, so a page whose handle already has a
            // node keeps that node.
            List<IntPtr> currentNodePageAtomRefs = mChildMapNodes.Select(node => node.node.atom.atom).ToList();

            HashSet<IntPtr> pageAtomRefs = new HashSet<IntPtr>
                (mChildPageNodes.Select(page => page.atom));

            // Example: existing nodes {A, B} and pages {B, C} give new {C} and removed {A}, while
            // B is left alone.
            HashSet<IntPtr> newPageAtomRefs = new HashSet<IntPtr>(pageAtomRefs.Where(
                atom => !currentNodePageAtomRefs.Contains(atom)));
            
            HashSet<IntPtr> removedPageAtomRefs = new HashSet<IntPtr>(
                currentNodePageAtomRefs.Where(atom => !pageAtomRefs.Contains(atom)));

            List<SiteMapNode> deletedChildNodes = mChildMapNodes.Where(node =>
                removedPageAtomRefs.Contains(node.node.atom.atom)).ToList();

            List<Atom> pagesForNewNodes = mChildPageNodes.Where(atom => 
                newPageAtomRefs.Contains(atom.atom)).ToList();

            // Each stale node is hidden and detached from both the display list and the child-node
            // bookkeeping before it is disposed.
            foreach (SiteMapNode deletedNode in deletedChildNodes)
            {
                deletedNode.visible = false;
                base.RemoveChild(deletedNode);
                RemoveChildNode(deletedNode);
                deletedNode.Dispose();
            }

            foreach (Atom newPageNode in pagesForNewNodes)    
            {
                CreateChildNode(newPageNode);
            }

            // Listeners hear about a size change only when a node was actually added or removed.
            if (deletedChildNodes.Any() || pagesForNewNodes.Any())
                desiredSizeChanged(this, desiredWidth, desiredHeight);
        }
        
        bool NodeClicked(Widget thiz, int x, int y, Widget.MouseButton button, int clickCount)
        {
            bool result = false;
            // List view hit-tests against the button exclusion region, and other views hit-test
            // against the thumbnail region.
            var exclusionRegion = viewMode == SiteMap.ViewMode.kList ? 
                currentNodeLayout.buttonExclusionRegion : currentNodeLayout.thumbnailRegion;
                
            RectF32 toolbarBounds = currentNodeLayout.nameBounds;
            PointF32 mousePt = new PointF32(x, y);

            // Any click ends a pending press, so a later move cannot start a drag.
            mMouseDown = false;

            if (exclusionRegion.Contains(mousePt) &&
                !toolbarBounds.Contains(mousePt) && 
                button == Widget.MouseButton.kLeft &&
                clickCount == 2)
            {
                if (mSuspendToolTips == null)
                    mSuspendToolTips = new SuspendToolTips(this);

                // The switch is queued as an idle task for the page's site instead of running
                // inside the handler, and tooltips are suspended first, with the suspender created
                // only once.
                IdleTaskQueue.QueueForSite(MuseCore.Site.Site.Wrap(mPagePageItem.museSite)).Add(new SwitchPageTask(this));
                result = true;
            }
                        
            return result;
        }

        bool NodeMouseDown(Widget thiz, int x, int y, Widget.MouseButton button, int clickCount)
        {
            bool result = false;
            var exclusionRegion = viewMode == SiteMap.ViewMode.kList ? 
                currentNodeLayout.buttonExclusionRegion : currentNodeLayout.thumbnailRegion;            

            PointF32 mousePt = new PointF32(x, y);

            if (exclusionRegion.Contains(mousePt))
            {
                if (button == Widget.MouseButton.kRight && clickCount == 1)
                {                                        
                    ShowContextMenu(mousePt);
                }
                else if (button == Widget.MouseButton.kLeft && clickCount == 1)
                {
                    mMouseDownPt = mousePt;
                    mMouseDown = true;
                }

                // Any press inside the region is reported as handled, including other buttons and
                // click counts.
                result = true;
            }

            return result;
        }

        bool NodeMouseMove(Widget thiz, int x, int y)
        {
            bool result = false;
            PointF32 mousePt = new PointF32(x, y);

            showButtons = currentNodeLayout.bounds.Contains(mousePt);
            mouseOverThumb = currentNodeLayout.thumbnailBounds.Contains(mousePt);

            // A move of more than 4 units from the press starts a drag. For example, a press at
            // (10,10) and a move to (13,14) is 5 units away, so the drag starts.
            if (mMouseDown && mousePt.DistanceTo(mMouseDownPt) > 4 && !mDragging)
            {
                RectF32 bounds = currentNodeLayout.thumbnailBounds;

                mDragging = true;

                using (SendData data = base.BeginDrag())
                {
                    // The payload is the page item's atom handle, widened to a long and encoded as
                    // 8 bytes.
                    data.AddBytes(TransferType.Muse_PagePageItem,
                        BitConverter.GetBytes((long)(mPagePageItem.atom.atom)));

                    // The image offset keeps the thumbnail at the same place relative to the
                    // pointer.
                    data.SetDragImageVisual(typeof(DragVisual), bounds.size,
                        bounds.topLeft - mousePt, this);

                    data.DoDragAndDrop(DropAction.kMove | DropAction.kCopy | DropAction.kLink);
                    
                    // Both flags are cleared once DoDragAndDrop returns.
                    mDragging = false;
                    mMouseDown = false;
                    
                    result = true;
                }

            }

            // Hovering the thumbnail counts as handled even when no drag starts.
            return mouseOverThumb || result;
        }

        void NodeSizeChanged(Widget thiz)
        {
            // Hover state is recomputed at the current pointer because the layout bounds may have
            // moved under it.
            PointF32 mousePt = mousePosition;
            
            if (currentNodeLayout.bounds.Contains(mousePt))
            {
                NodeMouseMove(this, (int)mousePt.x, (int)mousePt.y);
            }
            else
            {
                showButtons = false;
                mouseOverThumb = false;
            }                
        }        
    }    
}
