/*
 * Part of the stand-in for the absent native widget toolkit: the item lists of popups (and combo boxes)
 * and what choosing an item does (`select`).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		public class ListItem
		{
			public long id;
			public string label;
			public bool enabled = true;
			public string icon;
		}

		static List<ListItem> PopupItems(NativeObject popup)
		{
			var items = Get<List<ListItem>>(popup, "PopupItems");
			if (items == null) popup.values["PopupItems"] = items = new List<ListItem>();
			return items;
		}

		// Item ids are given in the order items are made (the first is 0).
		static long AddPopupItem(NativeObject popup, string label, int index)
		{
			var id = Get<long>(popup, "NextItemID");
			popup.values["NextItemID"] = id + 1;
			var items = PopupItems(popup);
			items.Insert(index < 0 || index > items.Count ? items.Count : index, new ListItem { id = id, label = label });
			return id;
		}

		static long NewListItem(NativeObject list, string label, int index, bool separator)
		{
			var item = Create("ListBoxItem");
			item.values["Label"] = label;
			item.values["Separator"] = separator;
			AddChild(list, item, index);
			return Wrap(item, "Common.UI.ListBox+Item");
		}

		static void SelectListItem(NativeObject item, bool selected, bool exclusive, bool user, bool tell = true)
		{
			if (exclusive && item.parent != null) foreach (var c in item.parent.children) c.values["Selected"] = false;
			item.values["Selected"] = selected;
			if (tell && item.parent != null) ListChanged(item.parent, user);
		}

		static void ListChanged(NativeObject list, bool user)
		{
			var indices = list.children.Select((c, i) => Get<bool>(c, "Selected") ? (long)i : -1).Where(i => i >= 0).Select(i => (ulong)i).ToArray();
			Raise(list, "HandleChangeCallback", indices, (ulong)indices.Length, user);
		}

		static ListItem PopupItem(NativeObject popup, object id) { return PopupItems(popup).FirstOrDefault(i => i.id == (long)id); }

		static void InstallLists()
		{
			foreach (var type in new[] { "Popup", "ComboBox", "PicturePopup", "ListBoxPopup" })
			{
				On(type + ".addItemCallback", (o, a) => AddPopupItem(o, (string)a[1], -1));
				On(type + ".addItemAtCallback", (o, a) => AddPopupItem(o, (string)a[1], (int)a[2]));
				On(type + ".addColorItemCallback", (o, a) => AddPopupItem(o, (string)a[1], -1));
				On(type + ".addColorItemAtCallback", (o, a) => AddPopupItem(o, (string)a[1], (int)a[3]));
				On(type + ".removeItemCallback", (o, a) => { PopupItems(o).RemoveAll(i => i.id == (long)a[1]); return null; });
				On(type + ".deleteAllItemsCallback", (o, a) => { PopupItems(o).Clear(); o.values.Remove("Selected"); return null; });
				On(type + ".getNumItemsCallback", (o, a) => PopupItems(o).Count);
				On(type + ".setSelectedItemIDCallback", (o, a) =>
				{
					var item = PopupItem(o, a[1]);
					o.values["Selected"] = (long)a[1];
					if (item != null) o.values["Value"] = item.label;
					return null;
				});
				On(type + ".getSelectedItemIDCallback", (o, a) => Get<long>(o, "Selected", -1L));
				On(type + ".setItemCallback", (o, a) => { PopupItem(o, a[1]).label = (string)a[2]; return null; });
				On(type + ".getItemCallback", (o, a) => Native.WriteUtf16(PopupItem(o, a[1]).label, (IntPtr)a[2], (int)a[3]));
				On(type + ".setItemIconIDCallback", (o, a) => { PopupItem(o, a[1]).icon = (string)a[2]; return null; });
				On(type + ".enableItemCallback", (o, a) => { PopupItem(o, a[1]).enabled = true; return null; });
				On(type + ".disableItemCallback", (o, a) => { PopupItem(o, a[1]).enabled = false; return null; });
				On(type + ".isItemEnabledCallback", (o, a) => PopupItem(o, a[1]).enabled);
				On(type + ".setValueCallback", (o, a) =>
				{
					o.values["Value"] = a[1];
					var item = PopupItems(o).FirstOrDefault(i => i.label == (string)a[1]);
					if (item != null) o.values["Selected"] = item.id;
					return null;
				});
			}

			// List boxes: their items are ListBoxItem widgets, children of the list.
			foreach (var type in new[] { "ListBox", "HorizontalListBox" })
			{
				On(type + ".getNumItemsCallback", (o, a) => (ulong)o.children.Count);
				On(type + ".addStringItemCallback", (o, a) => NewListItem(o, (string)a[1], -1, false));
				On(type + ".addStringItemAtCallback", (o, a) => NewListItem(o, (string)a[1], (int)(ulong)a[2], false));
				On(type + ".addSeparatorItemCallback", (o, a) => NewListItem(o, null, -1, true));
				On(type + ".addSeparatorItemAtCallback", (o, a) => NewListItem(o, null, (int)(ulong)a[1], true));
				On(type + ".addItemCallback", (o, a) => { AddChild(o, NativeObjects.Find(a[1])); return null; });
				On(type + ".addItemAtCallback", (o, a) => { AddChild(o, NativeObjects.Find(a[1]), (int)(ulong)a[2]); return null; });
				On(type + ".getItemIndexCallback", (o, a) => (ulong)o.children.IndexOf(NativeObjects.Find(a[1])));
				On(type + ".removeItemCallback", (o, a) => { o.children.Remove(NativeObjects.Find(a[1])); return null; });
				On(type + ".removeAllItemsCallback", (o, a) => { o.children.Clear(); return null; });
			}
			On("ListBoxItem.makeStringItemCallback", (o, a) => { o.values["Label"] = a[1]; return null; });
			On("ListBoxItem.setSelectedCallback", (o, a) => { SelectListItem(o, (bool)a[1], (bool)a[2], false); return null; });
			On("ListBoxItem.isSelectedCallback", (o, a) => Get<bool>(o, "Selected"));
			On("ListBoxItem.isSelectableCallback", (o, a) => Get<bool>(o, "Selectable", !Get<bool>(o, "Separator")));

			Commands.Add("select", "select ID LABEL|INDEX...              choose an item of a popup, combo box or list box", a =>
			{
				var popup = Find(a[0]);
				if (popup.typeName.EndsWith("ListBox"))
				{
					var rows = a.Skip(1).Select(w => popup.children.FirstOrDefault(c => Text(c) == w.Trim('"')) ?? (int.TryParse(w, out var i) && i >= 0 && i < popup.children.Count ? popup.children[i] : null)).ToList();
					if (rows.Any(r => r == null)) { Console.WriteLine("no such item"); return; }
					foreach (var c in popup.children) c.values["Selected"] = false;
					foreach (var r in rows) SelectListItem(r, true, false, true, false);
					ListChanged(popup, true);
					return;
				}
				var word = string.Join(" ", a.Skip(1)).Trim('"');
				int index;
				var eveItems = EveItems(popup);
				if (eveItems != null)
				{
					var pick = eveItems.FindIndex(e => e.Key == word);
					if (pick < 0 && int.TryParse(word, out index) && index >= 0 && index < eveItems.Count) pick = index;
					if (pick < 0) { Console.WriteLine("no item " + word); return; }
					popup.values["Value"] = eveItems[pick].Key;
					ChangeCell(WindowOf(popup), Get<string>(popup, "Cell"), eveItems[pick].Value.Clone());
					return;
				}
				var items = PopupItems(popup);
				var item = items.FirstOrDefault(i => i.label == word) ?? (int.TryParse(word, out index) && index >= 0 && index < items.Count ? items[index] : null);
				if (item == null) { Console.WriteLine("no item " + word); return; }
				if (!item.enabled) { Console.WriteLine(word + " is disabled"); return; }
				// An empty item is drawn as a separator: it cannot be chosen.
				if (item.label == "") { Console.WriteLine("a separator cannot be chosen"); return; }
				popup.values["Selected"] = item.id;
				popup.values["Value"] = item.label;
				Raise(popup, "HandleChangeCallback", item.label);
				CellChangedByWidget(popup, Get<bool>(popup, "IndexCell") ? (object)items.IndexOf(item) : item.label);
			});
		}
	}
}
