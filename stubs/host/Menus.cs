/*
 * Part of the stand-in for the absent native widget toolkit: menus (PopupMenu) and the context menu a
 * widget shows: the menu is printed and a typed `menu` command chooses an item (or none).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		public class MenuItem
		{
			public uint id;
			public string label;
			public bool separator, enabled = true, isChecked;
			public NativeObject submenu;
		}

		static List<MenuItem> Items(NativeObject menu)
		{
			var items = Get<List<MenuItem>>(menu, "Items");
			if (items == null) menu.values["Items"] = items = new List<MenuItem>();
			return items;
		}

		static MenuItem Item(NativeObject menu, object id) { return Items(menu).FirstOrDefault(i => i.id == (uint)id); }

		static void Insert(NativeObject menu, MenuItem item, int index)
		{
			var items = Items(menu);
			items.Insert(index < 0 || index > items.Count ? items.Count : index, item);
		}

		static void InstallMenus()
		{
			On("PopupMenu.addItemCallback", (o, a) => { Insert(o, new MenuItem { label = (string)a[1], id = (uint)a[2] }, -1); return null; });
			On("PopupMenu.addItemAtCallback", (o, a) => { Insert(o, new MenuItem { label = (string)a[1], id = (uint)a[3] }, (int)a[2]); return null; });
			On("PopupMenu.addSeparatorCallback", (o, a) => { Insert(o, new MenuItem { separator = true, id = (uint)a[1] }, -1); return null; });
			On("PopupMenu.addSeparatorAtCallback", (o, a) => { Insert(o, new MenuItem { separator = true, id = (uint)a[2] }, (int)a[1]); return null; });
			On("PopupMenu.removeItemCallback", (o, a) => { Items(o).RemoveAll(i => i.id == (uint)a[1]); return null; });
			On("PopupMenu.setItemLabelCallback", (o, a) => { Item(o, a[1]).label = (string)a[2]; return null; });
			On("PopupMenu.getItemLabelCallback", (o, a) => Native.WriteUtf16(Item(o, a[1]).label, (IntPtr)a[2], (int)a[3]));
			On("PopupMenu.enableItemCallback", (o, a) => { Item(o, a[1]).enabled = true; return null; });
			On("PopupMenu.disableItemCallback", (o, a) => { Item(o, a[1]).enabled = false; return null; });
			On("PopupMenu.isItemEnabledCallback", (o, a) => Item(o, a[1]).enabled);
			On("PopupMenu.setItemCheckedCallback", (o, a) => { Item(o, a[1]).isChecked = (bool)a[2]; return null; });
			On("PopupMenu.isItemCheckedCallback", (o, a) => Item(o, a[1]).isChecked);
			On("PopupMenu.setItemSubmenuCallback", (o, a) => { Item(o, a[1]).submenu = NativeObjects.Find(a[2]); return null; });
			On("PopupMenu.getItemSubmenuCallback", (o, a) => Item(o, a[1]).submenu != null ? Wrap(Item(o, a[1]).submenu, "Common.UI.PopupMenu") : 0L);
			On("PopupMenu.getNumItemsCallback", (o, a) => Items(o).Count);

			// The context menu runs modally: it answers the chosen item's id, or 0.
			On("doContextMenuCallback", (o, a) =>
			{
				var menu = NativeObjects.Find(a[3]);
				var shown = Create("ContextMenu");
				shown.values["Title"] = "context menu of " + Describe(o);
				shown.values["Menu"] = menu;
				Open(shown);
				ShowMenu(menu, "  ");
				RunModal(() => Get<bool>(shown, "Closed"));
				return Get<uint>(shown, "Chosen");
			});

			Commands.Add("menu", "menu LABEL|ID|none                    choose an item of the context menu that is showing", a =>
			{
				var shown = Front;
				if (shown == null || shown.typeName != "ContextMenu") { Console.WriteLine("no menu is showing"); return; }
				var word = string.Join(" ", a).Trim('"');
				if (word != "none")
				{
					var item = FindItem(Get<NativeObject>(shown, "Menu"), word);
					if (item == null || item.separator) { Console.WriteLine("no item " + word); return; }
					if (!item.enabled) { Console.WriteLine(word + " is disabled"); return; }
					shown.values["Chosen"] = item.id;
				}
				Close(shown);
			});
		}

		static MenuItem FindItem(NativeObject menu, string word)
		{
			foreach (var item in Items(menu))
			{
				if (!item.separator && (item.label == word || item.id.ToString() == word)) return item;
				var inner = item.submenu != null ? FindItem(item.submenu, word) : null;
				if (inner != null) return inner;
			}
			return null;
		}

		static void ShowMenu(NativeObject menu, string indent)
		{
			foreach (var item in Items(menu))
			{
				Console.WriteLine(indent + (item.separator ? "----" : string.Format("{0} \"{1}\"{2}{3}", item.id, item.label, item.enabled ? "" : " disabled", item.isChecked ? " checked" : "")));
				if (item.submenu != null) ShowMenu(item.submenu, indent + "  ");
			}
		}
	}
}
