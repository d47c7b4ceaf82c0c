/*
 * Handles a page dropped onto a site-map node: it classifies the drop into a page gesture, applies
 * a master page at once, or queues a move or copy on the site's idle task queue. It reports the
 * drop effect and whether the event was consumed.
 */
using System;

using MuseCore;
using MuseCore.Framework.Queue;
using MuseCore.Site;

using AS.com.adobe.muse.pageitem.page;


namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : Common.UI.DropTargetContainerView
	{
		protected override bool HandleDrop(Common.Geometry.PointF32 inPt, Common.UI.ReceiveData inRecData, out Common.UI.DropAction outDropEffect)
		{
			bool consumeEvents = false;
			outDropEffect = Common.UI.DropAction.kNone;
			var receivedPage = GetReceivedPage(inRecData);
			if (receivedPage != null)
			{
				{
					// Whether Option/Alt is held is passed to DetermineDrop, and the result is
					// cast to a PageGesture.
					activeDragGesture = (PageGesture)this.DetermineDrop(inPt, Common.UI.ModKey.AreModKeysDown(Common.UI.ModKey.Keys.OPTION_ALT), receivedPage);
					outDropEffect = activeDropAction;
					// Apply is tested as a flag rather than by equality, so any gesture carrying
					// kApply applies the master and skips every move branch.
					if (activeDragGesture.HasFlag(PageGesture.kApply))
					{
						PageFacade.ApplyMasterToPage(mPagePageItem, receivedPage, null);
					}
					else if (activeDragGesture == PageGesture.kMoveToChild)
					{
						// Moves and copies are queued on the site's idle queue instead of running
						// inside the drop handler, and the lambda receives the page through the
						// PageActionTask.
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToChild(page, false);
						})));
					}
					else if (activeDragGesture == PageGesture.kCopyToChild)
					{
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToChild(page, true);
						})));
					}
					else if (activeDragGesture == PageGesture.kMoveBefore)
					{
						// MoveToSibling's flags are (copy, after), so "before" passes false for
						// both.
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToSibling(page, false, false);
						})));
					}
					else if (activeDragGesture == PageGesture.kMoveAfter)
					{
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToSibling(page, false, true);
						})));
					}
					else if (activeDragGesture == PageGesture.kCopyBefore)
					{
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToSibling(page, true, false);
						})));
					}
					else if (activeDragGesture == PageGesture.kCopyAfter)
					{
						IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(receivedPage, new Action<dynamic>((page) =>
						{
							MoveToSibling(page, true, true);
						})));
					}
					// Any received page clears the cursor and consumes the event, even when no
					// branch matched.
					ClearDragCursor();
					consumeEvents = true;
				}
			}

			// Reset on every exit, including drops that carry no page.
			activeDragGesture = PageGesture.kNone;
			return consumeEvents;
		}
	}
}
