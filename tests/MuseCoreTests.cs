using System;
using System.IO;
using System.Linq;
using Common.Actionscript;
using MuseHost;
using MuseHost.Engine;
using Xunit;
using Site = MuseCore.Site.Site;
using UserAction = MuseCore.UserAction;

namespace Tests
{
	// MuseCore (004) from the start: start-up, new sites, preferences, undo scopes.
	public class MuseCoreTests
	{
		static MuseSite NewSite(bool withUI, string name)
		{
			IntPtr atom = IntPtr.Zero;
			var newDocument = Bridge.Callback("MuseCore", "newDocument");
			var done = Delegate.CreateDelegate(newDocument.Method.GetParameters()[0].ParameterType,
				new Action<IntPtr>(a => atom = a).Target, new Action<IntPtr>(a => atom = a).Method);
			Program.Run(() => newDocument.DynamicInvoke(done, withUI, name));
			Program.WaitFor(() => atom != IntPtr.Zero);
			return (MuseSite)Runtime.FromAtom(atom);
		}

		[Fact]
		public void StartReachesDoneAndTheProgramReportsReady()
		{
			Program.WaitFor(() => MuseExports.Ready);
			Assert.NotNull(Bridge.Callback("MuseCore", "startupStateChanged"));
		}

		[Fact]
		public void NewSiteFromTheHostIsMadeInTheEngineAndHandedBack()
		{
			var site = NewSite(false, "My Site");
			Assert.Equal("My Site", site.name);
			Assert.Equal("Home", site.defaultSiteRendition.homePage.title);
			Assert.Equal("A-Master", site.defaultSiteRendition.homePage.masterPage.title);
			var named = Program.Run(() => Site.Wrap(new Atom(Runtime.ToAtom(site))).name);
			Assert.Equal("My Site", named);
		}

		[Fact]
		public void SavedSiteOpensWithItsPagesAndMasters()
		{
			var site = NewSite(false, "Round trip");
			var opened = Program.Run(() =>
			{
				var r = site.defaultSiteRendition;
				r.NewPage("About", false, r.homePage.siteNode).masterPage = r.homePage.masterPage;
				SiteFacade.saveWithUI(site);
				return SiteFacade.openDocumentWithURL(site.file.nativePath);
			});
			var home = opened.defaultSiteRendition.homePage;
			var child = (SiteNode)home.siteNode.subPages.getItemAt(0);
			Assert.Equal(new object[] { "Round trip", "Home", "About", "A-Master", "Home" },
				new object[] { opened.name, home.title, child.page.title, child.page.masterPage.title, child.parentNode.page.title });
		}

		[Fact]
		public void PreferencesAreTypedDefaultedStoredAndAnnounced()
		{
			const string Props = "MuseCore.ApplicationProperties, MuseCore";
			var heard = new System.Collections.Generic.List<string>();
			var listener = new FunctionObject("l", (self, args) => { var e = (PropertyChangeEventObject)args[0]; heard.Add(e.property + ":" + e.oldValue + "->" + e.newValue); return Undefined.Value; });
			ActiveContext.instance.addEventListener("propertyChange", listener);
			try
			{
				object value;
				Assert.Equal(true, Program.Run(() => { object v; Bridge.TryCallMethod(Props, "Get", new object[] { "showRulers" }, out v); return v; }));
				Program.Run(() => Bridge.TryCallMethod(Props, "SetInt", new object[] { "showCopyPasteTipCount", 7 }, out value));
				Assert.Equal(7, Program.Run(() => { object v; Bridge.TryCallMethod(Props, "Get", new object[] { "showCopyPasteTipCount" }, out v); return v; }));
				Assert.Contains("showCopyPasteTipCount:0->7", heard);
				// A flushed preference is in the store's file, where the next start reads it.
				var file = Path.Combine(MuseExports.RunDirectory, "prefs", "siteProperties.json");
				Assert.Contains("\"showCopyPasteTipCount\": 7", File.ReadAllText(file));
				// Read back as the next start has them (a long from the file) and as --pref sets them (text).
				Program.Run(() => { Prefs.Set("siteProperties", "showCopyPasteTipCount", 9L); Prefs.Set("siteProperties", "showRulers", "false"); return 0; });
				Assert.Equal(new object[] { 9, false }, Program.Run(() => new[] { "showCopyPasteTipCount", "showRulers" }.Select(k => { object v; Bridge.TryCallMethod(Props, "Get", new object[] { k }, out v); return v; }).ToArray()));
				Program.Run(() => Bridge.TryCallMethod(Props, "SetBool", new object[] { "showRulers", true }, out value));
			}
			finally { ActiveContext.instance.removeEventListener("propertyChange", listener); }
		}

