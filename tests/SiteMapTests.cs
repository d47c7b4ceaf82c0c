using System;
using System.Collections.Generic;
using System.Linq;
using MuseHost;
using Xunit;

namespace Tests
{
	// The site map window of 005 (SiteWindow, SiteMap, SiteMapNode), opened by the engine for a site made with UI and
	// driven by typed commands (its toolbar, node buttons, the mouse, context menus, drags); the model is read back.
	public class SiteMapTests : IDisposable
	{
		public SiteMapTests()
		{
			Program.Type("invoke MuseCore.newDocument fn:site true \"Plan\"", "wait 300", "let r site.defaultSiteRendition");
		}

		public void Dispose()
		{
			Program.Run(() => { foreach (var w in Toolkit.Windows.Where(w => w.typeName.EndsWith("Window")).ToList()) Toolkit.CloseWindow(w); });
		}

		static NativeObject Window { get { return Toolkit.Windows.Last(w => w.typeName == "SiteWindow"); } }

		// The node of a page (or master) by its title, as "#handle"; its button by tooltip (the first for "before").
		static string Node(string title)
		{
			return Program.Run(() => "#" + Toolkit.Descendants(Window).First(w => w.typeName == "HotTextEdit" && Toolkit.Text(w) == title).parent.handle.ToInt64().ToString("x"));
		}

		static string Button(string title, string tip, int nth = 0)
		{
			return Program.Run(() => "#" + Toolkit.Descendants(Window).First(w => w.typeName == "HotTextEdit" && Toolkit.Text(w) == title).parent.children
				.Where(c => (string)(c.values.ContainsKey("ToolTip") ? c.values["ToolTip"] : null) == "IDS__SitePlan__Tooltips__" + tip).ElementAt(nth).handle.ToInt64().ToString("x"));
		}

		static string Edit(string title) { return Program.Run(() => "#" + Toolkit.Descendants(Window).First(w => w.typeName == "HotTextEdit" && Toolkit.Text(w) == title).handle.ToInt64().ToString("x")); }

		// The page tree as the window lays it out: titles in place order, children in brackets.
		static string Tree()
		{
			return Program.Run(() =>
			{
				Func<NativeObject, float> at = n => { var b = n.values["Bounds"]; return (float)b.GetType().GetField("l").GetValue(b) * 10000 + (float)b.GetType().GetField("t").GetValue(b); };
				Func<NativeObject, IEnumerable<NativeObject>> nodes = n => n.children.Where(c => c.typeName == "DropTargetContainerView").OrderBy(at);
				Func<NativeObject, string> show = null;
				show = node => Toolkit.Text(node.children.First(c => c.typeName == "HotTextEdit"))
					+ (nodes(node).Any() ? "[" + string.Join(",", nodes(node).Select(show)) + "]" : "");
				return string.Join(",", nodes(Toolkit.Descendants(Window).First(w => w.typeName == "ScrollView").children[0]).Select(show));
			});
		}

		static string Get(string path) { return Program.Type("get " + path).Trim(); }

		static string NewPage(string title)
		{
			var edit = "#" + Program.Run(() => { Commands.Run("click planNewPage"); return Toolkit.Descendants(Window).Last(w => w.values.ContainsKey("Editing")).handle.ToInt64().ToString("x"); });
			Program.Type("set " + edit + " " + title, "wait 200");
			return Node(title);
		}

		[Fact]
		public void WindowShowsPagesAndMastersAndFollowsTheModel()
		{
			Assert.Equal("Home", Tree());
			var masters = Program.Type("show " + Node("A-Master"));
			Assert.Contains("[IDS__SitePlan__NoMaster]", masters);
			Assert.Contains("StaticText", Program.Type("show " + Node("Home")));
			Assert.Contains("\"[A-Master]\"", Program.Type("show " + Node("Home")));
			// The engine adds a page under Home: the window shows it.
			Program.Type("let home r.homePage", "callfn site createNewPage r \"Engine page\" false home", "wait 100");
			Assert.Equal("Home[Engine page]", Tree());
		}

