/*
 * Tears down a site-map node and handles its drag feedback. DoDispose cancels thumbnail work and
 * releases the thumbnail image. It then detaches each callback from the page item, its master
 * page, the page node and the child collection, disposes those objects, unhooks child nodes and
 * parent-map events, and calls the base last. Drag feedback turns the active gesture flags into a
 * cursor.
 */
using System.Linq;

namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : Common.UI.DropTargetContainerView
	{
		/// <summary>
		/// Returns true only for a non-null argument that Equals the held page item, so null always
		/// yields false.
		/// </summary>
		public bool IsPage( Common.Actionscript.Obj pagePageItem) { if ( pagePageItem != null && pagePageItem.Equals(mPagePageItem)) 
			{
				return true;
			}
			return false; ;} 
		protected override void DoDispose()
		{
			// Thumbnail generation is cancelled before the image it would produce is disposed.
			CancelThumbnailGeneration();
			if ( !ReferenceEquals(mThumbnailImage, null)) 
			{
				mThumbnailImage.Dispose();
				mThumbnailImage = null;
			}
			// Each callback is removed from its source, then disposed and nulled, so a second
			// dispose skips every block.
			if ( mChildPageNodesCollectionChangedCallback!=null) 
			{
				((dynamic)mChildPageNodes).removeEventListener(SiteMapNode.EventListener.collectionChange, mChildPageNodesCollectionChangedCallback);
				mChildPageNodesCollectionChangedCallback.Dispose();
				mChildPageNodesCollectionChangedCallback = null;
			}
			if ( mPageThumbnailChangedCallback!=null) 
			{
				mPagePageItem.removeEventListener("PageItem.PageThumbnailStale", mPageThumbnailChangedCallback);
				mPageThumbnailChangedCallback.Dispose();
				mPageThumbnailChangedCallback = null;
			}
			if ( mMasterPagePropertyChangedCallback!=null) 
			{
				// The master-page listener is removed only while a master page exists, but the
				// callback is disposed either way.
				if ( mPagePageItem.masterPage != null)
					mPagePageItem.masterPage.removeEventListener(SiteMapNode.EventListener.propertyChange, mMasterPagePropertyChangedCallback);
				mMasterPagePropertyChangedCallback.Dispose();
				mMasterPagePropertyChangedCallback = null;
			}
			if ( mPagePropertyChangedCallback!=null) 
			{
				mPagePageItem.removeEventListener(SiteMapNode.EventListener.propertyChange, mPagePropertyChangedCallback);
				mPagePropertyChangedCallback.Dispose();
				mPagePropertyChangedCallback = null;
			}
			if ( mPageNodePropertyChangedCallback!=null) 
			{
				// The listener removals above dereference mPageNode and mPagePageItem, so they
				// must run before those fields are disposed and nulled below.
				mPageNode.removeEventListener(SiteMapNode.EventListener.propertyChange, mPageNodePropertyChangedCallback);
				mPageNodePropertyChangedCallback.Dispose();
				mPageNodePropertyChangedCallback = null;
			}
			if ( mPageNode!=null) 
			{
				mPageNode.Dispose();
				mPageNode = null;
			}
			if ( mPagePageItem!=null) 
			{
				mPagePageItem.Dispose();
				mPagePageItem = null;
			}
			if ( mChildPageNodes!=null) 
			{
				mChildPageNodes.Dispose();
				mChildPageNodes = null;
			}
			// Child nodes are only unsubscribed here; they are not disposed and the list is kept.
			if ( mChildMapNodes!=null && mChildMapNodes.Any()) 
			{
				foreach ( var childNode in mChildMapNodes ) 
				{
					childNode.desiredSizeChanged -= mChildNodeSizeChangedListener;
					childNode.mouseMoved -= mChildNodeMouseMovedListener;
				}
			}
			if ( mThumbSizeChangedListener!=null) 
			{
				// Handlers on the parent map are removed so the map no longer holds this node.
				mParentMap.thumbSizeChanged -= mThumbSizeChangedListener;
				mThumbSizeChangedListener = null;
			}
			if ( mShowMasterBadgeChangedListener!=null) 
			{
				mParentMap.showMasterBadgesChanged -= mShowMasterBadgeChangedListener;
				mShowMasterBadgeChangedListener = null;
			}
			if ( mShowThumbnailsChangedListener!=null) 
			{
				mParentMap.showThumbnailsChanged -= mShowThumbnailsChangedListener;
				mShowThumbnailsChangedListener = null;
			}
			base.DoDispose();
		}
		protected override bool WantsDragDropEvents()
		{
			return true;
		}

		protected void SetDragFeedback()
		{
			// Flags are tested in the order copy, move, apply, and the first match wins:
			// kCopy|kMove gives kPointerCopy, and no flag gives kNoDrop.
			var feedback =
				activeDragGesture.HasFlag( SiteMapNode.PageGesture.kCopy ) ? Common.UI.Widget.CursorID.kPointerCopy :
				activeDragGesture.HasFlag( SiteMapNode.PageGesture.kMove ) ? Common.UI.Widget.CursorID.kPointerMove :
				activeDragGesture.HasFlag( SiteMapNode.PageGesture.kApply ) ? Common.UI.Widget.CursorID.kPointerSelect :
				Common.UI.Widget.CursorID.kNoDrop;
			SetDragCursor( feedback );
		}
		protected void ClearDragFeedback()
		{
			ClearDragCursor();
		}

		public bool ForwardDragEnter(Common.Geometry.PointF32 inPt,  Common.UI.ReceiveData inRecData, out Common.UI.DropAction outDropEffect )
		{
			// The inPt argument is not used; the drag enter is handled at the bottom-right corner
			// of the current layout bounds.
			return HandleDragEnter( currentNodeLayout.bounds.bottomRight, inRecData, out outDropEffect );
		}
	}
}
