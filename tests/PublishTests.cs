using System;
using System.Linq;
using System.Text;
using BcServer;
using MuseHost;
using MuseHost.Engine;
using Xunit;

namespace Tests
{
	// Publishing a site through MuseUI's doPublishDialog callback (the publish dialog, the pre-publish checks,
	// the Typekit dialog) and the engine's export and upload, against the stand-in hosting service.
	public class PublishTests
	{
		const string Context = "com.adobe.muse.framework::ActiveContext.instance";
		const string Publish = "invoke MuseUI.doPublishDialog";

		static string NewAccount()
		{
			var user = "pub" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BcServerHost.AddAccount(user, "secret");
			return user;
		}

		// BCAPIASShim's METHOD called as the engine calls it, with a function (first or last) that keeps what it is called with.
		static object[] Shim(string method, bool functionFirst, params object[] args)
		{
			object[] answer = null;
			var done = new FunctionObject("done", (self, a) => { answer = a; return Undefined.Value; });
			var all = functionFirst ? new object[] { done }.Concat(args) : args.Concat(new object[] { done });
			Program.Run(() => { object r; return Bridge.TryCallMethod("BCAPI.BCAPIASShim, BCAPI", method, all.ToArray(), out r); });
			Program.WaitFor(() => answer != null);
			return answer;
		}

		// After the last test's publish: signed out halfway, its next upload would never answer.
		static void SignOut()
		{
			Program.WaitFor(() => !PublishProgressCSDialogProxy.running);
			if (Program.Run(() => BCAPI.BCAPI.instance.isSignedIn)) Shim("SignOut", true);
		}

		static void SignIn(string user) { SignOut(); Assert.Equal(200, Shim("SignIn", true, user, "secret")[0]); }

		// A new site made as the host makes one, held under NAME and put in front.
		static MuseSite NewSite(string name)
		{
			Program.Type("invoke MuseCore.newDocument fn:" + name + " false \"" + name + "\"", "wait 200", "put " + Context + ".frontDoc " + name);
			return (MuseSite)Commands.Globals[name];
		}

		static string SiteID(MuseSite site) { return Program.Run(() => site.exportPreferences == null ? null : (string)site.exportPreferences.dynamicProperties["bcSiteID"]); }

