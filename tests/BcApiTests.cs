using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BcServer;
using MuseHost;
using MuseHost.Engine;
using Xunit;

namespace Tests
{
	// The site-hosting client (002) as the engine calls it (BCAPIASShim by name through callMethod), against the stand-in service.
	public class BcApiTests
	{
		const string Shim = "BCAPI.BCAPIASShim, BCAPI";

		// A script function that keeps what it is called with.
		class Recorder
		{
			public readonly List<object[]> calls = new List<object[]>();
			public readonly FunctionObject fn;
			public Recorder() { fn = new FunctionObject("done", (self, args) => { lock (calls) calls.Add(args); return Undefined.Value; }); }
			public object[] Wait()
			{
				Program.WaitFor(() => { lock (calls) return calls.Count > 0; });
				lock (calls) return calls[0];
			}
		}

		static object[] Call(string method, params object[] args)
		{
			var done = new Recorder();
			var all = args.Select(a => a is Recorder ? ((Recorder)a).fn : a).ToArray();
			if (!args.Any(a => a is Recorder)) all = all.Concat(new object[] { done.fn }).ToArray();
			var handled = Program.Run(() => { object r; return Bridge.TryCallMethod(Shim, method, all, out r); });
			Assert.True(handled, method + " was not handled");
			return (args.FirstOrDefault(a => a is Recorder) as Recorder ?? done).Wait();
		}

		static object Value(string method, params object[] args)
		{
			return Program.Run(() => { object r; Bridge.TryCallMethod(Shim, method, args, out r); return r; });
		}

		static string Text(object byteArray) { return Encoding.UTF8.GetString(((ByteArrayObject)byteArray).data.ToArray()); }

		static string NewAccount()
		{
			var user = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BcServerHost.AddAccount(user, "secret");
			return user;
		}

		static void SignIn(string user)
		{
			if ((bool)Value("IsSignedIn")) Call("SignOut");
			var done = new Recorder();
			Assert.Equal(new object[] { 200, 0 }, Call("SignIn", done, user, "secret"));
		}

		[Fact]
		public void SignInWithPasswordReportsStatusAndSignOutClearsIt()
		{
			var user = NewAccount();
			if ((bool)Value("IsSignedIn")) Call("SignOut");
			var wrong = new Recorder();
			Assert.Equal(new object[] { 401, 101004 }, Call("SignIn", wrong, user, "nope"));
			Assert.False((bool)Value("IsSignedIn"));
			SignIn(user);
			Assert.Equal(new object[] { true, true, user }, new[] { Value("IsSignedIn"), Value("UseCredentials"), Value("Username") });
			Assert.Equal(new object[] { 200 }, Call("SignOut"));
			Assert.False((bool)Value("IsSignedIn"));
		}

		[Fact]
		public void SiteFilesUploadReadDescribeAndDelete()
		{
			var user = NewAccount();
			var site = BcServerHost.AddSite(user, "files");
			SignIn(user);
			Assert.Equal(200, Call("SignInToSite", site, new Recorder())[0]);
			Assert.Equal(200, Call("UploadTextFile", site, "/pages/index.html", "<html>hello</html>", 30, 1)[0]);
			var bytes = Program.Run(() => (object)new ByteArrayObject(new byte[] { 1, 2, 3, 250 }));
			Assert.Equal(200, Call("UploadBinaryFile", site, "/pages/logo.png", bytes, 30, 1)[0]);
			Assert.Equal(new byte[] { 1, 2, 3, 250 }, BcServerHost.GetStoredFile(site, "pages/logo.png"));

			var got = Call("GetFile", site, "/pages/index.html");
			Assert.Equal(200, got[0]);
			Assert.Equal("<html>hello</html>", Text(got[1]));
			var info = Call("GetFileInfo", site, "/pages");
			Assert.Equal(200, info[0]);
			Assert.Contains("index.html", Text(info[1]));
			Assert.Equal(200, Call("DeleteFileOrFolder", site, "/pages/index.html")[0]);
			Assert.Equal(404, Call("GetFile", site, "/pages/index.html")[0]);
		}

