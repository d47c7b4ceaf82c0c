/*
 * Part of the stand-in for the absent script engine: what the site map window (the site plan) asks of the
 * model: the plan view settings a site keeps, new, duplicated and deleted pages, moves in the site map,
 * masters applied, page thumbnails. Plain C# classes doing the real work on their input; changes go through
 * the script properties and collections so that listeners hear them; a user action that changed the site, or
 * a change the engine makes outside any, marks the site as needing a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost.Engine
{
	public partial class MuseSite
	{
		public bool planViewMasterBadgeEnabled { get; set; } = true;
		public bool planViewThumbnailEnabled { get; set; } = true;
		public int planViewThumbSize { get; set; } = 10;
		public bool planViewVertical { get; set; }

		// A new page: a master at the end of the masters, or a page at index under parentPage (the top level if null),
		// using its parent's master. Duplicating copies the page beside (or, for a child, above) the new one.
		public PagePageItem createNewPage(SiteRendition rendition, string name = "", bool isMaster = false, PagePageItem parentPage = null,
			int index = -1, bool duplicate = false, bool after = false)
		{
			var list = isMaster ? rendition.masterPages : (parentPage != null ? parentPage.siteNode : rendition.siteMap).subPages;
			if (index < 0 || index > list.length) index = list.length;
			PagePageItem source = null;
			if (duplicate)
			{
				var at = after ? index - 1 : index;
				source = parentPage != null && !isMaster && list.length == 0 || at < 0 || at >= list.length ? parentPage : ItemPage(list.getItemAt(at));
			}
			var title = !string.IsNullOrEmpty(name) ? name : source != null ? source.title + " copy" : isMaster ? NextMasterTitle(rendition) : "Untitled";
			var page = rendition.NewPage(title, isMaster, isMaster ? null : parentPage != null ? parentPage.siteNode : rendition.siteMap, index);
			if (source != null) page.CopyFrom(source);
			else
			{
				var masters = rendition.masterPages.source.items.Cast<PagePageItem>().ToList();
				Runtime.SetProperty(page, "masterPage", !isMaster && parentPage != null ? parentPage.masterPage : isMaster ? masters.FirstOrDefault(m => m.title == "None")
					: masters.FirstOrDefault(m => m.title != "None" && m != page) ?? masters.FirstOrDefault());
			}
			return page;
		}

		static PagePageItem ItemPage(object item) { return item as PagePageItem ?? ((SiteNode)item).page; }

		static string NextMasterTitle(SiteRendition rendition)
		{
			var titles = rendition.masterPages.source.items.Cast<PagePageItem>().Select(m => m.title).ToList();
			for (var letter = 'A'; ; letter++) if (!titles.Contains(letter + "-Master")) return letter + "-Master";
		}

		// A deleted page leaves the site map with its subtree; pages based on a deleted master lose it.
		public void deletePage(PagePageItem page)
		{
			var rendition = page.parentSiteRendition;
			if (page.pageIsMasterPage)
			{
				rendition.masterPages.removeItemAt(rendition.masterPages.getItemIndex(page));
				foreach (var p in rendition.pages.source.items.Concat(rendition.masterPages.source.items).Cast<PagePageItem>().Where(p => p.masterPage == page).ToList())
					Runtime.SetProperty(p, "masterPage", null);
			}
			else
			{
				var parent = page.siteNode.parentNode;
				parent.subPages.removeItemAt(parent.subPages.getItemIndex(page.siteNode));
				foreach (var gone in Subtree(page.siteNode)) rendition.pages.removeItemAt(rendition.pages.getItemIndex(gone.page));
			}
			Runtime.SetProperty(page, "deleted", true);
		}

		static IEnumerable<SiteNode> Subtree(SiteNode node)
		{
			yield return node;
			foreach (SiteNode child in node.subPages.source.items.ToList()) foreach (var n in Subtree(child)) yield return n;
		}
	}

	// A list of the site's model (its pages, its masters, a node's children): what is added or removed is a change of
	// the site, put back by a rollback.
	public class ModelList : ArrayCollection
	{
		internal ModelObject holder;
		public override void addItemAt(object item, int index)
		{
			base.addItemAt(item, index);
			Record(() => removeItemAt(getItemIndex(item)));
		}
		public override object removeItemAt(int index)
		{
			var item = base.removeItemAt(index);
			Record(() => addItemAt(item, index));
			return item;
		}
		void Record(Action undo) { if (holder.site != null) holder.site.undoMgr.Record(null, null, undo); }
	}

	// A node's children: a node added to them has this node as its parent.
	public class SubPageList : ModelList
	{
		public override void addItemAt(object item, int index)
		{
			var node = item as SiteNode;
			if (node != null) node.parentNode = (SiteNode)holder;
			base.addItemAt(item, index);
		}
	}

	public partial class SiteNode
	{
		public void moveSubPageTo(int from, int to)
		{
			var node = subPages.removeItemAt(from);
			subPages.addItemAt(node, Math.Min(to, subPages.length));
		}
	}

	public partial class PagePageItem
	{
		public bool deleted { get; set; }
		// Page items are drawn and edited in the design view, absent here; a page is empty unless told otherwise.
		public bool allLayersEmpty { get; set; } = true;
		public PersistContext persistContext { get { return site.persistContext; } }
		public bool canDuplicatePage() { return !deleted; }

		public PagePageItem clone()
		{
			var copy = new PagePageItem { title = title, pageIsMasterPage = pageIsMasterPage, parentSiteRendition = parentSiteRendition, site = site, uid = "u" + (++site.nextUID) };
			site.persistContext.Add(copy);
			copy.CopyFrom(this);
			return copy;
		}

		internal void CopyFrom(PagePageItem from)
		{
			Runtime.SetProperty(this, "masterPage", from.masterPage == from ? null : from.masterPage);
			exportPolicy = from.exportPolicy;
			navigationOption = from.navigationOption;
			if (from.metaData != null) { metaData = getDefaultMetaDataObject(); foreach (var p in from.metaData.dynamicProperties) metaData.dynamicProperties[p.Key] = p.Value; }
			mBreakpoints = from.breakpoints.Select(b => b.CopyFor(this, b.maxBrowserWidth)).ToList();
		}

		// A page's thumbnail: the page's paper, as the renderer (absent) would start it, with its master's badge colour at the top.
		public void getUpdatedThumbnail(int width, int height, FunctionObject onUpdated)
		{
			var bitmap = new BitmapDataObject(Math.Max(1, width), Math.Max(1, height), true, 0xFFFFFFFF);
			for (int x = 0; x < bitmap.width; x++) bitmap.setPixel32(x, 0, masterPage != null && masterPage.title != "None" ? 0xFF808080 : 0xFFC0C0C0);
			var holder = new PlainObject();
			holder.dynamicProperties["bitmapData"] = bitmap;
			Later.Run(() => onUpdated.Call(null, new object[] { holder }));
		}
	}

	public partial class PersistContext
	{
		// A new persistent object of a model class, known to the site by its uid.
		public ASObject newPersist(ClassObject type)
		{
			var made = (ASObject)type.Construct(new object[0]);
			var model = made as ModelObject;
			if (model is SiteNode) { ((SiteNode)model).uid = "u" + (++Site.nextUID); model.site = Site; }
			Add(made);
			return made;
		}
		internal MuseSite Site;
	}
}

namespace MuseHost.Engine
{
	public partial class PageFacade
	{
		// A master can be applied to a page, or to a master that it is not based on.
		public static bool canApplyMasterToPage(PagePageItem page, PagePageItem master)
		{
			return master == null || (master.pageIsMasterPage && master != page && !master.DependsOn(page));
		}

		public static void applyMasterToPage(PagePageItem page, PagePageItem master, object layoutWidget)
		{
			if (canApplyMasterToPage(page, master)) Runtime.SetProperty(page, "masterPage", master);
		}

		// The masters a page is based on, nearest first.
		public static ArrayObject getAppliedMasters(PagePageItem pagePageItem)
		{
			var masters = new List<object>();
			for (var m = pagePageItem.masterPage; m != null && !masters.Contains(m); m = m.masterPage) masters.Add(m);
			return new ArrayObject(masters.ToArray());
		}

		public static bool canGoToMyMaster(PagePageItem pagePageItem) { return pagePageItem.masterPage != null; }
		public static void goToMyMaster(PagePageItem pagePageItem) { Runtime.SetProperty(ActiveContext.instance, "activePage", pagePageItem.masterPage); }

		// The engine opens the page's properties in the managed dialog.
		public static void openPageProperties(PagePageItem pagePageItem)
		{
			Later.Run(() => Bridge.CallMethod("MuseUI.PagePropertiesDialog, MuseUI", "DoPagePropertiesDialog", pagePageItem, null, null, false));
		}

		public static void resetPagePropertiesAsync(PagePageItem pagePageItem, object layoutWidget) { Later.Run(() => resetPagePropertiesSync(pagePageItem, layoutWidget)); }
	}
}

namespace MuseHost.Engine
{
	// A layout (rendition) deleted: where it was and what it was.
	[ScriptClass("com.adobe.muse.site.model::SiteRenditionEvent")]
	public class SiteRenditionEvent : EventObject
	{
		public SiteRenditionEvent(string type, int oldIndex, SiteRendition oldValue) : base(type) { this.oldIndex = oldIndex; this.oldValue = oldValue; }
		public int oldIndex { get; private set; }
		public SiteRendition oldValue { get; private set; }
	}

	public partial class MuseSite
	{
		// The engine's layouts panel deletes a rendition (not the last one); the site tells its listeners.
		public void deleteSiteRendition(int index)
		{
			if (siteRenditions.items.Count < 2) return;
			var rendition = (SiteRendition)siteRenditions.items[index];
			siteRenditions.items.RemoveAt(index);
			dispatchEvent(new SiteRenditionEvent("MuseSite.deleteSiteRendition", index, rendition));
		}
	}

	public partial class ActiveContext
	{
		SiteRendition mActiveSiteRendition;
		// The rendition shown: the front site window shows its pages.
		public SiteRendition activeSiteRendition
		{
			get { return mActiveSiteRendition; }
			set
			{
				mActiveSiteRendition = value;
				var window = Toolkit.Front;
				if (value != null && window != null && window.typeName == "SiteWindow")
				{
					Toolkit.Raise(window, "SetSiteRenditionCallback", Array.IndexOf(Toolkit.kDevices, value.device));
					Toolkit.FollowSitePlan(window);
				}
			}
		}
	}
}

namespace MuseHost.Engine
{
	public partial class PagePageItem
	{
		// Another master changes how the page looks: its thumbnail is stale.
		internal override void PropertyChanged(string key, object oldValue, object newValue)
		{
			base.PropertyChanged(key, oldValue, newValue);
			if (key == "masterPage" && oldValue != newValue) dispatchEvent(new EventObject("PageItem.PageThumbnailStale"));
		}
	}
}
