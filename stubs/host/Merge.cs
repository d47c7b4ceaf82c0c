/*
 * Part of the stand-in for the absent native host ("Muse.exe" exports UpdateShareButton and ParseToXHTML, which the
 * in-browser-edit merge calls): the share button's update is logged; HTML that is not well-formed XML is turned into
 * XHTML with HtmlAgilityPack (size asked first, then filled, as the native export answers).
 */
using System;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int ParseToXHTMLHandler(IntPtr input, IntPtr output, int length);

		static void InstallMerge()
		{
			Native.Export("UpdateShareButton", new ModalsHandler(() => MuseExports.Trace("host", "share button updated")));
			Native.Export("ParseToXHTML", new ParseToXHTMLHandler((input, output, length) =>
			{
				var doc = new HtmlAgilityPack.HtmlDocument { OptionOutputAsXml = true, OptionOutputOriginalCase = true };
				doc.LoadHtml(Marshal.PtrToStringUni(input) ?? "");
				var xhtml = doc.DocumentNode.OuterHtml;
				Native.WriteUtf16(xhtml, output, length);
				return xhtml.Length + 1;
			}));
		}
	}
}
