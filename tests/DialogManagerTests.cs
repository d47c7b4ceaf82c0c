using System;
using System.Linq;
using System.IO;
using MuseHost;
using Xunit;

namespace Tests
{
	// Go to page, anchor name, collect-assets dialogs (opened as the engine or the host opens them and
	// driven by typed commands), the document manager's host exports and the warning preferences.
	public class DialogManagerTests
	{
		const string Context = "com.adobe.muse.framework::ActiveContext.instance";
		const string GoToPage = "call \"MuseUI.GoToPageDialog, MuseUI\" GoToPage";
		const string CanGoToPage = "call \"MuseUI.GoToPageDialog, MuseUI\" CanGoToPage";
		const string DocumentManager = "eval \"MuseUI.DocumentManager, MuseUI\" ";

		static string Get(string path) { return Program.Type("get " + path).Trim(); }

		static void NewSite(string name)
		{
			Program.Type("invoke MuseCore.newDocument fn:site false \"" + name + "\"", "wait 200", "let p site.defaultSiteRendition.homePage");
		}

		// The engine's front site and mode are shared by every test: put back as they were.
		static void Reset() { Program.Type("put " + Context + ".frontDoc null", "put " + Context + ".currentMode 0"); }

		[Fact]
		public void GoToPageListsPagesAndMastersAndOpensTheChosenOneInDesignMode()
		{
			try
			{
				Reset();
				Assert.Equal("=> false", Program.Type(CanGoToPage).Trim());
				// Two renditions; two pages named Overview under different parents.
				var file = Path.GetTempFileName();
				File.WriteAllText(file, @"{ ""name"": ""Two"", ""language"": ""en_US"", ""renditions"": [
					{ ""device"": ""DESKTOP"", ""screenWidth"": 960, ""masters"": [""A-Master"", ""B-Master""], ""pages"": [ { ""title"": ""Home"", ""master"": ""A-Master"", ""pages"": [
						{ ""title"": ""Products"", ""master"": ""A-Master"", ""pages"": [ { ""title"": ""Overview"", ""master"": ""A-Master"", ""pages"": [] } ] },
						{ ""title"": ""Services"", ""master"": ""B-Master"", ""pages"": [ { ""title"": ""Overview"", ""master"": ""B-Master"", ""pages"": [] } ] } ] } ] },
					{ ""device"": ""PHONE"", ""screenWidth"": 320, ""masters"": [""A-Master""], ""pages"": [ { ""title"": ""Home"", ""master"": ""A-Master"", ""pages"": [] } ] } ] }");
				Program.Type("callfn com.adobe.muse.site::SiteFacade openDocumentWithURL \"" + file + "\"");
				Assert.Equal("=> true", Program.Type(CanGoToPage).Trim());
				var output = Program.TypeWhileModal(GoToPage, "show", "select goToPageCombo \"\"", "select goToPageCombo Services:Overview", "ok");
				Assert.Contains("items=[\"Home\" SP_Desktop_Sm_N, \"Products\" SP_Desktop_Sm_N, \"Overview\" SP_Desktop_Sm_N, \"Services\" SP_Desktop_Sm_N, "
					+ "\"Services:Overview\" SP_Desktop_Sm_N, \"Home\" SP_Mobile_Sm_N, \"\", \"A-Master\" SP_Desktop_Sm_N, \"B-Master\" SP_Desktop_Sm_N, \"A-Master\" SP_Mobile_Sm_N]", output);
				Assert.Contains("a separator cannot be chosen", output);
				Assert.Equal("\"Overview\"", Get(Context + ".activePage.title"));
				Assert.Equal("\"B-Master\"", Get(Context + ".activePage.masterPage.title"));
				Assert.Equal("2", Get(Context + ".currentMode"));

				// One rendition: no device icons; a master can be gone to.
				NewSite("One");
				Program.Type("put " + Context + ".frontDoc site");
				output = Program.TypeWhileModal(GoToPage, "show", "select goToPageCombo A-Master", "ok");
				Assert.Contains("items=[\"Home\", \"\", \"A-Master\"]", output);
				Assert.Equal("\"A-Master\"", Get(Context + ".activePage.title"));
			}
			finally { Reset(); }
		}

