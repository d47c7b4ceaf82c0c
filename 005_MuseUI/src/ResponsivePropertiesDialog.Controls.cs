/*
 * Keeps the responsive page, site, master and breakpoint properties dialog in sync with its
 * fields. ConnectControls hooks each cell's changed event to a handler that writes the new value,
 * runs validatePageDimensions, restores the old values if the check fails, and then calls
 * applyProperties. UpdateControls pushes the stored fields back into the cells, including the
 * margin slop, then recomputes page widths and their valid ranges through updatePageWidthCells.
 * The handlers share fields such as the margins, minWidth, maxWidth, configuration and
 * singleFixedBP, so each edit is checked against the current values of all the others. CloseOnOk
 * ends the pending userAction if it is still begun, and CloseOnCancel rolls it back.
 */
using System;

using AS.com.adobe.muse.pageitem.responsive;

using MuseCore;

using Common;
using Common.Utils;
using Common.UI;

using FormulaNamespace = System;

namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        /// <summary>
        /// Picks the displayed minimum and maximum widths, writes them to the cells, and then
        /// refreshes ranges, visibility, enabled state, labels and tips. The site configuration
        /// reads both widths from targetPage. Other configurations ask ResponsiveBreakpointFacade
        /// for values based on targetBreakpoint.
        /// </summary>
        protected void updatePageWidthCells()
        {
            if (ResponsivePropertiesDialog.CONFIGURATION.SiteProperties == configuration)
            {
                minWidth = targetPage.minPageWidth;
                maxWidth = targetPage.maxPageWidth;
            }
            else
            {
                minWidth = ResponsiveBreakpointFacade.GetDisplayValueForBreakpointMinPageWidth(targetBreakpoint);
                // Relies on the CONFIGURATION ordering: every value at or after PageProperties
                // takes this branch. When the layout is fixed (fluidLayout 0), the maximum shown
                // is the breakpoint location rather than its page width.
                if (configuration >= CONFIGURATION.PageProperties && fluidLayout == 0)
                {
                    maxWidth = ResponsiveBreakpointFacade.GetDisplayValueForBreakpointLocation(targetBreakpoint);
                }
                else
                {
                    maxWidth = ResponsiveBreakpointFacade.GetDisplayValueForBreakpointPageWidth(targetBreakpoint);
                }
            }

            // updatePageWidthValidRange below reads the minWidth and maxWidth fields assigned
            // above, so the range update has to follow these assignments.
            cells[ResponsivePropertiesDialog.kPageWidth].intValue = maxWidth;
            cells[ResponsivePropertiesDialog.kMinWidth].intValue = minWidth;

            // if we've never been at "Edit offset" before, we might not have the right
            // values as the range limits for the min/max
            // as of 11/26/13, this is only relevant in the Breakpoint dialog,
            // in the other dialogs the values are updated using data from the store.
            updatePageWidthValidRange();

            // MAX-10029 - Min Page Width field disappear when switching Fluid PW to on
            if (fluidLayout == 0 && ResponsivePropertiesDialog.CONFIGURATION.BreakpointProperties == configuration)
            {
                // The cell and its label are hidden together so that no label is left showing
                // without its field.
                hide_cell(ResponsivePropertiesDialog.kMinWidth, true);
                hide_cell_label(ResponsivePropertiesDialog.kMinWidth, true);
            }

            if (configuration >= CONFIGURATION.PageProperties)
            {
                // The page width cell is disabled when there is only a single fixed breakpoint. In
                // that case onPageWidthChanged redirects edits to the min width anyway.
                enable_cell(ResponsivePropertiesDialog.kPageWidth, !singleFixedBP);
            }

            updatePageWidthLabels();
            updatePageWidthTips();
        }

        #region Responders to dialog builder controller events

        /// <summary>
        /// Writes the name of the changed cell to the diagnostics trace. Every handler below calls
        /// it except the web font charset handler.
        /// </summary>
        protected void traceChangedCallback(string cellName)
        {
            System.Diagnostics.Trace.WriteLine("changedCallback: " + cellName);
        }

        /// <summary>
        /// Each handler reads the cell value in the type its target method takes: intValue for
        /// popups and flags, doubleValue for numeric edits, boolValue for checkboxes. All four
        /// margin cells share commitMargin, and all four padding cells share commitPadding. Column
        /// count and column gap share onValidatedPropertyChanged, so all of these edits are checked
        /// by validatePageDimensions.
        /// </summary>
        public override void ConnectControls()
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.ConnectControls");

            cells[ResponsivePropertiesDialog.kFluidLayout].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onFluidLayoutChanged(cellValue.intValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kPageWidth].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onPageWidthChanged(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kNumColumns].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onValidatedPropertyChanged(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kColumnGap].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onValidatedPropertyChanged(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kMinHeight].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onMinHeightChanged(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kMinWidth].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onMinPageWidthChanged(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kConstrainMargin].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onConstrainButtonChanged(cellValue.boolValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kLeftMargin].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitMargin(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kRightMargin].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitMargin(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kBottomMargin].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitMargin(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kTopMargin].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitMargin(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kTopPadding].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitPadding(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kBottomPadding].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitPadding(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kLeftPadding].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitPadding(cellValue.doubleValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kRightPadding].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.commitPadding(cellValue.doubleValue, cellName);
            };

        cells[ResponsivePropertiesDialog.kCenterPaddingHorizontally].changed += (cellName, cellValue) =>
        {
            this.traceChangedCallback(cellName);
            this.onCenterHorzPaddingChanged(cellValue.intValue, cellName);
        };

        // PageOrBreakpoint specific controls
        if (ResponsivePropertiesDialog.CONFIGURATION.BreakpointProperties != configuration)
        {
            // Resolution, language and sticky footer cells are only subscribed outside the
            // breakpoint configuration. UpdateControls skips the resolution and language cells
            // under the same condition.
            cells[ResponsivePropertiesDialog.kSiteResolution].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onResolutionChanged(cellValue.intValue);
            };

            cells[ResponsivePropertiesDialog.kSiteLanguage].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onLanguageChanged(cellValue.intValue, cellName);
            };

            cells[ResponsivePropertiesDialog.kStickyFooter].changed += (cellName, cellValue) =>
            {
                this.traceChangedCallback(cellName);
                this.onStickyFooterChanged(cellValue.boolValue);
            };
        }

        // PageOrMasterOrSite-specifc controls (i.e. Web Fonts)
        if (ResponsivePropertiesDialog.CONFIGURATION.PageProperties == configuration ||
        ResponsivePropertiesDialog.CONFIGURATION.MasterPageProperties == configuration ||
        ResponsivePropertiesDialog.CONFIGURATION.SiteProperties == configuration)
        {
            // MAX-11335 (Unsupported characters don't show when using Web fonts for Korean and Japanese)
            cells[ResponsivePropertiesDialog.kWebFontCharSet].changed += (cellName, cellValue) =>
            {
                // Subscribed only for the page, master and site configurations.
                this.onWebFontCharsetChanged(cellValue.intValue);
            };
        }
        }

        /// <summary>
        /// The order matters here. Margins are first written as plain values. distributeMarginSlop
        /// then computes the left and right margins with slop, and those overwrite the left and
        /// right cells. After that, updatePageWidthCells recomputes widths and ranges, which depend
        /// on the margin fields.
        /// </summary>
        public override void UpdateControls()
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.UpdateControls");

            // update controls
            cells[ResponsivePropertiesDialog.kFluidLayout].intValue = fluidLayout;
            cells[ResponsivePropertiesDialog.kNumColumns].intValue = numColumns;
            cells[ResponsivePropertiesDialog.kColumnGap].intValue = columnGap;
            cells[ResponsivePropertiesDialog.kMinHeight].intValue = minHeight;
            cells[ResponsivePropertiesDialog.kStickyFooter].boolValue = stickyFooter;
            cells[ResponsivePropertiesDialog.kTopMargin].intValue = topMargin;
            cells[ResponsivePropertiesDialog.kBottomMargin].intValue = bottomMargin;
            cells[ResponsivePropertiesDialog.kLeftMargin].intValue = leftMargin;
            cells[ResponsivePropertiesDialog.kRightMargin].intValue = rightMargin;
            cells[ResponsivePropertiesDialog.kCenterPaddingHorizontally].intValue = centerPaddingHorizontally;
            cells[ResponsivePropertiesDialog.kTopPadding].intValue = topPadding;
            cells[ResponsivePropertiesDialog.kBottomPadding].intValue = bottomPadding;
            cells[ResponsivePropertiesDialog.kLeftPadding].intValue = leftPadding;
            cells[ResponsivePropertiesDialog.kRightPadding].intValue = rightPadding;

            // PageOrBreakpoint-specific fields
            if (ResponsivePropertiesDialog.CONFIGURATION.BreakpointProperties != configuration)
            {
                cells[ResponsivePropertiesDialog.kSiteResolution].intValue = siteResolution;
                cells[ResponsivePropertiesDialog.kSiteLanguage].intValue = language;
            }

            // cache margin slop so it doesn't get wiped out by our simple model of language switch
            distributeMarginSlop();
            // Only the left and right margins carry slop. The top and bottom margins keep their
            // stored values.
            cells[ResponsivePropertiesDialog.kLeftMargin].intValue = leftMarginWithSlop;
            cells[ResponsivePropertiesDialog.kRightMargin].intValue = rightMarginWithSlop;

            // The NumericTextEdit widget value is also set directly as a double, alongside the
            // cell's intValue.
            cells[ResponsivePropertiesDialog.kTopMargin].AsWidget<NumericTextEdit>().value = (double)topMargin;
            cells[ResponsivePropertiesDialog.kBottomMargin].AsWidget<NumericTextEdit>().value = (double)bottomMargin;
            cells[ResponsivePropertiesDialog.kLeftMargin].AsWidget<NumericTextEdit>().value = (double)leftMarginWithSlop;
            cells[ResponsivePropertiesDialog.kRightMargin].AsWidget<NumericTextEdit>().value = (double)rightMarginWithSlop;

            updatePageWidthCells();

            this.updateHorzPaddingPopupIcon();

            this.updateChainButtonState();
        }

        /// <summary>
        /// Sets the min width state before the base class enables the rest of the controls.
        /// </summary>
        public override void EnableControls()
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.EnableControls");
            enableMinWidth();

            base.EnableControls();
        }

        #endregion

        /// <summary>
        /// A value of 1 for centerPaddingHorizontally selects the centred icon. Any other value
        /// selects the left-aligned icon.
        /// </summary>
        protected void updateHorzPaddingPopupIcon()
        {
            // Page center mini icons
            horzPaddingPopup.resourceName = centerPaddingHorizontally == 1 ? "SP_PageCenterHori_Sm_N" : "SP_PageLeftHori_Sm_N";
        }
        /// <summary>
        /// The upper bound on the page width widget is applied in every configuration. The lower
        /// bounds are only set for configurations ordered before PageProperties. With a single
        /// fixed breakpoint in the breakpoint configuration, the page width floor is max(20 +
        /// leftMargin + rightMargin, 200). For example, margins of 100 and 120 give max(240, 200) =
        /// 240. Otherwise page width cannot go below minWidth and min width cannot go above
        /// maxWidth, which keeps min ≤ max.
        /// </summary>
        protected virtual void updatePageWidthValidRange()
        {
            cells[ResponsivePropertiesDialog.kPageWidth].AsWidget<NumericTextEdit>().maxValue = 150001d;
            if (this.configuration < CONFIGURATION.PageProperties)
            {
                // MAX - 10160 (Should not allow to set a valid negative width)
                if (this.configuration == CONFIGURATION.BreakpointProperties && this.singleFixedBP)
                {
                    cells[kPageWidth].AsWidget<NumericTextEdit>().minValue = (double)System.Math.Max(20 + leftMargin + rightMargin, 200);
                }
                else
                {
                    cells[kPageWidth].AsWidget<NumericTextEdit>().minValue = (double)minWidth;
                    cells[kMinWidth].AsWidget<NumericTextEdit>().maxValue = (double)maxWidth;
                }
            }
        }
        protected virtual void updatePageWidthLabels()
        {
        }
        /// <summary>
        /// The page width tip switches between fluid and fixed text: a fluidLayout of 1 means
        /// fluid. The min width tip is always the same string.
        /// </summary>
        protected virtual void updatePageWidthTips()
        {
            String pwHintText = (1 == fluidLayout) ? LocStrings.Get(StrIDS.IDS__Dialogs__Site__fluid_page_width_tip) : LocStrings.Get(StrIDS.IDS__Dialogs__Site__fixed_page_width_tip);
            String minWidthHintText = LocStrings.Get(StrIDS.IDS__Dialogs__Site__min_width_tip);
            this.set_cell_tip(ResponsivePropertiesDialog.kPageWidth, pwHintText);
            this.set_cell_tip(ResponsivePropertiesDialog.kMinWidth, minWidthHintText);
        }
        /// <summary>
        /// A null or empty action name returns before any parsing.
        /// </summary>
        public override void HandleAction(String actionName, any_regular_t actionValue)
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.HandleAction: " + actionName + " value: " + actionValue.stringValue);
            if (string.IsNullOrEmpty(actionName))
            {
                return;
            }

            ACTION myAction;
            EnumUtils.TryGetEnumValue<ACTION>(actionName, out myAction);
        }

        /// <summary>
        /// The default always passes. Subclasses can override it so that CloseOnOk leaves
        /// userAction unended.
        /// </summary>
        protected virtual bool hasValidated()
        {
            return true;
        }

        /// <summary>
        /// Returns true in every case, so the dialog closes even when hasValidated fails. In that
        /// case userAction is neither ended nor cleared.
        /// </summary>
        public override bool CloseOnOk()
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.CloseOnOk:");
            if (this.hasValidated() && this.userAction != null)
            {
                if (userAction.GetState() == UserAction.ActionState.kBegun)
                {
                    userAction.End();
                }

                userAction = null;
            }

            return true;
        }

        /// <summary>
        /// Rolls the action back only while it is still in the begun state. The reference is
        /// cleared either way, so a second cancel does nothing.
        /// </summary>
        public override bool CloseOnCancel()
        {
            System.Diagnostics.Trace.WriteLine("ResponsivePropertiesDialog.CloseOnCancel");

            if (this.userAction != null)
            {
                if (userAction.GetState() == UserAction.ActionState.kBegun)
                {
                    userAction.Rollback();
                }

                userAction = null;
            }

            return true;
        }

        #region Private helper functions

        /// <summary>
        /// Splits marginSlop between the left and right margins, and floor rounding gives any odd
        /// unit to the right. For example, slop 5 gives unitSlop 2.5, so left gains floor(2.5) = 2
        /// and right gains floor(3.1) = 3, a total of 5. Slop 4 gives 2 and floor(2.6) = 2. Slop −3
        /// gives floor(−1.5) = −2 and floor(−0.9) = −1, a total of −3.
        /// </summary>
        protected void distributeMarginSlop()
        {
            // cache margin slop we returned earlier, as lang switch wipes everything
            if (marginSlop != 0)
            {
                double unitSlop = (double)this.marginSlop / 2;

                leftMarginWithSlop = (int)(leftMargin + System.Math.Floor(unitSlop));
                rightMarginWithSlop = (int)(rightMargin + System.Math.Floor(unitSlop + .6));  // give slop to right margin
            }
            else
            {
                leftMarginWithSlop = leftMargin;
                rightMarginWithSlop = rightMargin;
            }
        }

        /// <summary>
        /// Returns false at the first rule broken; padding checks come last. It also writes
        /// columnWidth as a side effect, even when a later check fails.
        /// </summary>
        protected virtual bool validatePageDimensions()
        {
            // This check also keeps the column width division below from dividing by zero.
            if (this.numColumns < 1)
            {
                return false;
            }

            if (this.maxWidth > 150000)
            {
                return false;
            }

            // min width
            if (this.minWidth < FormulaNamespace.Math.Max(20 + leftMargin + rightMargin, 200))
            {
                return false;
            }

            // The width left after both margins and the gaps between columns, shared equally among
            // the columns. For example, (960 − 20 − 20 − 11 × 20) / 12 = 700 / 12 ≈ 58.33.
            var unroundedColumnWidth = (this.maxWidth - this.leftMargin - this.rightMargin - ((this.numColumns - 1) * this.columnGap)) / (double)this.numColumns;

            // Floored to an int, so 58.33 becomes 58. Each column must be at least 10 wide to pass
            // the next check.
            this.columnWidth = (int)(FormulaNamespace.Math.Floor(unroundedColumnWidth));

            if (this.columnGap < 0 || this.columnWidth < 10 || this.leftMargin < 0 || this.rightMargin < 0
                || this.topMargin < 0 || this.bottomMargin < 0 || this.maxWidth < 20)
            {
                return false;
            }

            // Margins plus gaps must leave some width for the columns. An equal sum is rejected as
            // well.
            if (this.rightMargin + this.leftMargin + ((this.numColumns - 1) * this.columnGap) >= this.maxWidth)
            {
                return false;
            }
            // The top and bottom margins must leave at least 10 units of minHeight. For example,
            // with minHeight 500 they may total at most 490.
            if (this.topMargin + this.bottomMargin > this.minHeight - 10)
            {
                return false;
            }
            return validatePaddingAndMargins();
        }

        // MAX-10589 Local margin edits do not trigger validation 
        private void commitMargin(double cellValue, string cellName)
        {
            // The old cell value and all four margins are captured before the edit, so a rejected
            // edit can be restored completely, including the constrained case that changed all
            // four.
            int oldValue = ((int)(base[cellName].propertyValue));

            int oldLeftMargin = this.leftMargin;
            int oldRightMargin = this.rightMargin;
            int oldTopMargin = this.topMargin;
            int oldBottomMargin = this.bottomMargin;
            using (new EveController.MultiCellChange(this))
            {
                // The cell delivers a double, and it is rounded to an int before being stored.
                int newValue = (int)Math.Round(cellValue);
                base[cellName].propertyValue = newValue;

                if (base[ResponsivePropertiesDialog.kConstrainMargin].boolValue)
                {
                    // With the constrain toggle on, one edit sets all four margins to the same
                    // value before validation runs.
                    bottomMargin = leftMargin = topMargin = rightMargin = newValue;
                }

                if (!this.validatePageDimensions())
                {
                    // Both the stored property and the displayed int are restored, so the cell
                    // shows the last value that passed.
                    base[cellName].propertyValue = oldValue;
                    base[cellName].intValue = oldValue;
                    this.leftMargin = oldLeftMargin;
                    this.rightMargin = oldRightMargin;
                    this.topMargin = oldTopMargin;
                    this.bottomMargin = oldBottomMargin;
                }
                else
                {
                    // A valid edit drops the slop so that distributeMarginSlop stops adding it.
                    // The range is refreshed because the min width floor depends on the margins.
                    this.marginSlop = 0;
                    this.updatePageWidthValidRange();
                }
            }
            // Runs after the MultiCellChange block has ended, and also runs when the edit was
            // rejected.
            this.applyProperties();

        }

        /// <summary>
        /// The whole edit runs inside a LayoutWidgetRecenterer for the affected layout widget and
        /// breakpoint. Nested inside it is a MultiCellChange.
        /// </summary>
        protected virtual void onPageWidthChanged(double cellValue, string cellName)
        {
            string cellNameToUpdate = cellName;

            // Simultaneously changes the 'At width' value along with 'Min page width' value
            // when there is only one breakpoint.
            if (singleFixedBP && this.configuration == CONFIGURATION.BreakpointProperties)
            {
                // With a single breakpoint, the value goes to the min width cell instead of the
                // cell that was edited.
                cellNameToUpdate = kMinWidth;
            }

            using (new LayoutWidgetRecenterer(this.affectedLayoutWidget, this.targetBreakpoint))
            {
                using (new MultiCellChange(this))  // don't update ctrls from within callbacks
                {
                    int oldValue = ((int)(base[cellNameToUpdate].propertyValue));

                    // the sort of edit we are doing requires us to recenter Ao objects after the edit is committed
                    base[cellNameToUpdate].propertyValue = ((int)Math.Round(cellValue));

                    if (!this.validatePageDimensions())
                    {
                        base[cellNameToUpdate].propertyValue = oldValue;
                        // Restores the property of the redirected cell but the displayed value of
                        // the edited cell. The return leaves both using blocks, so both are
                        // disposed.
                        base[cellName].intValue = oldValue;
                        return;
                    }

                    if (singleFixedBP)
                    {
                        if (this.configuration == CONFIGURATION.BreakpointProperties)
                        {
                            // The maximum is kept 200 above the minimum. For example, a minWidth
                            // of 320 gives a maxWidth of 520.
                            this.maxWidth = minWidth + 200;
                            applyProperties();
                        }
                        else if (configuration == CONFIGURATION.SiteProperties)
                        {
                            // In the site configuration the validated maxWidth is written straight
                            // to the target page.
                            this.targetPage.maxPageWidth = this.maxWidth;
                        }
                        updatePageWidthValidRange();
                    }
                    else
                    {
                        // With several breakpoints, the new width goes to the facade for the
                        // target breakpoint and layout widget instead of through applyProperties.
                        ResponsiveBreakpointFacade.ChangeBreakpointPageWidthForDialog(
                            this.targetBreakpoint,
                            this.affectedLayoutWidget,
                            this.maxWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Values below the floor max(20 + leftMargin + rightMargin, 200) are raised to it before
        /// validation. For example, with margins of 50 and 50 the floor is 200, so entering 150
        /// stores and shows 200. If validation still fails, the previous width comes back.
        /// </summary>
        private void onMinPageWidthChanged(double cellValue, string cellName)
        {
            using (new LayoutWidgetRecenterer(this.affectedLayoutWidget, this.targetBreakpoint))
            {
                using (new MultiCellChange(this))
                {
                    int oldValue = this.minWidth;
                    this.minWidth = ((int)Math.Round(cellValue));
                    if (this.minWidth < Math.Max(20 + leftMargin + rightMargin, 200))
                    {
                        this.minWidth = Math.Max(20 + leftMargin + rightMargin, 200);
                        base[cellName].intValue = this.minWidth;
                    }

                    if (!this.validatePageDimensions())
                    {
                        this.minWidth = oldValue;
                        base[cellName].intValue = oldValue;
                    }

                    // Runs whether or not the edit passed, inside both using blocks. The ranges
                    // are refreshed from the width that was finally kept.
                    this.applyProperties();
                    this.updatePageWidthValidRange();
                }
            }
        }

        /// <summary>
        /// Shared by the column count and column gap cells. The rounded value is stored through the
        /// cell, and it is reverted if validatePageDimensions rejects it. For example, a column
        /// count of 0 fails the first check and is put back.
        /// </summary>
        private void onValidatedPropertyChanged(double cellValue, string cellName)
        {
            using (new MultiCellChange(this))  // don't update ctrls from within callbacks
            {
                int oldValue = ((int)(base[cellName].propertyValue));

                // the sort of edit we are doing requires us to recenter Ao objects after the edit is committed

                base[cellName].propertyValue = ((int)Math.Round(cellValue));

                if (!this.validatePageDimensions())
                {
                    base[cellName].propertyValue = oldValue;
                    base[cellName].intValue = oldValue;
                }
            }
            // Called after MultiCellChange has been disposed, and called even when the value was
            // reverted.
            applyProperties();
        }
        #endregion
    }
}
