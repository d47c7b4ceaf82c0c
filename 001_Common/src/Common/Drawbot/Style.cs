/*
 * Binds a paint source to a path. A Fill holds one of a Brush, LinearShader or RadialShader,
 * chosen by its constructor, and FillPath dispatches to the native callback for that kind along
 * with the path's fill type. A Stroke owns one Pen and forwards its line settings to it. Both
 * dispose what they hold, including objects passed in to them. Graphic calls FillPath and
 * StrokePath when it draws.
 */
using Common.Geometry;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.Drawbot {
	// Fill
	public class Fill : NativeObjectProxy {
		// Fill callbacks
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void FillPathCallbackDelegate(IntPtr nativeObj, IntPtr brush, IntPtr path, int fillType); 
		private static FillPathCallbackDelegate fillPathCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ShadePathCallbackDelegate(IntPtr nativeObj, IntPtr shader, IntPtr path, int fillType);
		private static ShadePathCallbackDelegate shadePathCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RadialShadePathCallbackDelegate(IntPtr nativeObj, IntPtr shader, IntPtr path, int fillType);
		private static RadialShadePathCallbackDelegate radialShadePathCallback = null;

		// Fill methods
		private void FillPath(Brush brush, Path path) {
			// The path's fill type enum crosses to native as an int.
			fillPathCallback (nativeObjPtr, brush.nativeBrush, path.nativePath, (int) path.fillType);
		}

		private void ShadePath(LinearShader shader, Path path) {
			shadePathCallback(nativeObjPtr, shader.nativeShader, path.nativePath, (int) path.fillType);
		}

		private void ShadePath(RadialShader shader, Path path) {
			radialShadePathCallback (nativeObjPtr, shader.nativeShader, path.nativePath, (int) path.fillType);
		}

		// Members
		private Brush brush { get; set; }
		private LinearShader shader { get; set; }
		private RadialShader radialShader { get; set; }

		// Init
		public Fill(ColorRGBA fillColor) : base() {
			// The color and gradient constructors create their own source. The others adopt the
			// one given, and the Fill later disposes it.
			brush = new Brush(fillColor);
		}

		public Fill(PointF32 pt1, PointF32 pt2, ColorRGBA[] colors, float[] offsets) : base() {
			shader = new LinearShader(pt1, pt2, colors, offsets);
		}

		public Fill(PointF32 pt1, PointF32 pt2, ColorRGBA color1, ColorRGBA color2) : base() {
			shader = new LinearShader(pt1, pt2, color1, color2);
		}

		public Fill(Brush brush) : base() {
			this.brush = brush;
		}

		public Fill(LinearShader shader) : base() {
			this.shader = shader;
		}

		public Fill(RadialShader shader) : base() {
			this.radialShader = shader;
		}

		// Dispose
		protected override void DoDispose() {
			// Each constructor sets exactly one source, so disposing the first non-null one
			// releases everything this Fill holds.
			if (brush != null)
				brush.Dispose();
			else if (shader != null)
				shader.Dispose();
			else if (radialShader != null)
				radialShader.Dispose ();

			base.DoDispose();
		}

		// Fill a given path
		public void FillPath(Path path) {
			// The brush is checked first, then the linear shader, then the radial shader. With
			// none set, nothing is drawn.
			if (brush != null) {
				this.FillPath (brush, path);
				return;
			}

			if (shader != null){
				this.ShadePath (shader, path);
				return;
			}

			if (radialShader != null)
				this.ShadePath (radialShader, path);
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetFill";
			}
		}
	}

	// Stroke
	public class Stroke : NativeObjectProxy {
		// Stroke callbacks
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void StrokePathCallbackDelegate(IntPtr nativeObj, IntPtr pen, IntPtr path); 
		private static StrokePathCallbackDelegate strokePathCallback = null;

		/// <summary>
		/// Strokes with any pen passed in. The one-argument StrokePath uses this Stroke's own pen.
		/// </summary>
		public void StrokePath(Pen pen, Path path) {
			strokePathCallback(nativeObjPtr, pen.nativePen, path.nativePath);
		}


		private Pen pen { get; set; }

		// Init
		public Stroke(ColorRGBA strokeColor, float thickness=1.0f) : base() {
			// The pen's color and width are fixed here. Only miter limit, join, cap and dash
			// pattern can change afterwards, through the properties below.
			this.pen = new Pen(strokeColor, thickness);
		}

		// Dispose
		protected override void DoDispose() {
			if (pen != null)
				pen.Dispose();

			base.DoDispose();
		}

		/// <summary>
		/// These properties read and write the native pen directly; the Stroke keeps no copy.
		/// </summary>
		public float miterLimit {
			get {
				return pen.miterLimit;
			}
			set {
				pen.miterLimit = value;
			}
		}

		public LineJoinType lineJoinType {
			get {
				return pen.lineJoinType;
			}
			set {
				pen.lineJoinType = value;
			}
		}

		public LineCapType lineCapType {
			get {
				return pen.lineCapType;
			}
			set {
				pen.lineCapType = value;
			}
		}

		public float[] dashPattern {
			get {
				return pen.dashPattern;
			}
			set {
				pen.dashPattern = value;
			}
		}

		public void StrokePath(Path path) {
			StrokePath (this.pen, path);
		}

		// Get native type name
		protected override string nativeTypeName {
			get {
				return "DotNetStroke";
			}
		}
	}
}
