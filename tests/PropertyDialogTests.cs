using System;
using System.Linq;
using MuseHost;
using Xunit;

namespace Tests
{
	// The responsive property dialogs of 005, opened the way the engine or the test callbacks open them and
	// driven by typed commands; the engine's model is read back with typed commands.
	public class PropertyDialogTests
	{
		// A new site held as `site`, its home page as `p`, its master as `m`.
		static void NewSite()
		{
			Program.Type("invoke MuseCore.newDocument fn:site false \"Props\"", "wait 200",
				"let p site.defaultSiteRendition.homePage", "let m p.masterPage", "new c com.adobe.muse.pageitem.responsive::ResponsiveContext 960");
		}

		static string Get(string path) { return Program.Type("get " + path).Trim(); }
		static string At(string getter, string page = "p") { return Program.Type("callfn com.adobe.muse.pageitem.responsive::ResponsiveBreakpointFacade " + getter + " " + page + " c").Trim(); }

		const string SiteProperties = "call \"MuseUI.SitePropertiesDialog, MuseUI\" DoSitePropertiesDialog p null -1 false";
		const string PageProperties = "call \"MuseUI.PagePropertiesDialog, MuseUI\" DoPagePropertiesDialog p null null false";

		[Fact]
		public void NewSiteDialogKeepsItsSettingsOnOkAndClosesTheSiteOnCancel()
		{
			Program.TypeWhileModal("invoke TestAssembly.testRPropDialog 0", "wait 300",
				"set prop_maxWidth 1200", "set prop_minWidth 1200", "set prop_numColumns 12", "select prop_siteLanguage Deutsch", "ok");
			var site = Program.Run(() => MuseHost.Engine.SiteFacade.Sites.Last());
			Assert.Equal("de_DE", site.language);
			Assert.Equal(1200, site.defaultSiteRendition.homePage.maxPageWidth);
			Assert.Equal(12, site.defaultSiteRendition.homePage.breakpoints[0].numberColumns);
			// OK opened the site's window.
			Assert.Equal("SiteWindow", Program.Run(() => Toolkit.Front.typeName));
			Program.Run(() => Toolkit.CloseWindow(Toolkit.Front));
			Program.TypeWhileModal("invoke TestAssembly.testRPropDialog 0", "wait 300", "cancel");
			Assert.True(Program.Run(() => MuseHost.Engine.SiteFacade.Sites.Last()).isClosed);
		}

		[Fact]
		public void SitePropertiesKeepOneUndoStepOnOkAndRollBackOnCancel()
		{
			NewSite();
			Program.TypeWhileModal(SiteProperties, "click siteprop_new_hyperlinkstyle_button", "select siteprop_hyperlinkstyle_normal_bold 1",
				"color siteprop_hyperlinkstyle_normal_color 1 0 0", "check siteprop_enable_ibe", "select prop_siteLanguage Français", "set prop_numColumns 10", "cancel");
			Assert.Equal("1", Get("site.textLinkStyleList.length"));
			Assert.Equal("\"en_US\"", Get("site.language"));
			Assert.Equal("=> 16", At("getNumberColumns"));
			Assert.Equal("0", Get("site.undoMgr.undoCount"));

			Program.TypeWhileModal(SiteProperties, "click siteprop_new_hyperlinkstyle_button", "select siteprop_hyperlinkstyle_normal_bold 1",
				"color siteprop_hyperlinkstyle_normal_color 1 0 0", "check siteprop_enable_ibe", "select prop_siteLanguage Français", "set prop_numColumns 10", "ok");
			Assert.Equal("2", Get("site.textLinkStyleList.length"));
			// The selected style (the new one is being named) took the bold and the colour.
			Program.Type("let s0 site.textLinkStyleList.0", "let s1 site.textLinkStyleList.1");
			var styles = Program.Type("callfn s0 getTextAttr \"fontWeight\" null \"link\"", "callfn s1 getTextAttr \"fontWeight\" null \"link\"",
				"callfn s0 getTextAttr \"color\" null \"link\"", "callfn s1 getTextAttr \"color\" null \"link\"");
			Assert.Contains("=> \"bold\"", styles);
			Assert.Contains("=> 16711680", styles);
			Assert.Equal("true", Get("site.iceEnabled"));
			Assert.Equal("\"fr_FR\"", Get("site.language"));
			Assert.Equal("=> 10", At("getNumberColumns"));
			Assert.Equal("1", Get("site.undoMgr.undoCount"));
		}