		[Fact]
		public void AnchorNameMustNotBeBlankInvalidIsCleanedValidRenames()
		{
			NewSite("Anchors");
			Program.Type("new a com.adobe.muse.pageitem.anchor::AnchorPageItem p \"anchor1\"");
			var output = Program.TypeWhileModal("call \"MuseUI.AnchorNameDialog, MuseUI\" DoAnchorNameDialog a",
				"set an_NameEdit \"\"", "show", "click okButton", "set an_NameEdit 1 my anchor!", "ok", "answer ok", "show", "ok");
			Assert.Contains("TextButton id=okButton \"IDS__Dialogs__OK\" disabled", output);
			Assert.Contains("IDS__Dialogs__AnchorPageDialog__invalid_anchor_name: IDS__Dialogs__AnchorPageDialog__reenter_anchor_name", output);
			Assert.Contains("TextEdit id=an_NameEdit \"my-anchor\"", output);
			Assert.Equal("\"my-anchor\"", Get("a.name"));
			Assert.Equal("1", Get("site.undoMgr.undoCount"));
			// Cancel leaves the anchor as it is.
			Program.TypeWhileModal("call \"MuseUI.AnchorNameDialog, MuseUI\" DoAnchorNameDialog a", "set an_NameEdit other", "cancel");
			Assert.Equal("\"my-anchor\"", Get("a.name"));
		}

		[Fact]
		public void CollectAssetsChoicesAreWrittenBackAndTheSummaryShowsItsCounts()
		{
			const string Conflict = "call \"MuseUI.CopyAssetConflictDialog, MuseUI\" createConflictDialog h \"logo.png\" \"/art/logo.png\"";
			Program.Type("new h com.adobe.muse.importExport::CollectAssetsHelper");
			Program.TypeWhileModal(Conflict, "check ca_remember", "click rename_button");
			Assert.Equal("1 true", Get("h.choice") + " " + Get("h.remember"));
			Program.TypeWhileModal(Conflict, "click replace_button");
			Assert.Equal("2 false", Get("h.choice") + " " + Get("h.remember"));
			Program.TypeWhileModal(Conflict, "check ca_remember", "click nocopy_button");
			Assert.Equal("0 true", Get("h.choice") + " " + Get("h.remember"));

			var output = Program.TypeWhileModal("call \"MuseUI.CopyAssetSummaryDialog, MuseUI\" createSummaryDialog 5 1 3 0 2 \"photo.jpg: denied\"", "show", "ok");
			Assert.Contains("cell ca_collected_text = \"IDS__CollectAssetSummaryDialog__collectedMultipleSelectedMultiple\"", output);
			Assert.Contains("cell ca_not_found_text = \"IDS__CollectAssetSummaryDialog__notFoundSingle\"", output);
			Assert.Contains("cell ca_hasSkippedChanges = false", output);
			Assert.Contains("cell ca_hasErrorsChanges = true", output);
			Assert.Contains("cell ca_errors_text = \"IDS__CollectAssetSummaryDialog__errorsMultiple\"", output);
			Assert.Contains("TextArea id=ca_error_info \"photo.jpg: denied\"", output);
			output = Program.TypeWhileModal("call \"MuseUI.CopyAssetSummaryDialog, MuseUI\" createSummaryDialog 1 0 0 2 0 \"\"", "show", "ok");
			Assert.Contains("cell ca_collected_text = \"IDS__CollectAssetSummaryDialog__collectedNoneSelectedSingle\"", output);
			Assert.Contains("cell ca_hasNotFoundChanges = false", output);
			Assert.Contains("cell ca_skipped_text = \"IDS__CollectAssetSummaryDialog__skippedMultiple\"", output);
		}

