/*
 * Part of the stand-in for the absent native widget toolkit: scroll views. A scroll view keeps its contents,
 * its content rectangle and how far it is scrolled, kept inside the content; a typed `scroll` scrolls one as
 * the person does with its scroll bars or wheel.
 */
using System;
using System.Globalization;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		const float kScrollBarSize = 15f;
		// ScrollView.Flags kDisabled, kOnlyX (no vertical scrolling), kOnlyY (no horizontal scrolling).
		const uint kScrollDisabled = 1, kScrollOnlyX = 4, kScrollOnlyY = 8;

		static float Field(object value, string name) { return (float)value.GetType().GetField(name).GetValue(value); }

		static float[] Rect(object rect) { return new[] { "l", "t", "w", "h" }.Select(f => Field(rect, f)).ToArray(); }

		static object NewRect(float l, float t, float w, float h) { return Activator.CreateInstance(FindType("Common.Geometry.RectF32"), l, t, w, h); }

		// The widget's own size, at 0, 0.
		static float[] Viewable(NativeObject view)
		{
			var bounds = Get<object>(view, "Bounds");
			return bounds != null ? new[] { 0f, 0f, Rect(bounds)[2], Rect(bounds)[3] } : new float[4];
		}

		// Moves the view over its content by dx, dy, kept inside the content; the managed side hears where it now is.
		static void ScrollBy(NativeObject view, float dx, float dy)
		{
			var flags = Get<uint>(view, "Flags");
			if ((flags & (kScrollDisabled | kScrollOnlyY)) != 0) dx = 0;
			if ((flags & (kScrollDisabled | kScrollOnlyX)) != 0) dy = 0;
			var content = Rect(Get<object>(view, "ContentRect") ?? NewRect(0, 0, 0, 0));
			var size = Viewable(view);
			float x0 = Get<float>(view, "ScrollX"), y0 = Get<float>(view, "ScrollY");
			var x = Math.Max(content[0], Math.Min(content[0] + content[2] - size[2], x0 + dx));
			var y = Math.Max(content[1], Math.Min(content[1] + content[3] - size[3], y0 + dy));
			if (x == x0 && y == y0) return;
			view.values["ScrollX"] = x;
			view.values["ScrollY"] = y;
			Raise(view, "HandleScrollCallback", x, y);
		}

		// The least move that brings start..start+length into the view at from..from+size (its start first).
		static float IntoView(float start, float length, float from, float size)
		{
			return start < from ? start - from : start + length > from + size ? Math.Min(start - from, start + length - from - size) : 0;
		}

		static void InstallScrollViews()
		{
			On("ScrollView.setCustomContentsCallback", (o, a) =>
			{
				AddChild(o, NativeObjects.Find(a[1]));
				o.values["Flags"] = a[2];
				return null;
			});
			On("ScrollView.setContentRectCallback", (o, a) => { o.values["ContentRect"] = a[1]; ScrollBy(o, 0, 0); return null; });
			On("ScrollView.scrollByCallback", (o, a) => { ScrollBy(o, Field(a[1], "x"), Field(a[1], "y")); return null; });
			On("ScrollView.scrollIntoViewCallback", (o, a) =>
			{
				var rect = Rect(a[1]);
				var size = Viewable(o);
				ScrollBy(o, IntoView(rect[0], rect[2], Get<float>(o, "ScrollX"), size[2]), IntoView(rect[1], rect[3], Get<float>(o, "ScrollY"), size[3]));
				return null;
			});
			On("ScrollView.getViewableRectCallback", (o, a) => { var size = Viewable(o); return NewRect(0, 0, size[2], size[3]); });
			On("ScrollView.getViewedContentRectCallback", (o, a) => { var size = Viewable(o); return NewRect(Get<float>(o, "ScrollX"), Get<float>(o, "ScrollY"), size[2], size[3]); });
			On("ScrollView.getScrollBarSizeCallback", (o, a) => kScrollBarSize);

			Commands.Add("scroll", "scroll ID DX DY                       scroll a scroll view by DX, DY as the person does", a =>
			{
				var view = Find(a[0]);
				if (view == null || view.typeName != "ScrollView") { Console.WriteLine("no scroll view " + a[0]); return; }
				ScrollBy(view, float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture));
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  scrolled to {0}, {1}", Get<float>(view, "ScrollX"), Get<float>(view, "ScrollY")));
			});
		}
	}
}
