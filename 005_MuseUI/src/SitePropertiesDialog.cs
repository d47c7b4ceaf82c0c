/*
 * Opens and sets up the site properties dialog for a page's site, including its link-style,
 * in-browser-editing, image conversion, scrolling and favicon settings. The static entry point
 * resolves a site, a target page and a responsive context, then builds the dialog and runs it
 * through the base class inside a using block, so disposal follows when it closes. Cell ids are
 * registered with this dialog as handler before the base class registers its own. The link-style
 * list box is created inside its container cell before base control setup runs.
 */
using Common;
using Common.Actionscript;
using Common.UI;
using MuseCore.Framework.Queue;
using MuseCore.Site;
using System;
using System.Linq;
using System.Diagnostics;
using AS;
using AS.com.adobe.muse.pageitem.responsive;
using MuseUI;

namespace MuseUI
{
	public partial class SitePropertiesDialog : ResponsivePropertiesDialog
	{
		/// <summary>
		/// Cell ids for the hyperlink style list and its buttons, then for each of the four link
		/// states (normal, hover, visited, active) a color cell and bold, italic and underline
		/// toggles.
		/// </summary>
		protected const string kHyperLinkStyleList = "siteprop_hyperlinkstyle_list";
		protected const string kHyperLinkStyle_New = "siteprop_new_hyperlinkstyle_button";
		protected const string kHyperLinkStyle_Delete = "siteprop_delete_hyperlinkstyle_button";
		protected const string kHyperLinkStyleListContainer = "siteprop_hyperlinkstyle_list_container";
		protected const string kHyperLinkStyleNormal_Color = "siteprop_hyperlinkstyle_normal_color";
		protected const string kHyperLinkStyleNormal_Bold = "siteprop_hyperlinkstyle_normal_bold";
		protected const string kHyperLinkStyleNormal_Italic = "siteprop_hyperlinkstyle_normal_italic";
		protected const string kHyperLinkStyleNormal_Underline = "siteprop_hyperlinkstyle_normal_underline";
		protected const string kHyperLinkStyleHover_Color = "siteprop_hyperlinkstyle_hover_color";
		protected const string kHyperLinkStyleHover_Bold = "siteprop_hyperlinkstyle_hover_bold";
		protected const string kHyperLinkStyleHover_Italic = "siteprop_hyperlinkstyle_hover_italic";
		protected const string kHyperLinkStyleHover_Underline = "siteprop_hyperlinkstyle_hover_underline";
		protected const string kHyperLinkStyleVisited_Color = "siteprop_hyperlinkstyle_visited_color";
		protected const string kHyperLinkStyleVisited_Bold = "siteprop_hyperlinkstyle_visited_bold";
		protected const string kHyperLinkStyleVisited_Italic = "siteprop_hyperlinkstyle_visited_italic";
		protected const string kHyperLinkStyleVisited_Underline = "siteprop_hyperlinkstyle_visited_underline";
		protected const string kHyperLinkStyleActive_Color = "siteprop_hyperlinkstyle_active_color";
		protected const string kHyperLinkStyleActive_Bold = "siteprop_hyperlinkstyle_active_bold";
		protected const string kHyperLinkStyleActive_Italic = "siteprop_hyperlinkstyle_active_italic";
		protected const string kHyperLinkStyleActive_Underline = "siteprop_hyperlinkstyle_active_underline";

		protected const string kEnableIBE = "siteprop_enable_ibe";
		protected const string kEnableIBESyncText = "siteprop_enable_ibe_sync_text";

		protected const string kConvertPngToJpg = "siteprop_convert_png_to_jpg";

		/// <summary>
		/// Created in InitControls and null until then, so selectedLinkStyle cannot be read
		/// earlier.
		/// </summary>
		Common.UI.ListBox linkStyleListBox;

		bool showRedirect;

		private bool isMainRendition = true;
		private bool redirectFrom = true;

		private string redirectFromAltLayoutLabel = "None";

		private const float kLinkStyleItemWidth = (float)228;

		private const float kLinkStyleItemHeight = (float)20;

		private bool textLinkStylesInited;
		private bool altLayoutsInited;

		public static void DoSitePropertiesDialog(Obj page = null, Obj context = null, int initialPanel = -1, bool doAsync = false)
		{
			// Held as dynamic so that museSite and getRegularBreakpoints are resolved at run time
			// on whatever object is passed.
			dynamic pageToTarget = page;
			ResponsiveContext contextToTarget = null;
			Site siteToTarget = null;
			if (pageToTarget != null)
			{
				// A given page decides the site: it is wrapped from the page's own museSite.
				siteToTarget = ((Site)Site.Wrap(pageToTarget.museSite));
			}
			else
			{
				// With no page, the active document's site is used, and its default rendition's
				// site-defaults page becomes the target; with no active site nothing opens.
				siteToTarget = DocumentManager.GetActiveSite();
				if (siteToTarget == null)
				{
					return;
				}
				SiteRendition@default = siteToTarget.defaultSiteRendition;
				pageToTarget = @default.GetSiteDefaultsPage();
			}
			if (context != null)
			{
				contextToTarget = new ResponsiveContext(context);
			}
			else
			{
				// With no context, one is built for the target page at the first of its regular
				// breakpoints.
				ResponsiveBreakpoint responsiveBreakpoint = new ResponsiveBreakpoint(new AS.Array(pageToTarget.getRegularBreakpoints())[0]);
				contextToTarget = ((ResponsiveContext)ResponsiveContext.CreateContextForPageAtBreakpoint(responsiveBreakpoint, pageToTarget));
			}
			if (initialPanel >= 0)
			{
				// gLastPanel is static, so a non-negative initialPanel replaces the stored panel
				// for this and later openings; the default of -1 leaves it unchanged.
				gLastPanel = (PANEL)initialPanel;
			}
			Action dialog = () =>
			{
				// The using block disposes the dialog after RunDialog returns, which runs
				// DoDispose and releases the favicon editor.
				using (SitePropertiesDialog responsivePropertiesDialog = new SitePropertiesDialog(siteToTarget, pageToTarget, contextToTarget, ResponsivePropertiesDialog.CONFIGURATION.SiteProperties))
				{
					ResponsivePropertiesDialog.RunDialog(responsivePropertiesDialog, siteToTarget);
				}
			};
			doAsync = false;
			if (doAsync)
			{
				IdleTaskQueue.QueueForSite(siteToTarget).Add(new IdleTaskQueue.ActionTask( dialog));
			}
			else
			{
				dialog();
			}
		}

