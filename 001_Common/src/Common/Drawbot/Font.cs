/*
 * Wraps a native font object and forwards every metric query and drawing call through static Cdecl
 * delegates that receive nativeObjPtr. Nothing is cached, so size, leading, ascent, descent and
 * string measurements are read from native code on each access. Strings are marshalled as UTF-16
 * (LPWStr). Neither DrawString overload passes a drawbot. The drawbot pointer is bound beforehand
 * through the drawbot property, which TextArea does before each draw.
 */
using System;
using Common.Geometry;
using Common.Utils;
using System.Runtime.InteropServices;

namespace Common.Drawbot
{
	public class Font : NativeObjectProxy
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDrawbotCallbackDelegate (IntPtr	nativeObj, IntPtr drawbot);
		private static SetDrawbotCallbackDelegate setDrawbotCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetSizeCallbackDelegate (IntPtr nativeObj, float size);
		private static SetSizeCallbackDelegate setSizeCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetFontCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string name,
		                                               [MarshalAs(UnmanagedType.LPWStr)] string style);
		private static SetFontCallbackDelegate setFontCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetSizeCallbackDelegate (IntPtr nativeObj);
		private static GetSizeCallbackDelegate getSizeCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetLeadingCallbackDelegate (IntPtr nativeObj);
		private static GetLeadingCallbackDelegate getLeadingCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetAscentCallbackDelegate (IntPtr nativeObj);
		private static GetAscentCallbackDelegate getAscentCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetDescentCallbackDelegate (IntPtr nativeObj);
		private static GetDescentCallbackDelegate getDescentCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetStringWidthCallbackDelegate (IntPtr nativeObj,
		                                                       [MarshalAs(UnmanagedType.LPWStr)] string str);
		private static GetStringWidthCallbackDelegate getStringWidthCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetStringHeightCallbackDelegate (IntPtr nativeObj, float widthLimit,
		                                                        [MarshalAs(UnmanagedType.LPWStr)] string str);
		private static GetStringHeightCallbackDelegate getStringHeightCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DrawStringCallbackDelegate (IntPtr nativeObj, ref ColorRGBA color,
		                                                  [MarshalAs(UnmanagedType.LPWStr)] string str,
		                                                  ref PointF32 origin, int alignment, int truncationType, float truncationLimit);
		private static DrawStringCallbackDelegate drawStringCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DrawMultilineStringCallbackDelegate (IntPtr nativeObj, ref ColorRGBA color,
		                                                           [MarshalAs(UnmanagedType.LPWStr)] string str,
		                                                           ref RectF32 textArea, int alignment);
		private static DrawMultilineStringCallbackDelegate drawMultilineStringCallback;

		/// <summary>
		/// Mirrors the last pointer handed to setDrawbotCallback; it stays IntPtr.Zero until the
		/// property is assigned.
		/// </summary>
		private IntPtr mDrawbot = IntPtr.Zero;

		/// <summary>
		/// The face name and style are sent before the size. The default drawbot of IntPtr.Zero
		/// means no drawbot is bound during construction.
		/// </summary>
		public Font (string name, string style, float size, IntPtr drawbot = default(System.IntPtr)) : base (null)
		{
			setFontCallback (nativeObjPtr, name, style);

			setSizeCallback (nativeObjPtr, size);

			// A zero pointer skips the native setter entirely, and the drawbot property can still
			// bind one later.
			if (drawbot != System.IntPtr.Zero) {
				this.drawbot = drawbot;
			}
		}

		public float size
		{
			get { return getSizeCallback (nativeObjPtr); }
		}

		public float leading
		{
			get { return getLeadingCallback (nativeObjPtr); }
		}

		public float ascent
		{
			get { return getAscentCallback (nativeObjPtr); }
		}

		public float descent
		{
			get { return getDescentCallback (nativeObjPtr); }
		}

		public float GetStringWidth (string str)
		{
			return getStringWidthCallback (nativeObjPtr, str);
		}

		/// <summary>
		/// The native signature takes widthLimit before the string, so the argument order differs
		/// from this method's. The default of 0 is forwarded unchanged, and native code decides
		/// what it means.
		/// </summary>
		public float GetStringHeight (string str, float widthLimit = 0)
		{
			return getStringHeightCallback (nativeObjPtr, widthLimit, str);
		}

		/// <summary>
		/// The enums are cast to int, so the native side sees their numeric values. Reordering the
		/// members of TextAlignment or TextTruncation changes what is sent.
		/// </summary>
		public void DrawString (ColorRGBA color, string str, PointF32 origin, TextAlignment alignment = TextAlignment.kLeft,
		                        TextTruncation truncationType = TextTruncation.kNone, float truncationLimit = 0)
		{
			drawStringCallback (nativeObjPtr, ref color, str, ref origin, (int)alignment, (int)truncationType, truncationLimit);
		}

		/// <summary>
		/// Choosing a RectF32 instead of a PointF32 selects the multiline native call, which has no
		/// truncation options.
		/// </summary>
		public void DrawString (ColorRGBA color, string str, RectF32 textArea, TextAlignment alignment = TextAlignment.kLeft)
		{
			drawMultilineStringCallback (nativeObjPtr, ref color, str, ref textArea, (int)alignment);
		}

		public System.IntPtr drawbot
		{
			get { return mDrawbot; }
			// The setter forwards every assignment to native code, even when the value is
			// unchanged.
			set
			{
				mDrawbot = value;
				setDrawbotCallback (nativeObjPtr, mDrawbot);
			}
		}

		/// <summary>
		/// Exposes the same pointer as nativeObjPtr so other native calls can refer to this font.
		/// </summary>
		public IntPtr nativeFont
		{
			get { return nativeObjPtr; }
		}

		protected override string nativeTypeName
		{
			get { return "DotNetFont"; }
		}
	}
}
