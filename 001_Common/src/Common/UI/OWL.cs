/*
 * Exposes two native UI calls to managed code: one adjusts interface visibility according to
 * option flags and passes back the native int result. The other is bound by entry-point name from
 * the host executable and reports the current palette visibility state.
 */
using System;
using System.Runtime.InteropServices;

using Common.Geometry;
using Common.Drawbot;

namespace Common.UI
{
	public static class OWL
	{
		[Flags]
		public enum OWLAdjustUIVisibilityOptions : uint
		{
			kNone = 0,
			kPalettesOnly = 1
		}

		[DllImport("adobeowl.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int OWLAdjustUIVisibility(OWLAdjustUIVisibilityOptions option);

		public static int AdjustUIVisibility(OWLAdjustUIVisibilityOptions option)
		{
			return OWLAdjustUIVisibility(option);
		}

		public enum OWLPaletteState : uint
		{
			kAllShownState,
			kAllHiddenState,
			kPalettesHiddenState,
			kPalettesShownState
		}

		[DllImport("Muse.exe", EntryPoint = "GetOWLPaletteState", CallingConvention = CallingConvention.Cdecl)]
		public static extern OWLPaletteState GetPaletteState();
	}
}
