/*
 * Wraps a native pen. Only the color and the drawbot handle are kept in managed fields. Width,
 * miter limit, line join, line cap and dash pattern exist only on the native side, so every get or
 * set is a round trip through a static callback. Enums cross as ints, and the dash pattern crosses
 * as a float array with an explicit count. Stroke creates one Pen per instance and forwards its
 * line settings here.
 */
using Common.Geometry;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.Drawbot {
	// Pen
	public class Pen : NativeObjectProxy {
		// Setters
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
		/// <summary>
		/// Every callback field here starts null and must hold a delegate before its property is
		/// used. The constructors already call the color callback, and the second constructor also
		/// calls the width callback.
		/// </summary>
		private static SetDrawbotCallbackDelegate setDrawbotCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetColorCallbackDelegate(IntPtr nativeObj, ref ColorRGBA color);
		private static SetColorCallbackDelegate setColorCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetWidthCallbackDelegate(IntPtr nativeObj);
		private static GetWidthCallbackDelegate getWidthCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetWidthCallbackDelegate(IntPtr nativeObj, float width);
		private static SetWidthCallbackDelegate setWidthCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate float GetMiterLimitCallbackDelegate(IntPtr nativeObj);
		private static GetMiterLimitCallbackDelegate getMiterLimitCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetMiterLimitCallbackDelegate(IntPtr nativeObj, float limit);
		private static SetMiterLimitCallbackDelegate setMiterLimitCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetLineJoinTypeCallbackDelegate(IntPtr nativeObj);
		private static GetLineJoinTypeCallbackDelegate getLineJoinTypeCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetLineJoinTypeCallbackDelegate(IntPtr nativeObj, int lineJoinType);
		private static SetLineJoinTypeCallbackDelegate setLineJoinTypeCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetLineCapTypeCallbackDelegate(IntPtr nativeObj);
		private static GetLineCapTypeCallbackDelegate getLineCapTypeCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetLineCapTypeCallbackDelegate(IntPtr nativeObj, int lineCapType);
		private static SetLineCapTypeCallbackDelegate setLineCapTypeCallback = null;

		/// <summary>
		/// SizeParamIndex 2 names numDashes, the third argument, as the array length, so the
		/// marshaller copies exactly that many floats.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void GetDashPatternCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] float[] dashes, int numDashes);
		private static GetDashPatternCallbackDelegate getDashPatternCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetDashPatternCountCallbackDelegate(IntPtr nativeObj);
		private static GetDashPatternCountCallbackDelegate getDashPatternCountCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDashPatternCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] float[] dashes, int numDashes);
		private static SetDashPatternCallbackDelegate setDashPatternCallback = null;

		// Members
		private ColorRGBA	mColor;
		private IntPtr		mDrawbot	= IntPtr.Zero;

		// Constructors
		public Pen(IntPtr drawbot=new IntPtr()) : base() {
			// The first constructor leaves the width at whatever the native pen holds. Only the
			// second constructor sets it, defaulting to 1.
			color = ColorRGBA.kBlack;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		/// <summary>
		/// Color and width are set before the drawbot, and a zero handle skips the drawbot
		/// entirely.
		/// </summary>
		public Pen(ColorRGBA color, float width=1.0f, IntPtr drawbot=new IntPtr()) : base() {
			this.color = color;
			this.width = width;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		// Properties
		protected IntPtr drawbot {
			get {
				return mDrawbot;
			}
			set {
				mDrawbot = value;
				setDrawbotCallback(nativeObjPtr, mDrawbot);
			}
		}

		public ColorRGBA color {
			get {
				return mColor;
			}
			// The setter is private, so a pen's color is fixed once it is constructed.
			private set {
				mColor = value;
				setColorCallback(nativeObjPtr, ref mColor);
			}
		}

		public float width {
			get {
				// Nothing is cached here: each read asks the native pen.
				return getWidthCallback(nativeObjPtr);
			}
			set {
				setWidthCallback(nativeObjPtr, value);
			}
		}

		public float miterLimit {
			get {
				return getMiterLimitCallback(nativeObjPtr);
			}
			set {
				setMiterLimitCallback(nativeObjPtr, value);
			}
		}

		public LineJoinType lineJoinType {
			get {
				// The cast from int is unchecked, so a native value outside the enum's members
				// passes through unchanged.
				return (LineJoinType) getLineJoinTypeCallback(nativeObjPtr);
			}
			set {
				setLineJoinTypeCallback(nativeObjPtr, (int) value);
			}
		}

		public LineCapType lineCapType {
			get {
				return (LineCapType) getLineCapTypeCallback(nativeObjPtr);
			}
			set {
				setLineCapTypeCallback(nativeObjPtr, (int) value);
			}
		}

		public float[] dashPattern {
			get {
				// The count is fetched first and an array of exactly that size is filled by the
				// native side. A count of zero yields an empty array.
				int numDashes = getDashPatternCountCallback(nativeObjPtr);
				float[] dashes = new float[numDashes];
				getDashPatternCallback(nativeObjPtr, dashes, numDashes);
				return dashes;
			}
			set {
				// value.Length is read before the call, so a null array throws here. An empty
				// array sends a count of zero.
				setDashPatternCallback(nativeObjPtr, value, value.Length);
			}
		}

		public IntPtr nativePen {
			get {
				return nativeObjPtr;
			}
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetPen";
			}
		}
	}
}