		public SitePropertiesDialog(Site site, Obj page, ResponsiveContext responsiveContext, ResponsivePropertiesDialog.CONFIGURATION configType)
			: base(site, page, responsiveContext, configType)
		{
			// The active rendition is always the one that owns the target page.
			activeRendition = ((SiteRendition)SiteRendition.Wrap(targetPage.parentSiteRendition));
			// When the base constructor left no breakpoint, the context supplies the one that
			// matches this page.
			if ((Wrapper)(object)targetBreakpoint == (Wrapper)null)
			{
				targetBreakpoint = responsiveContext.GetBreakpointForPage(page);
			}
		}

		protected override void DoDispose()
		{
			// The editor is set to null after disposal, so a second DoDispose call skips it and
			// goes straight to the base.
			if (faviconEditor != null)
			{
				faviconEditor.Dispose();
				faviconEditor = null;
			}
			base.DoDispose();
		}

		protected override void beginUserAction()
		{
			// Edits made in the dialog are grouped under one site-level user action labelled as
			// setting site properties.
			userAction = targetSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__SetSiteProperties, true);
		}

		private dynamic selectedLinkStyle
		{
			get
			{
				// The list box allows single selection only, so this yields the one selected
				// entry, or the default value when nothing is selected.
				return linkStyleListBox.selectedData.FirstOrDefault();
			}
		}

		public override void InitCells()
		{
			Trace.WriteLine("SitePropertiesDialog.InitCells");
			// The panel switcher is registered with a null third argument, unlike the other cells.
			AddAdamCell(kSiteProps_PanelSwitcher, this, null);
			AddAdamCell(kSiteProps_RedirectFrom, this);
			AddAdamCell(kSiteProps_RedirectFrom_Show, this);
			AddAdamCell(kSiteProps_RedirectFrom_Label, this);
			AddAdamCell(kHyperLinkStyleListContainer, this);
			AddAdamCell(kEnableIBE, this);
			AddAdamCell(kEnableIBESyncText, this);
			AddAdamCell(kConvertPngToJpg, this);
			AddAdamCell(kHyperLinkStyleNormal_Color, this);
			AddAdamCell(kHyperLinkStyleHover_Color, this);
			AddAdamCell(kHyperLinkStyleVisited_Color, this);
			AddAdamCell(kHyperLinkStyleActive_Color, this);
			AddAdamCell(kHyperLinkStyle_Delete, this);
			AddAdamCell(kHyperLinkStyleNormal_Bold, this);
			AddAdamCell(kHyperLinkStyleNormal_Italic, this);
			AddAdamCell(kHyperLinkStyleNormal_Underline, this);
			AddAdamCell(kHyperLinkStyleHover_Bold, this);
			AddAdamCell(kHyperLinkStyleHover_Italic, this);
			AddAdamCell(kHyperLinkStyleHover_Underline, this);
			AddAdamCell(kHyperLinkStyleVisited_Bold, this);
			AddAdamCell(kHyperLinkStyleVisited_Italic, this);
			AddAdamCell(kHyperLinkStyleVisited_Underline, this);
			AddAdamCell(kHyperLinkStyleActive_Bold, this);
			AddAdamCell(kHyperLinkStyleActive_Italic, this);
			AddAdamCell(kHyperLinkStyleActive_Underline, this);
			AddAdamCell(kScrollingVertOption, this);
			AddAdamCell(kScrollingHorzOption, this);
			AddAdamCell(kAnchorLinksActiveStateEnabled, this);
			AddAdamCell(kRoundLineHeight, this);
			AddAdamCell(kUseLegacyTextBaselinePositions, this);
			AddAdamCell(kMinifyCSS, this);
			AddAdamCell(kAsyncWebFonts, this);
			AddAdamCell(kFavIconImage, this);
			AddAdamCell(kChooseFavIcon, this);
			AddAdamCell(kResetFavIcon, this);
			// Base cells are registered only after this dialog's own cells.
			base.InitCells();
		}

		public override void InitControls()
		{
			Trace.WriteLine("SitePropertiesDialog.InitControls");
			// The same id as kHyperLinkStyleListContainer, registered in InitCells.
			ContainerView cellAsWidget = GetCellAsWidget<ContainerView>("siteprop_hyperlinkstyle_list_container");
			linkStyleListBox = new Common.UI.ListBox();
			cellAsWidget.AddChild( linkStyleListBox);
			// The list box fills the container's aperture and is set to single selection without
			// checkboxes, matching what selectedLinkStyle expects.
			linkStyleListBox.bounds = cellAsWidget.aperture;
			linkStyleListBox.useCheckboxes = false;
			linkStyleListBox.allowMultipleSelection = false;
			linkStyleListBox.visible = true;
			base.InitControls();
		}
	}
}