		[Fact]
		public void ExpiredTokenSignsInAgainAndRetries()
		{
			var user = NewAccount();
			var site = BcServerHost.AddSite(user, "relogin");
			SignIn(user);
			Assert.Equal(200, Call("SignInToSite", site, new Recorder())[0]);
			var lifetime = BcServerHost.tokenLifetime;
			BcServerHost.tokenLifetime = TimeSpan.FromMilliseconds(1);
			System.Threading.Thread.Sleep(50);
			BcServerHost.tokenLifetime = lifetime;
			Assert.Equal(200, Call("UploadTextFile", site, "/again.txt", "again", 30, 1)[0]);
			Assert.Equal("again", Encoding.UTF8.GetString(BcServerHost.GetStoredFile(site, "again.txt")));
		}

		[Fact]
		public void DeviceRedirectsAreSetOnTheSite()
		{
			var user = NewAccount();
			var site = BcServerHost.AddSite(user, "redirects");
			SignIn(user);
			Assert.Equal(200, Call("SignInToSite", site, new Recorder())[0]);
			Assert.Equal(new object[] { 200 }, Call("UpdateDeviceBCRedirects", site, "phone", "tablet"));
			var redirects = BcServerHost.GetRedirects(site);
			Assert.Contains("\"phone\"", redirects);
			Assert.Contains("\"tablet\"", redirects);
		}

		[Fact]
		public void FormsAndWorkflowsAreProvisioned()
		{
			var user = NewAccount();
			var site = BcServerHost.AddSite(user, "forms");
			SignIn(user);
			Assert.Equal(200, Call("SignInToSite", site, new Recorder())[0]);
			var workflow = Call("CreateWorkflow", site, "Contact");
			Assert.Equal(201, workflow[0]);
			var workflowURL = (string)workflow[1];
			var step = Call("AddEmailStepToWorkflow", site, workflowURL, "Mail", "owner@example.test");
			Assert.Equal(201, step[0]);
			Assert.Contains("owner@example.test", Text(Call("ListSteps", site, workflowURL)[1]));
			var form = Call("CreateForm", site, "Contact form", workflowURL.Substring(workflowURL.LastIndexOf('/') + 1), true);
			Assert.Equal(201, form[0]);
			var formURL = (string)form[1];
			Assert.Equal(201, Call("AddField", site, formURL, "Message", 1, "textarea", "", "")[0]);
			Assert.Contains("Contact form", Text(Call("ListForms", site)[1]));
			Assert.Equal(200, Call("DeleteForm", site, formURL)[0]);
			Assert.Equal(200, Call("DeleteWorkflow", site, workflowURL)[0]);
		}
	
		[Fact]
		public void DebugMenuCommandsAreCreatedByNameAskedAndRun()
		{
			var user = NewAccount();
			SignIn(user);
			var output = Program.Type("command MuseUI.BCAPISignOut run");
			Assert.Contains("BCAPISignOut: enabled=true", output);
			Program.WaitFor(() => !BCAPI.BCAPI.instance.isSignedIn);
			Assert.Contains("BCAPISignOut: enabled=false", Program.Type("command MuseUI.BCAPISignOut"));

			var file = Program.Run(() => Common.Native.GetPath(Common.Native.PathID.kPathInTemplateContent, "BCAPIDebugResult.xml", false));
			System.IO.File.WriteAllText(file, "<results><result api=\"SignIn\" status=\"200\"/></results>");
			Program.Type("command MuseUI.BCAPILoadDebugApiResult run");
			Assert.NotNull(BCAPI.BCAPIDebug.instance.debugApiResult);
			Program.Type("command MuseUI.BCAPIResetDebugApiResult run");
			Assert.Null(BCAPI.BCAPIDebug.instance.debugApiResult);
		}
	
		static object[] SignInAsTheEngineDoes(params string[] typed)
		{
			if ((bool)Value("IsSignedIn")) Call("SignOut");
			var done = new Recorder();
			var call = System.Threading.Tasks.Task.Run(() => Program.Run(() =>
			{
				object r;
				return Bridge.TryCallMethod("MuseUI.BCUtilsShim, MuseUI", "SignInAndCreatePartnerIfNecessary", new object[] { done.fn }, out r);
			}));
			foreach (var line in typed) Host.Enqueue(line);
			Assert.True(call.Wait(TimeSpan.FromSeconds(30)) && call.Result);
			return done.Wait();
		}

		static void SetPref(string store, string key, object value) { Program.Run(() => { Prefs.Set(store, key, value); return 0; }); }

