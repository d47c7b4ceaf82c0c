/*
 * Loads the responsive layout settings of the target page into the dialog's fields and cells, then
 * refreshes the controls. It finds the breakpoint matching the current browser width and reads the
 * margins, columns, padding and sticky footer for rc.obj.atom. It then fills the language,
 * resolution and web font character set choices, but only for the configurations that show them.
 * Control update and enabling run last, after every value is set.
 */
using Common.UI;
using Common.Actionscript;

using ResponsiveBreakpoint = AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint;
using ResponsiveBreakpointFacade = AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpointFacade;

namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        public virtual void UpdateCells()
        {
            // The breakpoint is picked by rc.browserWidth, so fluidLayout reflects the breakpoint
            // in effect at the current width: 1 when its page width is squishy, 0 otherwise.
            ResponsiveBreakpoint bp = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(targetPage, rc.browserWidth, targetPage);
            fluidLayout = bp.squishyPageWidth ? 1 : 0;

            //set initial layout values
            leftMargin = ResponsiveBreakpointFacade.getLeftMargin(targetPage, rc.obj.atom);
            rightMargin = ResponsiveBreakpointFacade.getRightMargin(targetPage, rc.obj.atom);
            topMargin = ResponsiveBreakpointFacade.getTopMargin(targetPage, rc.obj.atom);
            bottomMargin = ResponsiveBreakpointFacade.getBottomMargin(targetPage, rc.obj.atom);
            numColumns = ResponsiveBreakpointFacade.getNumberColumns(targetPage, rc.obj.atom);
            columnGap = ResponsiveBreakpointFacade.getColumnGap(targetPage, rc.obj.atom);
            minHeight = ResponsiveBreakpointFacade.getMinHeight(targetPage, rc.obj.atom);

            topPadding = ResponsiveBreakpointFacade.getTopPadding(targetPage, rc.obj.atom);
            leftPadding = ResponsiveBreakpointFacade.getLeftPadding(targetPage, rc.obj.atom);
            rightPadding = ResponsiveBreakpointFacade.getRightPadding(targetPage, rc.obj.atom);
            bottomPadding = ResponsiveBreakpointFacade.getBottomPadding(targetPage, rc.obj.atom);
            centerPaddingHorizontally = ResponsiveBreakpointFacade.getCenterHorizontally(targetPage, rc.obj.atom);
            // Any nonzero value counts as enabled, so 2 also reads as true.
            stickyFooter = ResponsiveBreakpointFacade.getStickyFooter(targetPage, rc.obj.atom) != 0; //0 is disabled

            // Reset on every refresh, before the page width cells are updated.
            marginSlop = 0;

            updatePageWidthCells();

            // Each choice list is built and stored in its items cell before the index cell selects
            // from it.
            if (configuration != CONFIGURATION.BreakpointProperties)
            {
                // Site Languages
                setupLanguageChoices();
                cells[kSiteLanguageItems].any_value = languageItems;
                // The chained assignment keeps the language field and its cell equal.
                cells[kSiteLanguage].intValue = language = getCurrentLanguageIndex();
                
                // Site Resolution, that is retina vs non-retina.
                setupResolutionChoices();
                cells[kSiteResolutionItems].any_value = siteResolutionItems;
                cells[kSiteResolution].intValue = siteResolution = getCurrentSiteResolutionIndex();
            }
            
            // Only page, master page and site configurations get web font character sets.
            if (configuration == CONFIGURATION.PageProperties ||
                configuration == CONFIGURATION.MasterPageProperties ||
                configuration == CONFIGURATION.SiteProperties)
            {
                setupWebFontCharSetChoices();
                cells[kWebFontCharSetItems].any_value = webFontCharSetItems;
                updateWebFontCharSetChoice(false);
            }

            // Runs after all fields and cells are set, and before EnableControls.
            UpdateControls();
            EnableControls();
        }
    }
}
