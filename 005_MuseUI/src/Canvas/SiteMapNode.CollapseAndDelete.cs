/*
 * Handles a site-map page node's actions and model events. It collapses or expands its page inside
 * a named user action. It deletes the page after an optional confirmation by queuing the removal
 * as an idle task for its site. It refreshes the node when its child-page collection or its page
 * thumbnail changes.
 */
using System;
using Common.Actionscript;
using MuseCore.Site;
using Common;
using Common.UI;
using MuseCore.Framework.Queue;

namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : DropTargetContainerView
	{
		private void CollapsePage(bool value)
		{
			// Set first, so that the node's own change coming back from the model does not queue another step.
			mCollapsed = value;
			// The collapsed flag is written inside a user action named for either the collapse or
			// the expand command.
			using (Site.Wrap((Obj)mPagePageItem.museSite).BeginUserAction(value ? StrIDS.IDS__SitePlan__Commands__CollapsePage : StrIDS.IDS__SitePlan__Commands__ExpandPage, false))
			{
				mPageNode.collapsed = value;
			}
			
			// The tooltip offers the opposite action, so a collapsed page shows the expand tip.
			mDiscloseHierarchyButton.toolTipID = mCollapsed ? StrIDS.IDS__SitePlan__Tooltips__ExpandPageTooltip : StrIDS.IDS__SitePlan__Tooltips__CollapsePageTooltip;
			
			InvalidateTreeSize();
			UpdateUI();
		}
		
		/// <summary>
		/// Confirms deletion with the user (unless force=true)
		/// </summary>
		/// <param name="force">Whether to delete without confirmation</param>
		private void DeletePage(bool force)
		{

			if (!canDelete)
				return;

			bool deleteConfirmed = true;

			// The alert is skipped when force is true or every layer is empty. Otherwise only OK
			// keeps deleteConfirmed true.
			if (!force &&
				!mPagePageItem.allLayersEmpty)
			{
				// The page contains stuff, show a confirm dialog
				string pgName = mPagePageItem.title;
				deleteConfirmed = Common.UI.Alert.Message(Common.LocStrings.Get(StrIDS.IDS__SitePlan__DeletePageAlert), Common.LocStrings.Get(StrIDS.IDS__SitePlan__DeletePageAlertMessage, new Common.LocStrings.Substitution("title", pgName)), Common.UI.Alert.ResultButtons.kOkCancel, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.Icon.kWarn) == Common.UI.Alert.ResultButtons.kOk;
			}

			if (deleteConfirmed)
			{
				// The deletion happens later through the site's idle queue, and mDeletePending
				// marks the node until then.
				mDeletePending = true;
			
				IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(mPagePageItem, new System.Action<dynamic>((page) =>
				{
					page.museSite.deletePage(page);
				})));
			}
		}
		
		private void ChildPageNodesCollectionChanged(dynamic collectionChangedEvent)
		{
			using (collectionChangedEvent)
			{
				CollectionOp type;
				
				// The event's kind string is parsed by name. An unrecognised name makes Enum.Parse
				// throw.
				type = (CollectionOp) Enum.Parse(typeof(CollectionOp), (string)collectionChangedEvent.kind);
				
				switch(type)
				{
					// Only add, move and remove resync and re-lay out the child nodes; every other
					// kind is ignored.
					case CollectionOp.add:
					case CollectionOp.move:
					case CollectionOp.remove:
						SyncChildNodes();
						LayoutChildren();
						break;
						
					case CollectionOp.reset:
					case CollectionOp.update:
					case CollectionOp.replace:
					default:
						break;
				}
			}
		}
		
		private void PageThumbnailChanged(dynamic thumbnailChangedEvent)
		{
			using (thumbnailChangedEvent)
			using (Obj pageData = (Obj)thumbnailChangedEvent.target)
			{
				// Events for other pages are ignored, with pages compared by atom.
				if (pageData.atom.atom == mPagePageItem.atom.atom)
				{
					// Marks the thumbnail stale. With forceThumbnailGeneration set, a new one is
					// fetched at once.
					mThumbnailGenerated = false;
	
					Invalidate();
					
					if (forceThumbnailGeneration)
					{
						GetThumbnailBitmap();
					}
				}
			}
		}
	}
}
