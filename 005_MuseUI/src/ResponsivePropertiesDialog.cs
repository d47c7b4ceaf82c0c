/*
 * Shared abstract base for the responsive layout properties dialogs. It maps a configuration value
 * to the name of a dialog layout and routes the static entry point to the new-site,
 * site-properties or page-properties dialog. It also holds the state that subclasses read: target
 * site, page and breakpoint, fluid mode and breakpoint count. Dialog cell names become property
 * names by dropping everything up to the first underscore. Setting the target page clears the
 * cached layout widget, and the affectedLayoutWidget getter calls its ensure step before returning
 * the field.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Common.UI;
using MuseCore;
using MuseCore.Site;

using AS.com.adobe.muse.pageitem.responsive;


namespace MuseUI
{
	/// <summary>
	/// Implements the EveDialogController for the Responsive Layout Properties dialog.
	/// </summary>
	public abstract partial class ResponsivePropertiesDialog : EveDialogController
	{
		/// <summary>
		/// Layout names returned by LayoutNameForConfig; the master page configuration reuses the
		/// same layout name as the page properties dialog.
		/// </summary>
		const string LAYOUTNAME_NEW_SITE                = "NewSiteDialog";
		const string LAYOUTNAME_SITE_PROPERTIES         = "SitePropertiesDialog";
		const string LAYOUTNAME_PAGE_PROPERTIES         = "PagePropertiesDialog";
		const string LAYOUTNAME_MASTERPAGE_PROPERTIES   = "PagePropertiesDialog";
		const string LAYOUTNAME_BREAKPOINT_PROPERTIES   = "BreakpointPropertiesDialog";

		public CONFIGURATION	configuration;

		dynamic		mTargetPage;
		dynamic		mAffectedLayoutWidget;

		protected PicturePopup	horzPaddingPopup;
		protected int	rightMarginWithSlop;
		 
		
		protected string scrollingVertOption;
		protected string scrollingHorzOption;

		bool	resolutionsInited;
		bool	languagesInited;
		bool	webFontCharSetsInited;

		const string			MuseSite_asClassName_K					= "com.adobe.muse.site.model::MuseSite";

		int _minHeight;
		int _minWidth;
		protected int leftMarginWithSlop;

		protected ResponsiveContext rc { get; set; }
		protected ResponsiveBreakpoint targetBreakpoint { get; set; }
		protected int regularBreakpointCount { get; set; }
		protected bool singleFixedBP
		{
			// True only when the layout is not fluid and there is exactly one regular breakpoint;
			// for example, fluidLayout 0 with a count of 1 gives true, and a count of 2 gives
			// false.
			get { return (fluidLayout == 0) && (regularBreakpointCount == 1); }
		}

		/// <summary>
		/// 0 if not fluid layout, otherwise the fluid layout mode.
		/// </summary>
		protected int fluidLayout { get; set; }

		protected abstract void beginUserAction();

		protected override string PropertyNameFromCellName(string cellName)
		{
			// For "page_title" the underscore is at index 4, so fieldStart is 5 and the result is
			// "title". With no underscore, IndexOf gives -1, fieldStart becomes 0, and the whole
			// name is returned.
			int fieldStart = cellName.IndexOf('_') + 1;
			if (fieldStart < 0)
				return cellName;
			return cellName.Substring(fieldStart, cellName.Length - fieldStart);
		}


		/// <summary>
		/// Get the layoutName from the configuration type.
		/// </summary>
		public static string LayoutNameForConfig(CONFIGURATION configType)
		{
			// Any value not listed falls back to the new-site layout.
			switch (configType)
			{
				case CONFIGURATION.NewSite:                 return LAYOUTNAME_NEW_SITE;
				case CONFIGURATION.SiteProperties:          return LAYOUTNAME_SITE_PROPERTIES;
				case CONFIGURATION.PageProperties:          return LAYOUTNAME_PAGE_PROPERTIES;
				case CONFIGURATION.MasterPageProperties:    return LAYOUTNAME_MASTERPAGE_PROPERTIES;
				case CONFIGURATION.BreakpointProperties:    return LAYOUTNAME_BREAKPOINT_PROPERTIES;
				default:                                    return LAYOUTNAME_NEW_SITE;
			}
		}

		public static void DoResponsivePropertiesDialog(CONFIGURATION whichConfiguration)
		{
			Trace.WriteLine("DoResponsivePropertiesDialog config: " + whichConfiguration);
			if (whichConfiguration == CONFIGURATION.NewSite)
			{
				NewSiteDialog.DoNewSiteDialog();
				return;
			}
			if (whichConfiguration == CONFIGURATION.SiteProperties)
			{
				SitePropertiesDialog.DoSitePropertiesDialog(null, null, -1, false);
				return;
			}
			
			// Page and master page configurations both open the page properties dialog with the
			// same arguments. A configuration matching no branch only writes the trace line and
			// returns.
			if (whichConfiguration == CONFIGURATION.PageProperties)
			{
				PagePropertiesDialog.DoPagePropertiesDialog(null, null, null, false);
				return;
			}

			if (whichConfiguration == CONFIGURATION.MasterPageProperties)
			{
				PagePropertiesDialog.DoPagePropertiesDialog(null, null, null, false);
				return;
			}
		}

		/// <summary>
		/// The site we are favoring in this dialog.
		/// </summary>
		protected MuseCore.Site.Site targetSite { get; private set; }

		/// <summary>
		/// The page we are focusing on.
		/// 
		/// Changing targetPage resets affectedLayoutWidget to null; get_affectedLayoutWidget re-initializes if needed. 
		/// </summary>
		protected dynamic targetPage
		{
			get { return mTargetPage; }
			set
			{
				// The page is stored before the widget is cleared, so the next
				// affectedLayoutWidget read runs its ensure step against the new page.
				mTargetPage = value;
				mAffectedLayoutWidget = null;
			}
		}

		/// <summary>
		///  The affected responsive layout object from the target page.
		/// </summary>
		protected dynamic affectedLayoutWidget
		{
			get
			{
				EnsureAffectedLayoutWidget();
				return mAffectedLayoutWidget;
			}
		}

	}
}
