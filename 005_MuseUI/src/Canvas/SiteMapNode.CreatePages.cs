/*
 * Adds a new or duplicated page beside or beneath this site-map node. Each add runs inside one
 * user action on the site, and the resulting page is passed to FindAndRenamePage together with the
 * node list it belongs in. Master pages are handled as their own list, with their own action
 * names.
 */
using Common;
using Common.Actionscript;
using Common.UI;
using MuseCore;
using MuseCore.Site;




namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : DropTargetContainerView
	{
        private void CreateSiblingPage(bool duplicate, bool before)
        {
            var site = Site.Wrap((Obj)(mPagePageItem as dynamic).museSite);
            var actionName = duplicate ? StrIDS.IDS__SitePlan__Commands__DuplicatePage : StrIDS.IDS__SitePlan__Commands__NewPage;
            // For master pages this replaces the action name chosen above.
            if (isMaster) actionName = duplicate ? StrIDS.IDS__SitePlan__Commands__DuplicatePageAsMaster : StrIDS.IDS__SitePlan__Commands__NewMasterPage;
            using (site.BeginUserAction(actionName, false))
            {
                // Master pages have no parent node, so the parent page passed on is null.
                var parentNode = isMaster ? null : (mPageNode as dynamic).parentNode;
                var page = isMaster ? null : parentNode.page;
                var siteRendition = (mPagePageItem as dynamic).parentSiteRendition;
                int idx = isMaster ? siteRendition.masterPages.getItemIndex(mPagePageItem) : parentNode.subPages.getItemIndex(mPageNode);
                // For a node at index 2, inserting before uses 2 and inserting after uses 3.
                if (!before) idx++;
                var newPage = (site.asSite as dynamic).createNewPage(siteRendition, "", isMaster, page, idx, duplicate, !before);
                FindAndRenamePage(newPage, siblingNodes);
            }
        }

        private void CreateChildPage(bool duplicate)
        {
            var site = Site.Wrap((Obj)(mPagePageItem as dynamic).museSite);
            using (site.BeginUserAction(StrIDS.IDS__SitePlan__Commands__NewChildPage, false))
            {
                // Expands this node before the child is created.
                collapsed = false;
                // The current page item becomes the parent, and the index is -1.
                var newPage = (site.asSite as dynamic).createNewPage((mPagePageItem as dynamic).parentSiteRendition, "", false, mPagePageItem, -1, duplicate);
                FindAndRenamePage(newPage, mChildMapNodes);
            }
        }
	}
}
