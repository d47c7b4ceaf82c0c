/*
 * Part of the stand-in for the absent native widget toolkit: the file and folder chooser. It is printed
 * with its filters and answered by a typed `browse` command (paths, or cancel).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		static bool RunBrowse(NativeObject browser, string kind, string title, object filterList, bool multiple)
		{
			var shown = Create("BrowseDialog");
			shown.values["Title"] = kind + ": " + title;
			shown.values["Multiple"] = multiple;
			Open(shown);
			var filters = NativeObjects.Find(filterList);
			if (filters != null)
				foreach (var f in Get<List<NativeObject>>(filters, "Filters") ?? new List<NativeObject>())
					Console.WriteLine("  filter {0} ({1})", Get<string>(f, "Description"), Get<string>(f, "Extensions"));
			Console.WriteLine("  (browse PATH... or browse cancel)");
			RunModal(() => Get<bool>(shown, "Closed"));
			var chosen = Get<List<string>>(shown, "Chosen");
			browser.values["Chosen"] = chosen ?? new List<string>();
			return chosen != null && chosen.Count > 0;
		}

		static void InstallBrowse()
		{
			On("BrowseDialog.browseForOpenCallback", (o, a) => RunBrowse(o, "open", (string)a[1], a[4], (bool)a[5]));
			On("BrowseDialog.browseForSaveCallback", (o, a) => RunBrowse(o, "save", (string)a[1], a[4], false));
			On("BrowseDialog.browseForFolderCallback", (o, a) => RunBrowse(o, "folder", (string)a[1], null, false));
			On("BrowseDialog.getNumChosenFilesCallback", (o, a) => Get<List<string>>(o, "Chosen").Count);
			On("BrowseDialog.getNthChosenFilePathCallback", (o, a) => Native.WriteUtf16(Get<List<string>>(o, "Chosen")[(int)a[1]], (IntPtr)a[2], (int)a[3]));
			On("BrowseDialog.getChosenFolderPathCallback", (o, a) => Native.WriteUtf16(Get<List<string>>(o, "Chosen")[0], (IntPtr)a[1], (int)a[2]));
			On("BrowseFilterList.appendFilterCallback", (o, a) =>
			{
				var list = Get<List<NativeObject>>(o, "Filters");
				if (list == null) o.values["Filters"] = list = new List<NativeObject>();
				list.Add(NativeObjects.Find(a[1]));
				return null;
			});

			Commands.Add("browse", "browse PATH...|cancel                 answer the file or folder chooser that is showing", a =>
			{
				var shown = Front;
				if (shown == null || shown.typeName != "BrowseDialog") { Console.WriteLine("no chooser is showing"); return; }
				if (!(a.Count == 1 && a[0] == "cancel"))
				{
					var paths = a.Select(p => Path.GetFullPath(p.Trim('"'))).ToList();
					if (paths.Count > 1 && !Get<bool>(shown, "Multiple")) { Console.WriteLine("choose one path"); return; }
					shown.values["Chosen"] = paths;
				}
				Close(shown);
			});
		}
	}
}
