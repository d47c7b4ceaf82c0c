/*
 * Part of the stand-in for the absent native widget toolkit: the toolbar of the site plan window, which
 * the native "SiteWindow" adds above its maps: thumbnails and master badges shown, thumbnail size, zoom,
 * vertical layout, the device rendition shown, new page and new master page. Each control calls the
 * window's managed callback as the native toolbar does.
 */
using System;

namespace MuseHost
{
	public static partial class Toolkit
	{
		static void InstallSitePlanToolbar()
		{
			On("SiteWindow.didSetSiteCallback", (o, a) =>
			{
				if (Get<bool>(o, "Toolbar")) return null;
				o.values["Toolbar"] = true;
				Tool(o, "Checkbox", "planThumbnails", "IDS__Sitemap__thumbnail_checkbox", Raise(o, "IsShowingThumbnailsCallback"), v => Raise(o, "SetShowThumbnailsCallback", (bool)v[0]));
				Tool(o, "Checkbox", "planMasterBadges", "IDS__Sitemap__master_badge_checkbox", Raise(o, "IsShowingMasterBadgesCallback"), v => Raise(o, "SetShowMasterBadgesCallback", (bool)v[0]));
				var size = Tool(o, "NumericTextEdit", "planThumbSize", "IDS__Sitemap__thumbnailSize", Raise(o, "GetThumbnailSizeCallback"), v => Raise(o, "SetThumbnailSizeCallback", (int)double.Parse((string)v[0], System.Globalization.CultureInfo.InvariantCulture)));
				size.values["MinValue"] = 2.0;
				size.values["MaxValue"] = 25.0;
				Tool(o, "TextButton", "planZoomIn", "IDS__Menus__View__ZoomIn", null, v => Raise(o, "ZoomInCallback"));
				Tool(o, "TextButton", "planZoomOut", "IDS__Menus__View__ZoomOut", null, v => Raise(o, "ZoomOutCallback"));
				Tool(o, "Checkbox", "planVertical", "IDS__Sitemap__VerticalButton", Raise(o, "IsVerticalCallback"), v => Raise(o, "SetVerticalCallback", (bool)v[0]));
				var device = Tool(o, "Popup", "planDevice", "IDS__Sitemap__DesktopButton", null, v => Raise(o, "SetSiteRenditionCallback", 1 + PopupItems(Find("planDevice", o)).FindIndex(i => i.label == (string)v[0])));
				foreach (var d in new[] { "DESKTOP", "TABLET", "PHONE" }) AddPopupItem(device, d, -1);
				device.values["Value"] = "DESKTOP";
				Tool(o, "TextButton", "planNewPage", "IDS__Page__Menu__CreateNewPage", null, v => Raise(o, "CreateNewPageCallback"));
				Tool(o, "TextButton", "planNewMaster", "IDS__Page__Menu__CreateNewMasterPage", null, v => Raise(o, "CreateNewMasterPageCallback"));
				return null;
			});
		}

		static NativeObject Tool(NativeObject window, string type, string id, string label, object value, Func<object[], object> changed)
		{
			var w = Create(type, Container(window));
			w.values["ID"] = id;
			w.values[type == "Checkbox" || type == "TextButton" ? "Label" : "ToolTip"] = label;
			if (value is bool) w.values["Checked"] = value;
			else if (value != null) { w.values["Value"] = Convert.ToDouble(value); w.values["Text"] = Convert.ToString(value); }
			w.values[type == "TextButton" ? "HandleClickCallback" : "HandleChangeCallback"] = changed;
			return w;
		}
	}
}
