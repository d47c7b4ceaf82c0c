/*
 * Holds the page-width, margin, padding and breakpoint-selection logic of the page properties
 * dialog. applyProperties writes the scrolling options and the smallest breakpoint's minimum width
 * to the page, then lets the base class apply the rest. updatePageWidthValidRange sets the allowed
 * ranges of the numeric fields from the breakpoint range, margins and padding.
 * setupBreakpointChoices builds the breakpoint menu once and records where the target breakpoint
 * sits in it. That index is later read by GetTargetBreakpointIndex and replaced by
 * onActiveBreakpointChanged, which also rebuilds the responsive context and refreshes the cells.
 */
#region Using directives

using System.Collections.Concurrent;
using System;
using System.Diagnostics;
#endregion

namespace MuseUI
{
    using AS.com.adobe.muse.pageitem.responsive;
    using AS.com.adobe.muse.framework;
    using Common;
    using Common.Actionscript;
    using Common.Drawbot;
    using Common.UI;
    using System.Net.NetworkInformation;
    using Common.Utils;
    using AS.com.adobe.muse;

    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
    {

        /// <summary>
        /// used to error trap breakpoint actions
        /// </summary>

        protected override void applyProperties()
        {
            // Scrolling options are written only for page and master page configurations; other
            // configurations leave them untouched on the page.
            if ((configuration == CONFIGURATION.PageProperties) || (configuration == CONFIGURATION.MasterPageProperties))
            {
                targetPage.scrollingVertOption = scrollingVertOption;
                targetPage.scrollingHorzOption = scrollingHorzOption;
            }

            // Only the smallest breakpoint sends a minimum width; for a single fixed breakpoint it
            // is sent only when editing site properties.
            if (isSmallestBreakpoint)
            {
                // No need to pass the min width again if it is a single fixed breakpoint 
                if (!singleFixedBP || configuration == CONFIGURATION.SiteProperties)
                {
                    // Update the min width of browser size to be used to identify the breakpoint 
                    ResponsiveBreakpointFacade.SetMinPageSize(targetPage, affectedLayoutWidget, minWidth, true);
                }
                
            }

            // The base apply runs after the page-specific values above have been written.
            base.applyProperties();
        }

        public override void HandleAction(string actionName, Common.UI.any_regular_t actionValue)
        {
            Trace.WriteLine("PagePropertiesDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);

            ACTION theAction;
            // Names that are null, empty or not members of ACTION are dropped here and never reach
            // the base handler.
            if (actionName != null && actionName.Length > 0 && Common.Utils.EnumUtils.TryGetEnumValue<ACTION>(actionName, out theAction))
            {
                switch (theAction)
                {
                    case ACTION.pageprop_reset:
                        // onResetPage runs inside the recenterer's using block, so the recenterer
                        // is disposed after the reset even if the reset throws.
                        using (LayoutWidgetRecenterer objectHolderHolder = new LayoutWidgetRecenterer(affectedLayoutWidget, targetBreakpoint))
                        {
                            onResetPage();
                        }
                        break;

                    default:
                        // Every other recognized action is handled by the base class.
                        base.HandleAction(actionName, actionValue);
                        break;
                }
            }
        }

        protected override void updatePageWidthValidRange()
        {
            base.updatePageWidthValidRange();

            // Width taken by the horizontal margins and padding plus 20; e.g. margins 10 and 10
            // with padding 5 and 5 give 50, and the minimum becomes Math.Max(50, 200) = 200.
            int defaultMaxWidth = 20 + leftMargin + rightMargin + leftPadding 
                + rightPadding;
            int defaultMinWidth = Math.Max(defaultMaxWidth, 200);

            // With a single fixed breakpoint only the page width minimum and the min-width maximum
            // are set; no page width maximum is set here.
            if (singleFixedBP)
            {
                cells[kPageWidth].AsWidget<NumericTextEdit>().minValue = defaultMinWidth; 
                cells[kMinWidth].AsWidget<NumericTextEdit>().maxValue = 150001;
            }
            else
            {
                // The maximum stays 0 when this is not the largest breakpoint and the range has no
                // positive maximum.
                int bpMaxPageWidth = 0;
                if (!isLargestBreakpoint && breakpointWidthRangeMax > 0)
                {
                    bpMaxPageWidth = breakpointWidthRangeMax;
                }
                else if (isLargestBreakpoint)
                {
                    bpMaxPageWidth = 150001;
                }
                cells[kPageWidth].AsWidget<NumericTextEdit>().maxValue = bpMaxPageWidth;

                if (breakpointWidthRangeMin > 0)
                {
                    // Non-smallest breakpoints keep 24 above minWidth; e.g. range minimum 480 and
                    // minWidth 470 give Math.Max(480, 494) = 494.
                    defaultMinWidth = Math.Max(breakpointWidthRangeMin, minWidth + (isSmallestBreakpoint ? 0 : 24));
                    cells[kPageWidth].AsWidget<NumericTextEdit>().minValue = defaultMinWidth;
                }

                Trace.WriteLine("updatePageWidthValidRange: bpWidth: max:" + bpMaxPageWidth + ", min:" + defaultMinWidth);

                // Example: maxWidth 1000 on a non-smallest breakpoint gives 1000 - 25 + 1 = 976 as
                // the largest allowed min width.
                int maxMinWidth = maxWidth - (isSmallestBreakpoint ? 0 : 25) + 1;
                cells[kMinWidth].AsWidget<NumericTextEdit>().maxValue = maxMinWidth;
                Trace.WriteLine("updatePageWidthValidRange: minWidth: max:" + maxMinWidth);
            }

            // update left/right padding
            int availableWidth = GetPageWidthForPaddingAndMarginValidation() - (leftMargin + leftPadding + rightMargin + rightPadding + 20);
            Trace.WriteLine("updatePageWidthValidRange: available Width:" + availableWidth);

            // availableWidth is the page width left after margins, padding and 20; e.g. 960 - (10
            // + 20 + 10 + 20 + 20) = 880. When it is zero or negative each limit falls back to the
            // current value, so the field cannot grow.
            int maxLeftPadding = 0;
            int maxRightPadding = 0;
            // Centered padding splits the spare width between both sides; with 880 spare and left
            // padding 20 the left maximum is 440 + 20 = 460.
            if (centerPaddingHorizontally == PagePropertyState.ON)
            {
                maxLeftPadding = availableWidth > 0 ? (availableWidth / 2) + leftPadding : leftPadding;
                maxRightPadding = availableWidth > 0 ? (availableWidth / 2) + rightPadding : rightPadding;
            } else
            {
                maxLeftPadding = availableWidth > 0 ? (availableWidth) + leftPadding : leftPadding;
                maxRightPadding = availableWidth > 0 ? (availableWidth) + rightPadding : rightPadding;
            }
            cells[kLeftPadding].AsWidget<NumericTextEdit>().maxValue = maxLeftPadding;
            cells[kRightPadding].AsWidget<NumericTextEdit>().maxValue = maxRightPadding;
            Trace.WriteLine("updatePageWidthValidRange: padding(L,R):" + maxLeftPadding + ", " + maxRightPadding);

            // Constrained margins share one maximum, derived from availableWidth and the top
            // margin, applied to all four sides.
            if (cells[kConstrainMargin].boolValue)
            {
                int maxMargin = availableWidth > 0 ? (availableWidth / 2) + topMargin : topMargin;
                cells[kTopMargin].AsWidget<NumericTextEdit>().maxValue = maxMargin;
                cells[kLeftMargin].AsWidget<NumericTextEdit>().maxValue = maxMargin;
                cells[kBottomMargin].AsWidget<NumericTextEdit>().maxValue = maxMargin;
                cells[kRightMargin].AsWidget<NumericTextEdit>().maxValue = maxMargin;
                Trace.WriteLine("updatePageWidthValidRange: constrained margin:" + maxMargin);
            }
            else
            {
                // Unconstrained top and bottom margins do not affect width, so they get a fixed
                // 150000 ceiling; left and right grow only by the spare width.
                int maxTopMargin = 150000;
                int maxLeftMargin = availableWidth > 0 ? (availableWidth) + leftMargin : leftMargin;
                int maxBottomMargin = 150000;
                int maxRightMargin = availableWidth > 0 ? (availableWidth) + rightMargin : rightMargin;
                cells[kTopMargin].AsWidget<NumericTextEdit>().maxValue = maxTopMargin;
                cells[kLeftMargin].AsWidget<NumericTextEdit>().maxValue = maxLeftMargin;
                cells[kBottomMargin].AsWidget<NumericTextEdit>().maxValue = maxBottomMargin;
                cells[kRightMargin].AsWidget<NumericTextEdit>().maxValue = maxRightMargin;
                Trace.WriteLine("updatePageWidthValidRange: margins:(L,R)" + maxLeftMargin + ", " + maxRightMargin);
            }
        }

        protected override void updatePageWidthLabels()
        {
            // The first label reads as maximum page width when the layout is fluid and as minimum
            // page width otherwise.
            string label1 = Common.LocStrings.Get(fluidLayout == PagePropertyState.ON ? StrIDS.IDS__Dialogs__Site__max_page_width_label : StrIDS.IDS__Dialogs__Site__min_page_width_label);
            cells[kMinPageWidthLabel].stringValue = label1;

            string label2 = Common.LocStrings.Get(StrIDS.IDS__Dialogs__Site__page_width_label);
            cells[kMaxPageWidthLabel].stringValue = label2;
        }

        protected void setupBreakpointChoices()
        {
            // The flag is set before building, so the menu is built once per dialog and later
            // calls return at once.
            if (!breakpointChoicesInited)
            {
                breakpointChoicesInited = true;
                {
                    // Add regular breakpoint names to responsive menu
                    breakpointItems = new Common.UI.any_regular_t();

                    using (AS.Array breakpoints = new AS.Array(targetPage.getRegularBreakpoints()))
                    {

                        // More than one regular breakpoint marks the page as having multiple
                        // breakpoints.
                        regularBreakpointCount = breakpoints.length;
                        Trace.WriteLine("setupBreakpointChoices: " + regularBreakpointCount);
                        regularBreakpointIndex = 0;
                        hasMultipleBreakpoints = regularBreakpointCount > 1;

                        for (int index = 0; index < regularBreakpointCount; ++index)
                        {
                            ResponsiveBreakpoint bp = new ResponsiveBreakpoint(breakpoints[index]);
                            Common.UI.any_regular_t itemDict = new Common.UI.any_regular_t();

                            // The target is matched by maxBrowserWidth; if none matches the index
                            // stays 0, and if several match the last one wins.
                            if (bp.maxBrowserWidth == targetBreakpoint.maxBrowserWidth)
                            {
                                regularBreakpointIndex = index;
                            }

                            string name = bp.CalculateLabel();
                            ColorRGBA color = bp.GetBreakpointColor();
                            itemDict.AddDictionaryValueForKey("name", new any_regular_t(name));
                            // Each item's value is its position as a double;
                            // onActiveBreakpointChanged later uses that value as the breakpoint
                            // index.
                            itemDict.AddDictionaryValueForKey("value", new any_regular_t((double)index));
                            itemDict.AddDictionaryValueForKey("color", new any_regular_t(color));
                            breakpointItems.AddArrayItem(itemDict);
                        }
                    }
                }
            }
        }

        override protected int GetTargetBreakpointIndex()
        {
            // Returns the index set by setupBreakpointChoices or by the most recent
            // onActiveBreakpointChanged.
            return this.regularBreakpointIndex;
        }

        protected void UpdateBreakpointLabel(int changedIndex)
        {
            // Nothing is done until setupBreakpointChoices has built the menu items.
            if (breakpointItems == null)
                return;

            // The new name is computed from targetBreakpoint, whatever breakpoint sits at
            // changedIndex.
            string label = targetBreakpoint.CalculateLabel();
            any_regular_t breakpointItemsCell = cells[kBreakpointItems].any_value;
            any_regular_t breakpointItem = breakpointItemsCell.GetArrayItem(changedIndex);

            if (breakpointItem.IsDictionary())
            {
                string oldLabel = breakpointItem.GetDictionaryValueForKey("name").stringValue;

                breakpointItem.AddDictionaryValueForKey("name", new any_regular_t(label));
                string newLabel = breakpointItem.GetDictionaryValueForKey("name").stringValue;

                // Assigning the edited array back to the cell publishes the renamed item.
                cells[kBreakpointItems].any_value = breakpointItemsCell;
            }
        }

        protected void onActiveBreakpointChanged(int cellValue, string cellName)
        {
            Trace.WriteLine("onActiveBreakpointChanged: " + cellValue);
            using (AS.Array breakpoints = new AS.Array(targetPage.getRegularBreakpoints()))
            using (new Common.UI.EveController.MultiCellChange(this))
            {
                // cellValue is the chosen menu item's value, so it indexes the same regular
                // breakpoint list the menu was built from.
                regularBreakpointIndex = cellValue;
                targetBreakpoint = new ResponsiveBreakpoint(breakpoints[regularBreakpointIndex]);

                // The responsive context is rebuilt so later edits apply to the newly chosen
                // breakpoint.
                this.rc = ResponsiveContext.CreateContextForPageAtBreakpoint(targetBreakpoint, targetPage);
                dynamic previousActiveContext = ActiveContext.frontPageCanvas;

                // A layout widget is taken only when a front page canvas exists and the front
                // document is a design view; otherwise no breakpoint is activated.
                Obj previousActiveLayoutWidget = previousActiveContext != null && DocumentManager.IsFrontDocumentADesignView() ? previousActiveContext.layoutWidget : null;

                if (previousActiveLayoutWidget != null)
                {
                    ResponsiveBreakpointFacade.ActivateBreakpoint(targetBreakpoint, previousActiveLayoutWidget, null);
                }

                // Cells refresh inside the MultiCellChange scope, so all updates made here are
                // grouped into one change.
                UpdateCells();
            }
        }
    }
}
