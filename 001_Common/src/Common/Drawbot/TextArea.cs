/*
 * A display object that draws one block of text inside a rectangle through Font's multiline
 * DrawString. DoDispose disposes whatever Font is held, including one passed in by the caller.
 * Drawing is skipped for empty text, a null font or an empty area. The text itself must be
 * non-null.
 */
using System;
using Common.Geometry;
using Common.UI;
using Common.Utils;

namespace Common.Drawbot
{
	public class TextArea : DisplayObject
	{
		public TextArea (string text, RectF32 area, Font font, ColorRGBA color)
		{
			this.text = text;
			this.area = area;
			this.font = font;
			this.color = color;
		}

		public TextArea (string text, RectF32 area, Font font)
		{
			this.text = text;
			this.area = area;
			this.font = font;
			color = ColorRGBA.kBlack;
		}

		public TextArea (string text, RectF32 area, string fontName, string style, float size, ColorRGBA color)
		{
			this.text = text;
			this.area = area;
			this.font = new Font (fontName, style, size, System.IntPtr.Zero);
			this.color = color;
		}

		public TextArea (string text, RectF32 area, string fontName, string style, float size)
		{
			this.text = text;
			this.area = area;
			this.font = new Font (fontName, style, size, System.IntPtr.Zero);
			this.color = ColorRGBA.kBlack;
		}

		override protected void DoDispose ()
		{
			if (font != null) {
				font.Dispose ();
			}

			base.DoDispose ();
		}

		public string text { get; set; }
		public Font font { get; set; }
		public ColorRGBA color { get; set; }
		public TextAlignment alignment { get; set; }
		public RectF32 area { get; set; }

		override protected void DoDraw (System.IntPtr drawbot)
		{
			if (text.Length > 0 && font != null && !area.IsEmpty ()) {
				// Font.DrawString takes no drawbot, so the font is rebound to the current one
				// before every draw.
				font.drawbot = drawbot;

				font.DrawString (color, text, area, alignment);
			}
		}
	}
}
