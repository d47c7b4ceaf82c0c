/*
 * Refreshes the page properties dialog's cells from the target page at the target breakpoint. It
 * first rebuilds the responsive context, then calls setupActiveLayout and setupBreakpointChoices
 * and copies the fields read after each call into their cells. Metadata, title affixes and head
 * HTML are filled according to whether the dialog shows a master page or a regular page. Page
 * name, title, filename, export and navigation settings are filled for regular pages only. The
 * base class update runs last, after every cell here has been written.
 */
using System.Linq;
using System.Diagnostics;

using Common;
using Common.UI;
using Common.Utils;
using AS.com.adobe.muse;
using AS.com.adobe.muse.pageitem.responsive;

namespace MuseUI
{
    /// <summary>
    /// Class PagePropertiesDialog.
    /// Implements the <see cref="MuseUI.ResponsivePropertiesDialog" />
    /// </summary>
    /// <seealso cref="MuseUI.ResponsivePropertiesDialog" />
    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
        {
            // Copy passed parameters where needed. Update any internal variables. Fetch data from Muse engine. Fill out the cells.
            /// <summary>
            /// Updates the cells.
            /// </summary>
            public override void UpdateCells()
            {
                Trace.WriteLine("PagePropertiesDialog.UpdateCells");

                //update the responsive context
                rc = ResponsiveContext.CreateContextForPageAtBreakpoint(targetBreakpoint, targetPage);

                // For any other configuration the master-page cell keeps whatever value it already
                // had.
                if (configuration == CONFIGURATION.MasterPageProperties || configuration == CONFIGURATION.PageProperties)
                {
                    cells[kIsMasterPage].boolValue = (configuration == CONFIGURATION.MasterPageProperties);
                }

                // If the targetPage is an alternate layout, then calculate the appropriate alt layout name and strength.
                setupActiveLayout();

                // These fields are read only after setupActiveLayout has run.
                cells[kHasAltLayouts].boolValue = hasAltLayouts;
                cells[kAltLayoutType].intValue = altLayoutType;
                cells[kAltLayoutName].stringValue = altLayoutName;

                setupBreakpointChoices();
                cells[kBreakpointItems].any_value = breakpointItems;            // Copy breakpoint list to the widget.
                cells[kBreakpointIndex].intValue = regularBreakpointIndex;      // Copy current selection to the widget.
                cells[kHasMultipleBreakpoints].boolValue = hasMultipleBreakpoints;

                // With three regular breakpoints, index 0 gives smallest true and largest false,
                // and index 2 gives largest true. With a single breakpoint, both are true.
                isSmallestBreakpoint = (regularBreakpointIndex == 0);
                isLargestBreakpoint = (regularBreakpointIndex == regularBreakpointCount - 1);

                // Runs after the breakpoint index and the edge flags have been set.
                updateValidBreakpointWidthRange();

                if (configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties)
                {
                    scrollingVertOption = targetPage.scrollingVertOption;
                    scrollingHorzOption = targetPage.scrollingHorzOption;
                }

                // Records whether the head HTML cell is shown in its unknown state with the
                // warning text. In that case its value is not written.
                bool mdOverride = false;
                string MetadataPropertyForcedWarningString = LocStrings.Get(StrIDS.IDS__Metadata__metadata_prompt_from_master);
                if (configuration == CONFIGURATION.MasterPageProperties)
                {
                    string masterTitlePrefix, masterTitleSuffix;
                    // The chained assignment starts all three strings as empty, so the cells get
                    // "" when there is no metadata object.
                    string HTMLForHead = masterTitlePrefix = masterTitleSuffix = "";

                    // Clears the warning first, so one left by an earlier update does not stay on
                    // the text area.
                    cells[kMetadataHTMLForHead].AsWidget<TextArea>().unknownStateText = "";
                    if (metaDataObject != null)
                    {
                        HTMLForHead = metaDataObject.headHTML ?? "";

                        masterTitlePrefix = targetPage.titlePrefix ?? "";
                        masterTitleSuffix = targetPage.titleSuffix ?? "";

                        // Also override when the headHTMLString on the targetPage has been set
                        string pageHeadHTML = targetPage.headHTMLString;

                        // Overrides only when the metadata's own head HTML is null or empty and
                        // the page's head HTML string is not. If both are set, the metadata value
                        // is shown.
                        if (string.IsNullOrEmpty(metaDataObject.headHTML) && !string.IsNullOrEmpty(pageHeadHTML))
                        {
                            mdOverride = true;
                            this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().unknownStateText = MetadataPropertyForcedWarningString;
                            this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown = false;
                        }
                    }

                    // The chained assignment stores the affix in both the dialog field and the
                    // cell.
                    cells[kMasterTitlePrefix].stringValue = titlePrefix = masterTitlePrefix;
                    cells[kMasterTitleSuffix].stringValue = titleSuffix = masterTitleSuffix;

                    // Without an override, the text area is marked known again. This undoes an
                    // unknown state left by an earlier update.
                    if (!mdOverride)
                    {
                        this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown = true;
                        cells[kMetadataHTMLForHead].stringValue = HTMLForHead;
                    }
                }
                else if (configuration == CONFIGURATION.PageProperties)
                {
                    string keywords, HTMLForHead;
                    // Defaults every value to "" for the case where the page has no metadata.
                    string metadataDescription = keywords = HTMLForHead = "";
                    this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().unknownStateText = "";
                    if (targetPage.metaData != null)
                    {
                        metadataDescription = targetPage.metaData.description ?? "";
                        keywords = targetPage.metaData.keywords ?? "";
                        HTMLForHead = targetPage.metaData.headHTML ?? "";

                        // Also override when the headHTMLString on the targetPage has been set
                        string pageHeadHTML = targetPage.headHTMLString;

                        // Uses the same override rule as the master branch, applied to the page's
                        // own metadata.
                        if (string.IsNullOrEmpty(targetPage.metaData.headHTML) && !string.IsNullOrEmpty(pageHeadHTML))
                        {
                            mdOverride = true;
                            this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().unknownStateText = MetadataPropertyForcedWarningString;
                            this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown = false;
                        }
                    }

                    // Description and keywords are always written, even when the head HTML is
                    // overridden.
                    cells[kMetadataDescription].stringValue = metadataDescription;
                    cells[kMetadataKeywords].stringValue = keywords;

                    if (!mdOverride)
                    {
                        this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown = true;
                        cells[kMetadataHTMLForHead].stringValue = HTMLForHead;
                    }
                }

                // Starts at the enum's default value and is then filled from the page's navigation
                // option string.
                PageNavigationTypes navType = default(PageNavigationTypes);

                if (configuration == CONFIGURATION.PageProperties)
                {
                    pageName = targetPage.title;
                    cells[kPageName].stringValue = pageName;
                    
                    pageTitleSameAsName = targetPage.metaData.autoPageTitle;
                    cells[kPageTitleSameAsName].boolValue = pageTitleSameAsName;
                    
                    pageFilenameSameAsName = targetPage.metaData.autoPageFilename;
                    cells[kPageFilenameSameAsName].boolValue = pageFilenameSameAsName;

                    // Called after pageName and the two same-as-name flags are updated.
                    calculatePageTitle();
                    calculatePageFilename();

                    cells[kExportPage].boolValue = pageIncludedInExport;
                    // Checked only if the page is exported and the SEO settings include it in the
                    // sitemap. A page left out of export is unchecked here whatever the SEO
                    // setting is.
                    cells[kIncludePageInSitemap].boolValue = (pageIncludedInExport && seoSettings.includeInSitemapXML);
                    EnumUtils.TryGetEnumValue<PageNavigationTypes>(targetPage.navigationOption, out navType);
                    cells[kNavMenuOptions].intValue = (int)navType;
                }

                // Runs after all cells above have been filled.
                base.UpdateCells();
            }
        }
}
