/*
 * Prepares the page properties dialog for one page by recording its rendition, target breakpoint
 * and home or master status, then loading either metadata or SEO settings according to the
 * configuration, and opens a set-page-properties user action on the site.
 */
namespace MuseUI
{
    using AS.com.adobe.muse.pageitem.responsive;
    using Common.Actionscript;
    using Common.Utils;
    using MuseCore.Site;
    using System;
    using Common;

    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
    {

        public PagePropertiesDialog(MuseCore.Site.Site site, Obj page, ResponsiveContext responsiveContext, ResponsiveBreakpoint breakpointToTarget, ResponsivePropertiesDialog.CONFIGURATION configType) : base(site, page, responsiveContext, configType)
        {
            this.activeRendition = SiteRendition.Wrap(this.targetPage.parentSiteRendition);
            this.targetBreakpoint = breakpointToTarget;
            // A page is the home page only when it equals its own rendition's home page.
            this.isHomePage = this.targetPage.Equals(this.targetPage.parentSiteRendition.homePage);
            this.isMasterPage = this.targetPage.pageIsMasterPage;
            if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.MasterPageProperties)
            {
                // A page without metadata gets a default object.
                this.metaDataObject = (null != this.targetPage.metaData) ? this.targetPage.metaData : this.targetPage.getDefaultMetaDataObject();
            }
            if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.PageProperties)
            {
                // Missing SEO settings fall back to the page's defaults.
                this.seoSettings = (null != this.targetPage.seoSettings) ? this.targetPage.seoSettings : this.targetPage.getDefaultPageSEOSettings();
                // Any export policy other than always-export leaves this false.
                this.pageIncludedInExport = this.targetPage.exportPolicy == EnumUtils.StringValue(ExportPolicyKind.ALWAYS_EXPORT);
            }
        }

        private FaviconEditor faviconEditor { get; set; }

        protected override void beginUserAction()
        {
            this.userAction = this.targetSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__SetPageProperties, true);
        }
    }
}
