/*
 * Part of the stand-in for the absent script engine: publishing a site to the hosting service. The site's
 * export preferences (the hosting site chosen, the host directory, the redirect kind) are kept in the site.
 * The engine's side of the publish progress dialog exports each page of the front site to an HTML file (an
 * element carrying the page's uid, as the in-browser-edit merge reads pages; the pages have no page items
 * here) plus the export manifest, signs in to the chosen site and uploads the files through BCAPIASShim (002)
 * to its storage under the host directory (all of them, or only those changed since the last publish there),
 * sets the site's device redirects, and reports progress and completion. Plain C# classes doing the real work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace MuseHost.Engine
{
	public partial class MuseSite
	{
		public PlainObject exportPreferences { get; set; }
		// What was uploaded where: "siteID/host directory" -> path -> hash of the content.
		internal readonly Dictionary<string, Dictionary<string, string>> published = new Dictionary<string, Dictionary<string, string>>();
	}

	[ScriptClass("com.adobe.muse.importExport.bcdotnet::BCPersistedSite")]
	public class BCPersistedSite : ASObject
	{
		public BCPersistedSite(string id = "") { this.id = id ?? ""; }
		public string id { get; private set; }
	}

	[ScriptClass("com.adobe.muse.importExport.html.classes::MuseSiteExportPreferences")]
	public class MuseSiteExportPreferences : ASObject
	{
		MuseSite mSite;
		public BCPersistedSite prefsBCSite { get; private set; } = new BCPersistedSite();
		public string remoteDir { get; set; } = "";
		public bool useJSRedirect { get; set; }

		// The preferences last saved to the site, or the defaults.
		public static MuseSiteExportPreferences fromDoc(MuseSite frontDocObj)
		{
			var prefs = new MuseSiteExportPreferences { mSite = frontDocObj };
			var saved = frontDocObj.exportPreferences;
			if (saved == null) return prefs;
			prefs.setBCSiteID((string)saved.dynamicProperties["bcSiteID"]);
			prefs.remoteDir = (string)saved.dynamicProperties["remoteDir"];
			prefs.useJSRedirect = (bool)saved.dynamicProperties["useJSRedirect"];
			return prefs;
		}

		public void setBCSiteID(string id) { prefsBCSite = new BCPersistedSite(id); }

		public void saveToDoc()
		{
			var saved = new PlainObject();
			saved.dynamicProperties["bcSiteID"] = prefsBCSite.id;
			saved.dynamicProperties["remoteDir"] = remoteDir ?? "";
			saved.dynamicProperties["useJSRedirect"] = useJSRedirect;
			Runtime.SetProperty(mSite, "exportPreferences", saved);
		}
	}

	[ScriptClass("com.adobe.muse.importExport.html.ui::PublishProgressCSDialogProxy")]
	public class PublishProgressCSDialogProxy : ASObject
	{
		const string Shim = "BCAPI.BCAPIASShim, BCAPI";
		internal static bool running;

		// Starts publishing the front site to the site its export preferences name; false when there is nothing to publish to.
		public static bool invokePublishDialogProxy(bool redirectChange, bool uploadOnlyChangedContent)
		{
			var site = ActiveContext.instance.frontDoc as MuseSite;
			if (site == null || running) return false;
			var prefs = MuseSiteExportPreferences.fromDoc(site);
			var siteID = prefs.prefsBCSite.id;
			if (siteID == "") return false;
			var dir = (prefs.remoteDir ?? "").Trim('/');
			var files = Export(site, prefs.useJSRedirect);
			Dictionary<string, string> last;
			if (!site.published.TryGetValue(siteID + "/" + dir, out last)) site.published[siteID + "/" + dir] = last = new Dictionary<string, string>();
			string hash;
			var upload = files.Where(f => redirectChange || !uploadOnlyChangedContent || !last.TryGetValue(f.Key, out hash) || hash != Hash(f.Value)).ToList();
			running = true;
			Report(string.Format("publishing {0} to site {1} under /{2}: {3} of {4} files", site.name, siteID, dir, upload.Count, files.Count));
			Bridge.CallMethod(Shim, "SignInToSite", siteID, Callback(args =>
			{
				if (Runtime.ToInt(args[0]) != 200) Finish("publish failed: signing in to site " + siteID + " answered " + Runtime.ToStringValue(args[0]));
				else Upload(site, siteID, dir, upload, 0, last, prefs.useJSRedirect);
			}));
			return true;
		}

		// One file after the other; then the site's device redirects: the phone and tablet folders, or none with the JavaScript redirect.
		static void Upload(MuseSite site, string siteID, string dir, List<KeyValuePair<string, string>> files, int next, Dictionary<string, string> published, bool useJSRedirect)
		{
			if (next == files.Count)
			{
				Func<string, string> folder = device => !useJSRedirect && site.siteRenditions.items.Cast<SiteRendition>().Any(r => r.device == device) ? Path(dir, device.ToLowerInvariant()) : "";
				Bridge.CallMethod(Shim, "UpdateDeviceBCRedirects", siteID, folder("PHONE"), folder("TABLET"), Callback(args =>
					Finish(string.Format("publish complete: {0} files uploaded to site {1} under /{2}, redirects {3}", files.Count, siteID, dir, Runtime.ToStringValue(args[0])))));
				return;
			}
			var file = files[next];
			Bridge.CallMethod(Shim, "UploadTextFile", siteID, Path(dir, file.Key), file.Value, 0, 0, Callback(args =>
			{
				var status = Runtime.ToInt(args[0]);
				Report(string.Format("publish {0}/{1}: {2} {3}", next + 1, files.Count, file.Key, status));
				if (status != 200) { Finish("publish failed: " + file.Key + " answered " + status); return; }
				published[file.Key] = Hash(file.Value);
				Upload(site, siteID, dir, files, next + 1, published, useJSRedirect);
			}));
		}

		static void Finish(string text)
		{
			running = false;
			Report(text);
		}

		static void Report(string text)
		{
			Console.WriteLine("[" + text + "]");
			MuseExports.Trace("publish", text);
		}

		static FunctionObject Callback(Action<object[]> done)
		{
			return new FunctionObject("publishStep", (self, args) => { done(args); return Undefined.Value; });
		}

		static string Path(string dir, string file) { return dir == "" ? file : dir + "/" + file; }

		static string Hash(string text)
		{
			using (var sha = SHA1.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}

		// The site's files by path: each page that is exported, in a folder of its device's name for renditions but
		// the first, the home page as index.html; then the manifest that lists them.
		internal static List<KeyValuePair<string, string>> Export(MuseSite site, bool useJSRedirect)
		{
			var files = new List<KeyValuePair<string, string>>();
			var manifest = new XElement("manifest", new XAttribute("build", "2018.1.0"), new XAttribute("iceEnabledOptions", "text,image,link"));
			foreach (SiteRendition rendition in site.siteRenditions.items)
			{
				var folder = rendition == site.defaultSiteRendition ? "" : rendition.device.ToLowerInvariant();
				var list = folder == "" ? manifest : new XElement("folder", new XAttribute("name", folder));
				if (list != manifest) manifest.Add(list);
				foreach (PagePageItem page in rendition.pages.source.items)
				{
					if (page.exportPolicy == "never") continue;
					var name = page == rendition.homePage ? "index.html" : page.finalFileName + ".html";
					files.Add(new KeyValuePair<string, string>(Path(folder, name), PageHTML(site, page, name, folder == "" && useJSRedirect)));
					list.Add(new XElement("file", new XAttribute("name", name)));
				}
			}
			files.Add(new KeyValuePair<string, string>("muse_manifest.xml", new XDeclaration("1.0", "utf-8", null) + "\n" + manifest));
			return files;
		}

		// A page: its title and an element with its uid; with the JavaScript redirect, a desktop page sends small screens to
		// the same page of the phone or tablet layout.
		static string PageHTML(MuseSite site, PagePageItem page, string name, bool redirect)
		{
			var script = !redirect ? "" : string.Concat(site.siteRenditions.items.Cast<SiteRendition>().Where(r => r.device == "PHONE" || r.device == "TABLET").Select(r =>
				string.Format("<script>if (matchMedia('(max-width: {0}px)').matches) location.replace('{1}/{2}');</script>\n", r.screenWidth, r.device.ToLowerInvariant(), name)));
			return "<!DOCTYPE html>\n<html lang=\"" + site.language + "\">\n<head>\n<meta charset=\"utf-8\"/>\n<title>" + WebUtility.HtmlEncode(page.title) + "</title>\n" + script +
				"</head>\n<body>\n<div id=\"page\" data-muse-uid=\"" + page.uid + "\"></div>\n" + string.Concat(page.items.items.Cast<PageItem>().Select(i => i.HTML() + "\n")) + "</body>\n</html>\n";
		}
	}
}
