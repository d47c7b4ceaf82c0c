/*
 * Supplies the cell-name keys, backing properties and change handlers for the responsive
 * properties dialog, and works out when to warn that a web font character set misses a language.
 * Each handler turns a cell value into a stored option, calls applyProperties, and then calls
 * EnableControls. The charset check takes its inputs as given in site configuration; otherwise it
 * first resolves inherited language and charset through the target page's master page and site.
 * LayoutWidgetRecenterer prepares a layout widget for recentering when constructed and recenters
 * it from its finalizer.
 */
#pragma warning disable 1591
using System;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.webfonts;
using Common;
using Common.Actionscript;
using Common.UI;
using Common.Utils;

#pragma warning disable 0108

namespace MuseUI
{
	public abstract partial class ResponsivePropertiesDialog : EveDialogController
	{
		/// <summary>
		/// These strings are the keys used to index this.cells; kPageWidth's value is
		/// "prop_maxWidth", matching the maxWidth property rather than its own name.
		/// </summary>
		protected static string kAltLayoutType = "prop_altLayoutType";
		protected static string kAltLayoutItems = "prop_altLayoutItems";
		protected static string kAltLayoutName = "prop_altLayoutName";
		protected static string kHasAltLayouts = "prop_hasAltLayouts";
		protected static string kFluidLayout = "prop_fluidLayout";
		protected static string kPageWidth = "prop_maxWidth";
		protected static string kMinWidth = "prop_minWidth";
		protected static string kMinPageWidthLabel = "prop_minPageWidthLabel";
		protected static string kMaxPageWidthLabel = "prop_maxPageWidthLabel";
		protected static string kMinHeight = "prop_minHeight";
		protected static string kNumColumns = "prop_numColumns";
		protected static string kColumnGap = "prop_columnGap";
		protected static string kStickyFooter = "prop_stickyFooter";
		protected static string kConstrainMargin = "prop_constrainMargin";
		protected static string kTopMargin = "prop_topMargin";
		protected static string kBottomMargin = "prop_bottomMargin";
		protected static string kLeftMargin = "prop_leftMargin";
		protected static string kRightMargin = "prop_rightMargin";
		protected static string kCenterPaddingHorizontally = "prop_centerPaddingHorizontally";
		protected static string kTopPadding = "prop_topPadding";
		protected static string kBottomPadding = "prop_bottomPadding";
		protected static string kLeftPadding = "prop_leftPadding";
		protected static string kRightPadding = "prop_rightPadding";
		protected static string kSiteLanguage = "prop_siteLanguage";
		protected static string kSiteLanguageItems = "prop_siteLanguageItems";
		protected static string kSiteResolution = "prop_siteResolution";
		protected static string kSiteResolutionItems = "prop_siteResolutionItems";
		protected static string kScrollingVertOption = "prop_scrollingVertOption";
		protected static string kScrollingHorzOption = "prop_scrollingHorzOption";
		protected static string kWebFontCharSet = "prop_webFontCharSet";
		protected static string kWebFontCharSetItems = "prop_webFontCharSetItems";
		protected static string kWebFontCharSetWarning = "prop_webFontCharSetWarning";
		protected static string kShowWebFontCharSetWarning = "prop_showWebFontCharSetWarning";

		/// <summary>
		/// Returns null when no warning applies, otherwise a localized warning naming the language.
		/// A null language or charset, a language Typekit does not support, or a charset that
		/// covers the language all give null.
		/// </summary>
		private string getCharsetWarning(string langID, string selectedCharsetID)
		{
			// There's no warning if we don't have a valid input language or charset.
			if (langID == null || selectedCharsetID == null)
			{
				return null;
			}
			if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties)
			{
				if (TypekitWebFontService.supportedLanguages.IndexOf(langID) == -1)
				{
					return null;
				}
				if (WebFontCharSet.CoversLanguage(selectedCharsetID, langID))
				{
					return null;
				}
			}
			else
			{
				// An inherited language takes the master page's effective language; outside site
				// configuration this resolution must happen before the support and coverage
				// checks.
				if (langID == EnumUtils.StringValue(LanguageUtils.LANG.LANG_INHERITED))
				{
					langID = (string)((dynamic)targetPage).masterPage.getEffectiveLanguage();
				}
				// Because this follows the inherited check, a master page that answers with the
				// document value is resolved again through the site, so the checks see a concrete
				// language.
				if (langID == EnumUtils.StringValue(LanguageUtils.LANG.LANG_DOC))
				{
					langID = (string)((dynamic)targetPage).museSite.getEffectiveLanguage();
				}
				if (TypekitWebFontService.supportedLanguages.IndexOf(langID) == -1)
				{
					return null;
				}
				// Only the charset's inherited value is resolved here, and only through the master
				// page; the site is not consulted for the charset.
				if (selectedCharsetID == EnumUtils.StringValue(WebFontCharSet.CharSet.INHERITED))
				{
					selectedCharsetID = (string)((dynamic)targetPage).masterPage.getEffectiveWebFontCharSet();
				}
				if (WebFontCharSet.CoversLanguage(selectedCharsetID, langID))
				{
					return null;
				}
			}
			// The substituted name comes from the resolved langID, so an inherited page names the
			// language it actually inherits.
			return LocStrings.Get(StrIDS.IDS__WebFontPrefs__web_font_subset_default_warning, new LocStrings.Substitution[]{new LocStrings.Substitution("language", LanguageUtils.GetName(langID, null, null))});
		}

