/*
 * The program's internal preferences (the store "InternalPrefs" of the host's preference proxy), read by key.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Common.Utils;

namespace BCAPI
{
	public class MuseInternalPrefs : NativeObjectProxy
	{
		private MuseInternalPrefs() : base(p => kStoreName) { }

		// The value of the pref, or "" when it is not set.
		public static string GetString(string key)
		{
			lock (sLock)
			{
				if (sInstance == null) sInstance = new MuseInternalPrefs();
				var text = new StringBuilder(getStringCallback(sInstance.nativeObjPtr, key, "", null, 0));
				getStringCallback(sInstance.nativeObjPtr, key, "", text, text.Capacity);
				return text.ToString();
			}
		}

		protected override string nativeTypeName { get { return "PreferenceProxy"; } }

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetStringCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, [MarshalAs(UnmanagedType.LPStr)] string defaultValue, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, int bufferSize);
		private static GetStringCallbackDelegate getStringCallback;

		private const string kStoreName = "InternalPrefs";
		private static readonly object sLock = new object();
		private static MuseInternalPrefs sInstance;
	}
}
