/*
 * Shows a modal dialog where the user picks the width for a new responsive breakpoint on a page
 * and a fluid-layout flag, then adds that breakpoint. The static entry point finds the page and
 * its site, then runs the dialog through Attach, CreateEveDialog, UpdatePropertyModel, RunModal
 * and Detach in that order. Building the dialog begins an undoable user action on the site. OK
 * checks the width against the page's breakpoints, adds it, and ends the action; Cancel rolls the
 * action back. Cell change handlers keep the bpPosition and fluidLayout fields in step with the
 * controls.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MuseCore;
using Common;
using Common.UI;
using Common.Actionscript;

using MuseCore.Site;

using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.pageitem.responsive;

namespace MuseUI
{
    public class AddBreakpointDialog : EveDialogController
    {
        protected static string kFluidLayout = "prop_fluidLayout";

        protected static string kBPPosition = "prop_maxWidth";

        protected Site targetSite { get; private set; }

        protected dynamic targetPage { get; set; }

        protected UserAction userAction { get; set; }

        private int fluidLayout;
        /// <summary>
        /// -1 means the caller gave no width, so InitCells takes it from the front page canvas
        /// instead.
        /// </summary>
        private int bpInitialPosition = -1;
        private int bpPosition;
        private int bpMinPosition;
        private int bpMaxPosition;
        
        
        public static void DoAddBreakpointDialog(Obj page=null, Obj layoutWidget = null, int position = -1, bool doAsync = false, bool isSquishySite = false)
        {
            dynamic pageToTarget = page;

            // The active page is used only when no page is passed and a site is active; with no
            // active page the method logs and returns without showing anything.
            if ((pageToTarget == null) && DocumentManager.GetActiveSite() != null)
            {
                pageToTarget = ActiveContext.activePage;

                if (pageToTarget == null)
                {
                    Trace.WriteLine("DoAddBreakpointDialog: page was not passed in, and there is no active page.");
                    return;
                }
            }

            Site siteToTarget = Site.Wrap(pageToTarget.museSite);

            // The delegate is invoked at once on this thread, so the call blocks until RunModal
            // returns; the using block disposes the dialog after Detach.
            Action showDialog = delegate()
            {
                using (AddBreakpointDialog dialog = new AddBreakpointDialog(siteToTarget, pageToTarget, position, isSquishySite))
                {
                    dialog.Attach();
                    dialog.CreateEveDialog();
                    dialog.UpdatePropertyModel();
                    dialog.RunModal();
                    dialog.Detach();
                }
            };
            showDialog();
        }

        /// <summary>
        /// SetTargetPage begins the user action, which CloseOnOk later ends and CloseOnCancel rolls
        /// back.
        /// </summary>
        public AddBreakpointDialog(Site site, Obj page, int position = -1, bool isSquishySite = false)
            : base("AddBreakpointDialog", null)
        {
            SetTargetPage(page, site);
            bpInitialPosition = position;
            // The flag is kept as 1 or 0 because it backs an integer cell; CloseOnOk turns it back
            // into a bool by comparing with 1.
            fluidLayout = isSquishySite ? 1 : 0;
        }

        public void SetTargetPage(Obj pageToTarget, Site activeSite)
        {
            targetPage = pageToTarget;
            targetSite = activeSite;
            userAction = targetSite.BeginUserAction(StrIDS.IDS__Layout__AddBreakpoint, false);
        }

        public override void InitCells()
        {
            Trace.WriteLine(this.GetType().Name + ".InitCells");

            AddAdamCell(kFluidLayout, this);
            AddAdamCell(kBPPosition, this);
            // Valid breakpoint widths run from 200 to 150000.
            bpMinPosition = 200;
            bpMaxPosition = 150000;
           
            if (bpInitialPosition == -1)
            {
                var layoutWidget = ((dynamic)ActiveContext.frontPageCanvas).layoutWidget;
                bpInitialPosition = (int)layoutWidget.browserWidth;
                // The canvas width is clamped into range: 120 becomes 200, 200000 becomes 150000,
                // and 1024 stays 1024.
                bpInitialPosition = Math.Min(Math.Max(bpInitialPosition, bpMinPosition), bpMaxPosition);
                bpPosition = bpInitialPosition;
            }
            else
            {
                // A width supplied by the caller is used as given, without clamping.
                bpPosition = bpInitialPosition;
            }
            cells[kBPPosition].intValue = bpPosition;
            cells[kFluidLayout].intValue = fluidLayout;

            // The base call runs after the cell values are set.
            base.InitCells();
        }

        public override void InitControls()
        {
            Trace.WriteLine(this.GetType().Name + ".InitControls");
            cells[kBPPosition].AsWidget<NumericTextEdit>().minValue = bpMinPosition;
            // When the maximum is 150000 the text field allows 150001, but onBPPositionChanged
            // still rejects anything above 150000.
            cells[kBPPosition].AsWidget<NumericTextEdit>().maxValue = (bpMaxPosition == 150000) ? 150001 : bpMaxPosition;

            UpdateCells();
        }

        public override void ConnectControls()
        {
            Trace.WriteLine(this.GetType().Name + ".ConnectControls");
            cells[kFluidLayout].changed += delegate(string cellName, any_regular_t cellValue)
            {
                fluidLayout = cellValue.intValue;
            };

            cells[kBPPosition].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onBPPositionChanged(cellValue.intValue, cellName);
            };
        }

        public virtual void UpdateCells()
        {
            Trace.WriteLine(this.GetType().Name + ".UpdateCells");
        }

        protected virtual void onBPPositionChanged(int cellValue, string cellName)
        {
            int oldPosition = bpPosition;
            using (new EveController.MultiCellChange(this))
            {
                bpPosition = cellValue;

                // An out-of-range entry is reverted. If the old width was 800 and the user types
                // 160, bpPosition goes back to 800 and the cell is rewritten to 800.
                if (bpPosition > 150000 || bpPosition < bpMinPosition)
                {
                    bpPosition = oldPosition;
                    this[kBPPosition].intValue = oldPosition;
                }
            }
        }

        protected virtual bool hasValidated()
        {
            if (targetPage != null)
            {
                // The facade returns the nearest width where a breakpoint may be added, or -1 if
                // there is none.
                int recalcBreakpoint = ResponsiveBreakpointFacade.CalculateNearestAddBreakpointLocation(targetPage, bpPosition);
                if (recalcBreakpoint == -1)
                {
                    Alert.Message(LocStrings.Get(StrIDS.IDS__Dialogs__Site__add_breakpoint_alert_title), LocStrings.Get(StrIDS.IDS__Dialogs__Site__add_breakpoint_invalid_value), Alert.ResultButtons.kOk, Alert.ResultButtons.kOk, Alert.Icon.kNote);
                    return false;
                }
                if (recalcBreakpoint != bpPosition)
                {
                    // Tell the user they can't have a breakpoint there due to too much overlap or proximity. Please choose a different one.
                    Alert.Message(LocStrings.Get(StrIDS.IDS__Dialogs__Site__add_breakpoint_alert_title), LocStrings.Get(StrIDS.IDS__Dialogs__Site__add_breakpoint_invalid_value), Alert.ResultButtons.kOk, Alert.ResultButtons.kOk, Alert.Icon.kNote);    
                    // The field snaps to the suggested width and the model refreshes. Returning
                    // false keeps the dialog open so the user can accept or change the corrected
                    // value.
                    cells[kBPPosition].intValue = bpPosition = recalcBreakpoint;
                    UpdatePropertyModel();
                    Action action = () => focus_cell(kBPPosition);
                    // Focus is returned to the width field through the idle scheduler rather than
                    // called directly.
                    Task.Factory.StartNew(action, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
                    return false;
                }
            }
            return true;
        }
        override public bool CloseOnOk()
        {
            Trace.WriteLine(this.GetType().Name + ".CloseOnOk");
            if (hasValidated()) // if this last check returns the bp location that we passed in, then it's okay to add
            {
                // The same check is repeated just before adding. If the page's breakpoints changed
                // and the result differs, the dialog stays open.
                if (ResponsiveBreakpointFacade.CalculateNearestAddBreakpointLocation(targetPage, bpPosition) != bpPosition)
                    return false; // some other panel probably snuck in and added a bp while the dialog was open

                var widget = ((dynamic)ActiveContext.frontPageCanvas).layoutWidget;

                // The order matters. The breakpoint covering the current browser width is
                // deactivated. The breakpoint covering the new width is looked up before the add,
                // because it later supplies attributes to the new one. The canvas is prepared and
                // recentered around the add.
                ResponsiveBreakpoint currentBreakpoint = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(targetPage, widget.browserWidth, targetPage, true);
                currentBreakpoint.DeactivateBreakpoint(true);

                ResponsiveBreakpoint bpForParentHook = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(targetPage, bpPosition, targetPage, true);

                widget.prepareForRecenter();

                ResponsiveBreakpoint addedBreakpoint = ResponsiveBreakpointFacade.AddBreakpointToPage(targetPage, bpPosition, fluidLayout == 1);

                widget.recenter(currentBreakpoint.obj.atom);

                // Attributes are copied from the breakpoint found before the add. After the
                // normalizer and box model run, the new breakpoint is activated in place of the
                // previous one.
                ResponsiveBreakpointFacade.performDelayedAttributeCopyForNonHiddenBreakpoint(bpForParentHook, true, targetPage, addedBreakpoint, targetPage);
                ResponsiveBreakpointFacade.RunNormalizerAndBoxModelAfterComposition(widget, bpForParentHook);
                ResponsiveBreakpointFacade.ActivateBreakpoint(addedBreakpoint, widget, currentBreakpoint);
                
                // The action is ended only while it is still begun. It is then cleared, so a later
                // Cancel cannot roll it back.
                if (userAction != null)
                {
                    if (userAction.GetState() == UserAction.ActionState.kBegun)
                        userAction.End();
                    userAction = null;
                }
            }
            else
            {
                return false; // something isn't right
            }

            return true;
        }

        override public bool CloseOnCancel()
        {
            Trace.WriteLine(this.GetType().Name + ".CloseOnCancel");
            // Cancel undoes any work recorded in the action and always lets the dialog close.
            if (userAction != null)
            {
                if (userAction.GetState() == UserAction.ActionState.kBegun)
                    userAction.Rollback();
                userAction = null;
            }

            return true;
        }
    }
}
