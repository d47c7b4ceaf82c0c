/*
 * Part of the stand-in for the absent script engine: the responsive layout of pages that the property
 * dialogs read and change. A page has breakpoints (the default one reaches to the widest browser); each
 * holds the page's width, whether it is fluid, its colour and the page's layout values (margins, columns,
 * padding, minimum height, sticky footer) at that breakpoint. A responsive context is a browser width;
 * it picks the breakpoint that serves it. Changes go through the script properties, so the site's undo
 * manager records them. Plain C# classes doing the real work on their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost.Engine
{
	[ScriptClass("com.adobe.muse.pageitem.responsive::ResponsiveBreakpoint")]
	public class ResponsiveBreakpoint : ModelObject
	{
		public const int kBPWidthInfinity = 8675309, kBPMinGap = 25;
		internal PagePageItem page;
		public int maxBrowserWidth { get; set; } = kBPWidthInfinity;
		public bool isDefault { get { return maxBrowserWidth == kBPWidthInfinity; } }
		public bool squishyPageWidth { get; set; }
		public bool hidden { get; set; }
		public int colorIndex { get; set; }
		public int pageWidth { get; set; } = 960;
		public int minPageWidth { get; set; } = 400;
		public int leftMargin { get; set; }
		public int rightMargin { get; set; }
		public int topMargin { get; set; }
		public int bottomMargin { get; set; }
		public int numberColumns { get; set; } = 16;
		public int columnGap { get; set; } = 20;
		public int minHeight { get; set; } = 800;
		public int topPadding { get; set; }
		public int leftPadding { get; set; }
		public int bottomPadding { get; set; }
		public int rightPadding { get; set; }
		public int centerHorizontally { get; set; } = 1;
		public int stickyFooter { get; set; } = 1;
		public bool active { get; private set; }

		// The narrowest browser width it serves: just above the next narrower breakpoint.
		public int minBrowserWidthInt
		{
			get { return page.breakpoints.Where(b => b.maxBrowserWidth < maxBrowserWidth).Select(b => b.maxBrowserWidth + 1).DefaultIfEmpty(0).Max(); }
		}
		public double minBrowserWidth { get { return minBrowserWidthInt; } }

		internal static readonly string[] LayoutValues = { "leftMargin", "rightMargin", "topMargin", "bottomMargin", "numberColumns", "columnGap",
			"minHeight", "topPadding", "leftPadding", "bottomPadding", "rightPadding", "centerHorizontally", "stickyFooter", "pageWidth", "minPageWidth", "squishyPageWidth" };

		internal ResponsiveBreakpoint CopyFor(PagePageItem toPage, int location)
		{
			var copy = new ResponsiveBreakpoint { page = toPage, site = toPage.site, maxBrowserWidth = location, colorIndex = colorIndex };
			foreach (var key in LayoutValues) Runtime.SetProperty(copy, key, Runtime.GetProperty(this, key));
			return copy;
		}

		public PagePageItem getPage() { return page; }
		public void deactivateBreakpoint(bool activatingAnotherBP) { active = false; }
		internal void Activate() { foreach (var b in page.breakpoints) b.active = false; active = true; }
		public string calculateLabel() { return isDefault ? pageWidth + "px" : maxBrowserWidth + "px"; }
		public string calculateToolTip() { return calculateLabel(); }
		public override string toString() { return "[breakpoint " + calculateLabel() + "]"; }
	}

	[ScriptClass("com.adobe.muse.pageitem.responsive::ResponsiveContext")]
	public class ResponsiveContext : ASObject
	{
		public ResponsiveContext(int browserWidth = 0, bool allowCaching = false) { this.browserWidth = browserWidth; }
		public int browserWidth { get; set; }

		// The default breakpoint is seen at its page width, or just wider than every other breakpoint.
		public static int calculateBrowserWidthForPageAtBreakpoint(ResponsiveBreakpoint bp, PagePageItem pagePageItem = null)
		{
			if (!bp.isDefault) return bp.maxBrowserWidth;
			return Math.Max(bp.pageWidth, bp.page.breakpoints.Where(b => !b.isDefault).Select(b => b.maxBrowserWidth + 1).DefaultIfEmpty(0).Max());
		}

		public static ResponsiveContext createContextForPageAtBreakpoint(ResponsiveBreakpoint bp, PagePageItem pagePageItem)
		{
			return new ResponsiveContext(calculateBrowserWidthForPageAtBreakpoint(bp, pagePageItem));
		}

		public ResponsiveBreakpoint getBreakpointForPage(PagePageItem page) { return ResponsiveBreakpointFacade.findExistingBreakpointForWidth(page, browserWidth, page); }
		public bool equals(ResponsiveContext other) { return other != null && other.browserWidth == browserWidth; }
		public override string toString() { return "[context " + browserWidth + "]"; }
	}

	[ScriptClass("com.adobe.muse.pageitem.responsive::ResponsiveBreakpointFacade")]
	public class ResponsiveBreakpointFacade : ASObject
	{
		// The breakpoint serving a browser width: the narrowest one at least that wide.
		public static ResponsiveBreakpoint findExistingBreakpointForWidth(PagePageItem pagePageItem, int browserWidth, PagePageItem forPagePageItem = null, bool skipHidden = false)
		{
			return pagePageItem.breakpoints.Where(b => !(skipHidden && b.hidden) && b.maxBrowserWidth >= browserWidth).OrderBy(b => b.maxBrowserWidth).FirstOrDefault()
				?? pagePageItem.breakpoints.First(b => b.isDefault);
		}

		static ResponsiveBreakpoint At(PagePageItem page, ResponsiveContext context) { return findExistingBreakpointForWidth(page, context.browserWidth, page); }

		public static int getLeftMargin(PagePageItem page, ResponsiveContext context) { return At(page, context).leftMargin; }
		public static int getRightMargin(PagePageItem page, ResponsiveContext context) { return At(page, context).rightMargin; }
		public static int getTopMargin(PagePageItem page, ResponsiveContext context) { return At(page, context).topMargin; }
		public static int getBottomMargin(PagePageItem page, ResponsiveContext context) { return At(page, context).bottomMargin; }
		public static int getNumberColumns(PagePageItem page, ResponsiveContext context) { return At(page, context).numberColumns; }
		public static int getColumnGap(PagePageItem page, ResponsiveContext context) { return At(page, context).columnGap; }
		public static int getMinHeight(PagePageItem page, ResponsiveContext context) { return At(page, context).minHeight; }
		public static int getTopPadding(PagePageItem page, ResponsiveContext context) { return At(page, context).topPadding; }
		public static int getLeftPadding(PagePageItem page, ResponsiveContext context) { return At(page, context).leftPadding; }
		public static int getRightPadding(PagePageItem page, ResponsiveContext context) { return At(page, context).rightPadding; }
		public static int getBottomPadding(PagePageItem page, ResponsiveContext context) { return At(page, context).bottomPadding; }
		public static int getCenterHorizontally(PagePageItem page, ResponsiveContext context) { return At(page, context).centerHorizontally; }
		public static int getStickyFooter(PagePageItem page, ResponsiveContext context) { return At(page, context).stickyFooter; }

		public static void setPaddingForBreakpoint(ResponsiveBreakpoint bp, object layoutWidget, int top, int left, int bottom, int right)
		{
			Runtime.SetProperty(bp, "topPadding", top);
			Runtime.SetProperty(bp, "leftPadding", left);
			Runtime.SetProperty(bp, "bottomPadding", bottom);
			Runtime.SetProperty(bp, "rightPadding", right);
		}

		public static void setSquishyPageWidthForBreakpoint(PagePageItem pagePageItem, ResponsiveBreakpoint bp, object layoutWidget, bool squishy)
		{
			Runtime.SetProperty(bp, "squishyPageWidth", squishy);
		}

		public static void setSquishyPageWidth(PagePageItem pagePageItem, int index, object layoutWidget, bool squishy)
		{
			setSquishyPageWidthForBreakpoint(pagePageItem, (ResponsiveBreakpoint)pagePageItem.getRegularBreakpoints().items[index], layoutWidget, squishy);
		}

		// The front layout shows the breakpoint's width (there is none without a design view).
		public static void activateBreakpoint(ResponsiveBreakpoint bp, ASObject layoutWidget, ResponsiveBreakpoint oldBPToDeactivate = null)
		{
			if (oldBPToDeactivate != null) oldBPToDeactivate.deactivateBreakpoint(true);
			bp.Activate();
			if (layoutWidget != null) Runtime.SetProperty(layoutWidget, "browserWidth", ResponsiveContext.calculateBrowserWidthForPageAtBreakpoint(bp));
		}

		public static void moveBreakpointOnPage(ResponsiveBreakpoint bp, int bpLocation, bool sort) { Runtime.SetProperty(bp, "maxBrowserWidth", bpLocation); }

		public static void setMinPageSize(PagePageItem pagePageItem, object layoutWidget, int min, bool captureState)
		{
			foreach (var bp in pagePageItem.breakpoints) Runtime.SetProperty(bp, "minPageWidth", min);
		}

		// A breakpoint keeps kBPMinGap away from the others: [lowest, highest] place it can move to.
		public static ArrayObject calculateMoveBreakpointRangeArray(ResponsiveBreakpoint bp, PagePageItem pagePageItem)
		{
			var others = pagePageItem.breakpoints.Where(b => b != bp && !b.isDefault).Select(b => b.maxBrowserWidth).ToList();
			var below = others.Where(w => w < bp.maxBrowserWidth).DefaultIfEmpty(200 - kBPMinGap).Max();
			var above = others.Where(w => w > bp.maxBrowserWidth).DefaultIfEmpty(150000 + kBPMinGap).Min();
			return new ArrayObject(below + kBPMinGap, above - kBPMinGap);
		}
		const int kBPMinGap = ResponsiveBreakpoint.kBPMinGap;

		// The desired place if no breakpoint is within kBPMinGap of it, else the nearest place that is free.
		public static int calculateNearestAddBreakpointLocation(PagePageItem pagePageItem, int desiredBPLocation)
		{
			var taken = pagePageItem.breakpoints.Select(b => ResponsiveContext.calculateBrowserWidthForPageAtBreakpoint(b)).ToList();
			Func<int, bool> free = w => taken.All(t => Math.Abs(t - w) >= kBPMinGap);
			for (int d = 0; d <= 150000; d++)
			{
				if (free(desiredBPLocation - d) && desiredBPLocation - d >= 200) return desiredBPLocation - d;
				if (free(desiredBPLocation + d)) return desiredBPLocation + d;
			}
			return desiredBPLocation;
		}

		// The new breakpoint starts with the layout of the one that served its width, in the next colour; its min page
		// width is the page's (that of its narrowest breakpoint), no wider than its own page width.
		public static ResponsiveBreakpoint addBreakpointToPage(PagePageItem pgToCreateBPOn, int bpLocation, bool squishyPage, PagePageItem pgCausingBPCreation = null,
			string bpType = "regular", bool createBPANodesForPI = true)
		{
			var from = findExistingBreakpointForWidth(pgToCreateBPOn, bpLocation, pgToCreateBPOn);
			var pageMin = pgToCreateBPOn.minPageWidth;
			var bp = from.CopyFor(pgToCreateBPOn, bpLocation);
			bp.squishyPageWidth = squishyPage;
			bp.pageWidth = Math.Min(from.pageWidth, bpLocation);
			bp.minPageWidth = Math.Min(pageMin, bp.pageWidth);
			bp.colorIndex = pgToCreateBPOn.breakpoints.Count % 8;
			pgToCreateBPOn.AddBreakpoint(bp);
			return bp;
		}

		public static void changeBreakpointPageWidthForDialog(ResponsiveBreakpoint bp, object layoutWidget, int newLocation) { Runtime.SetProperty(bp, "pageWidth", newLocation); }
		public static int getDisplayValueForBreakpointLocation(ResponsiveBreakpoint bp) { return bp.isDefault ? bp.pageWidth : bp.maxBrowserWidth; }
		public static int getDisplayValueForBreakpointPageWidth(ResponsiveBreakpoint bp) { return bp.pageWidth; }
		// A breakpoint reaches down to just above the next narrower one; the narrowest holds the page's min width (a lone
		// fixed one is as wide as its page width: the dialogs set that width through it).
		public static int getDisplayValueForBreakpointMinPageWidth(ResponsiveBreakpoint bp)
		{
			if (bp.minBrowserWidthInt > 0) return bp.minBrowserWidthInt;
			return bp.squishyPageWidth || bp.page.breakpoints.Count > 1 ? bp.minPageWidth : bp.pageWidth;
		}

		// Page items are laid out by the renderer, which is absent: nothing to lay out in the model.
		public static void runNormalizerAndBoxModelAfterComposition(object layoutWidget, ResponsiveBreakpoint captureThisBP) { }
		public static void performDelayedAttributeCopyForNonHiddenBreakpoint(ResponsiveBreakpoint bp, bool copy = true, object fromPage = null, object toBreakpoint = null, object toPage = null) { }
	}

	// A page's design view as the model sees it: its layout shown at a browser width (the drawing is the absent renderer's).
	[ScriptClass("com.adobe.muse.site.ui::MusePageCanvas")]
	public class MusePageCanvas : ASObject
	{
		static readonly Dictionary<PagePageItem, MusePageCanvas> sCanvases = new Dictionary<PagePageItem, MusePageCanvas>();
		internal static MusePageCanvas For(PagePageItem page)
		{
			MusePageCanvas canvas;
			if (page == null) return null;
			if (!sCanvases.TryGetValue(page, out canvas)) sCanvases[page] = canvas = new MusePageCanvas { layoutWidget = new LayoutWidget { layoutPage = page, browserWidth = page.mostRecentBreakpointWidth } };
			return canvas;
		}
		public LayoutWidget layoutWidget { get; private set; }
		public PagePageItem layoutPage { get { return layoutWidget.layoutPage; } }
	}

	[ScriptClass("com.adobe.muse.pageitem.responsive::ResponsiveLayoutWidget")]
	public class LayoutWidget : ASObject
	{
		public PagePageItem layoutPage { get; internal set; }
		public int browserWidth { get; set; }
		// Page items keep their place across a layout change: the renderer's work, absent here.
		public void prepareForRecenter() { }
		public void recenter(object breakpoint = null) { }
	}

	public partial class PagePageItem
	{
		internal List<ResponsiveBreakpoint> mBreakpoints;
		internal List<ResponsiveBreakpoint> breakpoints
		{
			get
			{
				if (mBreakpoints == null)
				{
					// A page starts with its master's breakpoints, a master with a default one.
					var master = masterPage;
					mBreakpoints = new List<ResponsiveBreakpoint>();
					if (master != null && master != this) foreach (var b in master.breakpoints) mBreakpoints.Add(b.CopyFor(this, b.maxBrowserWidth));
					else mBreakpoints.Add(new ResponsiveBreakpoint { page = this, site = site });
				}
				return mBreakpoints;
			}
		}
		// A change of the site: undoing it takes the breakpoint out again.
		internal void AddBreakpoint(ResponsiveBreakpoint bp)
		{
			breakpoints.Add(bp);
			if (site != null) site.undoMgr.Record(null, null, (Action)(() => breakpoints.Remove(bp)));
		}

		// From the narrowest to the default one, which reaches to the widest browser (the dialogs read index 0 as the narrowest).
		public ArrayObject getRegularBreakpoints() { return new ArrayObject(breakpoints.OrderBy(b => b.maxBrowserWidth).Cast<object>().ToArray()); }

		void SetAt(string key, object value, ResponsiveContext context) { Runtime.SetProperty(ResponsiveBreakpointFacade.findExistingBreakpointForWidth(this, context.browserWidth, this), key, value); }
		public void setLeftMargin(int value, ResponsiveContext context) { SetAt("leftMargin", value, context); }
		public void setRightMargin(int value, ResponsiveContext context) { SetAt("rightMargin", value, context); }
		public void setTopMargin(int value, ResponsiveContext context) { SetAt("topMargin", value, context); }
		public void setBottomMargin(int value, ResponsiveContext context) { SetAt("bottomMargin", value, context); }
		public void setNumberColumns(int value, ResponsiveContext context) { SetAt("numberColumns", value, context); }
		public void setColumnGap(int value, ResponsiveContext context) { SetAt("columnGap", value, context); }
		public void setMinHeight(int value, ResponsiveContext context) { SetAt("minHeight", value, context); }
		public void setCenterHorizontally(int value, ResponsiveContext context) { SetAt("centerHorizontally", value, context); }
		public void setStickyFooter(int value, ResponsiveContext context) { SetAt("stickyFooter", value, context); }

		ResponsiveBreakpoint Default { get { return breakpoints.First(b => b.isDefault); } }
		public int minPageWidth { get { return ResponsiveBreakpointFacade.getDisplayValueForBreakpointMinPageWidth(breakpoints.OrderBy(b => b.maxBrowserWidth).First()); } }
		public int maxPageWidth { get { return Default.pageWidth; } set { Runtime.SetProperty(Default, "pageWidth", value); } }
	}
}