		[Fact]
		public void UserActionRollbackUndoesItsChangesAndNestedOnesJoinTheOuter()
		{
			var site = NewSite(false, "Undo");
			var states = Program.Run(() =>
			{
				var s = Site.Wrap(new Atom(Runtime.ToAtom(site)));
				using (var action = s.BeginUserAction("Rename", true))
				{
					s.name = "Renamed";
					action.Rollback();
				}
				var afterRollback = s.name;
				var outer = s.BeginUserAction("Outer", true);
				using (var inner = s.BeginUserAction("Inner"))
				{
					s.name = "Inner name";
					inner.End();
				}
				var inOuter = s.name;
				outer.Rollback();
				var kept = s.BeginUserAction("Keep");
				s.name = "Kept";
				kept.End();
				return new object[] { afterRollback, inOuter, s.name, outer.GetState() };
			});
			Assert.Equal(new object[] { "Undo", "Inner name", "Kept", UserAction.ActionState.kRolledBack }, states);
		}
	
		[Fact]
		public void HostShowsLinksByTheirPagesAnchorsAndUploads()
		{
			var site = NewSite(false, "Links");
			var rendition = site.defaultSiteRendition;
			var about = Program.Run(() => rendition.NewPage("About", false, rendition.homePage.siteNode));
			var anchor = Program.Run(() => rendition.NewAnchor("top").uid);
			var upload = Program.Run(() => rendition.NewUpload("doc.pdf").uid);
			Program.Run(() => Commands.Globals["links"] = site);
			var output = Program.Type("linktext links \"page:" + about.siteNode.uid + "\"", "linktext links \"anchor:x:" + anchor + "\"",
				"linktext links \"upload:" + upload + "\"", "linktext links \"http://example.test/a\"");
			Assert.Equal(new[] { "=> \"Home:About\"", "=> \"top\"", "=> \"doc.pdf\"", "=> \"http://example.test/a\"" },
				output.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void SiteNameRulesCleanUpAndFindDuplicates()
		{
			var site = NewSite(false, "Names");
			var result = Program.Run(() =>
			{
				dynamic rendition = Obj.Wrap(new Atom(Runtime.ToAtom(site.defaultSiteRendition)));
				return new object[]
				{
					MuseCore.Site.SiteNameUtils.CleanupFileName(" My Page?#1. "),
					MuseCore.Site.SiteNameUtils.IsNameUnique("Home", rendition, false),
					MuseCore.Site.SiteNameUtils.IsNameUnique("Other", rendition, false),
					MuseCore.Site.SiteNameUtils.IsNameUnique("A-Master", rendition, true),
				};
			});
			Assert.Equal(new object[] { "-my-page-1.-", false, true, false }, result);
		}

		[Fact]
		public void DataErrorTextAndLog()
		{
			var texts = Program.Run(() => new[]
			{
				new MuseCore.DataError(91000).text().text,
				new MuseCore.DataError(404, new AS.com.adobe.common.utils.LocalizableString("Not there", false)).text().text,
			});
			Assert.Equal(new[] { "DataErrors::x91000", "Not there" }, texts);
			Assert.Contains("[headlights] DataError", Program.Type("log 200"));
		}
	
		[Fact]
		public void IdleTaskQueueRunsEngineTasksByPriorityWithEventsAndDropsASitesQueueOnClose()
		{
			var order = new System.Collections.Generic.List<string>();
			Func<string, FunctionObject> work = n => new FunctionObject(n, (self, args) => { order.Add(n); return Undefined.Value; });
			var events = new System.Collections.Generic.List<string>();
			var listener = new FunctionObject("events", (self, args) => { var e = (MuseQueueEvent)args[0]; events.Add(e.type + (e.task != null ? " " + e.task.name : "")); return Undefined.Value; });
			var queue = Program.Run(() =>
			{
				var q = new MuseQueue();
				q.addEventListener("MuseQueueEvent::TASK_COMPLETE", listener);
				q.addEventListener("MuseQueueEvent::QUEUE_COMPLETE", listener);
				q.addTask(new MuseTask(100, work("first"), "first"));
				q.addTask(new MuseTask(1000, work("low"), "low"));
				q.addTask(new MuseTask(10, work("high"), "high"));
				q.addTask(new MuseTask(500, work("gone"), "gone"));
				var removed = q.removeTasks(new FunctionObject("c", (self, args) => ((MuseTask)args[0]).name == "gone"));
				Assert.Equal(1, removed);
				return q;
			});
			Program.WaitFor(() => queue.isEmpty());
			Assert.Equal(new[] { "first", "high", "low" }, order);
			Assert.Equal(new[] { "MuseQueueEvent::TASK_COMPLETE first", "MuseQueueEvent::TASK_COMPLETE high", "MuseQueueEvent::TASK_COMPLETE low", "MuseQueueEvent::QUEUE_COMPLETE" }, events);

			var site = NewSite(false, "Queued");
			var same = Program.Run(() =>
			{
				var s = Site.Wrap(new Atom(Runtime.ToAtom(site)));
				var before = MuseCore.Framework.Queue.IdleTaskQueue.QueueForSite(s);
				var again = MuseCore.Framework.Queue.IdleTaskQueue.QueueForSite(s);
				s.Close();
				return new[] { ReferenceEquals(before, again), ShimFound(before) };
			});
			Assert.Equal(new[] { true, false }, same);
		}

		static bool ShimFound(MuseCore.Framework.Queue.IdleTaskQueue queue)
		{
			return Common.Actionscript.ShimStore.Get(queue.shim.guid) != null;
		}
	
		class Monitor : MuseCore.ProgressMonitor
		{
			public readonly System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
			public override void FileDownloadStarted(string remotePath, string localPath) { heard.Add("file started " + remotePath); }
			public override bool FileDownloadProgress(string remotePath, string localPath, ulong total, ulong current) { return true; }
			public override void FileDownloadError(string remotePath, string localPath, int code) { heard.Add("file error " + code); }
			public override void FileDownloadComplete(string remotePath, string localPath) { heard.Add("file complete " + File.ReadAllText(localPath)); }
			public override void DataDownloadStarted(string remotePath) { heard.Add("started " + remotePath); }
			public override bool DataDownloadProgress(string remotePath, ulong total, ulong current) { heard.Add("progress " + current + "/" + total); return true; }
			public override void DataDownloadError(string remotePath, int code) { heard.Add("error " + remotePath + " " + code); }
			public override void DataDownloadComplete(string remotePath, byte[] data) { heard.Add("complete " + System.Text.Encoding.UTF8.GetString(data)); }
			public override void DownloadQueueEmpty() { heard.Add("empty"); }
		}

		[Fact]
		public void HttpSessionDownloadsAndQueuedDownloadsReportToTheirMonitor()
		{
			var user = "dl" + Guid.NewGuid().ToString("N").Substring(0, 8);
			BcServer.BcServerHost.AddAccount(user, "pw");
			var site = BcServer.BcServerHost.AddSite(user, "downloads");
			var done = new System.Collections.Generic.List<object[]>();
			var fn = new FunctionObject("f", (self, args) => { lock (done) done.Add(args); return Undefined.Value; });
			Func<string, object[], int> call = (method, args) =>
			{
				lock (done) done.Clear();
				Program.Run(() => { object r; return Bridge.TryCallMethod("BCAPI.BCAPIASShim, BCAPI", method, args.Contains(fn) ? args : args.Concat(new object[] { fn }).ToArray(), out r); });
				Program.WaitFor(() => { lock (done) return done.Count > 0; });
				lock (done) return (int)done[0][0];
			};
			if (Program.Run(() => BCAPI.BCAPI.instance.isSignedIn)) call("SignOut", new object[0]);
			Assert.Equal(200, call("SignIn", new object[] { fn, user, "pw" }));
			Assert.Equal(200, call("SignInToSite", new object[] { site }));
			Assert.Equal(200, call("UploadTextFile", new object[] { site, "/page.html", "<p>published</p>", 30, 1 }));

			var monitor = Program.Run(() => new Monitor());
			var direct = Program.Run(() =>
			{
				var session = new MuseCore.HTTPSessionProxy(Program.serverURL + "/public/" + site);
				byte[] data;
				var code = session.DownloadData("page.html", out data);
				session.QueueDownload("page.html", monitor);
				session.QueueDownload("missing.html", monitor);
				return code + " " + System.Text.Encoding.UTF8.GetString(data);
			});
			Assert.Equal("0 <p>published</p>", direct);
			Program.WaitFor(() => monitor.heard.Contains("empty"));
			// The two downloads run side by side: each in its own order, the queue's end last.
			Assert.Equal(new[] { "started page.html", "progress 16/16", "complete <p>published</p>" }, monitor.heard.Where(h => !h.Contains("missing") && h != "empty"));
			Assert.Equal(new[] { "started missing.html", "error missing.html 404" }, monitor.heard.Where(h => h.Contains("missing")));
			Assert.Equal("empty", monitor.heard.Last());
		}
	}
}
