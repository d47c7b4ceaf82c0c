/*
 * Part of the stand-in for the absent native host ("Muse.exe" exports HideBackgroundModals and
 * RestoreBackgroundModals): the modal windows behind the front one are hidden, and shown again on restore.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void ModalsHandler();

		// Windows that do not run modally: documents and palettes.
		static readonly string[] kModeless = { "DocWindow", "SiteWindow", "Palette", "EvePaletteController" };

		static void InstallModals()
		{
			Native.Export("HideBackgroundModals", new ModalsHandler(() =>
			{
				foreach (var w in Windows.Where(w => w != Front && !kModeless.Contains(w.typeName) && Get<bool>(w, "Visible", true)))
				{
					w.values["Visible"] = false;
					w.values["HiddenBehind"] = true;
				}
			}));
			Native.Export("RestoreBackgroundModals", new ModalsHandler(() =>
			{
				foreach (var w in Windows.Where(w => Get<bool>(w, "HiddenBehind")))
				{
					w.values["Visible"] = true;
					w.values.Remove("HiddenBehind");
				}
			}));
		}
	}
}