		[Fact]
		public void SignInUsesRememberedCredentialsThenTheIMSTokenThenTheDialog()
		{
			const string Props = "MuseCore.ApplicationProperties, MuseCore";
			var remembered = NewAccount();
			SetPref("siteProperties", "rememberAlternateBCCreds", "true"); // as --pref sets it
			SetPref("Keychain", "username", remembered);
			SetPref("Keychain", "password", "secret");
			Assert.Equal(new object[] { 200, 0 }, SignInAsTheEngineDoes());
			Assert.Equal(remembered, Value("Username"));
			Program.Run(() => { object r; return Bridge.TryCallMethod(Props, "SetBool", new object[] { "rememberAlternateBCCreds", false }, out r); });

			var imsUser = NewAccount();
			BcServerHost.AddImsToken("ims-" + imsUser, imsUser);
			SetPref("IMS", "adobeID", imsUser + "@example.test");
			SetPref("IMS", "userGUID", "GUID-" + imsUser);
			SetPref("IMS", "token", "ims-" + imsUser);
			Assert.Equal(new object[] { 200, 0 }, SignInAsTheEngineDoes());
			Assert.False((bool)Value("UseCredentials"));
			SetPref("IMS", "adobeID", "");
			SetPref("IMS", "token", "");

			// An IMS account the service wants verified: the upgrade dialog merges it with the account's password.
			var email = NewAccount() + "@example.test";
			BcServerHost.AddAccount(email, "merge-pw");
			BcServerHost.AddUnverifiedImsToken("ims-" + email, email);
			SetPref("IMS", "adobeID", email);
			SetPref("IMS", "userGUID", "GUID-" + email);
			SetPref("IMS", "token", "ims-" + email);
			Assert.Equal(new object[] { 200, 0 }, SignInAsTheEngineDoes(
				"set uaid_PasswordEdit wrong", "ok", "wait 500", "set uaid_PasswordEdit merge-pw", "ok", "wait 500", "ok"));
			Assert.True((bool)Value("IsSignedIn"));
			SetPref("IMS", "adobeID", "");
			SetPref("IMS", "token", "");

			var typed = NewAccount();
			Assert.Equal(new object[] { 200, 0 }, SignInAsTheEngineDoes(
				"set uc_UserNameEdit " + typed, "set uc_PasswordEdit wrong", "ok", "wait 500", "set uc_PasswordEdit secret", "ok"));
			Assert.Equal(typed, Value("Username"));
		}

		// MuseUI's goToBCManagementConsole for the front site's service site: one-time tokens for the account and the
		// site, then the management URL to the desktop's handler; a site the service does not answer for alerts.
		[Fact]
		public void ManagementConsoleFetchesOneTimeTokensOrAlertsForASiteThatCannotBeManaged()
		{
			var user = NewAccount();
			SignIn(user);
			Program.Type("invoke MuseCore.newDocument fn:console false \"Console\"", "wait 200");
			Func<string, bool, string> manage = (id, alert) =>
			{
				Program.Run(() => { var prefs = new PlainObject(); prefs.dynamicProperties["bcSiteID"] = id; prefs.dynamicProperties["remoteDir"] = ""; prefs.dynamicProperties["useJSRedirect"] = false; ((MuseSite)Commands.Globals["console"]).exportPreferences = prefs; return 0; });
				var log = alert ? Program.TypeWhileModal("invoke MuseUI.goToBCManagementConsole console", "wait 500", "answer ok")
					: Program.Type("invoke MuseUI.goToBCManagementConsole console", "wait 500", "log 30");
				return log;
			};
			var site = BcServerHost.AddSite(user, "console" + user);
			var output = manage(site, false);
			Assert.Contains("/admin/tokens/onetime", output);
			Assert.Contains("/sites/" + site + "/tokens/onetime", output);
			Assert.DoesNotContain("CommonUI::manage_site_error", output);
			// The console URL is the site's system link with Admin/Index2.aspx appended to it.
			Assert.EndsWith("/admin/" + site + "/", BCAPI.BCAPISiteManager.instance.GetSite(site).systemURL);
			// The client asks for live sites only, so a deleted one is not found.
			Assert.Contains("CommonUI::manage_site_error_title: CommonUI::manage_site_error_message", manage(BcServerHost.AddSite(user, "gone" + user, 8), true));
		}
	}
}
