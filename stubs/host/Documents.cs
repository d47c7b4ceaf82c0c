/*
 * Part of the stand-in for the absent native host: its document manager ("Muse.exe" exports). The documents
 * are the document windows the host has open, front first; the active site and mode are the engine's (a site
 * window brought to front makes its site the engine's front site).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void DocumentHandler(IntPtr doc);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate byte DocumentTestHandler(IntPtr doc);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int DocumentIndexHandler(IntPtr doc);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int CountHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate long NthHandler(int n);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate long DocumentIDHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate IntPtr AtomHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void NoArgsHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int ToolHandler(IntPtr buffer, int size);

		static List<NativeObject> Documents { get { return Enumerable.Reverse(Windows).Where(w => (w.typeName == "DocWindow" || w.typeName == "SiteWindow") && !Get<bool>(w, "Closed")).ToList(); } }

		static void InstallDocuments()
		{
			Native.Export("MuseGetNumDocuments", new CountHandler(() => Documents.Count));
			Native.Export("MuseGetNthDocument", new NthHandler(n => n >= 0 && n < Documents.Count ? Documents[n].objID : 0));
			Native.Export("MuseGetDocumentIndex", new DocumentIndexHandler(doc => Documents.IndexOf(NativeObjects.Find(doc))));
			Native.Export("MuseIsDocumentOpen", new DocumentTestHandler(doc => (byte)(Documents.Contains(NativeObjects.Find(doc)) ? 1 : 0)));
			Native.Export("MuseCloseDocument", new DocumentHandler(doc => { var w = NativeObjects.Find(doc); if (Documents.Contains(w)) CloseWindow(w); }));
			Native.Export("MuseGetFrontDocumentHost", new DocumentIDHandler(() => Documents.Count > 0 ? Documents[0].objID : 0));
			Native.Export("MuseGetActiveDocument", new DocumentIDHandler(() => Documents.Count > 0 ? Documents[0].objID : 0));
			Native.Export("MuseBringDocumentHostToFront", new DocumentHandler(doc =>
			{
				var w = NativeObjects.Find(doc);
				if (!Documents.Contains(w)) return;
				// In front of the other documents; modal windows stay in front of it.
				Windows.Remove(w);
				var modal = Windows.FindIndex(o => !kModeless.Contains(o.typeName));
				Windows.Insert(modal < 0 ? Windows.Count : modal, w);
				Raise(w, "ActivatedCallback");
				object site;
				if (w.values.TryGetValue("Site", out site)) Engine.ActiveContext.instance.frontDoc = site;
			}));
			On("SiteWindow.willSetSiteCallback", (o, a) => o.values["Site"] = Engine.Runtime.FromAtom((IntPtr)a[1]));
			Native.Export("MuseUpdateDocumentTitles", new NoArgsHandler(() => { foreach (var w in Documents) Raise(w, "UpdateTitlesCallback"); }));
			// No site: 0.
			Native.Export("MuseGetActiveSite", new AtomHandler(() =>
			{
				var site = Engine.ActiveContext.instance.frontDoc as Engine.MuseSite;
				return site != null && !site.isClosed ? Engine.Runtime.ToAtom(site) : IntPtr.Zero;
			}));
			Native.Export("MuseGetActiveMode", new CountHandler(() => Engine.ActiveContext.instance.currentMode));
			// No design view is drawn here, so no tool is active.
			Native.Export("MuseGetActiveTool", new ToolHandler((buffer, size) => Native.WriteUtf16("", buffer, size)));
		}
	}
}
