using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Common.Drawbot;

namespace Common.UI
{
	/// <summary>
	/// Builds the RTF text that RTFStaticText shows: plain text, then colours, styles and links that last until
	/// ResetStyles. Every call returns the builder, so calls chain.
	/// </summary>
	public class RTFStringBuilder
	{
		public enum RTFStyle
		{
			Bold,
			Italic,
			Underline,
			Strikethrough
		}

		public RTFStringBuilder()
		{
		}

		public RTFStringBuilder(string fontName, float fontSize, ColorRGBA color)
		{
			mFontName = fontName;
			mFontSize = fontSize;
			mBaseColor = ColorIndex(color);
			mBody.Append("\\cf").Append(mBaseColor).Append(' ');
		}

		public RTFStringBuilder Append(string text)
		{
			foreach (char c in text ?? "")
			{
				if (c == '\\' || c == '{' || c == '}') mBody.Append('\\').Append(c);
				else if (c == '\n' || c == '\r') mBody.Append("\\line ");
				else if (c > 127) mBody.Append("\\u").Append((int)(short)c).Append('?');
				else mBody.Append(c);
			}
			return this;
		}

		public RTFStringBuilder AppendColor(ColorRGBA color)
		{
			mBody.Append("\\cf").Append(ColorIndex(color)).Append(' ');
			return this;
		}

		public RTFStringBuilder AppendStyle(RTFStyle style)
		{
			mStyles.Add(style);
			mBody.Append(kStyleOn[(int)style]).Append(' ');
			return this;
		}

		/// <summary>
		/// The text appended until ResetStyles is a link to url.
		/// </summary>
		public RTFStringBuilder AppendLink(string url)
		{
			CloseLink();
			mBody.Append("{\\field{\\*\\fldinst HYPERLINK \"").Append((url ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")).Append("\"}{\\fldrslt ");
			mInLink = true;
			return this;
		}

		public RTFStringBuilder ResetStyles()
		{
			CloseLink();
			foreach (var style in mStyles) mBody.Append(kStyleOn[(int)style]).Append("0 ");
			mStyles.Clear();
			mBody.Append("\\cf").Append(mBaseColor).Append(' ');
			return this;
		}

		public override string ToString()
		{
			var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0");
			if (!string.IsNullOrEmpty(mFontName)) rtf.Append("{\\fonttbl{\\f0 ").Append(mFontName).Append(";}}");
			rtf.Append("{\\colortbl ;");
			foreach (var c in mColors)
				rtf.AppendFormat(CultureInfo.InvariantCulture, "\\red{0}\\green{1}\\blue{2};", Channel(c.red), Channel(c.green), Channel(c.blue));
			rtf.Append('}');
			if (mFontSize > 0) rtf.Append("\\fs").Append((int)Math.Round(mFontSize * 2)).Append(' ');
			rtf.Append(mBody);
			if (mInLink) rtf.Append("}}");
			return rtf.Append('}').ToString();
		}

		private void CloseLink()
		{
			if (mInLink) mBody.Append("}}");
			mInLink = false;
		}

		// Colour table entries start at 1; 0 is the default colour.
		private int ColorIndex(ColorRGBA color)
		{
			var index = mColors.IndexOf(color);
			if (index < 0) { mColors.Add(color); index = mColors.Count - 1; }
			return index + 1;
		}

		private static int Channel(float value) { return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255); }

		private static readonly string[] kStyleOn = { "\\b", "\\i", "\\ul", "\\strike" };
		private readonly StringBuilder mBody = new StringBuilder();
		private readonly List<ColorRGBA> mColors = new List<ColorRGBA>();
		private readonly List<RTFStyle> mStyles = new List<RTFStyle>();
		private readonly string mFontName;
		private readonly float mFontSize;
		private readonly int mBaseColor;
		private bool mInLink;
	}
}
