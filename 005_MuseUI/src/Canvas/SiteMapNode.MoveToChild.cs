/*
 * Handles another page dropped onto this site-map node, all within one user action on the site. A
 * dropped master page is not moved; a new page is created under this node's page and given that
 * master. Any other page, or its duplicate, has its site node moved to the end of this node's
 * sub-pages.
 */
using System;
using System.Linq;

using Common;
using Common.UI;

using MuseCore;
using MuseCore.Framework;
using MuseCore.Site;

using Rendition = MuseCore.Site.SiteRendition;

namespace MuseUI.Canvas
{
    /// <summary>
    /// Represents a Page in the Site Map.
    /// </summary>
    partial class SiteMapNode : DropTargetContainerView
    {
        private void MoveToChild(dynamic otherPage, bool duplicate)
                {
                    var theSite = MuseCore.Site.Site.Wrap((Common.Actionscript.Obj)(mPagePageItem as dynamic).museSite);
                    bool otherPageIsMasterPage = otherPage.pageIsMasterPage;
                    StrIDS strID = otherPageIsMasterPage ? StrIDS.IDS__SitePlan__Commands__SetMasterPage : StrIDS.IDS__SitePlan__Commands__RearrangePage;

                    // Disposing the user action closes it, including on the early return in the
                    // master-page branch.
                    using (theSite.BeginUserAction(strID, false))
                    {
                        collapsed = false;

                        if (otherPageIsMasterPage)
                        {
                            var newChildPage = theSite.asSite.createNewPage((mPagePageItem as dynamic).parentSiteRendition, "", false, mPagePageItem, -1, false);
                            newChildPage.masterPage = otherPage;

                            FindAndRenamePage(newChildPage, mChildMapNodes);
                            return;
                        }
                        else
                        {
                            if (duplicate)
                            {
                                otherPage = DuplicatePage(otherPage);
                            }

                            var otherNode = otherPage.siteNode.parentNode;
                            // Counted before any removal, so when the page comes from a different
                            // parent this is the append index: 3 sub-pages gives index 3.
                            int siteNodeTotalChildren = mPageNode.subPages.length;
                            // Despite the name, this is the dropped page's index among its current
                            // parent's sub-pages.
                            int mPageNodeIndex = otherNode.subPages.getItemIndex(otherPage.siteNode);

                            // With the same parent, the page moves to the last slot, so index 0 of
                            // 3 sub-pages goes to index 2.
                            if (mPageNode.Equals(otherNode))
                            {
                                // An item is being moved to a position within itself
                                mPageNode.moveSubPageTo(mPageNodeIndex, siteNodeTotalChildren-1);
                            } else {
                                // A page leaving as its rendition's home page first has its file
                                // name fixed up as a non-home page.
                                if (otherPage.Equals(otherPage.parentSiteRendition.homePage))
                                {
                                    MuseCore.Site.SiteNameUtils.FixupNonHomePageFileName(otherPage);
                                }

                                // Delete the page from the other directory
                                otherNode.subPages.removeItemAt(mPageNodeIndex);

                                // Finally, add the page to the new directory
                                mPageNode.subPages.addItemAt(otherPage.siteNode, siteNodeTotalChildren);
                            }
                        }

                        // Only a duplicate is renamed among the child map nodes; a plain move
                        // keeps its name.
                        if (duplicate)
                        {
                            FindAndRenamePage(otherPage, mChildMapNodes);
                        }
                    }
                }
    }
}