		[Fact]
		public void PagePropertiesRefuseAnEmptyNameThenKeepTheMetadata()
		{
			NewSite();
			// A page besides the home page, whose file name and export can be changed.
			Program.Type("callfn site createNewPage site.defaultSiteRendition \"Team\"", "let p site.defaultSiteRendition.siteMap.subPages.1.page");
			var output = Program.TypeWhileModal(PageProperties, "set pageprop_pageName  ", "ok", "answer ok",
				"set pageprop_pageName About us", "set pageprop_pageTitle Too early", "check pageprop_titleSameAsName false", "set pageprop_pageTitle Who we are",
				"set pageprop_metadataDescription All about us", "check pageprop_filenameSameAsName false",
				"set pageprop_pageFilename about us!", "select pageprop_navMenuOptions 0", "check pageprop_exportPage false", "set prop_numColumns 8", "ok");
			Assert.Contains("kEmptyPageNameError", output);
			Assert.Contains("the dialog stays open", output);
			// The title edit is enabled once "same as page name" is unchecked.
			Assert.Contains("pageprop_pageTitle \"About us\" cell=\"pageprop_pageTitle\" disabled is disabled", output);
			Assert.Equal("\"About us\"", Get("p.title"));
			Assert.Equal("\"Who we are\"", Get("p.metaData.pageTitle"));
			Assert.Equal("\"All about us\"", Get("p.metaData.description"));
			Assert.Equal("\"about-us\"", Get("p.metaData.pageFilename"));
			Assert.Equal("\"excludePageTree\"", Get("p.navigationOption"));
			Assert.Equal("\"never\"", Get("p.exportPolicy"));
			Assert.Equal("=> 8", At("getNumberColumns"));
			Assert.Equal("=> 16", At("getNumberColumns", "m"));

			Program.TypeWhileModal("call \"MuseUI.PagePropertiesDialog, MuseUI\" DoPagePropertiesDialog m null null false", "set mpageprop_titlePrefix Acme", "ok");
			Assert.Equal("\"Acme\"", Get("m.titlePrefix"));
		}

		[Fact]
		public void BreakpointsAreAddedAwayFromOthersAndKeepTheirOwnProperties()
		{
			NewSite();
			Program.Type("put com.adobe.muse.framework::ActiveContext.instance.activePage p");
			var output = Program.TypeWhileModal("call \"MuseUI.AddBreakpointDialog, MuseUI\" DoAddBreakpointDialog p null -1 false false",
				"set prop_maxWidth 950", "ok", "answer ok", "show", "set prop_maxWidth 600", "ok");
			// 950 is too close to the 960 page: refused, with the nearest free width offered.
			Assert.Contains("IDS__Dialogs__Site__add_breakpoint_invalid_value", output);
			Assert.Contains("NumericTextEdit id=prop_maxWidth \"935\"", output);
			Assert.Equal(2, Program.Run(() => ((MuseHost.Engine.PagePageItem)MuseHost.Commands.Globals["p"]).breakpoints.Count));
			// The add is one undo step.
			Assert.Equal("1", Get("site.undoMgr.undoCount"));

			Program.TypeWhileModal("call \"MuseUI.BreakpointPropertiesDialog, MuseUI\" DoBreakpointPropertiesDialog p null null false",
				"select bkptprop_breakpointColorIndex 3", "set prop_numColumns 6", "ok");
			Assert.Equal(3, Program.Run(() => ((MuseHost.Engine.PagePageItem)MuseHost.Commands.Globals["p"]).breakpoints.First(b => b.isDefault).colorIndex));
			Assert.Equal("=> 6", At("getNumberColumns"));
			Program.Type("new narrow com.adobe.muse.pageitem.responsive::ResponsiveContext 600");
			Assert.Equal("=> 16", Program.Type("callfn com.adobe.muse.pageitem.responsive::ResponsiveBreakpointFacade getNumberColumns p narrow").Trim());

			// The breakpoints are listed narrowest first; the fixed one at 600, no longer the narrowest, takes values too.
			Program.TypeWhileModal("call \"MuseUI.AddBreakpointDialog, MuseUI\" DoAddBreakpointDialog p null -1 false false", "select prop_fluidLayout 1", "set prop_maxWidth 400", "ok");
			Program.TypeWhileModal("call \"MuseUI.BreakpointPropertiesDialog, MuseUI\" DoBreakpointPropertiesDialog p null null false", "select pageprop_breakpointIndex 1", "set prop_numColumns 6", "ok");
			Program.TypeWhileModal("call \"MuseUI.BreakpointPropertiesDialog, MuseUI\" DoBreakpointPropertiesDialog p null null false", "select pageprop_breakpointIndex 0", "set prop_numColumns 4", "ok");
			Program.Type("new narrowest com.adobe.muse.pageitem.responsive::ResponsiveContext 400");
			Assert.Equal("=> 6\n=> 4", Program.Type("callfn com.adobe.muse.pageitem.responsive::ResponsiveBreakpointFacade getNumberColumns p narrow",
				"callfn com.adobe.muse.pageitem.responsive::ResponsiveBreakpointFacade getNumberColumns p narrowest").Trim());
		}

