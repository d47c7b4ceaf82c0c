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

			Commands.Add("select", "select ID LABEL|INDEX                 choose an item of a popup or combo box", a =>
			{
				var popup = Find(a[0]);
				var word = string.Join(" ", a.Skip(1)).Trim('"');
				int index;
				var items = PopupItems(popup);
				var item = items.FirstOrDefault(i => i.label == word) ?? (int.TryParse(word, out index) && index >= 0 && index < items.Count ? items[index] : null);
				if (item == null) { Console.WriteLine("no item " + word); return; }
				if (!item.enabled) { Console.WriteLine(word + " is disabled"); return; }
				popup.values["Selected"] = item.id;
				popup.values["Value"] = item.label;
				Raise(popup, "HandleChangeCallback", item.label);
				CellChangedByWidget(popup, item.label);
			});
		}
	}
}
