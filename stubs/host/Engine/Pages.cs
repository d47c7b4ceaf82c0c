/*
 * Part of the stand-in for the absent script engine: what the page property dialogs ask of a page beyond
 * its layout: its metadata (description, keywords, head HTML, title and file name, or their automatic
 * forms), its search-engine settings, scrolling, title prefix and suffix of masters, the validation of
 * names, titles and file names (with the alert the engine shows), and resetting a page's layout to its
 * master's. Plain C# classes doing the real work on their input.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MuseHost.Engine
{
	public partial class PagePageItem
	{
		public string scrollingVertOption { get; set; } = "auto_scroll";
		public string scrollingHorzOption { get; set; } = "auto_scroll";
		public string titlePrefix { get; set; }
		public string titleSuffix { get; set; }
		public string headHTMLString { get; set; }
		public ModelObject seoSettings { get; set; }
		public int mostRecentBreakpointWidth { get { return ResponsiveContext.calculateBrowserWidthForPageAtBreakpoint(breakpoints.First(b => b.isDefault)); } }

		public ModelObject getDefaultMetaDataObject()
		{
			var metaData = new PageMetaData { site = site };
			foreach (var key in new[] { "description", "keywords", "headHTML", "pageTitle", "pageFilename" }) metaData.dynamicProperties[key] = "";
			metaData.dynamicProperties["autoPageTitle"] = true;
			metaData.dynamicProperties["autoPageFilename"] = true;
			return metaData;
		}

		public ModelObject getDefaultPageSEOSettings()
		{
			var seo = new PageMetaData { site = site };
			seo.dynamicProperties["includeInSitemapXML"] = true;
			return seo;
		}

		public bool canEditName() { return true; }
		public bool canEditMetaDataTitle() { return !pageIsMasterPage; }
		public bool canEditMetaDataFilename() { return !pageIsMasterPage; }
	}

	// A page's metadata or search-engine settings: their changes are undoable as the page's are.
	[ScriptClass("com.adobe.muse.pageitem.page::PageMetaData")]
	public class PageMetaData : ModelObject { }

	[ScriptClass("com.adobe.muse.importExport.html::HTMLUtils")]
	public class HTMLUtils : ASObject
	{
		// Spaces become dashes; what a file name cannot hold goes.
		public static string cleanupFileName(string input) { return Regex.Replace(Regex.Replace((input ?? "").Trim(), @"\s+", "-"), @"[^A-Za-z0-9._-]", ""); }
		public static string cleanupDirectoryName(string input) { return cleanupFileName(input); }
		// An id starts with a letter, then letters, digits and - _ : . (spaces become dashes).
		public static string cleanupHtmlId(string input) { return Regex.Replace(Regex.Replace(Regex.Replace((input ?? "").Trim(), @"\s+", "-"), @"[^A-Za-z0-9_:.-]", ""), "^[^A-Za-z]+", ""); }
	}

	[ScriptClass("com.adobe.muse.pageitem.page::PageFacade")]
	public partial class PageFacade : ASObject
	{
		public const int kSuccess = 0, kEmptyPageNameError = 1, kEmptyPageTitleError = 2, kEmptyPageFileNameError = 3, kIllegalFileNameCharsError = 4,
			kDuplicateMasterNameError = 5, kDuplicatePageFileNameError = 6;

		public static int validatePageTitle(string title) { return string.IsNullOrWhiteSpace(title) ? kEmptyPageTitleError : kSuccess; }

		public static int validatePageName(string title, PagePageItem pagePageItem)
		{
			if (string.IsNullOrWhiteSpace(title)) return kEmptyPageNameError;
			var masters = pagePageItem.parentSiteRendition.masterPages.source.items.Cast<PagePageItem>();
			return pagePageItem.pageIsMasterPage && masters.Any(m => m != pagePageItem && m.title == title) ? kDuplicateMasterNameError : kSuccess;
		}

		public static int validatePageFilename(string name, PagePageItem pagePageItem, bool validateEmpty = true)
		{
			if (string.IsNullOrWhiteSpace(name)) return validateEmpty ? kEmptyPageFileNameError : kSuccess;
			if (HTMLUtils.cleanupFileName(name) != name) return kIllegalFileNameCharsError;
			var pages = pagePageItem.parentSiteRendition.pages.source.items.Cast<PagePageItem>();
			return pages.Any(p => p != pagePageItem && string.Equals(p.finalFileName, name, StringComparison.OrdinalIgnoreCase)) ? kDuplicatePageFileNameError : kSuccess;
		}

		public static void invalidatePageNameAlert(PagePageItem pagePageItem, int code)
		{
			var names = new[] { "kSuccess", "kEmptyPageNameError", "kEmptyPageTitleError", "kEmptyPageFileNameError", "kIllegalFileNameCharsError", "kDuplicateMasterNameError", "kDuplicatePageFileNameError" };
			var text = code == kIllegalFileNameCharsError || code == kDuplicatePageFileNameError ? "IDS__Metadata__page_filename_invalid_error" : names[code];
			Toolkit.ShowAlert("IDS__Dialogs__Site__page_properties_dialog", text + " (" + pagePageItem.title + ")", 1, 1);
		}

		// A page with a master can take back the master's layout, at every breakpoint or at one.
		public static bool canResetPageProperties(PagePageItem pagePageItem) { return pagePageItem.masterPage != null && pagePageItem.masterPage != pagePageItem; }
		public static bool canResetBreakpointProperties(PagePageItem pagePageItem, ResponsiveContext rc) { return canResetPageProperties(pagePageItem); }

		public static void resetPagePropertiesSync(PagePageItem pagePageItem, object layoutWidget)
		{
			foreach (var bp in pagePageItem.breakpoints.ToList()) resetPageBreakpointPropertiesSync(bp, layoutWidget);
		}

		public static void resetPageBreakpointPropertiesSync(ResponsiveBreakpoint bp, object layoutWidget)
		{
			var master = bp.page.masterPage;
			if (master == null || master == bp.page) return;
			var from = ResponsiveBreakpointFacade.findExistingBreakpointForWidth(master, ResponsiveContext.calculateBrowserWidthForPageAtBreakpoint(bp), master);
			foreach (var key in ResponsiveBreakpoint.LayoutValues) Runtime.SetProperty(bp, key, Runtime.GetProperty(from, key));
		}
	}
}