		[Fact]
		public void ThumbnailsAreMadeOnTheIdleQueueAndRedoneWhenStale()
		{
			Program.Type("show " + Node("Home"), "wait 500");
			Assert.Contains("400x300 pixels, first #FF808080", Program.Type("show " + Node("Home")));
			// Based on no master, the page looks different.
			Program.Type("let home r.homePage", "put home.masterPage r.masterPages.0", "show " + Node("Home"), "wait 500");
			Assert.Contains("400x300 pixels, first #FFC0C0C0", Program.Type("show " + Node("Home")));
		}

		[Fact]
		public void ViewSettingsAreUndoableAndKeptInTheSiteAndThePreferences()
		{
			Program.Type("check planThumbnails false", "check planMasterBadges false", "set planThumbSize 20", "check planVertical true", "wait 100");
			Assert.Equal("false", Get("site.planViewThumbnailEnabled"));
			Assert.Equal("false", Get("site.planViewMasterBadgeEnabled"));
			Assert.Equal("20", Get("site.planViewThumbSize"));
			Assert.Equal("true", Get("site.planViewVertical"));
			Assert.Equal("4", Get("site.undoMgr.undoCount"));
			Assert.Equal(20, Program.Run(() => MuseCore.ApplicationProperties.sitemapThumbnailSize));
			Assert.True(Program.Run(() => MuseCore.ApplicationProperties.sitemapLayoutVertical));
			// Zoomed, the size field shows the size the window now has.
			Program.Type("click planZoomIn", "wait 200");
			Assert.Contains("\"21\" value=21", Program.Type("show planThumbSize"));
			Program.Type("check planVertical false", "check planMasterBadges true", "check planThumbnails true", "wait 100");
		}

		[Fact]
		public void PagesAreAddedBeforeAfterAsChildrenAndDuplicatedAndNamedAtOnce()
		{
			Program.Type("click " + Button("Home", "AddPageTooltip", 1), "wait 200");
			Assert.Contains("editing=True", Program.Type("show " + Node("Untitled")));
			Program.Type("set " + Edit("Untitled") + " After", "click " + Button("Home", "AddPageTooltip", 0), "wait 200");
			Program.Type("set " + Edit("Untitled") + " Before", "click " + Button("Home", "AddChildPageTooltip"), "wait 200");
			Program.Type("set " + Edit("Untitled") + " Child", "click " + Button("After", "AddPageTooltip", 1) + " shift", "wait 200");
			Assert.Equal("Before,Home[Child],After,After copy", Tree());
			Program.Type("click planNewMaster", "wait 200");
			Assert.Equal("3", Get("r.masterPages.length"));
		}

		[Fact]
		public void DeletingAPageAsksWhenItHasContentAndKeepsTheLastPage()
		{
			Program.Type("click " + Button("Home", "DeletePageTooltip"), "wait 200");
			Assert.Equal("Home", Tree());
			NewPage("About");
			Program.Type("put r.pages.1.allLayersEmpty false");
			var output = Program.TypeWhileModal("click " + Button("About", "DeletePageTooltip"), "answer cancel");
			Assert.Contains("IDS__SitePlan__DeletePageAlertMessage [title=About]", output);
			Program.TypeWhileModal("click " + Button("About", "DeletePageTooltip"), "answer ok");
			Program.Type("wait 200");
			Assert.Equal("Home", Tree());
			Assert.Equal("1", Get("r.pages.length"));
		}

		[Fact]
		public void RenamingInlineKeepsAValidNameAndRefusesAnEmptyOne()
		{
			var edit = Edit("Home");
			Program.Type("set " + edit + " Start", "wait 100");
			Assert.Equal("\"Start\"", Get("r.homePage.title"));
			var output = Program.TypeWhileModal("set " + edit + "  ", "answer ok");
			Assert.Contains("kEmptyPageNameError", output);
			Assert.Equal("\"Start\"", Get("r.homePage.title"));
			Assert.Contains("\"Start\"", Program.Type("show " + edit));
		}