		[Fact]
		public void LayoutValuesThatDoNotFitThePageAreRefused()
		{
			NewSite();
			// Margins wider than the page, a gutter that leaves columns under 10 pixels, no columns at all.
			var output = Program.TypeWhileModal(SiteProperties, "check prop_constrainMargin false", "set prop_leftMargin 700", "set prop_columnGap 60", "set prop_numColumns 0", "set prop_topMargin 300", "show", "ok");
			Assert.Contains("prop_leftMargin \"0\"", output);
			Assert.Contains("prop_columnGap \"20\"", output);
			Assert.Contains("prop_numColumns \"16\"", output);
			Assert.Contains("prop_topMargin \"300\"", output);
			Assert.Equal("=> 300", At("getTopMargin"));
			Assert.Equal("=> 20", At("getColumnGap"));
		}

		[Fact]
		public void FaviconMustBeSquareAndCanBeCleared()
		{
			NewSite();
			var square = System.IO.Path.GetTempFileName() + ".png";
			var wide = System.IO.Path.GetTempFileName() + ".png";
			using (var bitmap = new System.Drawing.Bitmap(2, 2)) { bitmap.SetPixel(0, 0, System.Drawing.Color.Red); bitmap.Save(square); }
			using (var bitmap = new System.Drawing.Bitmap(2, 1)) bitmap.Save(wide);
			var output = Program.TypeWhileModal(SiteProperties, "click siteprop_chooseFavIcon", "browse " + wide, "answer ok", "browse " + square, "wait 100", "ok");
			Assert.Contains("IDS__Dialogs__Site__favicon_not_square", output);
			Assert.Equal("2", Get("p.faviconBitmap.width"));
			Assert.Equal("=> 4294901760", Program.Type("callfn p.faviconBitmap getPixel32 0 0").Trim());
			Program.TypeWhileModal(SiteProperties, "wait 100", "click siteprop_resetFavIcon", "ok");
			Assert.Equal("null", Get("p.faviconBitmap"));

			// A GIF goes through the engine's loader.
			var gif = System.IO.Path.GetTempFileName() + ".gif";
			using (var bitmap = new System.Drawing.Bitmap(3, 3)) bitmap.Save(gif, System.Drawing.Imaging.ImageFormat.Gif);
			Program.TypeWhileModal("call \"MuseUI.PagePropertiesDialog, MuseUI\" DoPagePropertiesDialog m null null false", "click pageprop_chooseFavIcon", "browse " + gif, "wait 100", "ok");
			Assert.Equal("3", Get("m.faviconBitmap.width"));
		}
	}
}
