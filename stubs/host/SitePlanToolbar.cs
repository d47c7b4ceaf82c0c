/*
 * Part of the stand-in for the absent native widget toolkit: the toolbar of the site plan window, which
 * the native "SiteWindow" adds above its maps: thumbnails and master badges shown, thumbnail size, zoom,
 * vertical layout, the device rendition shown (one of the site's layouts), new page and new master page.
 * Each control calls the window's managed callback as the native toolbar does; after each change (its own,
 * or one of the site's that the window has heard) the toolbar shows what the window and the site hold.
 */
using System;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		internal static readonly string[] kDevices = { "NONE", "DESKTOP", "TABLET", "PHONE" };

		static void InstallSitePlanToolbar()
		{
			On("SiteWindow.didSetSiteCallback", (o, a) =>
			{
				if (Get<bool>(o, "Toolbar")) return null;
				o.values["Toolbar"] = true;
				Tool(o, "Checkbox", "planThumbnails", "IDS__Sitemap__thumbnail_checkbox", v => Raise(o, "SetShowThumbnailsCallback", (bool)v[0]));
				Tool(o, "Checkbox", "planMasterBadges", "IDS__Sitemap__master_badge_checkbox", v => Raise(o, "SetShowMasterBadgesCallback", (bool)v[0]));
				var size = Tool(o, "NumericTextEdit", "planThumbSize", "IDS__Sitemap__thumbnailSize", v => Raise(o, "SetThumbnailSizeCallback", (int)double.Parse((string)v[0], System.Globalization.CultureInfo.InvariantCulture)));
				size.values["MinValue"] = 2.0;
				size.values["MaxValue"] = 25.0;
				Tool(o, "TextButton", "planZoomIn", "IDS__Menus__View__ZoomIn", v => Raise(o, "ZoomInCallback"));
				Tool(o, "TextButton", "planZoomOut", "IDS__Menus__View__ZoomOut", v => Raise(o, "ZoomOutCallback"));
				Tool(o, "Checkbox", "planVertical", "IDS__Sitemap__VerticalButton", v => Raise(o, "SetVerticalCallback", (bool)v[0]));
				Tool(o, "Popup", "planDevice", "IDS__Sitemap__DesktopButton", v => Raise(o, "SetSiteRenditionCallback", Array.IndexOf(kDevices, (string)v[0])));
				Tool(o, "TextButton", "planNewPage", "IDS__Page__Menu__CreateNewPage", v => Raise(o, "CreateNewPageCallback"));
				Tool(o, "TextButton", "planNewMaster", "IDS__Page__Menu__CreateNewMasterPage", v => Raise(o, "CreateNewMasterPageCallback"));
				// The window hears the site's changes first (it listens from SetSite on).
				var site = Get<Engine.MuseSite>(o, "Site");
				var follow = new Engine.FunctionObject("followSite", (t, e) => { FollowSitePlan(o); return null; });
				site.addEventListener("propertyChange", follow);
				site.addEventListener("MuseSite.deleteSiteRendition", follow);
				FollowSitePlan(o);
				return null;
			});
		}

		static NativeObject Tool(NativeObject window, string type, string id, string label, Func<object[], object> changed)
		{
			var w = Create(type, Container(window));
			w.values["ID"] = id;
			w.values[type == "Checkbox" || type == "TextButton" ? "Label" : "ToolTip"] = label;
			w.values[type == "TextButton" ? "HandleClickCallback" : "HandleChangeCallback"] = (Func<object[], object>)(v => { changed(v); FollowSitePlan(window); return null; });
			return w;
		}

		// The toolbar shows the window's settings and the site's layouts, the one the window shows (as the engine asks
		// the window for it) chosen.
		internal static void FollowSitePlan(NativeObject window)
		{
			if (!Get<bool>(window, "Toolbar") || Get<bool>(window, "Closed")) return;
			Find("planThumbnails", window).values["Checked"] = Raise(window, "IsShowingThumbnailsCallback");
			Find("planMasterBadges", window).values["Checked"] = Raise(window, "IsShowingMasterBadgesCallback");
			Find("planVertical", window).values["Checked"] = Raise(window, "IsVerticalCallback");
			var size = Find("planThumbSize", window);
			var thumbSize = Raise(window, "GetThumbnailSizeCallback");
			size.values["Value"] = Convert.ToDouble(thumbSize);
			size.values["Text"] = Convert.ToString(thumbSize);
			var site = Get<Engine.MuseSite>(window, "Site");
			var popup = Find("planDevice", window);
			var items = PopupItems(popup);
			var devices = site.siteRenditions.items.Cast<Engine.SiteRendition>().Select(r => r.device).ToList();
			if (!items.Select(i => i.label).SequenceEqual(devices))
			{
				items.Clear();
				foreach (var d in devices) AddPopupItem(popup, d, -1);
			}
			var shown = site.windowShim != null ? (Engine.SiteRendition)Bridge.CallMethod("MuseUI.Canvas.SiteWindow+Shim, MuseUI", "GetAssociatedSiteRendition", site.windowShim) : site.defaultSiteRendition;
			popup.values["Value"] = shown.device;
			popup.values["Selected"] = items.First(i => i.label == shown.device).id;
		}
	}
}