		// A page's node dragged onto another's (at a point of it, else its middle): pressed, moved (the drag runs until it is dropped), dropped.
		static string Drag(string from, string to, string action, string point = "")
		{
			// Pressed on the thumbnail, just above the page's name.
			var at = Program.Run(() =>
			{
				var b = Toolkit.Descendants(Window).First(w => w.typeName == "HotTextEdit" && Toolkit.Text(w) == from).values["Bounds"];
				Func<string, float> f = n => (float)b.GetType().GetField(n).GetValue(b);
				return new[] { (int)(f("l") + f("w") / 2), (int)f("t") - 10 };
			});
			Program.Type("mouse " + Node(from) + " down " + at[0] + " " + at[1]);
			var output = Program.TypeWhileModal("mouse " + Node(from) + " move " + (at[0] + 5) + " " + (at[1] + 5), "drag " + Node(to) + " " + point + action);
			Program.Type("wait 300");
			return output;
		}

		[Fact]
		public void DraggingPagesReordersNestsCopiesAndAppliesMasters()
		{
			NewPage("About");
			NewPage("Contact");
			Drag("Contact", "Home", "move");
			Assert.Equal("Home[Contact],About", Tree());
			// Home may not go under its own child.
			Assert.Contains("drag ended: kNone", Drag("Home", "Contact", "move"));
			Program.Type("keys alt");
			Drag("About", "Home", "copy");
			Program.Type("keys");
			// The copy's title comes from the string table (its name, with the original's title).
			Assert.StartsWith("Home[Contact,IDS__SitePlan__DuplicateTitle [original=About", Tree());
			Assert.EndsWith("],About", Tree());
			// Left of a sibling's thumbnail is before it, right of it after it: one undo step each; a copy is put there too.
			var undo = int.Parse(Get("site.undoMgr.undoCount"));
			Drag("About", "Home", "move", "5 70 ");
			Assert.Equal("About,Home[Contact,IDS__SitePlan__DuplicateTitle [original=About, number=]]", Tree());
			Assert.Equal(undo + 1, int.Parse(Get("site.undoMgr.undoCount")));
			Program.Type("keys alt");
			Drag("Contact", "IDS__SitePlan__DuplicateTitle [original=About, number=]", "copy", "190 70 ");
			Program.Type("keys");
			Assert.Equal("About,Home[Contact,IDS__SitePlan__DuplicateTitle [original=About, number=],IDS__SitePlan__DuplicateTitle [original=Contact, number=]]", Tree());
			Assert.Equal(undo + 2, int.Parse(Get("site.undoMgr.undoCount")));
			Program.Type("click planNewMaster", "wait 200");
			Drag("B-Master", "About", "link");
			Assert.Equal("B-Master", Program.Run(() => ((MuseHost.Engine.SiteRendition)Commands.Globals["r"]).pages.source.items.Cast<MuseHost.Engine.PagePageItem>().First(p => p.title == "About").masterPage.title));
		}

		[Fact]
		public void CollapsingAndOpeningPages()
		{
			Program.Type("let home r.homePage", "callfn site createNewPage r \"Child\" false home", "wait 100");
			Program.Type("click " + Button("Home", "CollapsePageTooltip"), "wait 200");
			Assert.Equal("true", Get("home.siteNode.collapsed"));
			Assert.Equal("1", Get("site.undoMgr.undoCount"));
			Program.Type("mouse " + Node("Home") + " down double", "mouse " + Node("Home") + " up double", "wait 200");
			Assert.Equal("\"Home\"", Get("com.adobe.muse.framework::ActiveContext.instance.activePage.title"));
			// Set in the model (as an undo does), the window follows and adds no undo step.
			Program.Type("put home.siteNode.collapsed false", "wait 200");
			Assert.Contains("IDS__SitePlan__Tooltips__CollapsePageTooltip", Program.Type("show " + Button("Home", "CollapsePageTooltip")));
			Assert.Equal("1", Get("site.undoMgr.undoCount"));
		}

