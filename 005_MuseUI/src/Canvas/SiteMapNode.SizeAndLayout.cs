/*
 * Sizes and positions a site map node and its subtree, and manages the node's thumbnail tasks. All
 * nodes share one cell size cached on the parent map. A node's desired size is that cell combined
 * with a child area: leaves are counted along one axis and tree depth along the other, depending
 * on view mode. LayoutChildren sets bounds first, then places the node's own widgets and its
 * sorted child nodes. Thumbnail work runs as tasks on a per-site idle queue, which can be cleared
 * for a whole site or for one node.
 */
using System;
using System.Linq;

using Common.Geometry;
using Common.UI;


using MuseCore;
using MuseCore.Framework.Queue;
using MuseCore.Site;


namespace MuseUI.Canvas
{
	internal partial class SiteMapNode: DropTargetContainerView
	{
		private bool canDelete
		{
			get
			{
				// Deletion needs no pending delete and a live page item. It also needs more than
				// two master pages, or more than one page, so the rendition is never emptied below
				// that.
				return !mDeletePending && mPagePageItem != null && !mPagePageItem.deleted
						&& (isMaster
							? mPagePageItem.parentSiteRendition.masterPages.length > 2
							: mPagePageItem.parentSiteRendition.pages.length > 1);
			}
		}

		public override float desiredWidth
		{
			get
			{
				// In list view children sit to the right of the node, so widths add; in map view
				// they sit below, so the wider of the two wins. For a 100-wide cell and 300-wide
				// children, list gives 400 and map gives 300.
				return viewMode == SiteMap.ViewMode.kList
					? singleNodeWidth + childNodeWidth
					: Math.Max(singleNodeWidth, childNodeWidth);
			}
		}
		
		public override float desiredHeight
		{
			get
			{
				return viewMode == SiteMap.ViewMode.kMap
						? singleNodeHeight + childNodeHeight
						: Math.Max(singleNodeHeight, childNodeHeight);
			}
		}

		public PointF32 singleNodeSize
		{
			get
			{
				if (mParentMap == null)
					return new PointF32();

				// The first node that asks computes the shared size from its own layout's desired
				// size; later nodes read the cache.
				if (!mParentMap.cachedNodeSizeValid)
					return mParentMap.CacheNodeSize(currentNodeLayout.desiredSize);
				else
					return mParentMap.cachedNodeSize;
			}
		}
		
		public float singleNodeWidth
		{
			get { return singleNodeSize.x; }
		}
		
		public float singleNodeHeight
		{
			get { return singleNodeSize.y; }
		}

		// The total size needed to display child nodes, excluding current node.
		public PointF32 childNodeSize
		{
			get
			{
				if (!showChildPages)
					return new PointF32();

				// Depth minus one leaves out this node's own row or column. In map view, 4 leaves,
				// depth 3 and a 100x50 cell give 400x100.
				return viewMode == SiteMap.ViewMode.kMap
						? new PointF32(numLeaves * singleNodeWidth,
							(treeDepth - 1) * singleNodeHeight)
						: new PointF32((treeDepth - 1) * singleNodeWidth,
							numLeaves * singleNodeHeight);
			}
		}

		public float childNodeWidth
		{
			get { return childNodeSize.x; }
		}

		public float childNodeHeight
		{
			get { return childNodeSize.y; }
		}

		public RectF32 childNodeRect
		{
			get
			{
				return viewMode != SiteMap.ViewMode.kMap
						? new RectF32 (singleNodeWidth, 0, width - singleNodeWidth, height)
						: new RectF32 (0, singleNodeHeight, width, height - singleNodeHeight);
			}
		}

		protected override void LayoutChildren()
		{
			// Bounds must be set before widgets are laid out into them.
			UpdateLayout();

			currentNodeLayout.LayoutWidgets(mPageNameEdit, mMasterLabel, mAddPageBeforeButton,
					mAddPageAfterButton, mAddChildPageButton, mDeletePageButton,
					mDiscloseHierarchyButton);

			if (showChildPages)
				mCurrentChildNodeLayout.LayoutWidgets(sortedChildNodes.ToArray());

			UpdateChildVisibility();
		}

		private void UpdateLayout()
		{
			if (viewMode == SiteMap.ViewMode.kMap)
			{
				// In map view the node is centred horizontally above its wider subtree.
				currentNodeLayout.bounds = new RectF32((width - singleNodeWidth) / 2, 0,
						singleNodeWidth, singleNodeHeight);
			}
			else
			{
				currentNodeLayout.bounds = new RectF32 (new PointF32(), singleNodeSize);
			}

			if (showChildPages)
				mCurrentChildNodeLayout.bounds = childNodeRect;
		}
		
		private WidgetLayout currentNodeLayout
		{
			get { return mCurrentNodeLayout; }
			set
			{
				mCurrentNodeLayout = value;
				// Assigning a layout refreshes the UI straight away.
				UpdateUI();
			}
		}

		public static bool IsThumbnailTask (IdleTaskQueue.ITask task)
		{
			return task is ThumbnailQueueTask;
		}

		public static void CancelThumbnailGeneration(Site forSite)
		{
			IdleTaskQueue.QueueForSite(forSite).RemoveIf(
					delegate (IdleTaskQueue.ITask task)
					{
						return task is ThumbnailQueueTask;
					} );
		}

		public void CancelThumbnailGeneration ()
		{
			IdleTaskQueue.QueueForSite ((Site) Site.Wrap (mPagePageItem.museSite)).RemoveIf (
					delegate (IdleTaskQueue.ITask task)
					{
						// Only this node's tasks are removed; thumbnails queued for other nodes
						// stay.
						return task is ThumbnailQueueTask && ((ThumbnailQueueTask) task).IsForNode (this);
					} );
		}

		public void UpdateThumbnailGeneration()
		{
			if (forceThumbnailGeneration)
				GetThumbnailBitmap();

			// Walks the whole subtree so every node can start its forced thumbnail.
			if (mChildMapNodes != null)
			{
				foreach (SiteMapNode child in mChildMapNodes)
					child.UpdateThumbnailGeneration();
			}
		}

		public void RefreshThumbnail ()
		{
			if (showThumbnail)
			{
				// Because of delayed generation, also refresh the thumbnail when there is no aperture defined.
				if (!aperture.IsEmpty () || forceThumbnailGeneration)
					GetThumbnailBitmap ();
			}
		}
	}
}
