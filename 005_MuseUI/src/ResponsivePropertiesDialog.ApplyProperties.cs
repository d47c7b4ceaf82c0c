/*
 * Pushes the dialog's edited layout values onto the target page and breakpoint, maps a rendition's
 * device to a localized label, and builds and applies the site resolution choices. applyProperties
 * writes margins, grid and footer settings through the targetPage setters, then padding and width
 * through ResponsiveBreakpointFacade, and ends with EnableControls. setupResolutionChoices fills
 * siteResolutionItems once, guarded by resolutionsInited, with items whose value is their index in
 * supportedResolutions. onResolutionChanged uses that index to pick from the same list and
 * restores siteResolution from the page when the confirmation callback reports false.
 */
using System;
using MuseCore;
using Common;
using Common.UI;
using Common.Actionscript;
using AS.com.adobe.muse.pageitem.responsive;
using System.Diagnostics;

namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        protected virtual void applyProperties()
        {
            double halfMarginSlop = marginSlop / 2.0;
            // Splits marginSlop between the two sides, with the extra 0.6 sending an odd unit to
            // the left: slop 3 gives half 1.5, so left gets Floor(2.1)=2 and right gets
            // Floor(1.5)=1; slop 4 gives 2 and 2.
            double leftMarginValue = leftMargin + Math.Floor(halfMarginSlop + 0.6);
            double rightMarginValue = rightMargin + Math.Floor(halfMarginSlop);

            targetPage.setMinHeight(minHeight, rc.obj.atom);
            targetPage.setLeftMargin(leftMarginValue, rc.obj.atom);
            targetPage.setRightMargin(rightMarginValue, rc.obj.atom);
            targetPage.setTopMargin(topMargin, rc.obj.atom);
            targetPage.setBottomMargin(bottomMargin, rc.obj.atom);
            targetPage.setNumberColumns(numColumns, rc.obj.atom);
            targetPage.setColumnGap(columnGap, rc.obj.atom);
            targetPage.setCenterHorizontally(centerPaddingHorizontally, rc.obj.atom);
            // The page setter takes the sticky footer flag as 1 or 0 rather than a bool.
            targetPage.setStickyFooter(stickyFooter ? 1 : 0, rc.obj.atom);

            ResponsiveBreakpointFacade.SetPaddingForBreakpoint(targetBreakpoint,
                                                               affectedLayoutWidget,
                                                               topPadding,
                                                               leftPadding,
                                                               bottomPadding,
                                                               rightPadding);
            // A single fixed breakpoint outside SiteProperties changes the breakpoint's page
            // width. NewSite and SiteProperties (even with singleFixedBP) set the minimum page
            // size instead. Any other configuration leaves the width untouched.
            if (singleFixedBP && (configuration != CONFIGURATION.SiteProperties))
            {
                ResponsiveBreakpointFacade.ChangeBreakpointPageWidthForDialog(targetBreakpoint, affectedLayoutWidget, minWidth);
            }
            else if (configuration == CONFIGURATION.NewSite || configuration == CONFIGURATION.SiteProperties)
            {
                ResponsiveBreakpointFacade.SetMinPageSize(targetPage, affectedLayoutWidget, minWidth, true);
            }

            // Runs after all writes so control enablement reflects the values just applied.
            EnableControls();
        }

        protected string getAltLayoutLocalizedName(MuseCore.Site.SiteRendition altLayout)
        {
            /*  EDGE-57292: I've used the enum of rendition's devices
             *  because since this dialog supports the default layout
             *  as well and there is a different string for it,
             *  the responsive ruler's textbox doesn't always
             *  represent the altLayout object.
             *  */
            switch (altLayout.device)
            {
                // Unknown devices fall through to the default branch and get the Desktop label.
                case MuseCore.Site.SiteRendition.Device.DESKTOP: // Desktop
                    return LocStrings.Get(StrIDS.IDS__SiteRenditionTypes__Desktop);
                case MuseCore.Site.SiteRendition.Device.TABLET: // Tablet
                    return LocStrings.Get(StrIDS.IDS__SiteRenditionTypes__Tablet);
                case MuseCore.Site.SiteRendition.Device.PHONE: // Phone
                    return LocStrings.Get(StrIDS.IDS__SiteRenditionTypes__Phone);
                default:
                    return LocStrings.Get(StrIDS.IDS__SiteRenditionTypes__Desktop);
            }
        }

        protected void setupResolutionChoices()
        {
            // The list is built only on the first call, so later changes to supportedResolutions
            // are not picked up here.
            if (!resolutionsInited)
            {
                resolutionsInited = true;
                Trace.WriteLine("setupResolutionChoices: ");

                siteResolutionItems = new any_regular_t();
                var resList = targetSite.supportedResolutions;
                for (int i = 0, n = (int)resList.length; i < n; ++i)
                {
                    string name = (string)Common.Actionscript.Obj.Wrap(resList[i])["label"];
                    any_regular_t item = new any_regular_t();
                    item.AddDictionaryValueForKey("name", new any_regular_t(name));
                    // The value is the list position stored as a double; onResolutionChanged
                    // indexes supportedResolutions with it, so item order must match that list.
                    item.AddDictionaryValueForKey("value", new any_regular_t((double)i));
                    siteResolutionItems.AddArrayItem(item);
                }
            }
        }

        protected int getCurrentSiteResolutionIndex()
        {
            // The page's resolution id is what gets written back into siteResolution, the same
            // cell the index-valued items feed.
            return targetPage.museSite.resolution.id;
        }

        protected void onResolutionChanged(int cellValue)
        {
            Trace.WriteLine("onResolutionChange: " + cellValue);

            // Only a false status does anything here: the selection is reset to the page's current
            // resolution.
            var callback = new Common.Actionscript.Callback(new Action<bool>((bool status) =>
            {
                Trace.WriteLine("onResolutionChange callback: " + status);
                if (!status)
                {
                    // the controller controlls itself. It would not be good idea to set element's value
                    // to a controller that is changing a value.. try it :)
                    using (new EveController.MultiCellChange(this))
                        siteResolution = getCurrentSiteResolutionIndex();
                }
            }));
            var resList = targetSite.supportedResolutions;
            // cellValue is used directly as the index into the same supportedResolutions list that
            // setupResolutionChoices enumerated.
            MuseCore.Site.SiteResolutionUtils.SetResolutionForSiteWithConfirmation(targetSite, Common.Actionscript.Obj.Wrap(resList[cellValue]), callback);
            EnableControls();
        }
    }
}
