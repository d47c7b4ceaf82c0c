using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MuseHost;
using MuseHost.Engine;
using Xunit;

namespace Tests
{
	// The FTP server's folder also served over HTTP (the site's domain), from which the merge downloads edited images.
	public sealed class MergeServers : IDisposable
	{
		public readonly FtpServers ftp = new FtpServers();
		readonly HttpListener mHttp = new HttpListener();
		public readonly string web;

		public MergeServers()
		{
			var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			web = "127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			mHttp.Prefixes.Add("http://" + web + "/");
			mHttp.Start();
			new Thread(() =>
			{
				while (mHttp.IsListening)
				{
					try
					{
						var c = mHttp.GetContext();
						var path = Path.Combine(ftp.root, c.Request.Url.AbsolutePath.TrimStart('/'));
						c.Response.StatusCode = File.Exists(path) ? 200 : 404;
						if (File.Exists(path)) { var b = File.ReadAllBytes(path); c.Response.OutputStream.Write(b, 0, b.Length); }
						c.Response.Close();
					}
					catch (Exception) { }
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose() { mHttp.Stop(); ftp.Dispose(); }
	}

	// The in-browser-edit merge started as the engine starts it (IBEMergeUIController.StartFTPMergeFromAS /
	// StartBCMergeFromAS), on a site made here whose edited pages, manifest and ibe_log.xml are on the server.
	public class MergeTests : IClassFixture<MergeServers>
	{
		const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP8z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==";
		readonly MergeServers mServers;
		static int sCount;

		public MergeTests(MergeServers servers) { mServers = servers; }

		// A saved site with a text frame and an image frame on its home page, held as N, N_tf, N_img; its folder on the server.
		string NewSite(out MuseSite site)
		{
			var n = "ms" + Interlocked.Increment(ref sCount);
			Program.Type("invoke MuseCore.newDocument fn:" + n + " false \"" + n + "\"", "wait 200", "let " + n + "_home " + n + ".defaultSiteRendition.homePage",
				"new " + n + "_tf com.adobe.muse.pageitem.text::TextFrame " + n + "_home \"Welcome to our shop\"",
				"new " + n + "_img com.adobe.muse.pageitem.image::ImageFrame " + n + "_home \"images/logo.png\"",
				"callfn " + n + "_img setGraphicAttr \"codegen_Alt\" \"Logo\" null", "callfn com.adobe.muse.site::SiteFacade saveWithUI " + n);
			site = (MuseSite)Commands.Globals[n];
			Directory.CreateDirectory(Path.Combine(mServers.ftp.root, n, "images"));
			File.WriteAllBytes(Path.Combine(mServers.ftp.root, n, "images", "photo.png"), Convert.FromBase64String(Png));
			return n;
		}

		// The edited home page, the manifest (build) listing it and a log of it edited at et.
		void Edit(string n, string items, double et, string build = "2018.1.0")
		{
			var site = (MuseSite)Commands.Globals[n];
			var dir = Path.Combine(mServers.ftp.root, n);
			File.WriteAllText(Path.Combine(dir, "muse_manifest.xml"), "<manifest build=\"" + build + "\" iceEnabledOptions=\"text,image,link\"><file name=\"index.html\"/><folder name=\"phone\"><file name=\"other.html\"/></folder></manifest>");
			File.WriteAllText(Path.Combine(dir, "index.html"), "<html><body><div id=\"page\" data-muse-uid=\"" + site.defaultSiteRendition.homePage.uid + "\"></div>" + items + "</body></html>");
			File.WriteAllText(Path.Combine(dir, "ibe_log.xml"), "<log><file path=\"index.html\" et=\"" + et + "\"/><file path=\"phone/other.html\" et=\"9999\"/><file path=\"gone.html\" et=\"9999\"/></log>");
		}

		string Uid(string n, string item) { return (string)Program.Run(() => Runtime.GetProperty(Commands.Globals[n + "_" + item], "uid")); }

		string TextEdit(string n) { return "<div data-muse-uid=\"" + Uid(n, "tf") + "\" data-muse-type=\"txt_frame\"><p>Welcome to our <a href=\"http://shop.example/\">new shop</a></p></div>"; }

		string ImageEdit(string n, string src = "images/photo.png") { return "<div data-muse-uid=\"" + Uid(n, "img") + "\" data-muse-type=\"img_frame\"><img src=\"" + src + "\" data-muse-src=\"images/logo.png\" alt=\"Our logo\" title=\"Hello\"/></div>"; }

		string Start(string n, string password = "secret", string reason = "explicit", bool silent = false)
		{
			return "call \"MuseUI.IBEMergeUIController, MuseUI\" StartFTPMergeFromAS " + n + " \"http://" + mServers.web + "/" + n + "\" \"" + n + "\" \"" + mServers.ftp.ftp +
				"\" \"sam\" \"" + password + "\" fn:done " + (silent ? "true" : "false") + " \"" + reason + "\"";
		}

		// The merge started, then the lines typed while its dialogs are open (they open once the engine's idle work gets to them).
		static string Modal(string start, params string[] lines) { return Program.Type(start) + Program.TypeWhileModal("wait 1500", lines); }

		string Merge(string n, params string[] lines) { return Modal(Start(n), lines); }

		static string Get(string path) { return Program.Type("get " + path).Trim(); }

		[Fact]
		public void FtpMergeAppliesTheEditsInOneUndoableActionAndStoresTheTimestamp()
		{
			MuseSite site;
			var n = NewSite(out site);
			Assert.Contains("done called with (\"noChanges\")", Merge(n));
			Edit(n, TextEdit(n) + ImageEdit(n), 1000);
			var undo = Program.Run(() => site.undoMgr.undoCount);
			var output = Merge(n, "show", "ok", "wait 1500", "ok");
			Assert.Contains("cell message = \"IDS__Dialogs__FoundIBEChanges__PageEdited\"", output);
			Assert.Contains("done called with (\"done\")", output);
			Assert.Equal("\"Welcome to our new shop\"", Get(n + "_tf.text"));
			Assert.Equal("\"http://shop.example/\"", Get(n + "_tf.links.0.href"));
			Assert.Equal("\"images/photo.png\"", Get(n + "_img.src"));
			Assert.Equal("\"Our logo\"", Get(n + "_img.codegen_Alt"));
			Assert.Equal("\"Hello\"", Get(n + "_img.codegen_Title"));
			Assert.Equal(undo + 1, Program.Run(() => site.undoMgr.undoCount));
			Assert.Equal(1000.0, Program.Run(() => ICESyncInfo.getICESyncTimestamp(site, "http://" + mServers.web + "/" + n, "")));
			// Edits older than the stored timestamp (and files not in the manifest or in a skipped folder) are no changes.
			Assert.Contains("done called with (\"noChanges\")", Merge(n, "answer ok"));
			// A block link whose tooltip and target alone were edited: accepting it applies both.
			Program.Type("callfn " + n + "_img setGraphicAttr \"hyperlinkURL\" \"http://shop.example/\" null");
			Edit(n, ImageEdit(n).Replace("<img", "<a class=\"block\" href=\"http://shop.example/\" title=\"Tip\" target=\"_blank\"><img").Replace("/></div>", "/></a></div>"), 2000);
			Assert.Contains("done called with (\"done\")", Merge(n, "ok", "wait 1500", "ok"));
			Assert.Equal("\"Tip\"", Get(n + "_img.codegen_Title"));
			Assert.Equal("\"target_blank\"", Get(n + "_img.hyperlinkTarget"));
		}

		[Fact]
		public void FtpMergeDiscardStoresOnlyTheTimestampCancelLeavesTheModelAndOpenWithoutHistoryStops()
		{
			MuseSite site;
			var n = NewSite(out site);
			Edit(n, TextEdit(n), 500);
			Assert.Contains("done called with (\"noSyncHistory\")", Modal(Start(n, reason: "open")));
			Assert.Contains("done called with (\"canceled\")", Merge(n, "cancel"));
			Assert.Contains("done called with (\"canceled\")", Merge(n, "ok", "wait 1500", "cancel"));
			// Cancelled before the merge's queued work has run: the outcome is reported once.
			var output = Merge(n, "ok", "cancel") + Program.Type("wait 1500");
			Assert.Single(output.Split('\n'), line => line.StartsWith("done called with"));
			Assert.Equal("\"Welcome to our shop\"", Get(n + "_tf.text"));
			Assert.True(double.IsNaN(Program.Run(() => ICESyncInfo.getICESyncTimestamp(site, "http://" + mServers.web + "/" + n, ""))));
			Assert.Contains("done called with (\"ignored\")", Merge(n, "action MiddleButtonClick"));
			Assert.Equal("\"Welcome to our shop\"", Get(n + "_tf.text"));
			Assert.Equal(500.0, Program.Run(() => ICESyncInfo.getICESyncTimestamp(site, "http://" + mServers.web + "/" + n, "")));
		}

		[Fact]
		public void FtpMergeWithBadCredentialsAsksTheEngineToLogInRetriesOrGivesUp()
		{
			MuseSite site;
			var n = NewSite(out site);
			Edit(n, TextEdit(n), 1000);
			var output = Modal(Start(n, "wrong"), "put " + n + ".ftpServer \"" + mServers.ftp.ftp + "\"", "put " + n + ".ftpUsername \"sam\"",
				"put " + n + ".ftpPassword \"secret\"", "answer ok", "wait 1500", "ok", "wait 1500", "ok");
			Assert.Contains("FTP login for", output);
			Assert.Contains("done called with (\"done\")", output);
			Assert.Equal("\"Welcome to our new shop\"", Get(n + "_tf.text"));
			Assert.Contains("done called with (\"resumableError\")", Modal(Start(n, "wrong"), "answer cancel"));
			Assert.Contains("done called with (\"resumableError\")", Program.Type(Start(n, "wrong", silent: true), "wait 5000"));
		}

		[Fact]
		public void EditsThatCannotBeAppliedAreListedAndTheRestIsApplied()
		{
			MuseSite site;
			var n = NewSite(out site);
			var style = "<div data-muse-uid=\"" + Uid(n, "img") + "\" data-muse-type=\"txt_frame\"><p>Not a text</p></div>";
			Program.Type("new " + n + "_img2 com.adobe.muse.pageitem.image::ImageFrame " + n + "_home \"images/logo.png\"");
			var missing = ImageEdit(n, "images/missing.png").Replace(Uid(n, "img"), Uid(n, "img2"));
			Edit(n, TextEdit(n) + "<div data-muse-uid=\"u9999\" data-muse-type=\"txt_frame\"><p>Deleted</p></div>" + style.Replace("Not a text", "x") + missing, 1000);
			var merge = System.Threading.Tasks.Task.Run(() => Merge(n, "ok", "wait 1500"));
			// The completion dialog's link (drawn as "3 edits could not be applied. See details", the host's own texts) opens the error list.
			NativeObject link = null;
			for (var until = DateTime.UtcNow.AddSeconds(20); link == null && DateTime.UtcNow < until; Thread.Sleep(100))
				try { link = Toolkit.Descendants(Toolkit.Front).FirstOrDefault(w => w.typeName == "OwnerDrawView" && w.parent != null && Toolkit.ID(w.parent) == "rejectedMessageView"); }
				catch (Exception) { }
			Assert.NotNull(link);
			foreach (var line in new[] { "mouse #" + link.handle.ToInt64().ToString("x") + " down 200 5", "wait 500", "show", "ok", "ok" }) Host.Enqueue(line);
			var output = merge.Result;
			Assert.Contains("[opened DialogController \"IDS__Dialogs__Merge__title\"]", output);
			Assert.Contains("\"IDS__Dialogs__Merge__errors_found [numErrors=3]\"", output);
			Assert.Contains("\"IDS__Dialogs__Merge__text_style_changed\"", output);
			Assert.Contains("\"IDS__Dialogs__Merge__missing_item\"", output);
			Assert.Contains("\"ImageFrame " + Uid(n, "img2") + "\"", output);
			Assert.Contains("done called with (\"done\")", output);
			Assert.Equal("\"Welcome to our new shop\"", Get(n + "_tf.text"));
			Assert.Equal("\"images/logo.png\"", Get(n + "_img.src"));
		}

		[Fact]
		public void AnOldManifestBuildUsesTheLegacyMarkup()
		{
			MuseSite site;
			var n = NewSite(out site);
			Edit(n, "<div ice:muse_uid=\"" + Uid(n, "tf") + "\" ice:editable=\"text\"><p>Welcome back</p></div>", 1000, "2014.3.1");
			Assert.Contains("done called with (\"done\")", Merge(n, "ok", "wait 1500", "ok"));
			Assert.Equal("\"Welcome back\"", Get(n + "_tf.text"));
		}

		// Calls the service client as the engine does and waits for its completion function.
		static void Shim(string method, Func<FunctionObject, object[]> args)
		{
			object[] answer = null;
			var done = new FunctionObject(method, (self, a) => { answer = a; return Undefined.Value; });
			Program.Run(() => { object r; return Bridge.TryCallMethod("BCAPI.BCAPIASShim, BCAPI", method, args(done), out r); });
			Program.WaitFor(() => answer != null);
		}

		// The hosting-service merge: the same edits read from the site's storage through the REST client (signed in
		// to the service and to the site first), applied, and the timestamp stored for the service site.
		[Fact]
		public void BcMergeReadsTheSiteStorageThroughTheClientAndAppliesTheEdits()
		{
			MuseSite site;
			var n = NewSite(out site);
			var user = "merge" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BcServer.BcServerHost.AddAccount(user, "secret");
			var id = BcServer.BcServerHost.AddSite(user, n);
			// Signed in as this user (a sign-in while signed in as another keeps that one).
			if (Program.Run(() => BCAPI.BCAPIASShim.IsSignedIn())) Shim("SignOut", fn => new object[] { fn });
			Shim("SignIn", fn => new object[] { fn, user, "secret" });
			var start = "call \"MuseUI.IBEMergeUIController, MuseUI\" StartBCMergeFromAS " + n + " \"\" \"" + id + "\" fn:done false \"explicit\"";
			Assert.Contains("done called with (\"noChanges\")", Modal(start));
			Edit(n, TextEdit(n), 1000);
			// An empty edit log on the service: nothing was edited, and the merge ends.
			Shim("UploadTextFile", fn => new object[] { id, "/muse_manifest.xml", File.ReadAllText(Path.Combine(mServers.ftp.root, n, "muse_manifest.xml")), 30, 1, fn });
			Shim("UploadTextFile", fn => new object[] { id, "/ibe_log.xml", "", 30, 1, fn });
			Assert.Contains("done called with (\"noChanges\")", Modal(start, "answer ok"));
			foreach (var file in new[] { "muse_manifest.xml", "index.html", "ibe_log.xml" })
			{
				var content = File.ReadAllText(Path.Combine(mServers.ftp.root, n, file));
				Shim("UploadTextFile", fn => new object[] { id, "/" + file, content, 30, 1, fn });
			}
			var output = Modal(start, "ok", "wait 1500", "ok");
			Assert.Contains("done called with (\"done\")", output);
			Assert.Equal("\"Welcome to our new shop\"", Get(n + "_tf.text"));
			Assert.Equal(1000.0, Program.Run(() => ICESyncInfo.getICESyncTimestamp(site, id, "")));
		}

		// A page logged as edited with nothing in it to apply: merging all still completes, so that the completion
		// dialog can be closed, and the outcome is reported once.
		[Fact]
		public void MergingAllWithNothingToApplyCompletesOnce()
		{
			MuseSite site;
			var n = NewSite(out site);
			Edit(n, "", 1000);
			var output = Merge(n, "ok", "wait 1500", "show", "ok");
			Assert.Contains("ProgressBar id=progressBar value=100", output);
			Assert.Contains("TextButton id=okButton \"IDS__Dialogs__IBEMergeComplete__done\"\n", output.Replace("\r", ""));
			Assert.Single(output.Split('\n'), line => line.StartsWith("done called with"));
			Assert.Equal("\"Welcome to our shop\"", Get(n + "_tf.text"));
		}
	}
}
