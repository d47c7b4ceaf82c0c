/*
 * Handles the page-properties dialog's cell callbacks and its OK path. The export, sitemap and
 * navigation-menu handlers write straight onto the target page or its SEO settings. CloseOnOk
 * commits the edited name, filename, title and SEO settings, then defers to the base class. It
 * returns false, keeping the dialog open, when hasValidated fails or userAction is null.
 */
using System.Diagnostics;
using Common.Utils;
using AS.com.adobe.muse.importExport.html;
using Common;

namespace MuseUI
{
	public partial class PagePropertiesDialog : ResponsivePropertiesDialog
	{
		/// <summary>
		/// Static, so the value is shared by every dialog instance; it starts at the Layout panel.
		/// </summary>
		private static PANEL gLastPanel = PANEL.Layout;

		protected static string kPagePropPanelSwitcher = "pageprop_panel_switch";
		protected static string kResetButton = "pageprop_reset";
		protected static string kBreakpointIndex = "pageprop_breakpointIndex";
		protected static string kBreakpointItems = "pageprop_breakpointItems";
		protected static string kHasMultipleBreakpoints = "pageprop_hasMultipleBreakpoints";

		protected static string kMetadataDescription = "pageprop_metadataDescription";
		protected static string kMetadataKeywords = "pageprop_metadataKeywords";
		protected static string kMetadataHTMLForHead = "pageprop_metadataHTMLForHead";

		protected static string kMasterTitlePrefix = "mpageprop_titlePrefix";
		protected static string kMasterTitleSuffix = "mpageprop_titleSuffix";
		 
		protected static string kPageName = "pageprop_pageName";
		protected static string kPageTitle = "pageprop_pageTitle";
		protected static string kPageTitleSameAsName = "pageprop_titleSameAsName";
		protected static string kPageFixedFilename = "pageprop_fixedFilename";
		protected static string kPageFilename = "pageprop_pageFilename";
		protected static string kPageFilenameSameAsName = "pageprop_filenameSameAsName";

		protected static string kIncludePageInSitemap = "pageprop_includePageInSitemap";
		protected static string kNavMenuOptions = "pageprop_navMenuOptions";

		protected static string kExportPage = "pageprop_exportPage";

		protected static string kFavIconImage = "pageprop_favIconImage";
		protected static string kChooseFavIcon = "pageprop_chooseFavIcon";
		protected static string kResetFavIcon = "pageprop_resetFavIcon";

		protected static string kIsMasterPage = "pageprop_isMaster";

		protected void onExportPageChanged(bool cellValue)
		{
			// True maps to ALWAYS_EXPORT and false to NEVER_EXPORT; the flag is also kept in
			// pageIncludedInExport.
			targetPage.exportPolicy = (cellValue ? EnumUtils.StringValue(ExportPolicyKind.ALWAYS_EXPORT) : EnumUtils.StringValue(ExportPolicyKind.NEVER_EXPORT));
			pageIncludedInExport = cellValue;
			// The control refresh runs inside a MultiCellChange scope that ends with the using
			// block.
			using (new MultiCellChange(this))
			{
				UpdateControls();
			}
		}

		private void onIncludePageInSitemapChanged(bool cellValue)
		{
			seoSettings.includeInSitemapXML = cellValue;
			using (new MultiCellChange(this))
			{
				UpdateControls();
			}
		}

		protected void onNavMenuOptionChanged(int cellValue)
		{
			// Index 0 excludes the page and its children, 1 includes it with a hyperlink, 2
			// without; any other value leaves navigationOption unchanged.
			switch (cellValue)
			{
				case 0:
					targetPage.navigationOption = EnumUtils.StringValue(PageNavigationTypes.EXCLUDE_PAGE_AND_CHILDREN);
					break;
				case 1:
					targetPage.navigationOption = EnumUtils.StringValue(PageNavigationTypes.INCLUDE_WITH_HYPERLINK);
					break;
				case 2:
					targetPage.navigationOption = EnumUtils.StringValue(PageNavigationTypes.INCLUDE_WITHOUT_HYPERLINK);
					break;
			}
		}

		protected override bool hasValidated()
		{
			// Only the PageProperties configuration checks page data; every other configuration
			// passes, so master pages fail only on a null userAction.
			return (configuration != CONFIGURATION.PageProperties) || validatePageData();
		}

		public override bool CloseOnOk()
		{
			Trace.WriteLine("PagePropertiesDialog.CloseOnOk:");

			if (configuration == CONFIGURATION.MasterPageProperties)
			{
				if (hasValidated() && ((object)userAction != null))
				{
					if (targetPage.metaData == null)
					{
						// Supplies the dialog's metaDataObject when the master page has no
						// metadata yet.
						targetPage.metaData = metaDataObject;
					}
				}
				else
				{
					return false;
				}	
			}
			else
				if (configuration == CONFIGURATION.PageProperties)
				{
					// A master page opened in this configuration skips the commit but still has
					// targetPage cleared below.
					if (!isMasterPage)
					{
						if (hasValidated() && ((object)userAction != null))
						{
							targetPage.title = pageName;
							// The filename and page title are written only when their auto flags
							// are off; the filename goes through HTMLUtils.CleanupFileName first.
							if (!targetPage.metaData.autoPageFilename)
							{
								targetPage.metaData.pageFilename = HTMLUtils.CleanupFileName(pageFilename);
							}
							if (!targetPage.metaData.autoPageTitle)
							{
								targetPage.metaData.pageTitle = pageTitle;
							}
							targetPage.seoSettings = seoSettings;
						}
						else
						{
							return false;
						}
					}
					// Cleared before base.CloseOnOk runs; the master-page branch leaves targetPage
					// set.
					targetPage = null;
				}
			return base.CloseOnOk();
		}

		void PagePropertyChanged(object propertyChangedEvent)
		{
		}

	}
}
