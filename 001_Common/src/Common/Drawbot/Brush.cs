/*
 * Wraps a native brush object. The color is kept in a managed field and, like the optional drawbot
 * handle, is pushed to the native object through a static callback whenever it is set. nativeBrush
 * exposes the handle that Fill passes to its native fill callback.
 */
using Common.Geometry;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.Drawbot {
	public class Brush : NativeObjectProxy {
		// Setters
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetColorCallbackDelegate(IntPtr nativeObj, ref ColorRGBA color);
		/// <summary>
		/// Starts null. Both constructors reach it through the color setter, so it must hold a
		/// delegate before any Brush is created.
		/// </summary>
		private static SetColorCallbackDelegate setColorCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
		private static SetDrawbotCallbackDelegate setDrawbotCallback = null;

		// Members
		private ColorRGBA	mColor;
		private IntPtr		mDrawbot	= IntPtr.Zero;

		// Constructors
		public Brush(IntPtr drawbot=new IntPtr()) : base() {
			// The color is sent before the drawbot. A zero handle, which is the default since new
			// IntPtr() equals IntPtr.Zero, leaves the drawbot unset and never calls its callback.
			color = ColorRGBA.kBlack;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		public Brush(ColorRGBA color, IntPtr drawbot=new IntPtr()) : base() {
			this.color = color;
			if (drawbot != IntPtr.Zero)
				this.drawbot = drawbot;
		}

		// Properties
		public ColorRGBA color {
			get {
				return mColor;
			}
			set {
				mColor = value;
				// Passes the stored field by reference, so the native side receives the value just
				// cached.
				setColorCallback(nativeObjPtr, ref mColor);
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

		public IntPtr nativeBrush {
			get {
				return nativeObjPtr;
			}
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetBrush";
			}
		}
	}
}
