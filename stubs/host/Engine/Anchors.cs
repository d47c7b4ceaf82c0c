/*
 * Part of the stand-in for the absent script engine: anchors placed on a page (as the anchor tool places
 * them) and the anchor utilities that the anchor name dialog calls: a name is valid when it is an HTML id;
 * renaming is one undoable step of the site.
 */
namespace MuseHost.Engine
{
	public partial class AnchorPageItem
	{
		public AnchorPageItem(PagePageItem page = null, string name = null)
		{
			this.name = name;
			if (page == null) return;
			this.page = page;
			site = page.site;
			parentSiteRendition = page.parentSiteRendition;
			uid = "u" + (++site.nextUID);
			site.persistContext.Add(this);
		}
		public PagePageItem page { get; private set; }
	}

	[ScriptClass("com.adobe.muse.pageitem.anchor::AnchorUtils")]
	public class AnchorUtils : ASObject
	{
		public static bool isValidAnchorName(string name) { return !string.IsNullOrEmpty(name) && HTMLUtils.cleanupHtmlId(name) == name; }

		public static void renameAnchor(AnchorPageItem anchor, string name)
		{
			var action = anchor.site != null ? anchor.site.undoMgr.beginUserAction("renameAnchor") : null;
			Runtime.SetProperty(anchor, "name", name);
			if (action != null) action.endUserAction();
		}
	}
}
