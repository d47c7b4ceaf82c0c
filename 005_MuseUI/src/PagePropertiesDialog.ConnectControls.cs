/*
 * Wires the dialog's named cells to handlers, choosing which cells to hook by the dialog's
 * configuration. Each delegate reads the cell's generic value as an int, string or bool and
 * forwards it, mostly with the cell name, to a matching on…Changed method. The breakpoint cell is
 * hooked whatever the configuration. The panel switcher and both scrolling options are hooked for
 * page and master page properties. Metadata fields, 100-character limits and page naming, sitemap,
 * export and menu cells then differ by configuration, and base.ConnectControls runs last.
 */
using System.Diagnostics;
using Common.UI;
namespace MuseUI
{
    public partial class PagePropertiesDialog
    {
        public override void ConnectControls()
        {
            Trace.WriteLine("PagePropertiesDialog.ConnectControls");
        // Hooked before any configuration check, so breakpoint changes reach
        // onActiveBreakpointChanged in every configuration, passing the value as an int with the
        // cell name.
        cells[kBreakpointIndex].changed += delegate(string cellName, any_regular_t cellValue)
        {
            traceChangedCallback(cellName);
            onActiveBreakpointChanged(cellValue.intValue, cellName);
        }
        ;
        // Only the two properties configurations get panel switching and scrolling options; any
        // other configuration skips this block.
        if ((configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties))
        {
            cells[kPagePropPanelSwitcher].changed += delegate(string cellName, any_regular_t cellValue)
            {
                // The integer is cast straight to PANEL without a range check, so the switcher's
                // values must line up with the enum's numbering.
                onPanelSwitch((PANEL) cellValue.intValue);
            }
            ;
        // Both scroll directions share onScrollbarOptionChanged, and the cell name passed along
        // tells the handler which direction changed.
        cells[kScrollingVertOption].changed += delegate(string cellName, any_regular_t cellValue)
        {
            traceChangedCallback(cellName);
            onScrollbarOptionChanged(cellValue.intValue, cellName);
        }
        ;
        cells[kScrollingHorzOption].changed += delegate(string cellName, any_regular_t cellValue)
        {
            traceChangedCallback(cellName);
            onScrollbarOptionChanged(cellValue.intValue, cellName);
        }
        ;
        }
        // Master pages expose head HTML plus a title prefix and suffix, while plain pages expose
        // description, keywords and head HTML; each routes its string to onMetaDataFieldChanged
        // with the cell name.
        if (configuration == CONFIGURATION.MasterPageProperties)
        {
            cells[kMetadataHTMLForHead].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
            cells[kMasterTitlePrefix].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
            cells[kMasterTitleSuffix].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
        }
        else if (configuration == CONFIGURATION.PageProperties)
        {
            cells[kMetadataDescription].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
            cells[kMetadataKeywords].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
            cells[kMetadataHTMLForHead].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMetaDataFieldChanged(cellValue.stringValue, cellName);
            }
            ;
        }
        // The limits are set on the TextEdit widget behind each cell through its TextEditBase
        // view; for example a 120-character prefix cannot be typed past 100.
        if (configuration == CONFIGURATION.MasterPageProperties)
        {
            ((TextEditBase) cells[kMasterTitlePrefix].AsWidget<TextEdit>()).maxChars = 100;
            ((TextEditBase) cells[kMasterTitleSuffix].AsWidget<TextEdit>()).maxChars = 100;
        }
        else if (configuration == CONFIGURATION.PageProperties)
        {
            // Page name, title and filename each pass their text to their own handler, and the two
            // same-as-name checkboxes pass a bool.
            cells[kPageName].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onPageNameChanged(cellValue.stringValue, cellName);
            }
            ;
        ((TextEditBase) cells[kPageName].AsWidget<TextEdit>()).maxChars = 100;
        cells[kPageTitle].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onPageTitleChanged(cellValue.stringValue, cellName);
            }
            ;
        ((TextEditBase) cells[kPageTitle].AsWidget<TextEdit>()).maxChars = 100;
        cells[kPageTitleSameAsName].changed += delegate(string cellName, any_regular_t cellValue)
        {
            onPageTitleSameAsNameChanged(cellValue.boolValue, cellName);
        }
        ;
            cells[kPageFilename].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onPageFilenameChanged(cellValue.stringValue, cellName);
            }
            ;
        cells[kPageFilenameSameAsName].changed += delegate(string cellName, any_regular_t cellValue)
        {
            onPageFilenameSameAsNameChanged(cellValue.boolValue, cellName);
        }
        ;
        // Sitemap and export handlers receive only the bool, without the cell name.
        cells[kIncludePageInSitemap].changed += delegate(string cellName, any_regular_t cellValue)
        {
            onIncludePageInSitemapChanged(cellValue.boolValue);
        }
        ;
        cells[kExportPage].changed += delegate(string cellName, any_regular_t cellValue)
        {
            onExportPageChanged(cellValue.boolValue);
        }
        ;
        cells[kIncludePageInSitemap].changed += delegate(string cellName, any_regular_t cellValue)
        {
            onIncludePageInSitemapChanged(cellValue.boolValue);
        }
        ;
            // The menu option arrives as a plain int, not cast to an enum here.
            cells[kNavMenuOptions].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onNavMenuOptionChanged(cellValue.intValue);
            }
            ;
        }
        // Runs after every configuration-specific subscription above.
        base.ConnectControls();
        }
    }
}
