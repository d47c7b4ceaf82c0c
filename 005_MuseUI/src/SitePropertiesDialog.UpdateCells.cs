/*
 * Fills the site properties dialog's cells from stored state: the last panel shown, the alternate
 * layout choices for the active rendition's device, the link styles, and the target page's
 * scrolling and site flags, then passes to the base dialog's UpdateCells.
 */
using Common.UI;
using MuseCore;

namespace MuseUI
{
    public partial class SitePropertiesDialog : ResponsivePropertiesDialog
    {
        public  override void UpdateCells()
        {
            // restore last panel state
            cells[kSiteProps_PanelSwitcher].intValue = (int)SitePropertiesDialog.gLastPanel;
            onPanelSwitch(gLastPanel);

            // alt layout stuff
            setupAltLayoutChoices();
            cells[ResponsivePropertiesDialog.kAltLayoutItems].any_value = altLayoutItems;
            // The chained assignment gives the altLayoutType field and the cell the same device
            // value.
            cells[ResponsivePropertiesDialog.kAltLayoutType].intValue = altLayoutType = (int)activeRendition.device;

            updateRedirect();

            SetupTextLinkStyleChoices();
            // This runs after SetupTextLinkStyleChoices, so the first list entry exists to be
            // selected.
            linkStyleListBox[0].SetSelected(true, true);
    
            this.scrollingVertOption = targetPage.scrollingVertOption;
            this.scrollingHorzOption = targetPage.scrollingHorzOption;
            cells[kAnchorLinksActiveStateEnabled].boolValue = targetPage.museSite.anchorLinksActiveStateEnabled;

            cells[kRoundLineHeight].boolValue = targetPage.museSite.roundLineHeight;
            cells[kUseLegacyTextBaselinePositions].boolValue = targetPage.museSite.useLegacyTextBaselinePositions;
            cells[kMinifyCSS].boolValue = targetPage.museSite.minifyCSS;
            cells[kAsyncWebFonts].boolValue = targetPage.museSite.asyncWebFonts;

            // The base class runs last, after this class's cells are set.
            base.UpdateCells();
        }
    }
}