		/// <summary>
		/// Turns the stored scrolling strings into PageScrollingTypes values and writes their
		/// integers into the matching cells, the reverse of onScrollbarOptionChanged.
		/// </summary>
		protected void updateScrollbarOptionValues()
		{
			ResponsivePropertiesDialog.PageScrollingTypes pageScrollingTypes;
			EnumUtils.TryGetEnumValue(this.scrollingVertOption, out pageScrollingTypes);
			this.cells[ResponsivePropertiesDialog.kScrollingVertOption].intValue = Convert.ToInt32(pageScrollingTypes);
			ResponsivePropertiesDialog.PageScrollingTypes pageScrollingTypes2;
			EnumUtils.TryGetEnumValue(this.scrollingHorzOption, out pageScrollingTypes2);
			this.cells[ResponsivePropertiesDialog.kScrollingHorzOption].intValue = Convert.ToInt32(pageScrollingTypes2);
		}

		protected void onScrollbarOptionChanged(int cellValue, string cellName)
		{
			// The handler reads 0 as AUTO and 1 as ALWAYS; any other value, for example 2, keeps
			// the AUTO default.
			string text = EnumUtils.StringValue(PageScrollingTypes.AUTO);
			switch (cellValue)
			{
			case 0:
				text = EnumUtils.StringValue(PageScrollingTypes.AUTO);
				break;
			case 1:
				text = EnumUtils.StringValue(PageScrollingTypes.ALWAYS);
				break;
			}
			// Any cell name other than the vertical key updates the horizontal option.
			if (cellName == ResponsivePropertiesDialog.kScrollingVertOption)
			{
				this.scrollingVertOption = text;
			}
			else
			{
				this.scrollingHorzOption = text;
			}
			// The changed option is applied to the properties first; only then are the controls'
			// enabled states refreshed.
			this.applyProperties();
			this.EnableControls();
		}

		protected void onStickyFooterChanged(bool cellValue)
		{
			this.stickyFooter = cellValue;
			this.applyProperties();
			this.EnableControls();
		}

		protected int altLayoutType { get; set; }

		protected bool hasAltLayouts { get; set; }


		protected int siteResolution { get; set; }

		protected any_regular_t siteResolutionItems { get; set; }

		protected int language { get; set; }

		protected any_regular_t languageItems { get; set; }

		protected int webFontCharSet { get; set; }

		protected any_regular_t webFontCharSetItems { get; set; }

		protected int maxWidth { get; set; }

		protected int leftMargin { get; set; }

		protected int rightMargin { get; set; }

		protected int topMargin { get; set; }

		protected int bottomMargin { get; set; }

		protected int columnGap { get; set; }

		protected int columnWidth { get; set; }

		protected int numColumns { get; set; }

		/// <summary>
		/// The setter clamps to at least 20, so setting 5 stores 20, while setting 300 stores 300.
		/// </summary>
		protected int minHeight
		{
			get
			{
				return this._minHeight;
			}
			set
			{
				this._minHeight = Math.Max(20, value);
			}
		}

		/// <summary>
		/// Clamped the same way as minHeight: any value below 20 is stored as 20.
		/// </summary>
		protected int minWidth
		{
			get
			{
				return this._minWidth;
			}
			set
			{
				this._minWidth = Math.Max(20, value);
			}
		}

		protected int topPadding { get; set; }

		protected int bottomPadding { get; set; }

		protected int leftPadding { get; set; }

		protected int rightPadding { get; set; }

		protected int centerPaddingHorizontally { get; set; }

		protected bool stickyFooter { get; set; }

		protected int marginSlop { get; set; }

		protected partial class LayoutWidgetRecenterer : IDisposable
		{
			/// <summary>
			/// UpdateTargetBreakpoint runs before prepareForRecenter, and a null widget skips the
			/// prepare step.
			/// </summary>
			public LayoutWidgetRecenterer(object layoutWidget, ResponsiveBreakpoint whichBP)
			{
				this.mLayoutWidget = layoutWidget;
				this.mWhichBP = whichBP;
				this.UpdateTargetBreakpoint();
				if (this.mLayoutWidget != null)
				{
					((dynamic)this.mLayoutWidget).prepareForRecenter();
				}
			}

			/// <summary>
			/// When the finalizer runs, it passes recenter the atom behind the breakpoint's wrapper
			/// object; as in the constructor, a null widget skips the call.
			/// </summary>
			~LayoutWidgetRecenterer()
			{
				if (this.mLayoutWidget != null)
				{
					((dynamic)this.mLayoutWidget).recenter(((AS.Wrapper)this.mWhichBP).obj.atom);
				}
			}

			/// <summary>
			/// Held as dynamic, so prepareForRecenter and recenter are bound at run time and a
			/// widget lacking them fails only when they are called.
			/// </summary>
			private dynamic mLayoutWidget;

			private ResponsiveBreakpoint mWhichBP;
		}
	}
}
