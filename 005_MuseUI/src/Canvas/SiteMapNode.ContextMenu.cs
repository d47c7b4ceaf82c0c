/*
 * Builds and shows the right-click menu for one page node in the site map, choosing items by
 * whether the node is a master page and by what the page item and PageFacade allow. Each item's
 * selected handler calls back into this node or into PageFacade, and opening a page is deferred
 * through the site's idle task queue. Non-master pages also get an export toggle and a navigation
 * submenu, and a site with any masters gets a submenu for applying one. The finished menu goes to
 * the base container's DoContextMenu and is disposed once that call returns.
 */
using AS.com.adobe.muse.pageitem.page;
using Common;
using Common.Actionscript;
using Common.UI;
using MuseCore.Framework.Queue;
using System;
 
namespace MuseUI.Canvas
{
  internal partial class SiteMapNode : Common.UI.DropTargetContainerView
  {
    private void ShowContextMenu(Common.Geometry.PointF32 clickPoint)
    {
      using (PopupMenu contextMenu = new PopupMenu())
      {
        // The rendition is dynamic, so masterPages, pages and homePage are resolved at run time.
        dynamic parentSiteRendition = this.mPagePageItem.parentSiteRendition;
        if (this.isMaster)
        {
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__NewMasterPage)).selected += (Action<PopupMenu.Item>) (item => this.CreateSiblingPage(false, false));
        }
        else
        {
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__NewChildPage)).selected += (Action<PopupMenu.Item>) (item => this.CreateChildPage(false));
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__NewSiblingPage)).selected += (Action<PopupMenu.Item>) (item => this.CreateSiblingPage(false, false));
        }
        if (this.mPagePageItem.canDuplicatePage())
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__DuplicatePage)).selected += (Action<PopupMenu.Item>) (item => this.CreateSiblingPage(true, false));
        // Delete is offered only above a minimum count: masters need more than two, so with
        // exactly two master pages the item is left out; ordinary pages need more than one.
        if (this.isMaster ? parentSiteRendition.masterPages.length > 2 : parentSiteRendition.pages.length > 1)
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__DeletePage)).selected += (Action<PopupMenu.Item>) (item => this.DeletePage(false));
        if (this.mPagePageItem.canEditName())
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__RenamePage)).selected += (Action<PopupMenu.Item>) (item => this.BeginEditPageName());
        // Opening is queued as a SwitchPageTask on the site's idle task queue instead of running
        // inside the menu handler.
        contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__OpenPage)).selected += (Action<PopupMenu.Item>) (item => IdleTaskQueue.QueueForSite(MuseCore.Site.Site.Wrap(this.mPagePageItem.museSite)).Add(new SiteMapNode.SwitchPageTask(this)));
        contextMenu.AppendSeparator();
        contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__PageProperties)).selected += (Action<PopupMenu.Item>) (item => PageFacade.OpenPageProperties(this.mPagePageItem));
        if ((bool) PageFacade.CanResetPageProperties(this.mPagePageItem))
          contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__ResetPageProperties)).selected += (Action<PopupMenu.Item>) (item => PageFacade.ResetPagePropertiesAsynch(this.mPagePageItem, null));
        if (!this.isMaster)
        {
          // If TryParse fails, outPolicy stays never, so an unparsable export policy leaves the
          // item unmarked.
          SiteMapNode.ExportPolicy outPolicy = SiteMapNode.ExportPolicy.never;
          PopupMenu.Item export = contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__ExportPage));
          export.selected += (Action<PopupMenu.Item>) (item => this.ToggleExport());
          // Export cannot be toggled on the home page, found by Equals against the rendition's
          // homePage.
          export.enabled = !this.mPagePageItem.Equals(parentSiteRendition.homePage);
          export.marked = Enum.TryParse(this.mPagePageItem.exportPolicy, out outPolicy) && outPolicy == SiteMapNode.ExportPolicy.always;
          // Unlike the TryParse above, Enum.Parse throws if navigationOption is not a
          // PageNavigationType name.
          SiteMapNode.PageNavigationType navigationType = Enum.Parse(typeof (SiteMapNode.PageNavigationType), this.mPagePageItem.navigationOption);
          PopupMenu.Item navigationItem = contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__NavigationSubmenu));
          navigationItem.submenu = new PopupMenu(contextMenu);
          PopupMenu.Item excludeItem = navigationItem.submenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__ExcludeFromNavigation));
          excludeItem.selected += (Action<PopupMenu.Item>) (item => this.ChangeNavigationType(SiteMapNode.PageNavigationType.excludePageTree));
          // The navigation option that matches the current type is shown with a mark.
          excludeItem.marked = navigationType == SiteMapNode.PageNavigationType.excludePageTree;
          PopupMenu.Item withLinkItem = navigationItem.submenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__IncludePageWithHyperlink));
          withLinkItem.selected += (Action<PopupMenu.Item>) (item => this.ChangeNavigationType(SiteMapNode.PageNavigationType.includeWithHyperlink));
          withLinkItem.marked = navigationType == SiteMapNode.PageNavigationType.includeWithHyperlink;
          PopupMenu.Item withoutLinkItem = navigationItem.submenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__Menu__IncludePageNoHyperlink));
          withoutLinkItem.selected += (Action<PopupMenu.Item>) (item => this.ChangeNavigationType(SiteMapNode.PageNavigationType.includeWithoutHyperlink));
          withoutLinkItem.marked = navigationType == SiteMapNode.PageNavigationType.includeWithoutHyperlink;
        }
        if ((bool) (parentSiteRendition.masterPages.length > 0))
        {
          contextMenu.AppendSeparator();
          PopupMenu.Item applyMasterToPage = contextMenu.AppendString(Common.LocStrings.Get(StrIDS.IDS__Page__MastersMenu__Masters));
          applyMasterToPage.submenu = new PopupMenu(contextMenu);
          // The separator goes in first, so the no-master entry inserted at index 0 sits above it
          // and named masters appended later sit below it.
          applyMasterToPage.submenu.AppendSeparator();
          foreach (Atom rawMaster in new AS.Array(parentSiteRendition.masterPages))
          {
            dynamic master = Obj.Wrap(rawMaster);
            if ((bool) PageFacade.CanApplyMasterToPage(this.mPagePageItem, master))
            {
              PopupMenu.Item menuItem = SiteMapNode.kNoneMasterName == master.title ? applyMasterToPage.submenu.AddString(Common.LocStrings.Get(StrIDS.IDS__Page__MastersMenu__NoMaster), 0) : (PopupMenu.Item) applyMasterToPage.submenu.AppendString(master.title);
              // The mark compares underlying atoms, so the entry for the page's current master is
              // checked.
              menuItem.marked = rawMaster.atom == this.mPagePageItem.masterPage.atom.atom;
              // master is declared inside the loop, so each handler captures and applies its own
              // master.
              menuItem.selected += (Action<PopupMenu.Item>) (item => PageFacade.ApplyMasterToPage(this.mPagePageItem, master, null));
            }
          }
        }
        // The base container displays the menu; the using block disposes it after this call
        // returns.
        base.DoContextMenu(clickPoint, contextMenu);
      }
    }
  }
}
