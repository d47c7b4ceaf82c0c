/*
 * Adapts one merge page for a merge dialog by wrapping the page and a UI controller. On first
 * access it builds breakpoint wrappers (BP) and change entries (Item or MergeChangeError), then
 * caches them in lists. Reading and switching the breakpoint goes through the front page canvas's
 * layout widget, reached by dynamic calls. Each Item works out its position against the page's
 * first regular breakpoint, caches it, and sends accept, reject and preview back to the shared
 * controller. Disposal releases the breakpoint wrappers, and each wrapper disposes the breakpoint
 * it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.pageitem.common.selection;
using Common;
using Common.Drawbot;
using MuseCore.merge;

namespace MuseUI
{
    public class PageMergeInfo : BreakpointListInfoBase, IPageMergeInfo
    {
        //=========================== Fields =========================
        private bool mDisposed = false;
        /// <summary>
        /// Page whose label, breakpoints and items feed the properties below.
        /// </summary>
        private IBEMergePage mPage;
        /// <summary>
        /// Stays null until breakpoints is first read, which is why Dispose checks it before
        /// looping.
        /// </summary>
        private List<BP> mBreakpoints;
        /// <summary>
        /// Cached in the order the page lists the items; changedItems sorts a fresh copy on every
        /// read.
        /// </summary>
        private List<IMergeItemInfo> mItems;
        /// <summary>
        /// Passed to every Item and MergeChangeError made here, so their commits and previews all
        /// go through this one controller.
        /// </summary>
        private IIBEMergeUIController mController;

        //=========================== Constructor =========================
        public PageMergeInfo(IBEMergePage page, IIBEMergeUIController controller)
        {
            mPage = page;
            mController = controller;
        }

        #region IDisposable members

        /// <summary>
        /// On the finalizer path disposing is false, so DoDispose is skipped but the breakpoint
        /// wrappers are still released.
        /// </summary>
        ~PageMergeInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (mDisposed == false)
            {
                if (disposing)
                {
                    DoDispose();
                }

                if (mBreakpoints != null)
                {
                    // Disposes the list of IBreakpointMergeInfo by disposing each item in the list.
                    foreach (BP bp in mBreakpoints)
                    {
                        bp.Dispose();
                    }
                }

                mDisposed = true;
            }
        }

        /// <summary>
        /// Hook for subclasses; empty here and only called on an explicit Dispose.
        /// </summary>
        protected virtual void DoDispose()
        {
        }
        
        #endregion

        //=========================== Public Methods =========================

        public void ShowPage()
        {
            if (mPage != null)
            {
                if (mPage.page != null)
                {
                    // The page is activated right away, while hiding palettes is queued on
                    // Native.idleScheduler, so ShowPage returns before that step runs.
                    ActiveContext.activePage = mPage.page;

                    Task.Factory.StartNew(() =>
                    {
                        mController.HidePalettes();
                    }, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
                }
            }
        }

        /// <summary>
        /// Read straight from the page each time, unlike Item.caption, which is cached.
        /// </summary>
        public string caption { get { return mPage.label; } }

        #region PageMergeInfo members

        public IEnumerable<IBreakpointMergeInfo> breakpoints
        {
            get
            {
                // Built once; a page without breakpoints leaves an empty list, so after the first
                // read the result is never null and the page is not asked again.
                if (mBreakpoints == null)
                {
                    mBreakpoints = new List<BP>();
                    if (mPage.breakpoints != null)
                    {
                        foreach (ResponsiveBreakpoint bp in mPage.breakpoints)
                        {
                            mBreakpoints.Add(new BP(bp));
                        }
                    }
                }
                return mBreakpoints;
            }
        }

        /// <summary>
        /// Returns 0 when there is no page, no front canvas or no responsive context. A nonzero
        /// browser width is snapped to the found breakpoint's maxBrowserWidth. For example, if the
        /// lookup for 700 finds a breakpoint with maxBrowserWidth 768, the result is 768; if it
        /// finds none, 700 is returned unchanged.
        /// </summary>
        public int GetBreakpoint()
        {
            int selectedWidth = 0;

            if (mPage != null && ActiveContext.frontPageCanvas != null)
            {
                dynamic responsiveContext = ((dynamic)ActiveContext.frontPageCanvas).layoutWidget.getResponsiveContext();
                selectedWidth = responsiveContext != null ? responsiveContext.browserWidth : 0;
                if (selectedWidth != 0)
                {
                    PagePageItem page = mPage.page;
                    ResponsiveBreakpoint existingBreakpoint = page != null ? ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(page, selectedWidth, page) : null;
                    if (existingBreakpoint != null)
                    {
                        selectedWidth = existingBreakpoint.maxBrowserWidth;
                    }
                }
            }
            return selectedWidth;
        }

        /// <summary>
        /// Base-class hook that looks up the breakpoint for the given width and activates it on the
        /// front canvas's layout widget.
        /// </summary>
        protected override void DoSetBreakpoint(int breakpointWidth)
        {
            if (mPage != null)
            {
                PagePageItem page = mPage.page;
                if (page != null)
                {
                    // The lookup result goes to ActivateBreakpoint as it is, even when nothing
                    // matched.
                    ResponsiveBreakpoint bp = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(page, breakpointWidth, page);
                    Common.Actionscript.Obj layoutWidget = ((dynamic)ActiveContext.frontPageCanvas).layoutWidget;
                    ResponsiveBreakpointFacade.ActivateBreakpoint(bp, layoutWidget, null);
                }
            }
        }

        public IEnumerable<IMergeItemInfo> changedItems
        {
            get
            {
                if (mItems == null)
                {
                    mItems = new List<IMergeItemInfo>();

                    // Built once; items not flagged showInDialog, and flagged items of any other
                    // type, are left out.
                    foreach (IIBEMergeItem item in mPage.items)
                    {
                        // Only show items that have meaningful UI.
                        if (item.showInDialog == true)
                        {
                            if (item is IBEMergeErrorItem)
                            {
                                mItems.Add(new MergeChangeError((IBEMergeErrorItem)item, mController));
                            }
                            else if (item is IBEMergePageItem)
                            {
                                mItems.Add(new Item(item, mController));
                            }
                        }
                    }
                }

                // Order the items by Y, then X
                return mItems.OrderBy(i => i is Item ? ((Item)i).itemY : double.MaxValue).
                              ThenBy(i => i is Item ? ((Item)i).itemX : double.MaxValue);
            }
        }

        #endregion

        /// <summary>
        /// Owns one ResponsiveBreakpoint: disposing the wrapper disposes it. Width, label and color
        /// are fetched on first read and cached.
        /// </summary>
        public sealed class BP : IBreakpointMergeInfo
        {
            #region IDisposable members
            ~BP()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (mBP != null)
                {
                    mBP.Dispose();
                    // Clearing the field makes a second Dispose call do nothing.
                    mBP = null;
                }
            }
            #endregion

            public BP(ResponsiveBreakpoint bp)
            {
                mBP = bp;
            }

            #region IBreakpointMergeInfo members

            /// <summary>
            /// The assignment inside ?? stores the value on the first read, so later reads do not
            /// touch mBP.
            /// </summary>
            public int width { get { return mWidth ?? (mWidth = mBP.maxBrowserWidth).Value; } }

            public string label { get { return mLabel ?? (mLabel = mBP.CalculateLabel()); } }

            public ColorRGBA color { get { return mColor ?? (mColor = mBP.GetBreakpointColor()).Value; } }

            private ResponsiveBreakpoint mBP;
            private int? mWidth;
            private string mLabel;
            private ColorRGBA? mColor;

            #endregion
        }

        /// <summary>
        /// One changed page item. It caches its caption, its change list and its position, and
        /// hands accept, reject, preview and selection to the controller or to the selection
        /// utilities.
        /// </summary>
        public sealed class Item : MergeChangeListBase, IPageItemMergeInfo
        {
            public Item(IIBEMergeItem item, IIBEMergeUIController controller)
            {
                mItem = item;
                mController = controller;
            }

            #region IMergeChangeList members
            public string caption { get { return mCaption ?? (mCaption = mItem.label); } }

            public IEnumerable<IChangeMergeInfo> changes
            {
                get
                {
                    if (mChanges == null)
                    {
                        mChanges = new List<IChangeMergeInfo>();
                        // Only operations flagged showInDialog are listed; the second argument
                        // marks error operations.
                        foreach (IIBEMergeOperation mergeOp in mItem.ops)
                        {
                            if (mergeOp.showInDialog)
                            {
                                mChanges.Add(new MergeChange(mergeOp, mergeOp is IBEErrorOperation));
                            }
                        }
                    }
                    return mChanges;
                }
            }

            #endregion

            #region IPageItemMergeInfo members

            public double itemX
            {
                get
                {
                    if (mCachedX == null)
                    {
                        // Zero is stored before the lookup, so an item with no page caches 0 and
                        // is never measured again.
                        mCachedX = 0;
                        PagePageItem page = mItem.persist.GetPageForItem();
                        if (page != null)
                        {
                            PageItem item = new PageItem(mItem.persist);
                            // Every item is measured in the layout of the page's first regular
                            // breakpoint, so sorting does not depend on the active breakpoint. The
                            // absolute X is the offset plus the item's own X, for example 100 + 40
                            // = 140.
                            using (ResponsiveBreakpoint breakpoint = new ResponsiveBreakpoint(page.getRegularBreakpoints()[0]))
                            using (ResponsiveContext context = ResponsiveContext.CreateContextForPageAtBreakpoint(breakpoint, page))
                            {
                                mCachedX = PageItemUtils.GetXOffset(item, context) + item.GetX(context);
                            }
                        }
                    }
                    return mCachedX.Value;
                }
            }

            public double itemY
            {
                get
                {
                    if (mCachedY == null)
                    {
                        mCachedY = 0;
                        PagePageItem page = mItem.persist.GetPageForItem();
                        if (page != null)
                        {
                            PageItem item = new PageItem(mItem.persist);
                            // Same method as itemX, using the Y offset and the item's own Y.
                            using (ResponsiveBreakpoint breakpoint = new ResponsiveBreakpoint(page.getRegularBreakpoints()[0]))
                            using (ResponsiveContext context = ResponsiveContext.CreateContextForPageAtBreakpoint(breakpoint, page))
                            {
                                mCachedY = PageItemUtils.GetYOffset(item, context) + item.GetY(context);
                            }
                        }
                    }
                    return mCachedY.Value;
                }
            }

            #endregion

            private bool GoToItem()
            {               
                bool shown = false;

                // Returns false when the persisted object is not a page item, so the selection is
                // reported as not shown.
                if (mItem.persist.isPageItem)
                {
                    SelectionUtils.GoToPageItem(mItem.persist.obj);
                    shown = true;
                }

                return shown;
            }

            protected override bool DoAccept()
            {
                // The second argument tells Commit whether to accept (true) or reject (false) the
                // item's changes.
                mController.Commit(mItem, true);
                return true;
            }

            protected override bool DoReject()
            {
                mController.Commit(mItem, false);
                return true;
            }
            protected override bool DoSelectItem()
            {
                return GoToItem();
            }

            protected override bool DoViewOriginal(bool view)
            {
                // The flag is inverted: asking to view the original (true) passes false to
                // Preview.
                mController.Preview(mItem, !view);
                return true;
            }

            private IIBEMergeItem mItem;
            private List<IChangeMergeInfo> mChanges;
            private IIBEMergeUIController mController;
            private string mCaption = null;
            private double? mCachedX, mCachedY;
        }
    }
}
