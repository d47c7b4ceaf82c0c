/*
 * Wraps functions exported by the Muse host executable so that managed UI code can query and
 * control open document windows, the active site, the active mode and the active tool. Window
 * arguments are passed to native code as their nativeWidget handle, and a null window returns a
 * default without calling native code. Native results that identify a window come back as a long
 * and are turned into a DocumentWindow through ProxyManager. The site-map and design-view checks
 * use the front document host first and fall back to the ActiveContext front canvas when there is
 * none.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Common.Actionscript;
using Common.UI;
using Common.Utils;

using MuseCore.Site;
using MuseCore.Framework;

using AS.com.adobe.muse.framework;

namespace MuseUI
{
	public static class DocumentManager
	{
		/// <summary>
		/// Every import binds to an entry point in Muse.exe with the Cdecl calling convention, so
		/// the signatures here must match those exports exactly.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint = "MuseCloseDocument", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MuseCloseDocument (IntPtr nativeObj);

		/// <summary>
		/// U1 marshals the native return as a one-byte boolean instead of the default four-byte
		/// Win32 BOOL.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint = "MuseIsDocumentOpen", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool MuseIsDocumentOpen (IntPtr nativeObj);

		[DllImport("Muse.exe", EntryPoint = "MuseGetNumDocuments", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MuseGetNumDocuments ();

		[DllImport("Muse.exe", EntryPoint = "MuseGetNthDocument", CallingConvention = CallingConvention.Cdecl)]
		private static extern long MuseGetNthDocument (int n);

		[DllImport("Muse.exe", EntryPoint = "MuseGetDocumentIndex", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MuseGetDocumentIndex (IntPtr nativeObj);

		[DllImport("Muse.exe", EntryPoint = "MuseUpdateDocumentTitles", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MuseUpdateDocumentTitles ();

		[DllImport("Muse.exe", EntryPoint = "MuseGetFrontDocumentHost", CallingConvention = CallingConvention.Cdecl)]
		private static extern long MuseGetFrontDocumentHost ();

		[DllImport("Muse.exe", EntryPoint = "MuseBringDocumentHostToFront", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MuseBringDocumentHostToFront (IntPtr nativeObj);

		[DllImport("Muse.exe", EntryPoint = "MuseGetActiveDocument", CallingConvention = CallingConvention.Cdecl)]
		private static extern long MuseGetActiveDocument ();

		[DllImport("Muse.exe", EntryPoint = "MuseGetActiveSite", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MuseGetActiveSite ();

		[DllImport("Muse.exe", EntryPoint = "MuseGetActiveMode", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MuseGetActiveMode ();

		/// <summary>
		/// GetActiveTool calls this twice, first with a null buffer and size zero, and uses that
		/// first return value as the buffer capacity.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint = "MuseGetActiveTool", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MuseGetActiveTool ([MarshalAs(UnmanagedType.LPWStr)] StringBuilder idBuffer, int bufferSize);

		public static void CloseDocument (DocumentWindow doc)
		{
			if (doc != null)
			{
				MuseCloseDocument(doc.nativeWidget);
			}
		}

		public static bool IsDocumentOpen (DocumentWindow doc)
		{
			if (doc != null)
			{
				return MuseIsDocumentOpen(doc.nativeWidget);
			}
			else
			{
				return false;
			}
		}

		public static int GetNumDocuments ()
		{
			return MuseGetNumDocuments();
		}

		/// <summary>
		/// The native long is looked up in ProxyManager and cast, so a null proxy comes back as
		/// null and a proxy of another type throws InvalidCastException.
		/// </summary>
		public static DocumentWindow GetNthDocument (int n)
		{
			object proxiedObject = ProxyManager.GetProxiedObject(MuseGetNthDocument(n));

			return (DocumentWindow)proxiedObject;
		}

		public static int GetDocumentIndex (DocumentWindow doc)
		{
			if (doc != null)
			{
				return MuseGetDocumentIndex(doc.nativeWidget);
			}
			else
			{
				// A null window gives -1 rather than calling native code.
				return -1;
			}
		}

		public static void UpdateDocumentTitles ()
		{
			MuseUpdateDocumentTitles();
		}

		public static DocumentWindow GetFrontDocumentHost ()
		{
			object proxiedObject = ProxyManager.GetProxiedObject(MuseGetFrontDocumentHost());

			return (DocumentWindow)proxiedObject;
		}

		public static void BringDocumentHostToFront (DocumentWindow doc)
		{
			if (doc != null)
			{
				MuseBringDocumentHostToFront(doc.nativeWidget);
			}
		}

		/// <summary>
		/// With no front document host, a non-null front canvas decides: isSite true means site
		/// map, and with neither host nor canvas the answer is false.
		/// </summary>
		public static bool IsFrontDocumentASiteMap ()
		{
			DocumentWindow documentWindow = GetFrontDocumentHost();

			if (documentWindow != null)
			{
				return documentWindow.isSiteMap;
			}
			else
			{
				// dynamic defers the isSite lookup to run time, so a canvas without that member
				// throws a RuntimeBinderException here.
				dynamic canvas = ActiveContext.frontCanvas;

				if (canvas != null)
				{
					return canvas.isSite;
				}
				else
				{
					return false;
				}
			}
		}

		public static bool IsFrontDocumentADesignView ()
		{
			DocumentWindow documentWindow = GetFrontDocumentHost();

			if (documentWindow != null)
			{
				return documentWindow.isDesignView;
			}
			else
			{
				dynamic canvas = ActiveContext.frontCanvas;

				if (canvas != null)
				{
					// This negates the site-map fallback, so when only a canvas is present exactly
					// one of the two checks returns true.
					return !canvas.isSite;
				}
				else
				{
					return false;
				}
			}
		}

		public static DocumentWindow GetActiveDocument ()
		{
			object proxiedObject = ProxyManager.GetProxiedObject(MuseGetActiveDocument());

			return (DocumentWindow)proxiedObject;
		}

		public static Site GetActiveSite ()
		{
			IntPtr nativeSite = MuseGetActiveSite();

			// Both IntPtr.Zero and the value 1 count as no active site and give null.
			if ((nativeSite != (IntPtr)0x1) && (nativeSite != IntPtr.Zero))
			{
				return Site.Wrap(new Atom(MuseGetActiveSite()));
			}

			return null;
		}

		public static int GetActiveMode ()
		{
			return MuseGetActiveMode();
		}

		public static string GetActiveTool ()
		{
			// The capacity comes from the size query, for example 16 if the first call returns 16,
			// and the second call then fills a buffer of that size.
			StringBuilder idBuffer = new StringBuilder(MuseGetActiveTool(null, 0));

			MuseGetActiveTool(idBuffer, idBuffer.Capacity);

			return idBuffer.ToString();
		}

	}
}