		[Fact]
		public void DocumentManagerAnswersFromTheOpenWindows()
		{
			try
			{
				// Only the windows this test opens.
				Program.Run(() => { foreach (var w in Toolkit.Windows.Where(w => w.typeName.EndsWith("Window")).ToList()) Toolkit.CloseWindow(w); });
				NewSite("Docs");
				Program.Type("put " + Context + ".frontDoc site", "put " + Context + ".currentMode 1");
				Program.Type("invoke TestAssembly.testWindow");
				var doc = "#" + Program.Run(() => Toolkit.Front.handle.ToInt64().ToString("x"));
				var output = Program.Type(DocumentManager + "GetNumDocuments", DocumentManager + "GetNthDocument 0", DocumentManager + "GetFrontDocumentHost",
					DocumentManager + "GetActiveDocument", DocumentManager + "GetDocumentIndex " + doc, DocumentManager + "IsDocumentOpen " + doc,
					DocumentManager + "GetActiveSite.name", DocumentManager + "GetActiveMode", DocumentManager + "GetActiveTool", DocumentManager + "UpdateDocumentTitles");
				Assert.Equal(new[] { "=> 1", "=> DocWindow " + doc + " \"Test\"", "=> DocWindow " + doc + " \"Test\"", "=> DocWindow " + doc + " \"Test\"",
					"=> 0", "=> true", "=> \"Docs\"", "=> 1", "=> \"\"" }, output.Trim().Split('\n'));
				// A modal dialog stays in front of the document brought to the front; closed, the document is gone.
				output = Program.TypeWhileModal(GoToPage, DocumentManager + "BringDocumentHostToFront " + doc, "windows", DocumentManager + "CloseDocument " + doc,
					DocumentManager + "GetNumDocuments", DocumentManager + "IsDocumentOpen " + doc, DocumentManager + "GetFrontDocumentHost", "cancel");
				Assert.Contains("DocWindow \"Test\" " + doc + "\nEveDialogController", output);
				Assert.Contains("=> 0\n=> false\n=> null", output);
			}
			finally { Reset(); }
		}

		[Fact]
		public void WarningsAreSuppressedInTheirStoreAndBackgroundModalsHide()
		{
			const string Dialogs = "eval \"MuseUI.DialogManager, MuseUI\" ";
			var output = Program.Type(Dialogs + "instance.ShowWarningDialog \"showTestHoneymoon\"", Dialogs + "instance.SuppressWarningDialog \"showTestHoneymoon\"",
				Dialogs + "instance.ShowWarningDialog \"showTestHoneymoon\"", Dialogs + "instance.ShowWarningDialog \"showOtherHoneymoon\"");
			Assert.Equal("=> true\n=> false\n=> true", output.Trim());
			Assert.Equal(false, Program.Run(() => Prefs.Get("donotShowAgain", "showTestHoneymoon")));

			NewSite("Modals");
			Program.Type("new a com.adobe.muse.pageitem.anchor::AnchorPageItem p \"top\"");
			output = Program.TypeWhileModal("call \"MuseUI.CopyAssetSummaryDialog, MuseUI\" createSummaryDialog 1 0 1 0 0 \"\"",
				"call \"MuseUI.AnchorNameDialog, MuseUI\" DoAnchorNameDialog a", Dialogs + "HideBackgroundModals", "windows", Dialogs + "RestoreBackgroundModals", "windows", "cancel", "ok");
			Assert.Contains("EveDialogController \"IDS__CollectAssetSummaryDialog__Title\" #", output);
			Assert.Matches("CollectAssetSummaryDialog__Title\" #[0-9a-f]+ hidden\nEveDialogController \"IDS__Dialogs__AnchorPageDialog__Title\" #[0-9a-f]+\n", output);
			Assert.Matches("CollectAssetSummaryDialog__Title\" #[0-9a-f]+\nEveDialogController \"IDS__Dialogs__AnchorPageDialog__Title\"", output);
		}
	}
}
