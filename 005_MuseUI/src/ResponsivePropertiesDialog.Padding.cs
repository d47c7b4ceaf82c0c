namespace MuseUI {
    using System;
    using Common.Actionscript;
    using Common.UI;
    using AS.com.adobe.muse.pageitem.responsive;
    using AS.com.adobe.muse.pageitem;
    using System.Diagnostics;

    /// <summary>
    /// Customized properties dialog for master pages.
    /// It contains properties for both min height as well as padding properties.
    /// </summary>
    public abstract partial class ResponsivePropertiesDialog : Common.UI.EveDialogController {
        #region Protected

        /**
         * Called when any of the cells that fall into the category of padding is
         * modified. This validates the page padding and min/max size, ensures that the
         * resulting user input falls into the allowed area. If the user input will
         * result in a padding/margin which will fail the page limits, the function
         * will revert the cell back to its original value.
         *
         * @param cellValue    The current value of the cell being modified
         * @param cellName     The name of the cell being modified */
        private void commitPadding(double cellValue, string cellName) {
            if (cellName == kRightPadding && centerPaddingHorizontally == 1) {
                return;
            }
            using (cellName == kLeftPadding || cellName == kRightPadding
                ? new LayoutWidgetRecenterer(affectedLayoutWidget, targetBreakpoint)
                : null) {
                using (new MultiCellChange(this)) {

                    // See what this is set to, so that if things fail out in the middle,
                    // we can put back the original value.
                    int origValue = cells[cellName].intValue;
                    int value = Math.Max(0, (int)Math.Round(cellValue));
                    int originalAfterLeftPad = 0;

                    cells[cellName].propertyValue = value;
                    cells[cellName].intValue = value;

                    // When centered, the right padding follows the left padding.
                    if (cellName == kLeftPadding && centerPaddingHorizontally == 1) {
                        originalAfterLeftPad = origValue;
                        cells[kRightPadding].propertyValue = value;
                        cells[kRightPadding].intValue = value;
                    }

                    // Now validate the properties; if the validation fails, then we
                    // put the variables back to what the original values were.
                    if (!validatePageDimensions()) {
                        cells[cellName].propertyValue = origValue;
                        cells[cellName].intValue = origValue;

                        if (cellName == kLeftPadding && centerPaddingHorizontally == 1) {
                            cells[kRightPadding].propertyValue = originalAfterLeftPad;
                            cells[kRightPadding].intValue = originalAfterLeftPad;
                        }
                    } else {
                        updatePageWidthValidRange();
                    }

                    applyProperties();
                }
            }
        }

        /// <summary>
        /// Returns the index of the target breakpoint among the page's regular breakpoints.
        /// </summary>
        protected virtual int GetTargetBreakpointIndex() {
            int targetIndex = 0;
            AS.Array breakpoints = new AS.Array(targetPage.getRegularBreakpoints());
            for (int count = breakpoints.length, i = 0; i < count; i++) {
                ResponsiveBreakpoint breakpoint = new ResponsiveBreakpoint(breakpoints[i]);
                if (!breakpoint.hidden && breakpoint.maxBrowserWidth == targetBreakpoint.maxBrowserWidth) {
                    targetIndex = i;
                    break;
                }
            }
            return targetIndex;
        }

        /**
         * Calculates the maximum width that the page settings dialog should use when
         * verifying that margins and padding values are less than that of the page width.
         *
         * The width of the page is dependent on the target breakpoint and the width of
         * the next lower breakpoint. If the layout is fluid, then the width is always
         * the page's max width.
         */
        protected int GetPageWidthForPaddingAndMarginValidation() {
            int pageWidth = maxWidth;
            if (fluidLayout == 1) {
                pageWidth = maxWidth;
            } else {
                int targetIndex = GetTargetBreakpointIndex();
                if (targetIndex == 0) {
                    pageWidth = minWidth;
                } else {
                    AS.Array breakpoints = new AS.Array(targetPage.getRegularBreakpoints());
                    pageWidth = new ResponsiveBreakpoint(breakpoints[targetIndex - 1]).maxBrowserWidth + 1;
                }
            }
            Trace.WriteLine("GetPageWidthForPaddingAndMarginValidation:" + pageWidth);
            return pageWidth;
        }

        private bool validatePaddingAndMargins() {
            // Need enough space to fit the page padding AND personal margins
            // plus a miniumum page size of 20
            int pageWidth = GetPageWidthForPaddingAndMarginValidation();
            return pageWidth >= (20 + leftPadding + rightPadding + leftMargin + rightMargin);
        }

        /**
         * Handler for the min height combo drop down.
         *
         * @param cellValue    The current value of the cell being modified
         * @param cellName     The name of the cell being modified */
        private void onMinHeightChanged(double cellValue, string cellName) {
            // We can do this without any checking, because the field won't
            // let you put in bad values.
            minHeight = Math.Max((int)Math.Round(cellValue), 10 + topMargin + bottomMargin);
            applyProperties();
        }

        private void onCenterHorzPaddingChanged(int cellValue, string cellName) {
            using (new LayoutWidgetRecenterer(affectedLayoutWidget, targetBreakpoint)) {
                using (new MultiCellChange(this)) {
                    int origValue = cells[cellName].intValue;
                    int value = cellValue;
                    int originalRightPadding = rightPadding;

                    cells[cellName].propertyValue = value;
                    cells[cellName].intValue = value;

                    // If we are centering, apply the left padding to the right immediately.
                    if (value == 1) {
                        cells[kRightPadding].propertyValue = leftPadding;
                        cells[kRightPadding].intValue = leftPadding;
                    }

                    if (!validatePageDimensions()) {
                        cells[cellName].propertyValue = origValue;
                        cells[cellName].intValue = origValue;
                        // Don't forget to revert back to original right padding!
                        cells[kRightPadding].propertyValue = originalRightPadding;
                        cells[kRightPadding].intValue = originalRightPadding;
                    } else {
                        targetPage.setRightPadding(rightPadding, rc.obj.atom);
                        targetPage.setCenterHorizontally(centerPaddingHorizontally, rc.obj.atom);
                        updatePageWidthValidRange();
                    }

                    this.updateHorzPaddingPopupIcon();

                    this.EnableControls();
                }
            }
        }

        /**
         * A handler function which equalizes the margins on all four sides.
         * This function gets called whenever the user clicks the constrain
         * margin chain button.  All the other controls involved in controlling
         * margins are synchronized to this one.
         * @param cellValue  The current value of the cell being modified
         * @param cellName The name of the cell being modified                       */
        private void onConstrainButtonChanged(bool cellValue, string cellName) {
            if (cellValue) {
                // Force it to use the top, to try to be consistent.
                // Don't check for change, because, we will probably
                // equalize margins to the same values.
                commitMargin(topMargin, kTopMargin);
                applyProperties();
            }
        }

        private void updateChainButtonState() {
            // Conceptually, once you add in any slop, there is no proportion
            // to constrain, so denude the button.
            if (0 != marginSlop) {
                cells[kConstrainMargin].boolValue = false;
            }
            // If we don't have any slop and all the sides are the same, then
            // constrain the margins.
            else if (topMargin == bottomMargin && leftMarginWithSlop == rightMarginWithSlop && topMargin == leftMarginWithSlop) {
                cells[kConstrainMargin].boolValue = true;
            }
            else {
                cells[kConstrainMargin].boolValue = false;
            }
            EnableControls();
        }
        #endregion
    }
}