		static string Stored(string siteID, string path)
		{
			var bytes = BcServerHost.GetStoredFile(siteID, path);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		// The publish a dialog handed to the engine, once it is done: the lines it logged.
		static string Published()
		{
			Program.WaitFor(() => !PublishProgressCSDialogProxy.running);
			var log = Program.Type("log 1000");
			return log.Substring(log.LastIndexOf("[publish] publishing"));
		}

		static void Reset() { Program.Type("put " + Context + ".frontDoc null"); }

		[Fact]
		public void PublishToANewSiteSignsInOffersTheServiceChoicesAndUploadsThePages()
		{
			try
			{
				SignOut();
				var user = NewAccount();
				var taken = "taken" + user;
				BcServerHost.AddSite(NewAccount(), taken);
				var site = NewSite("PubNew" + user);
				var output = Program.TypeWhileModal(Publish, "wait 300", "set uc_UserNameEdit " + user, "set uc_PasswordEdit secret", "ok", "wait 500", "wait 500", "show",
					"set pub_subdomainEdit " + taken, "wait 500", "show pub_statusMessage", "ok", "set pub_subdomainEdit fresh" + user, "wait 500", "select pub_dataCenterPopup EU", "ok");
				Assert.Contains("cell pub_subdomain = \"pubnew" + user + "\"", output);
				Assert.Contains("{name: \"IDS__Dialogs__Publish__automaticDataCenter\", value: 0, id: \"-1\"}, {name: \"US\", value: 1, id: \"1\"}, {name: \"EU\", value: 2, id: \"2\"}", output);
				Assert.Contains("{name: \"UTC\", value: 0, id: \"1\"}, {name: \"Pacific Time\", value: 1, id: \"2\"}", output);
				Assert.Contains("pub_statusMessage \"IDS__Dialogs__Publish__siteURLTaken\"", output);
				Assert.Contains("the dialog stays open", output);

				Assert.Contains("publish complete: 2 files", Published());
				var siteID = SiteID(site);
				Assert.Contains("<div id=\"page\" data-muse-uid=\"" + site.defaultSiteRendition.homePage.uid + "\"></div>", Stored(siteID, "index.html"));
				Assert.Contains("<file name=\"index.html\" />", Stored(siteID, "muse_manifest.xml"));
			}
			finally { Reset(); }
		}

		[Fact]
		public void PublishAgainUploadsOnlyModifiedFilesAndFollowsTheHostDirectoryAndRedirect()
		{
			try
			{
				var user = NewAccount();
				SignIn(user);
				var site = NewSite("PubAgain" + user);
				Program.TypeWhileModal(Publish, "wait 500", "ok");
				Published();
				var siteID = SiteID(site);

				Program.Type("callfn PubAgain" + user + " createNewPage PubAgain" + user + ".defaultSiteRendition \"About\"");
				var output = Program.TypeWhileModal(Publish, "wait 500", "show", "ok");
				Assert.Contains("cell pub_publishTo = 1", output);
				var log = Published();
				Assert.Contains("2 of 3 files", log);
				Assert.Contains("publish 1/2: about.html 200", log);
				Assert.NotNull(Stored(siteID, "about.html"));

				output = Program.TypeWhileModal(Publish, "wait 500", "check pub_options", "set pub_hostDirEdit \"no way\"", "show pub_statusMessage", "ok", "set pub_hostDirEdit v2", "ok");
				Assert.Contains("pub_statusMessage \"IDS__Dialogs__Publish__hostDirectoryNotValid\"", output);
				Assert.Contains("to site " + siteID + " under /v2: 3 of 3 files", Published());
				Assert.Contains("<title>About</title>", Stored(siteID, "v2/about.html"));

				Program.TypeWhileModal(Publish, "wait 500", "ok");
				Assert.Contains("0 of 3 files", Published());
				Program.TypeWhileModal(Publish, "wait 500", "check pub_options", "select pub_redirectPopup IDS__Dialogs__Publish__jsRedirect", "ok");
				Assert.Contains("to site " + siteID + " under /v2: 3 of 3 files", Published());
				Assert.True(Program.Run(() => (bool)site.exportPreferences.dynamicProperties["useJSRedirect"]));
			}
			finally { Reset(); }
		}

		[Fact]
		public void PrePublishChecksAlertAndTheTypekitDialogKeepsDontShowAgain()
		{
			try
			{
				SignIn(NewAccount());
				var site = NewSite("PubChecks");
				Program.Type("new photo com.adobe.muse.site.links::PlacedFile PubChecks \"/no/such/photo.png\"", "put PubChecks.preflightNoticeListLength 2",
					"callfn PubChecks.fontUIDs push \"typekit:proxima-nova\"", "callfn PubChecks.fontUIDs push \"typekit:unused\"",
					"callfn PubChecks.defaultSiteRendition.homePage.fonts push \"typekit:proxima-nova\"");

				var output = Program.TypeWhileModal(Publish, "wait 500", "ok", "answer cancel");
				Assert.Contains("SitePublish::link_problems: Import::combine_2_link_warnings [missing: /no/such/photo.png", output);
				output += Program.TypeWhileModal(Publish, "wait 500", "ok", "answer ok", "answer cancel");
				Assert.Contains("Preflight::export_with_notifications_message [2] [ok cancel]", output);
				Assert.DoesNotContain("publishing", output);
				Assert.Null(SiteID(site));

				output = Program.TypeWhileModal(Publish, "wait 500", "ok", "answer ok", "answer ok", "check dontShowCheckbox", "ok");
				Assert.Contains("[opened EveDialogController \"IDS__Dialogs__TypekitPrePublish__Title\"]", output);
				Assert.Contains("publish complete", Published());
				Assert.Equal("typekit:proxima-nova", Program.Run(() => string.Join(", ", site.fontUIDs.items)));
				Assert.Contains("=> false", Program.Type("eval \"MuseUI.DialogManager, MuseUI\" instance.ShowWarningDialog \"showTypekitPublishHoneymoon\""));

				output = Program.TypeWhileModal(Publish, "wait 500", "ok", "answer ok", "answer ok");
				Assert.DoesNotContain("TypekitPrePublish", output);
				Published();
			}
			finally { Reset(); }
		}

		[Fact]
		public void SignInCancelledOrRefusedStopsThePublishAndTheDialogSaysWhy()
		{
			const string Props = "MuseCore.ApplicationProperties, MuseCore";
			try
			{
				SignOut();
				var site = NewSite("PubNoSignIn");
				var output = Program.TypeWhileModal(Publish, "wait 300", "cancel", "wait 300", "show pub_statusMessage", "show okButton", "ok", "cancel");
				Assert.Contains("pub_statusMessage \"IDS__Dialogs__Publish__genericQueryFailedStatus [status=STATUS_REQUEST_CANCELLED, subStatus=0]\"", output);
				Assert.Contains("TextButton id=okButton \"IDS__Dialogs__OK\" disabled", output);

				var user = NewAccount();
				Program.Run(() => { object r; return Bridge.TryCallMethod(Props, "SetBool", new object[] { "rememberAlternateBCCreds", true }, out r); });
				Program.Run(() => { Prefs.Set("Keychain", "username", user); Prefs.Set("Keychain", "password", "wrong"); return 0; });
				output = Program.TypeWhileModal(Publish, "wait 500", "answer ok", "wait 300", "show pub_statusMessage", "cancel");
				Assert.Contains("SiteSetup::connectionErrorTitle", output);
				Assert.Contains("pub_statusMessage \"IDS__Dialogs__Publish__genericQueryFailedStatus [status=STATUS_UNAUTHORIZED, subStatus=101004]\"", output);
				Assert.DoesNotContain("publishing", output);
				Assert.Null(SiteID(site));
			}
			finally
			{
				Program.Run(() => { object r; return Bridge.TryCallMethod(Props, "SetBool", new object[] { "rememberAlternateBCCreds", false }, out r); });
				Program.Run(() => { Prefs.Set("Keychain", "username", ""); Prefs.Set("Keychain", "password", ""); return 0; });
				Reset();
			}
		}

		[Fact]
		public void AskingAgainAfterAFailedSignInSignsInAndFillsTheDialog()
		{
			try
			{
				SignOut();
				var user = NewAccount();
				NewSite("PubRequery");
				var output = Program.TypeWhileModal(Publish, "wait 300", "cancel", "wait 300", "click pub_requery", "wait 300",
					"set uc_UserNameEdit " + user, "set uc_PasswordEdit secret", "ok", "wait 500", "wait 500", "show", "cancel");
				Assert.Contains("LinkText id=pub_requery \"IDS__Dialogs__Publish__requeryLabel\" hidden", output);
				Assert.Contains("cell pub_subdomain = \"pubrequery\"", output);
				Assert.Contains("TextButton id=okButton \"IDS__Dialogs__OK\"\n", output.Replace("\r", ""));
			}
			finally { Reset(); }
		}

		[Fact]
		public void WithNoSiteInFrontNothingOpens()
		{
			Reset();
			Assert.Equal("", Program.Type(Publish).Trim());
		}
	}
}
