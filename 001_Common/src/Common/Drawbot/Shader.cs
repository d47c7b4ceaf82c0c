/*
 * Wraps native gradient shaders. LinearShader carries two end points plus parallel color and
 * offset arrays; RadialShader carries two points and two colors. Every setter except drawbot is
 * private, so values are fixed by the constructor. Each setter resends the whole pair or set it
 * belongs to, so a constructor pushes partial state first and the complete state last. Fill holds
 * either kind and calls the matching native shade callback.
 */
using Common.Geometry;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.Drawbot {
	// LinearShader
	public class LinearShader : NativeObjectProxy {
		// Setters
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
		private static SetDrawbotCallbackDelegate setDrawbotCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDirectionCallbackDelegate(IntPtr nativeObj, ref PointF32 pt1, ref PointF32 pt2);
		private static SetDirectionCallbackDelegate setDirectionCallback = null;

		/// <summary>
		/// SizeParamIndex 1 makes numColors the marshalled length of both arrays. That is why the
		/// setters only call this when the two arrays have the same length.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetColorsCallbackDelegate(IntPtr nativeObj, int numColors, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex =1)] ColorRGBA[] colors, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex =1)] float[] offsets);
		private static SetColorsCallbackDelegate setColorsCallback = null;

		// Members
		private PointF32 mStartPt;
		private PointF32 mEndPt;
		private ColorRGBA[] mColors;
		private float[] mOffsets;
		private IntPtr mDrawbot = IntPtr.Zero;

		// Init
		public LinearShader(
			PointF32 pt1, PointF32 pt2, 
			ColorRGBA[] colors, float[] offsets, 
			IntPtr drawbot=new IntPtr()
		) : base() {
			// Setting startPt first sends mEndPt while it still holds its initial value. The endPt
			// assignment right after sends the real pair; for example, pt1 (0,0) and pt2 (100,0)
			// reach native as (0,0) with the initial end point, then as (0,0) to (100,0).
			this.startPt = pt1;
			this.endPt = pt2;
			// Here offsets is still null, so the colors assignment sends nothing. The offsets
			// assignment is the one that reaches native, provided the two lengths match.
			this.colors = colors;
			this.offsets = offsets;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		public LinearShader(
			PointF32 pt1, PointF32 pt2, ColorRGBA color1, ColorRGBA color2,
			IntPtr drawbot = new IntPtr()
		) : base() {
			// Builds a two-stop set with offsets 0 and 1. The arrays are assigned before the
			// points, and the offsets assignment delivers both arrays.
			this.colors = new ColorRGBA[]{ color1, color2 };
			this.offsets = new float[]{ 0.0f, 1.0f };
			this.startPt = pt1;
			this.endPt = pt2;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		// Properties
		public PointF32 startPt {
			get {
				return mStartPt;
			}
			private set {
				mStartPt = value;
				setDirectionCallback (nativeObjPtr, ref mStartPt, ref mEndPt);
			}
		}

		public PointF32 endPt {
			get {
				return mEndPt;
			}
			private set {
				mEndPt = value;
				setDirectionCallback (nativeObjPtr, ref mStartPt, ref mEndPt);
			}
		}

		public ColorRGBA[] colors {
			get {
				return mColors;
			}
			private set {
				mColors = value;
				// Sends only when both arrays exist and their lengths match. For example, three
				// colors with two offsets stay in the managed fields but never reach the native
				// shader.
				if (mColors != null && mOffsets != null && mColors.Length == mOffsets.Length)
					setColorsCallback.Invoke (nativeObjPtr, mColors.Length, mColors, mOffsets);
			}
		}

		public float[] offsets {
			get {
				return mOffsets;
			}
			private set {
				mOffsets = value;
				if (mColors != null && mOffsets != null && mColors.Length == mOffsets.Length)
					setColorsCallback.Invoke (nativeObjPtr, mColors.Length, mColors, mOffsets);
			}
		}

		/// <summary>
		/// drawbot is the only property that can change after construction, and only subclasses can
		/// set it.
		/// </summary>
		protected IntPtr drawbot {
			get {
				return mDrawbot;
			}
			set {
				mDrawbot = value;
				setDrawbotCallback(nativeObjPtr, mDrawbot);
			}
		}

		public IntPtr nativeShader {
			get {
				return nativeObjPtr;
			}
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetLinearShader";
			}
		}
	}

	// RadialShader
	public class RadialShader : NativeObjectProxy {
		// Setters
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
		private static SetDrawbotCallbackDelegate setDrawbotCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDirectionCallbackDelegate(IntPtr nativeObj, ref PointF32 pt1, ref PointF32 pt2);
		private static SetDirectionCallbackDelegate setDirectionCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetColorsCallbackDelegate(IntPtr nativeObj, ref ColorRGBA color1, ref ColorRGBA color2);
		private static SetColorsCallbackDelegate setColorsCallback = null;

		// Members
		private PointF32 mStartPt;
		private PointF32 mEndPt;
		private ColorRGBA mStartColor;
		private ColorRGBA mEndColor;
		private IntPtr mDrawbot = IntPtr.Zero;

		// Init
		public RadialShader(
			PointF32 pt1, PointF32 pt2, ColorRGBA color1, ColorRGBA color2,
			IntPtr drawbot = new IntPtr()
		) : base() {
			// startColor first sends mEndColor in its initial state, and endColor right after
			// sends the final pair. The points follow the same pattern.
			this.startColor = color1;
			this.endColor = color2;
			this.startPt = pt1;
			this.endPt = pt2;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		// Properties
		public PointF32 startPt {
			get {
				return mStartPt;
			}
			private set {
				mStartPt = value;
				// Both points always go together, so the callback sees the current value of the
				// other one.
				setDirectionCallback(nativeObjPtr, ref mStartPt, ref mEndPt);
			}
		}

		public PointF32 endPt {
			get {
				return mEndPt;
			}
			private set {
				mEndPt = value;
				setDirectionCallback(nativeObjPtr, ref mStartPt, ref mEndPt);
			}
		}

		public ColorRGBA startColor {
			get {
				return mStartColor;
			}
			private set {
				mStartColor = value;
				setColorsCallback(nativeObjPtr, ref mStartColor, ref mEndColor);
			}
		}

		public ColorRGBA endColor {
			get {
				return mEndColor;
			}
			private set {
				mEndColor = value;
				setColorsCallback(nativeObjPtr, ref mStartColor, ref mEndColor);
			}
		}

		protected IntPtr drawbot {
			get {
				return mDrawbot;
			}
			set {
				mDrawbot = value;
				setDrawbotCallback(nativeObjPtr, mDrawbot);
			}
		}

		public IntPtr nativeShader {
			get {
				return nativeObjPtr;
			}
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetRadialShader";
			}
		}
	}
}
