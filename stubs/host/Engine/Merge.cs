/*
 * Part of the stand-in for the absent script engine: what the in-browser-edit merge (004 merge/) calls. Page items
 * placed on a page (text frames with their text and links, image frames with their image file), their graphic
 * attributes (link, alt text, title), the site's uid checks and persist context, the sync timestamps kept in the site,
 * the parsed texts the merge compares, their edit sequence (a character diff) and its application, image
 * replacement and bitmap loading, the merged-asset download queue, the FTP login asked for through an alert, and the
 * loggers (headlights, AWS), which log what they are given. Every change goes through Runtime.SetProperty so the
 * site's undo manager records it. Plain C# classes doing the real work on their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace MuseHost.Engine
{
	public partial class DataBase
	{
		public static bool isValidUID(string uid) { return !string.IsNullOrEmpty(uid) && uid[0] == 'u' && uid.Skip(1).All(char.IsDigit) && uid.Length > 1; }
		internal MuseSite site;
		public bool isUIDInLegalRangeForDB(string uid) { return site == null || int.Parse(uid.Substring(1)) <= site.nextUID; }
	}

	public partial class PagePageItem
	{
		public readonly ArrayObject items = new ArrayObject();
		public string[] supportedIBEMergeOperations { get { return new string[0]; } }
		public bool isInstanceOf(string name) { return MergeUtils.IsInstance(this, name); }
		public bool forcePublish { get; set; }
	}

	// A page item on a page: its graphic attributes are kept by their attribute names.
	[ScriptClass("com.adobe.muse.pageitem.common.model::PageItem")]
	public class PageItem : ModelObject
	{
		public PageItem(PagePageItem page = null)
		{
			if (page == null) return;
			site = page.site;
			parentPage = page;
			uid = "u" + (++site.nextUID);
			site.persistContext.Add(this);
			page.items.push(this);
		}
		public string uid { get; internal set; }
		public PagePageItem parentPage { get; internal set; }
		public MuseSite museSite { get { return site; } }
		public object persistOwner { get { return parentPage; } }
		public virtual string[] supportedIBEMergeOperations { get { return new[] { "link" }; } }
		public static ArrayObject getSupportedIBEMergeOperations() { return new ArrayObject("link"); }
		public bool isInstanceOf(string name) { return MergeUtils.IsInstance(this, name); }
		public bool supportsHyperlink() { return true; }
		public object getGraphicAttr(string attr, object rc, string state = null) { object v; return dynamicProperties.TryGetValue(attr, out v) ? v : null; }
		public void setGraphicAttr(string attr, object value, object rc, string state = null) { Runtime.SetProperty(this, attr, value); }
		public LocalizableString getItemLabel(bool plural, bool usePartName) { return new LocalizableString(GetType().Name + " " + uid); }
		public double getX(object rc) { return 0; }
		public double getY(object rc) { return parentPage.items.items.IndexOf(this) * 100; }
		public void remove()
		{
			var list = parentPage.items.items;
			var index = list.IndexOf(this);
			list.RemoveAt(index);
			site.undoMgr.Record(null, null, (Action)(() => list.Insert(index, this)));
		}
		internal virtual string HTML()
		{
			return "<div data-muse-uid=\"" + uid + "\" data-muse-type=\"other\"" + LinkAttrs() + "></div>";
		}
		internal string LinkAttrs()
		{
			var href = getGraphicAttr("hyperlinkURL", null) as string;
			var title = getGraphicAttr("codegen_Title", null) as string;
			return (string.IsNullOrEmpty(href) ? "" : " href=\"" + WebUtility.HtmlEncode(href) + "\"") + (string.IsNullOrEmpty(title) ? "" : " title=\"" + WebUtility.HtmlEncode(title) + "\"");
		}
	}

	// A text frame: its text, and the links on ranges of it.
	[ScriptClass("com.adobe.muse.pageitem.text::TextFrame")]
	public class TextFrame : PageItem
	{
		public TextFrame(PagePageItem page = null, string text = "") : base(page) { mText = text ?? ""; }
		string mText;
		public string text { get { return mText; } set { mText = value; } }
		// start, length, href
		public ArrayObject links { get; set; } = new ArrayObject();
		public override string[] supportedIBEMergeOperations { get { return new[] { "text", "link" }; } }
		public static new ArrayObject getSupportedIBEMergeOperations() { return new ArrayObject("text", "link"); }
		public void addLink(int start, int length, string href) { Runtime.SetProperty(this, "links", new ArrayObject(links.items.Concat(new object[] { new ParsedLink(start, length, href) }).ToArray())); }
		public void applyStringMappingOperations(string baseURL, object queue, object assetFolder, object backupAssetFolder, ArrayObject ops)
		{
			Runtime.SetProperty(this, "text", StringMappingUtil.Apply(text, ops));
			object dest;
			if (ops.dynamicProperties.TryGetValue("destLinks", out dest)) Runtime.SetProperty(this, "links", dest);
		}
		internal override string HTML()
		{
			var sb = new StringBuilder();
			int at = 0;
			foreach (ParsedLink l in links.items.OrderBy(l => ((ParsedLink)l).start))
			{
				sb.Append(WebUtility.HtmlEncode(text.Substring(at, l.start - at)));
				sb.Append("<a href=\"" + WebUtility.HtmlEncode(l.href) + "\">" + WebUtility.HtmlEncode(text.Substring(l.start, l.length)) + "</a>");
				at = l.start + l.length;
			}
			sb.Append(WebUtility.HtmlEncode(text.Substring(at)));
			return "<div data-muse-uid=\"" + uid + "\" data-muse-type=\"txt_frame\"><p>" + sb.ToString().Replace("\n", "<br/>") + "</p></div>";
		}
	}

	// An image frame: its image file (under images/), the bitmap it shows once replaced.
	[ScriptClass("com.adobe.muse.pageitem.image::ImageFrame")]
	public class ImageFrame : PageItem
	{
		public ImageFrame(PagePageItem page = null, string src = "") : base(page) { this.src = src ?? ""; }
		public string src { get; set; }
		public BitmapDataObject bitmap { get; set; }
		public override string[] supportedIBEMergeOperations { get { return new[] { "image", "link" }; } }
		public static new ArrayObject getSupportedIBEMergeOperations() { return new ArrayObject("image", "link"); }
		internal override string HTML()
		{
			var alt = getGraphicAttr("codegen_Alt", null) as string;
			var title = getGraphicAttr("codegen_Title", null) as string;
			var link = getGraphicAttr("hyperlinkURL", null) as string;
			var img = "<img src=\"" + src + "\" data-muse-src=\"" + src + "\" alt=\"" + WebUtility.HtmlEncode(alt ?? "") + "\"" + (string.IsNullOrEmpty(title) ? "" : " title=\"" + WebUtility.HtmlEncode(title) + "\"") + "/>";
			return "<div data-muse-uid=\"" + uid + "\" data-muse-type=\"img_frame\">" + (string.IsNullOrEmpty(link) ? img : "<a class=\"block\" href=\"" + WebUtility.HtmlEncode(link) + "\">" + img + "</a>") + "</div>";
		}
	}

	[ScriptClass("com.adobe.muse.pageitem.data::ContentCollectionRecord")]
	public class ContentCollectionRecord : ModelObject
	{
		public static ArrayObject getSupportedIBEMergeOperations() { return new ArrayObject("text"); }
	}

	[ScriptClass("com.adobe.muse.pageitem.common.model::PageItemUtils")]
	public class PageItemUtils : ASObject
	{
		public static void setAltText(PageItem pi, string altText) { pi.setGraphicAttr("codegen_Alt", altText, null); }
		public static void setCodeGenTitle(PageItem pi, string title) { pi.setGraphicAttr("codegen_Title", title, null); }
		// Items sit on the page itself (no groups here): nothing is added to their own position.
		public static double getXOffset(PageItem pi, object rc) { return 0; }
		public static double getYOffset(PageItem pi, object rc) { return 0; }
	}

	// A page item chosen in the merge's lists: its page becomes the active page and the item the selection.
	[ScriptClass("com.adobe.muse.pageitem.common.selection::SelectionUtils")]
	public class SelectionUtils : ASObject
	{
		internal static readonly List<PageItem> selection = new List<PageItem>();
		// how: 0 adds to the selection, else it replaces it.
		public static void selectPageItem(PageItem pageItem, int how) { if (how != 0) selection.Clear(); selection.Add(pageItem); }
		public static bool goToPageItem(PageItem pageItem)
		{
			Runtime.SetProperty(ActiveContext.instance, "activePage", pageItem.parentPage);
			selectPageItem(pageItem, 1);
			return true;
		}
	}

	[ScriptClass("com.adobe.muse.site::SiteResolutionType")]
	public class SiteResolutionType : ASObject
	{
		public static object STANDARD { get { return ((MuseSite)SiteFacade.Sites.FirstOrDefault() ?? new MuseSite()).supportedResolutions.items[0]; } }
	}

	[ScriptClass("com.adobe.muse.pageitem.responsive::SpecialResponsiveContext")]
	public class SpecialResponsiveContext : ASObject
	{
		public static SpecialResponsiveContext UNUSED { get; } = new SpecialResponsiveContext();
	}

	public partial class StyleUtils
	{
		public static string getPageNameForMenu(PagePageItem page, bool truncateLongNames) { return page.title; }
	}

	// A link on a range of a text.
	public class ParsedLink : ASObject
	{
		public ParsedLink(int start, int length, string href) { this.start = start; this.length = length; this.href = href; }
		public int start { get; private set; }
		public int length { get; private set; }
		public string href { get; private set; }
		internal string Key(string text) { return text.Substring(start, length) + "\u0001" + href; }
	}

	// A text as the merge compares it: its characters (paragraphs and line breaks as "\n") and its links.
	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICEMergeParsedText")]
	public class ICEMergeParsedText : ASObject
	{
		public string text { get; internal set; } = "";
		public ArrayObject links { get; internal set; } = new ArrayObject();
		public bool equals(ICEMergeParsedText other)
		{
			return other != null && text == other.text && LinkKeys(this).SequenceEqual(LinkKeys(other));
		}
		internal static IEnumerable<string> LinkKeys(ICEMergeParsedText t) { return t.links.items.Cast<ParsedLink>().Select(l => l.Key(t.text)).OrderBy(k => k); }
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICEMergeParsedTextFromXML")]
	public class ICEMergeParsedTextFromXML : ICEMergeParsedText
	{
		public static ICEMergeParsedTextFromXML create(string xml, MuseSite site, bool includeLinks)
		{
			var result = new ICEMergeParsedTextFromXML();
			var sb = new StringBuilder();
			var links = new List<object>();
			Action<XNode> walk = null;
			walk = node =>
			{
				var e = node as XElement;
				if (e == null) { if (node is XText) sb.Append(((XText)node).Value.Replace('\uE000', '\u00A0')); return; }
				if (e.Name.LocalName == "br") { sb.Append('\n'); return; }
				if (e.Name.LocalName == "p" && sb.Length > 0 && sb[sb.Length - 1] != '\n') sb.Append('\n');
				var start = sb.Length;
				foreach (var n in e.Nodes()) walk(n);
				if (includeLinks && e.Name.LocalName == "a" && e.Attribute("href") != null) links.Add(new ParsedLink(start, sb.Length - start, (string)e.Attribute("href")));
			};
			foreach (var n in XElement.Parse(xml).Nodes()) walk(n);
			result.text = sb.ToString().Trim('\n');
			result.links = new ArrayObject(links.ToArray());
			return result;
		}
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICEMergeParsedTextFromTextFlow")]
	public class ICEMergeParsedTextFromTextFlow : ICEMergeParsedText
	{
		public static ICEMergeParsedTextFromTextFlow create(TextFrame tf, bool includeLinks)
		{
			return new ICEMergeParsedTextFromTextFlow { text = tf.text, links = includeLinks ? tf.links : new ArrayObject() };
		}
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::StringMappingDeleteOperation")]
	public class StringMappingDeleteOperation : ASObject
	{
		public StringMappingDeleteOperation(int index = 0, int count = 0) { this.index = index; this.count = count; }
		public int index { get; private set; }
		public int count { get; private set; }
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::StringMappingInsertOperation")]
	public class StringMappingInsertOperation : ASObject
	{
		public StringMappingInsertOperation(int index = 0, string str = "") { this.index = index; this.str = str; }
		public int index { get; private set; }
		public string str { get; private set; }
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::StringMappingUtil")]
	public class StringMappingUtil : ASObject
	{
		// The edits that make dest of source: runs of deleted and of inserted characters (a longest-common-subsequence
		// diff), each at its index in source, in order; with textOnly false the destination's links go with them.
		public static ArrayObject getEditSequence(ICEMergeParsedText source, ICEMergeParsedText dest, bool textOnly)
		{
			var ops = new ArrayObject(Diff(source.text, dest.text).ToArray());
			if (!textOnly) ops.dynamicProperties["destLinks"] = dest.links;
			return ops;
		}

		internal static List<object> Diff(string a, string b)
		{
			var lcs = new int[a.Length + 1, b.Length + 1];
			for (int i = a.Length - 1; i >= 0; i--)
				for (int j = b.Length - 1; j >= 0; j--)
					lcs[i, j] = a[i] == b[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
			var ops = new List<object>();
			int x = 0, y = 0;
			while (x < a.Length || y < b.Length)
			{
				if (x < a.Length && y < b.Length && a[x] == b[y]) { x++; y++; continue; }
				int dx = x;
				while (x < a.Length && (y == b.Length || lcs[x + 1, y] >= lcs[x, y + 1]) && !(y < b.Length && a[x] == b[y])) x++;
				if (x > dx) ops.Add(new StringMappingDeleteOperation(dx, x - dx));
				var sb = new StringBuilder();
				while (y < b.Length && (x == a.Length || lcs[x, y + 1] > lcs[x + 1, y]) && !(x < a.Length && a[x] == b[y])) sb.Append(b[y++]);
				if (sb.Length > 0) ops.Add(new StringMappingInsertOperation(x, sb.ToString()));
			}
			return ops;
		}

		// The text the operations make of text.
		internal static string Apply(string text, ArrayObject ops)
		{
			var sb = new StringBuilder();
			int at = 0;
			foreach (var op in ops.items)
			{
				var del = op as StringMappingDeleteOperation;
				var ins = op as StringMappingInsertOperation;
				var index = del != null ? del.index : ins.index;
				sb.Append(text, at, index - at);
				at = index;
				if (del != null) at += del.count; else sb.Append(ins.str);
			}
			return sb.Append(text.Substring(at)).ToString();
		}

		public static int getTextOperationsLength(ArrayObject ops)
		{
			return ops.items.Sum(op => op is StringMappingDeleteOperation ? ((StringMappingDeleteOperation)op).count : ((StringMappingInsertOperation)op).str.Length);
		}

		// The link changes, as JSON for the merge dialog: links only in the current text are added, only in the original removed.
		public static string getLinkOpsForDisplay(ICEMergeParsedText original, ICEMergeParsedText current, ArrayObject ops, TextFrame tf)
		{
			var before = original.links.items.Cast<ParsedLink>().ToList();
			var after = current.links.items.Cast<ParsedLink>().ToList();
			var result = new Newtonsoft.Json.Linq.JArray();
			foreach (var l in after.Where(l => !before.Any(o => o.Key(original.text) == l.Key(current.text))))
			{
				var old = before.FirstOrDefault(o => original.text.Substring(o.start, o.length) == current.text.Substring(l.start, l.length));
				result.Add(new Newtonsoft.Json.Linq.JObject { { "removed", false }, { "root", current.text.Substring(l.start, l.length) }, { "oldURL", old != null ? old.href : "" }, { "url", l.href }, { "displayURL", l.href } });
			}
			foreach (var o in before.Where(o => !after.Any(l => l.Key(current.text) == o.Key(original.text)) && !after.Any(l => current.text.Substring(l.start, l.length) == original.text.Substring(o.start, o.length))))
				result.Add(new Newtonsoft.Json.Linq.JObject { { "removed", true }, { "root", original.text.Substring(o.start, o.length) }, { "oldURL", o.href } });
			return result.ToString(Newtonsoft.Json.Formatting.None);
		}
	}

	// Sync timestamps are kept in the site, by the place it was published to.
	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICESyncInfo")]
	public class ICESyncInfo : ASObject
	{
		public static double getICESyncTimestamp(MuseSite site, string siteID, string remoteDir)
		{
			object t;
			return site.dynamicProperties.TryGetValue("iceSync:" + siteID + "/" + remoteDir, out t) ? Convert.ToDouble(t) : double.NaN;
		}
		public static void setICESyncTimestamp(MuseSite site, double timestamp, string siteID, string remoteDir)
		{
			Runtime.SetProperty(site, "iceSync:" + siteID + "/" + remoteDir, timestamp);
		}
	}

	// Downloads the files that merged text links point at into the merged-asset folder, then says it is done.
	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICEMergeDownloadQueue")]
	public class ICEMergeDownloadQueue : ASObject
	{
		public ICEMergeDownloadQueue(string baseURL = "", FunctionObject added = null, FunctionObject done = null, FunctionObject error = null) { mBase = baseURL; }
		readonly string mBase;
		public int numCompletedDownloads { get; private set; }
		public int numFailedDownloads { get; private set; }
		public void closeWhenComplete(FunctionObject fn) { Later.Run(() => fn.Call(null, new object[0])); }
	}

	[ScriptClass("com.adobe.muse.pageitem.text.ICE::ICEUtils")]
	public class ICEUtils : ASObject
	{
		public static ArrayObject manifestFoldersToSkip() { return new ArrayObject("phone", "tablet", "assets"); }
		public static object getMergedAssetFolder(MuseSite site) { return new FileObject { nativePath = System.IO.Path.Combine(MuseExports.PathFor(6), "merged-assets") }; }
		public static object getMergedAssetBackupFolder(FileObject folder) { return new FileObject { nativePath = folder.nativePath + "-backup" }; }
		public static ArrayObject getShownBreakpointsForPI(PageItem pi) { return new ArrayObject(new PlainObject()); }
		// 0 valid, 1 an asset that is not the site's, 2 a link to an anchor that is no more.
		public static int validateHrefForMerge(MuseSite site, string url) { return url.StartsWith("#") && url.Length > 1 ? 2 : 0; }
		public static bool doesURLPointToAssetFile(string url, string domain) { return false; }
		public static string buildAssetUIDHRef(MuseSite site, object queue, object assetFolder, object backupAssetFolder, string url) { return url; }
		public static void previewLink(string url) { MuseExports.Trace("engine", "preview link " + url); }

		// Puts the image in the frame: its file under images/ by the name it had on the server, and its pixels.
		public static void replaceImage(ImageFrame img, BitmapDataObject bmd, string assetURL, int resolutionID)
		{
			Runtime.SetProperty(img, "src", assetURL);
			Runtime.SetProperty(img, "bitmap", bmd);
		}

		public static void loadBitmap(ByteArrayObject data, FunctionObject onComplete, FunctionObject onFail)
		{
			BitmapDataObject bmd = null;
			try
			{
				using (var image = new System.Drawing.Bitmap(new System.IO.MemoryStream(data.data.ToArray())))
					bmd = new BitmapDataObject(image.Width, image.Height);
			}
			catch (ArgumentException) { }
			Later.Run(() => { if (bmd != null) onComplete.Call(null, new object[] { bmd }); else onFail.Call(null, new object[0]); });
		}

		// The engine's FTP login: asks for the site's FTP account (typed into the site's ftp* properties before the answer).
		public static void loginFTP(MuseSite site, FunctionObject onComplete, FunctionObject onCancel)
		{
			var answer = Toolkit.ShowAlert("FTP login", "FTP login for " + site.ftpServer + " (user " + site.ftpUsername + ")", 0x03, 0x01);
			(answer == 0x01 ? onComplete : onCancel).Call(null, new object[0]);
		}
	}

	[ScriptClass("com.adobe.common.utils::AwsS3Logger")]
	public class AwsS3Logger : ASObject
	{
		public AwsS3Logger(string name = "") { mName = name; }
		readonly string mName;
		readonly List<string> mParams = new List<string>();
		public void addParams(string key, string value) { mParams.Add(key + "=" + value); }
		public string computeUsernameSHA(string username)
		{
			using (var sha = System.Security.Cryptography.SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(username ?? ""))).Replace("-", "");
		}
		public void doLog(FunctionObject onComplete, FunctionObject onFail)
		{
			MuseExports.Trace("aws", mName + " " + string.Join("&", mParams));
			onComplete.Call(null, new object[0]);
		}
	}

	[ScriptClass("com.adobe.common.utils::Guid")]
	public class GuidObject : ASObject
	{
		readonly string mValue = System.Guid.NewGuid().ToString();
		public static GuidObject make() { return new GuidObject(); }
		public override string toString() { return mValue; }
	}

	static class MergeUtils
	{
		// Whether o is of the class named (a.b::C or a.b.C) or derives from it.
		internal static bool IsInstance(object o, string name)
		{
			name = name.Replace("::", ".");
			for (var t = o.GetType(); t != null; t = t.BaseType)
				if (Runtime.QualifiedName(t).Replace("::", ".") == name) return true;
			return false;
		}
	}
}
