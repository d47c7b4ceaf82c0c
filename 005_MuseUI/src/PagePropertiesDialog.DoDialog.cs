/*
 * Opens the properties dialog for a page or master page, and works out which page and which
 * responsive breakpoint to edit when the caller leaves them out. A null page falls back to the
 * active page, but only while a site is open. A null breakpoint is found from the width shown in
 * the front design view, or else from the page's last used breakpoint width, and then from the
 * page's first regular breakpoint. The chosen page and breakpoint build a responsive context, and
 * the dialog is created from all of these and run.
 */
using MuseCore.Site;
using MuseCore.Framework.Queue;
using MuseUI;

namespace MuseUI
{
    using System.Diagnostics;
    using MuseCore.Site;
    using Common.Actionscript;

            public partial class PagePropertiesDialog : ResponsivePropertiesDialog 
            {
                public static void DoPagePropertiesDialog(Obj page=null, Obj context=null, Obj bkpt=null, bool doAsync=false)
                {
                    dynamic pageToTarget = page;
                    if (pageToTarget == null)
                    {
                        if (DocumentManager.GetActiveSite() != null)
                        {
                            pageToTarget = AS.com.adobe.muse.framework.ActiveContext.activePage;
                            if (pageToTarget == null)
                            {
                                // With no page to edit there is nothing to show, so the call only
                                // logs and returns without opening a dialog.
                                Trace.WriteLine("PagePropertiesDialog.DoPagePropertiesDialog: page was not passed in, and there is no active page.");
                                return;
                            }
                        }
                    }
                    MuseCore.Site.Site siteToTarget = MuseCore.Site.Site.Wrap(pageToTarget.museSite);
                    // Wrapped in an AS.Array so the last fallback below can take the first regular
                    // breakpoint by index.
                    AS.Array breakpoints = new AS.Array(pageToTarget.getRegularBreakpoints());
                    AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint bpToTarget = null;
                    if (bkpt == null)
                    {
                        dynamic layoutWindow = AS.com.adobe.muse.framework.ActiveContext.frontPageCanvas;
                        // The view's layout widget is used only when the front document is a
                        // design view; otherwise the page's remembered width decides.
                        dynamic currentViewBreakpoint = (layoutWindow != null && DocumentManager.IsFrontDocumentADesignView()) ? layoutWindow.layoutWidget : null;
                        // For example, a design view 768 wide gives 768, and that width is then
                        // looked up among the page's existing breakpoints; the cast drops any
                        // fraction.
                        int bpIndex = (int)(currentViewBreakpoint != null ? currentViewBreakpoint.browserWidth : pageToTarget.mostRecentBreakpointWidth);
                        bpToTarget = AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(pageToTarget, bpIndex, pageToTarget, true);
                        if (bpToTarget != null && currentViewBreakpoint != null)
                        {
                            // When a breakpoint is found while a design view is open, it is also
                            // activated in that view's layout widget.
                            AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpointFacade.ActivateBreakpoint(bpToTarget, currentViewBreakpoint);
                        }
                        else if (bpToTarget == null)
                        {
                            // No breakpoint matched the width, so the first regular breakpoint is
                            // used; this needs the page to have at least one.
                            bpToTarget = new AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint(breakpoints[0]);
                        }
                    }
                    else
                    {
                        // A breakpoint passed in overrides any choice based on the view and is
                        // wrapped without lookup or activation.
                        bpToTarget = new AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint(bkpt);
                    }
                    AS.com.adobe.muse.pageitem.responsive.ResponsiveContext contextToTarget = AS.com.adobe.muse.pageitem.responsive.ResponsiveContext.CreateContextForPageAtBreakpoint(bpToTarget, pageToTarget);
                    // Master pages get the MasterPageProperties configuration and every other page
                    // gets PageProperties.
                    ResponsivePropertiesDialog.CONFIGURATION config = pageToTarget.pageIsMasterPage ? CONFIGURATION.MasterPageProperties : CONFIGURATION.PageProperties;
                    System.Action runDlg = () =>
                    {
                        // The using block disposes the dialog once RunDialog returns.
                        using (PagePropertiesDialog dlg = new PagePropertiesDialog(siteToTarget, pageToTarget, contextToTarget, bpToTarget, config))
                        {
                            ResponsivePropertiesDialog.RunDialog(dlg, siteToTarget);
                        }
                        return;
                    };
                    doAsync = false;
                    if (doAsync)
                    {
                        IdleTaskQueue.QueueForSite(siteToTarget).Add(new IdleTaskQueue.ActionTask(runDlg));
                    }
                    else
                    {
                        runDlg();
                    }
                }
            }           
}
