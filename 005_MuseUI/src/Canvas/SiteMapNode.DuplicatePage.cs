/*
 * Duplicates a page by cloning it, giving the copy a new title and, when needed, a derived
 * filename, then registering it as a master page or as a regular page under a new persisted site
 * node beside the original.
 */
using System;
using Common.Actionscript;
using Common.UI;
using MuseCore.Site;

namespace MuseUI.Canvas
{
    internal partial class SiteMapNode : DropTargetContainerView
    {
        private dynamic DuplicatePage(dynamic page)
        {
            var parentSiteRendition = page.parentSiteRendition;
            var newNode = page.clone();

            // A copied home page switches to automatic naming with an empty filename, which also
            // skips the explicit filename step below.
            if (page.Equals(parentSiteRendition.homePage))
            {
                //Duplicate homepage
                newNode.metaData.autoPageFilename = true;
                newNode.metaData.pageFilename = "";
            }

            newNode.title = SiteNameUtils.GetDuplicatedPageTitle(page);

            // Only non-master pages with manual filenames get a derived duplicate filename.
            if (!page.pageIsMasterPage && !newNode.metaData.autoPageFilename)
            {
                newNode.metaData.pageFilename = SiteNameUtils.GetDuplicatedPageFileName(page);
            }

            if (page.pageIsMasterPage)
            {
                parentSiteRendition.masterPages.addItem(newNode);
            }
            else
            {
                Obj siteNodeClass = Obj.WrapClass("com.adobe.muse.site.model.SiteNode");
                var siteNode = page.persistContext.newPersist(siteNodeClass);
                var parentNode = page.siteNode.parentNode;

                // Page and node are linked both ways before being added to the parent's subpages
                // and the rendition's page list.
                newNode.siteNode = siteNode;
                siteNode.page = newNode;

                parentNode.subPages.addItem(siteNode);
                parentSiteRendition.pages.addItem(newNode);
            }

            return newNode;
        }
    }
}
