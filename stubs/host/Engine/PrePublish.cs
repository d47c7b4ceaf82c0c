/*
 * Part of the stand-in for the absent script engine: what the checks before a publish ask of the site. Files
 * placed in the site (images, documents) are linked to where they came from: a file gone from there is
 * missing, one changed there since it was placed is modified. The site lists the fonts its text was given;
 * the pages name the ones their text uses, and a font id "typekit:NAME" is a web font. Substituted strings
 * keep their key and values, as the host's string table stand-in does. Plain C# classes doing the real work.
 */
using System;
using System.IO;
using System.Linq;

namespace MuseHost.Engine
{
	public partial class MuseSite
	{
		public ArrayObject placedFiles { get; private set; } = new ArrayObject();
		public ArrayObject fontUIDs { get; private set; } = new ArrayObject();
	}

	public partial class PagePageItem
	{
		public ArrayObject fonts { get; private set; } = new ArrayObject();
	}

	// A file placed in the site: new PlacedFile(site, path) places it, noting when the file was last changed.
	[ScriptClass("com.adobe.muse.site.links::PlacedFile")]
	public class PlacedFile : ModelObject
	{
		public PlacedFile(MuseSite site = null, string path = null)
		{
			this.path = path;
			if (site == null) return;
			this.site = site;
			mModified = File.GetLastWriteTimeUtc(path ?? "");
			site.placedFiles.push(this);
		}
		readonly DateTime mModified;
		public string path { get; private set; }
		public string status { get { return !File.Exists(path) ? "missing" : File.GetLastWriteTimeUtc(path) != mModified ? "modified" : "ok"; } }
	}

	[ScriptClass("com.adobe.muse.site.links::LinkUtils")]
	public class LinkUtils : ASObject
	{
		// Null when every placed file is as it was; else the missing and the modified ones, with their counts.
		public static object getUnexpectedLinkStatuses(MuseSite frontDoc)
		{
			var files = frontDoc.placedFiles.items.Cast<PlacedFile>().ToList();
			var missing = files.Where(f => f.status == "missing").Select(f => (object)f.path).ToArray();
			var modified = files.Where(f => f.status == "modified").Select(f => (object)f.path).ToArray();
			if (missing.Length + modified.Length == 0) return null;
			var result = new PlainObject();
			result.dynamicProperties["missingCount"] = missing.Length;
			result.dynamicProperties["modifiedCount"] = modified.Length;
			result.dynamicProperties["missing"] = new ArrayObject(missing);
			result.dynamicProperties["modified"] = new ArrayObject(modified);
			return result;
		}

		public static string getUnexpectedLinkStatusesString(PlainObject linkStatuses, bool okWillUpdateLinks)
		{
			return string.Join("; ", new[] { "missing", "modified" }.Where(kind => Runtime.ToInt(linkStatuses.dynamicProperties[kind + "Count"]) > 0)
				.Select(kind => kind + ": " + ((ArrayObject)linkStatuses.dynamicProperties[kind]).join(", ")));
		}
	}

	[ScriptClass("com.adobe.muse.utils::FontUtils")]
	public class FontUtils : ASObject
	{
		// The site's fonts that no page's text uses go.
		public static void removeUnusedFontUIDs(MuseSite museSite)
		{
			var used = museSite.siteRenditions.items.Cast<SiteRendition>()
				.SelectMany(r => r.pages.source.items.Concat(r.masterPages.source.items)).Cast<PagePageItem>().SelectMany(p => p.fonts.items).ToList();
			museSite.fontUIDs.items.RemoveAll(uid => !used.Any(u => ArrayObject.StrictEquals(u, uid)));
		}

		public static bool hasTypekitFonts(MuseSite museSite)
		{
			return museSite.fontUIDs.items.Any(uid => Runtime.ToStringValue(uid).StartsWith("typekit:"));
		}
	}

	public partial class LocalizeUtils
	{
		public static LocalizableString substitute(string key, params object[] substitutions)
		{
			return new LocalizableString(key + " [" + string.Join(", ", substitutions.Select(Runtime.ToStringValue)) + "]", false);
		}
	}
}