		[Fact]
		public void ContextMenuSetsExportNavigationAndMasterAndOpensProperties()
		{
			NewPage("About");
			Program.TypeWhileModal("mouse " + Node("About") + " down right", "menu IDS__Page__Menu__ExportPage");
			Program.TypeWhileModal("mouse " + Node("About") + " down right", "menu IDS__Page__Menu__ExcludeFromNavigation");
			Program.TypeWhileModal("mouse " + Node("About") + " down right", "menu IDS__Page__MastersMenu__NoMaster");
			Assert.Equal("\"never\"", Get("r.pages.1.exportPolicy"));
			Assert.Equal("\"excludePageTree\"", Get("r.pages.1.navigationOption"));
			Assert.Equal("\"None\"", Get("r.pages.1.masterPage.title"));
			var output = Program.TypeWhileModal("mouse " + Node("About") + " down right", "menu IDS__Page__Menu__PageProperties", "wait 200", "cancel");
			Assert.Contains("[opened EveDialogController \"IDS__Dialogs__Site__page_properties_dialog\"]", output);
		}

		[Fact]
		public void WindowTitleMarksUnsavedChangesAndClosingSavesThroughTheEngine()
		{
			NewPage("About");
			Program.Type("wait 200");
			Assert.Contains("SiteWindow \"*Plan\"", Program.Type("windows"));
			Program.TypeWhileModal("close", "answer yes");
			Program.Type("wait 200");
			Assert.EndsWith("Plan.muse\"", Get("site.file.nativePath"));
			Assert.Equal("true", Get("site.isClosed"));
			// Opened from its file, the site has nothing to save until a page is deleted by its node's button (the engine's
			// own deletePage); closing asks, and the window closes once.
			Program.Type("callfn com.adobe.muse.site::SiteFacade openDocumentWithURL site.file.nativePath", "wait 300");
			Assert.Contains("SiteWindow \"Plan\"", Program.Type("windows"));
			Program.Type("click " + Button("About", "DeletePageTooltip"), "wait 200");
			Assert.Contains("SiteWindow \"*Plan\"", Program.Type("windows"));
			var closing = Program.TypeWhileModal("close", "answer no");
			Assert.Contains("IDS__Site__UnsavedChanges", closing);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(closing, @"\[closed SiteWindow"));
			// A site the engine closes closes its window.
			Program.Type("invoke MuseCore.newDocument fn:other true \"Other\"", "wait 300", "callfn com.adobe.muse.site::SiteFacade closeFromNative other");
			Assert.DoesNotContain("Other", Program.Type("windows"));
			// A deleted layout: the window shows the one before it.
			var file = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(file, "{\"name\":\"Two\",\"language\":\"en_US\",\"renditions\":[{\"device\":\"DESKTOP\",\"screenWidth\":960,\"masters\":[\"None\"],"
				+ "\"pages\":[{\"title\":\"Home\",\"master\":\"None\",\"pages\":[]}]},{\"device\":\"PHONE\",\"screenWidth\":320,\"masters\":[\"None\"],\"pages\":[{\"title\":\"Small\",\"master\":\"None\",\"pages\":[]}]}]}");
			Program.Type("callfn com.adobe.muse.site::SiteFacade openDocumentWithURL \"" + file + "\"", "wait 300", "select planDevice PHONE", "wait 200");
			Assert.Equal("Small", Tree());
			Program.Type("let two com.adobe.muse.framework::ActiveContext.instance.frontDoc", "callfn two deleteSiteRendition 1", "wait 200");
			Assert.Equal("Home", Tree());
			Assert.Contains("\"DESKTOP\" selected=2 tooltip=\"IDS__Sitemap__DesktopButton\" items=[\"DESKTOP\"]", Program.Type("show planDevice"));
		}
	}
}
