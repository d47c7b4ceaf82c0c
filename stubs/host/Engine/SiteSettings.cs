/*
 * Part of the stand-in for the absent script engine: the site and page settings that the property dialogs
 * read and change: languages (a page inherits its master's, a master the site's), web-font character sets
 * (inherited the same way), image resolutions, and the helpers that apply a function to the pages that a
 * change concerns. Names of choices are the string-table ids the host shows. Plain C# classes doing the
 * real work on their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost.Engine
{
	[ScriptClass("com.adobe.muse.pageitem.text::LanguageUtils")]
	public class LanguageUtils : ASObject
	{
		public const string Document = "Special_Document", Inherited = "Special_Inherited", None = "Special_None", Global = "lang_neutral";
		internal static readonly Dictionary<string, string> Names = new Dictionary<string, string>
		{
			{ "de_DE", "Deutsch" }, { "en_US", "English" }, { "es_ES", "Español" }, { "fr_FR", "Français" }, { "it_IT", "Italiano" },
			{ "nl_NL", "Nederlands" }, { "pt_BR", "Português" }, { "ru_RU", "Русский" }, { "ja_JP", "日本語" }, { "zh_CN", "中文" },
		};

		static PlainObject Item(string id, string name)
		{
			var item = new PlainObject();
			item.dynamicProperties["id"] = id;
			item.dynamicProperties["name"] = name;
			return item;
		}

		// A page's list starts with what it can inherit: its master's language, or the site's.
		public static ArrayCollection getLanguages(bool includeNone = false, bool includeGlobal = false, bool includeLanguagesWithoutDictionaries = true,
			string documentLanguage = null, string effectiveLanguage = null, string masterPageWithLanguage = null)
		{
			var items = new List<object>();
			if (masterPageWithLanguage != null) items.Add(Item(Inherited, getName(Inherited, effectiveLanguage, masterPageWithLanguage)));
			if (documentLanguage != null) items.Add(Item(Document, getName(Document, documentLanguage)));
			if (includeNone) items.Add(Item(None, getName(None)));
			if (includeGlobal) items.Add(Item(Global, getName(Global)));
			items.AddRange(Names.Keys.Select(id => Item(id, Names[id])));
			return new ArrayCollection(new ArrayObject(items.ToArray()));
		}

		public static string getName(string id, string resolvedLanguage = null, string masterName = null)
		{
			string name;
			if (Names.TryGetValue(id ?? "", out name)) return name;
			var resolved = resolvedLanguage != null && Names.ContainsKey(resolvedLanguage) ? Names[resolvedLanguage] : resolvedLanguage;
			switch (id)
			{
				case Inherited: return masterName != null ? masterName + " (" + resolved + ")" : resolved;
				case Document: return "Site (" + resolved + ")";
				case None: return "None";
				case Global: return "Global";
				default: return id;
			}
		}
	}

	[ScriptClass("com.adobe.muse.pageitem.text::WebFontCharSet")]
	public class WebFontCharSet : ASObject
	{
		public const string Default = "default", All = "all", Inherited = "inherited";
		// The default subset covers the languages written in Latin script.
		static readonly string[] sLatin = { "de_DE", "en_US", "es_ES", "fr_FR", "it_IT", "nl_NL", "pt_BR" };

		public static ArrayCollection getItems(string inheritedVal = null, string inheritedFromMasterPageName = null)
		{
			var items = new List<object>();
			if (inheritedVal != null)
				items.Add(Item(Inherited, inheritedFromMasterPageName != null ? "IDS__WebFontPrefs__web_font_subset_inherited_from_page" : "IDS__WebFontPrefs__web_font_subset_inherited_from_site"));
			items.Add(Item(Default, "IDS__WebFontPrefs__web_font_subset_default"));
			items.Add(Item(All, "IDS__WebFontPrefs__web_font_subset_all"));
			return new ArrayCollection(new ArrayObject(items.ToArray()));
		}

		static PlainObject Item(string id, string name)
		{
			var item = new PlainObject();
			item.dynamicProperties["id"] = id;
			item.dynamicProperties["name"] = name;
			item.dynamicProperties["tooltip"] = name.Contains("inherited") ? name : name + "_tooltip";
			return item;
		}

		public static bool coversLanguage(string charSetID, string langID) { return charSetID == All || sLatin.Contains(langID); }
	}

	[ScriptClass("com.adobe.muse.pageitem.text.webfonts::TypekitWebFontService")]
	public class TypekitWebFontService : ASObject
	{
		public static ArrayObject getSupportedLanguages() { return new ArrayObject(LanguageUtils.Names.Keys.Cast<object>().ToArray()); }
	}

	[ScriptClass("com.adobe.muse.site::SiteResolutionUtils")]
	public class SiteResolutionUtils : ASObject
	{
		public static void setResolutionForSiteWithConfirmation(MuseSite site, SiteResolution resolution, FunctionObject onComplete)
		{
			Runtime.SetProperty(site, "resolution", resolution);
			if (onComplete != null) onComplete.Call(null, new object[] { true });
		}
	}

	[ScriptClass("com.adobe.muse.site::SiteUtils")]
	public class SiteUtils : ASObject
	{
		static IEnumerable<PagePageItem> AllPages(MuseSite site)
		{
			return site.siteRenditions.items.Cast<SiteRendition>().SelectMany(r => r.masterPages.source.items.Concat(r.pages.source.items)).Cast<PagePageItem>();
		}

		public static void applyFunctionToAllPages(MuseSite changedSite, FunctionObject f, object renditions = null)
		{
			foreach (var page in AllPages(changedSite).ToList()) f.Call(null, new object[] { page });
		}

		// The page and every page whose masters lead to it.
		public static void applyFunctionToDependentPages(PagePageItem changedPage, FunctionObject f, bool createUserAction = true)
		{
			foreach (var page in AllPages(changedPage.site).Where(p => p.DependsOn(changedPage)).ToList()) f.Call(null, new object[] { page });
		}
	}

	public partial class PagePageItem
	{
		// A master takes the site's language and character set, a page its master's.
		public MuseSite museSite { get { return site; } }
		public string language { get; set; }
		public string webFontCharSet { get; set; } = WebFontCharSet.Inherited;
		public double exportTime { get; private set; } = 1;
		public void invalidatePageExportTime() { exportTime = 0; }

		internal bool DependsOn(PagePageItem page)
		{
			for (var p = this; p != null; p = p.masterPage == p ? null : p.masterPage) if (p == page) return true;
			return false;
		}

		string OwnLanguage { get { return language ?? (pageIsMasterPage ? LanguageUtils.Document : LanguageUtils.Inherited); } }

		public string getEffectiveLanguage()
		{
			if (OwnLanguage == LanguageUtils.Inherited && masterPage != null) return masterPage.getEffectiveLanguage();
			return OwnLanguage == LanguageUtils.Document || OwnLanguage == LanguageUtils.Inherited ? site.getEffectiveLanguage() : OwnLanguage;
		}

		// The title of the nearest master (this page or up its masters) that sets a language of its own.
		public string getMasterPageTitleWithLanguage()
		{
			if (pageIsMasterPage && OwnLanguage != LanguageUtils.Document && OwnLanguage != LanguageUtils.Inherited) return title;
			return masterPage != null && masterPage != this ? masterPage.getMasterPageTitleWithLanguage() : null;
		}

		public ASObject getWebFontCharSetAncestor()
		{
			if (webFontCharSet != WebFontCharSet.Inherited) return this;
			return masterPage != null && masterPage != this ? masterPage.getWebFontCharSetAncestor() : site;
		}

		public string getEffectiveWebFontCharSet()
		{
			var ancestor = getWebFontCharSetAncestor();
			return ancestor is MuseSite ? ((MuseSite)ancestor).webFontCharSet : ((PagePageItem)ancestor).webFontCharSet;
		}
	}

	public partial class PagePageItem
	{
		// A page shows its master's icon unless it has its own.
		public BitmapDataObject faviconBitmap { get; set; }
		public void setFaviconBitmap(BitmapDataObject bitmap) { Runtime.SetProperty(this, "faviconBitmap", bitmap); }
		public bool hasFaviconBitmap(bool includeInherited = true) { return Favicon(includeInherited) != null; }
		public void getFaviconBitmapASync(FunctionObject onLoaded) { var bitmap = Favicon(true); Later.Run(() => onLoaded.Call(null, new object[] { bitmap })); }
		BitmapDataObject Favicon(bool includeInherited)
		{
			return faviconBitmap ?? (includeInherited && masterPage != null && masterPage != this ? masterPage.Favicon(true) : null);
		}
	}

	// Decodes image bytes (GIF, PNG, JPEG) to a BitmapData for its caller, later, as the engine's loader does.
	[ScriptClass("com.adobe.muse.importExport.openImport.classes::MuseLoadManager")]
	public class MuseLoadManager : ASObject
	{
		public static MuseLoadManager instance { get; } = new MuseLoadManager();
		public void addLoadBytesRequest(ByteArrayObject bytes, object context, FunctionObject onLoaded, FunctionObject onError)
		{
			Later.Run(() =>
			{
				BitmapDataObject bitmap = null;
				try
				{
					using (var image = new System.Drawing.Bitmap(new System.IO.MemoryStream(bytes.data.ToArray())))
					{
						bitmap = new BitmapDataObject(image.Width, image.Height);
						for (int y = 0; y < image.Height; y++)
							for (int x = 0; x < image.Width; x++) bitmap.setPixel32(x, y, (uint)image.GetPixel(x, y).ToArgb());
					}
				}
				catch (ArgumentException) { onError.Call(null, new object[] { context }); return; }
				onLoaded.Call(null, new object[] { bitmap, context });
			});
		}
	}

	public partial class MuseSite
	{
		public string webFontCharSet { get; set; } = WebFontCharSet.Default;
		SiteResolution mResolution;
		public SiteResolution resolution { get { return mResolution ?? (SiteResolution)supportedResolutions.items[0]; } set { mResolution = value; } }
		public bool anchorLinksActiveStateEnabled { get; set; } = true;
		public bool roundLineHeight { get; set; } = true;
		public bool useLegacyTextBaselinePositions { get; set; }
		public bool minifyCSS { get; set; } = true;
		public bool asyncWebFonts { get; set; }
		public bool allowPHPForTaggedContent { get; set; }
		public bool exportImagesAsJPEG { get; set; }
	}
}
