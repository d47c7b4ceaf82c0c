/*
 * Enables cells of the page properties dialog and refreshes their values, depending on whether it
 * edits a page or a master page. Both overrides handle the page-specific cells first and then call
 * the base class.
 */
using AS.com.adobe.muse.pageitem.page;

using System.Diagnostics;

namespace MuseUI
{
    /// <summary>
    /// Dialog for changing a page's (or pagestyle's) properties.
    /// </summary>
    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
    {

        public override void EnableControls()
        {
            if (configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties)
            {
                // Reset is enabled if either the page-level properties or the properties for the
                // current breakpoint `rc` can be reset.
                enable_cell(kResetButton, (PageFacade.CanResetPageProperties(targetPage) || PageFacade.CanResetBreakpointProperties(targetPage, rc)));
            }
            // Minimum width is editable only at the smallest breakpoint, in every configuration.
            enable_cell(kMinWidth, isSmallestBreakpoint);
            
            if (configuration == CONFIGURATION.PageProperties)
            {
                enable_cell(kPageName, targetPage.canEditName());
                // The title is editable only when it isn't tied to the page name and the page
                // allows title edits. The filename below follows the same rule and is also locked
                // on the home page.
                enable_cell(kPageTitle, (!pageTitleSameAsName && targetPage.canEditMetaDataTitle()));
                enable_cell(kPageTitleSameAsName, targetPage.canEditMetaDataTitle());
                enable_cell(kPageFilename, (!(pageFilenameSameAsName || isHomePage) && targetPage.canEditMetaDataFilename()));
                enable_cell(kPageFilenameSameAsName, targetPage.canEditMetaDataFilename());
                // The sitemap option is enabled only while the page is included in export.
                enable_cell(kIncludePageInSitemap, pageIncludedInExport);
                enable_cell(kExportPage, !isHomePage);
            }
            
            base.EnableControls();
        }

        public override void UpdateControls()
        {
            Trace.WriteLine("PagePropertiesDialog.UpdateControls");
            if (configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties)
            {
                updateScrollbarOptionValues();
            }
            if (configuration == CONFIGURATION.MasterPageProperties)
            {
                // The master's title prefix and suffix are copied from fields into their cells.
                cells[kMasterTitlePrefix].stringValue = titlePrefix;
                cells[kMasterTitleSuffix].stringValue = titleSuffix;
            }
            if (configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties)
            {
                // The favicon editor is refreshed for both pages and master pages.
                faviconEditor.Update();
            }
            base.UpdateControls();
        }
        
    }
}
