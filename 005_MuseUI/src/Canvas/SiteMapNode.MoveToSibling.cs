/*
 * Handles a page dropped before or after this site-map node, all inside one user action so it
 * undoes as one step. If a master page is dropped on a regular page, it creates a new page that
 * uses that master. Otherwise it optionally duplicates the dropped page, then either reorders the
 * master-page list or moves the page among regular pages. Pages that are new or duplicated are
 * then renamed against siblingNodes.
 */
using MuseCore.Site;
using Common;
using Common.Actionscript;
using Common.UI;
using MuseUI;
using MuseCore;

namespace MuseUI.Canvas
{
	partial class SiteMapNode : DropTargetContainerView
	{
		private void MoveToSibling(dynamic otherPage, bool duplicate, bool after)
		{
			var site = Site.Wrap((Obj)mPagePageItem.museSite);
			bool isMaster = otherPage.pageIsMasterPage;
			// A master dropped onto a non-master node creates a page, so it is labelled as a
			// duplicate rather than a rearrange.
			StrIDS undoDescr = (duplicate || (isMaster && !this.isMaster)) ?
			                   StrIDS.IDS__SitePlan__Commands__DuplicatePage :
			                   StrIDS.IDS__SitePlan__Commands__RearrangePage;
			using(site.BeginUserAction(undoDescr, false)) {
				if(isMaster && !this.isMaster) {
					// create a new site page that uses the dropped master page
					int siblingIndex = mPageNode.parentNode.subPages.getItemIndex(mPageNode) + (after ? 1 : 0);

					// The new page goes under this node's parent at this node's index, or at the
					// index after it.
					var otherMasterSiteRendition = site.asSite.createNewPage(mPagePageItem.parentSiteRendition, "", false, mPageNode.parentNode.page, siblingIndex, false, false);
					otherMasterSiteRendition.masterPage = otherPage;

					FindAndRenamePage(otherMasterSiteRendition, siblingNodes);
				} else {
					if(duplicate) {
						otherPage = DuplicatePage(otherPage);
					}
					if(isMaster) {
						// reorder the master pages
						var masterSite = mPagePageItem.parentSiteRendition;
						int fromIndex = masterSite.masterPages.getItemIndex(otherPage);
						int siblingIndex = masterSite.masterPages.getItemIndex(mPagePageItem) + (after ? 1 : 0);
						// Removing the item first shifts later indices down by one: moving index 1
						// to after index 3 gives 4, which is corrected to 3.
						if(fromIndex < siblingIndex) { --siblingIndex; }
						masterSite.masterPages.removeItemAt(fromIndex);
						masterSite.masterPages.addItemAt(otherPage, siblingIndex);
					} else {
						// move page from one place to another
						var toParent = mPageNode.parentNode;
						int fromIndex = otherPage.siteNode.parentNode.subPages.getItemIndex(otherPage.siteNode);
						int siblingIndex = toParent.subPages.getItemIndex(mPageNode) + (after ? 1 : 0);
						bool sameParentSite = toParent.Equals(otherPage.siteNode.parentNode);

						// The shift only applies when the page leaves the same list it is inserted
						// into.
						if(fromIndex < siblingIndex && sameParentSite) {
							--siblingIndex;
						}

						if(sameParentSite) {
							toParent.moveSubPageTo(fromIndex, siblingIndex);
						} else {
							// A home page that moves under another parent has its file name fixed
							// up as a non-home page.
							if(otherPage.Equals(otherPage.parentSiteRendition.homePage)) {
								SiteNameUtils.FixupNonHomePageFileName(otherPage);
							}
							otherPage.siteNode.parentNode.subPages.removeItemAt(fromIndex);
							toParent.subPages.addItemAt(otherPage.siteNode, siblingIndex);
						}
					}
					if(duplicate) {
						FindAndRenamePage(otherPage, siblingNodes);
					}
				}
			}
		}
	}
}
