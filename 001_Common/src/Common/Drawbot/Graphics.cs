/*
 * Builds drawable display objects. Graphic owns a Path plus an optional Fill and Stroke, forwards
 * path-building calls to the path, and in DoDraw hands the drawbot to the path and then fills
 * before stroking. Rectangle keeps its geometry in fields and builds its path lazily: every
 * geometry setter clears the path, and the next DoDraw rebuilds it with CreateRectPath. TextLine
 * draws a string through its Font, and disposes that Font along with itself.
 */
using Common.Geometry;
using Common.Utils;
using System;

namespace Common.Drawbot {
	// Graphic
	public class Graphic : DisplayObject {
		// Dispose
		protected override void DoDispose() {
			// The Graphic owns its stroke, fill and path, so all three are disposed here before
			// the base class.
			if (stroke != null)
				stroke.Dispose();
			if (fill != null)
				fill.Dispose();
			mPath.Dispose();

			base.DoDispose();
		}

		// Path creation
		public void Reset() {
			mPath.Reset();
		}

		public void MoveTo(PointF32 pt) {
			mPath.MoveTo(pt);
		}

		public void LineTo(PointF32 pt) {
			mPath.LineTo(pt);
		}

		public void BezierTo(PointF32 pt1, PointF32 pt2, PointF32 pt3) {
			mPath.BezierTo(pt1, pt2, pt3);
		}

		public void AddRect(RectF32 rect) {
			mPath.AddRect(rect);
		}

		public void AddArc(PointF32 center, float radius, float startAngle, float sweep) {
			mPath.AddArc(center, radius, startAngle, sweep);
		}

		public void Close() {
			mPath.Close();
		}

		// Members
		public Stroke stroke { get; set; }
		public Fill fill { get; set; }
		public Path path {
			get {
				return mPath;
			}
			set {
				mPath.Dispose();
				// Disposes the old path, then stores a clone, so the caller keeps ownership of the
				// path it passed in.
				mPath = value.Clone();
			}
		}
		protected Path mPath = new Path();

		// Drawing
		protected override void DoDraw(IntPtr drawbot) {
			// An empty path gets neither fill nor stroke. Fill runs before stroke, so the outline
			// is applied after the interior.
			if (!mPath.isEmpty) {
				mPath.drawbot = drawbot;
				if (fill != null)
					fill.FillPath(mPath);
				if (stroke != null)
					stroke.StrokePath(mPath);
			}
		}
	}

	// Rectangle (With sharp or rounded corners)
	public class Rectangle : Graphic {
		// Init
		public Rectangle(RectF32 rect, float cornerRadius=0.0f) {
			mRect = rect;
			// The mPath field initializer has already run, so each radius setter can clear it. All
			// four corners get the same radius.
			bottomLeftRadius = bottomRightRadius = topRightRadius = topLeftRadius = cornerRadius;
		}

		public Rectangle(PointF32 tl, PointF32 br, float cornerRadius=0.0f) {
			mRect = new RectF32(tl, br);
			bottomLeftRadius = bottomRightRadius = topRightRadius = topLeftRadius = cornerRadius;
		}

		public Rectangle(float x, float y, float width, float height, float cornerRadius=0.0f) {
			mRect = new RectF32(x, y, width, height);
			bottomLeftRadius = bottomRightRadius = topRightRadius = topLeftRadius = cornerRadius;
		}

		// Members
		private RectF32 mRect;
		public RectF32 rect {
			get {
				return mRect;
			}
			set {
				mRect = value;
				// Clearing the cached path means the next DoDraw finds it empty and rebuilds it
				// from the new geometry. The radius, width and height setters below work the same
				// way.
				mPath.Clear();
			}
		}

		private float mTopLeftRadius, mTopRightRadius, mBottomLeftRadius, mBottomRightRadius;
		public float topLeftRadius {
			get {
				return mTopLeftRadius;
			}
			set {
				mTopLeftRadius = value;
				mPath.Clear();
			}
		}
		public float topRightRadius {
			get {
				return mTopRightRadius;
			}
			set {
				mTopRightRadius = value;
				mPath.Clear();
			}
		}
		public float bottomLeftRadius {
			get {
				return mBottomLeftRadius;
			}
			set {
				mBottomLeftRadius = value;
				mPath.Clear();
			}
		}
		public float bottomRightRadius {
			get {
				return mBottomRightRadius;
			}
			set {
				mBottomRightRadius = value;
				mPath.Clear();
			}
		}

		public PointF32 topLeft {
			get {
				return mRect.topLeft;
			}
		}

		public PointF32 topRight {
			get {
				return mRect.topRight;
			}
		}

		public PointF32 bottomLeft {
			get {
				return mRect.bottomLeft;
			}
		}

		public PointF32 bottomRight {
			get {
				return mRect.bottomRight;
			}
		}

		public PointF32 center {
			get {
				return mRect.Center();
			}
		}

		public float width {
			get {
				return mRect.width;
			}
			set {
				mRect.width = value;
				mPath.Clear();
			}
		}

		public float height {
			get {
				return mRect.height;
			}
			set {
				mRect.height = value;
				mPath.Clear();
			}
		}

		// Drawing
		protected override void DoDraw(IntPtr drawbot) {
			// The path is rebuilt only when empty, so repeated draws with unchanged geometry reuse
			// the same path.
			if (mPath.isEmpty)
				CreateRectPath();

			base.DoDraw(drawbot);
		}

		/// <summary>
		/// Traces the outline in the order top-left, top-right, bottom-right, bottom-left, then
		/// closes it. Each radius is clamped to half the width horizontally and half the height
		/// vertically, so edges from opposite corners cannot overlap. Each corner point is set in
		/// from its sides by those clamped amounts: plus on the left and top, minus on the right
		/// and bottom.
		/// </summary>
		private void CreateRectPath() {
			float halfWidth  = width  * .5f;
			float halfHeight = height * .5f;

			// Example: width 100, height 40 and topLeftRadius 30 give halfWidth 50 and halfHeight
			// 20. That makes leftRadiusToUse 30 and verticalRadiusToUse 20, so startPt lies 30 in
			// from the left and 20 in from the top.
			float leftRadiusToUse		= (topLeftRadius		< halfWidth)  ? topLeftRadius :		halfWidth;
			float verticalRadiusToUse	= (topLeftRadius		< halfHeight) ? topLeftRadius :		halfHeight;
			PointF32 startPt      = new PointF32(
                topLeft.x	+ leftRadiusToUse, 
                topLeft.y	+ verticalRadiusToUse);

			float rightRadiusToUse		= (topRightRadius		< halfWidth)  ? topRightRadius :	halfWidth;
			float verticalRadiusToUse2	= (topRightRadius		< halfHeight) ? topRightRadius:		halfHeight;
			PointF32 startPt2     = new PointF32(
                topRight.x	- rightRadiusToUse, 
                topRight.y	+ verticalRadiusToUse2);

			float rightRadiusToUse2		= (bottomLeftRadius		< halfWidth)  ? bottomLeftRadius :		halfWidth;
			float verticalRadiusToUse3	= (bottomLeftRadius		< halfHeight) ? bottomLeftRadius :		halfHeight;
			PointF32 startPt3     = new PointF32(
                bottomLeft.x	+ rightRadiusToUse2, 
                bottomLeft.y	- verticalRadiusToUse3);

			float leftRadiusToUse2		= (bottomRightRadius	< halfWidth)  ? bottomRightRadius :		halfWidth;
			float verticalRadiusToUse4	= (bottomRightRadius	< halfHeight) ? bottomRightRadius :		halfHeight;
			PointF32 startPt4     = new PointF32(
                bottomRight.x	- leftRadiusToUse2, 
                bottomRight.y	- verticalRadiusToUse4);

			// A positive radius starts the contour on the top edge where the top-left curve ends.
			// A zero or negative radius starts at the corner itself. The same test picks a curve
			// or a sharp corner at each later corner.
			if (topLeftRadius > 0.0f)
				MoveTo(new PointF32(startPt.x, topLeft.y));
			else
				MoveTo(topLeft);

			if (topRightRadius > 0.0f) {
				LineTo(new PointF32(startPt2.x, topRight.y));
				// Both control points sit halfway from a tangent point toward the corner, and the
				// curve ends on the right edge at startPt2.y.
				BezierTo(
					new PointF32(startPt2.x + 0.5f * rightRadiusToUse,	topRight.y),
					new PointF32(topRight.x, startPt2.y - 0.5f * verticalRadiusToUse2),
					new PointF32(topRight.x, startPt2.y));
			}
			else
				LineTo(topRight);

			if (bottomRightRadius > 0.0f) {
				LineTo(new PointF32(bottomRight.x, startPt4.y));
				// Mirrors the top-right curve: it leaves the right edge and ends on the bottom
				// edge at startPt4.x.
				BezierTo(
					new PointF32(bottomRight.x,		startPt4.y + 0.5f * verticalRadiusToUse4),
					new PointF32(startPt4.x + 0.5f * leftRadiusToUse2,	bottomRight.y),
					new PointF32(startPt4.x,		bottomRight.y));
			}
			else
				LineTo(bottomRight);

			if (bottomLeftRadius > 0.0f) {
				LineTo(new PointF32(startPt3.x,		bottomLeft.y));
				BezierTo(
					new PointF32(startPt3.x - 0.5f * rightRadiusToUse2, bottomLeft.y),
					new PointF32(bottomLeft.x,		startPt3.y + 0.5f * verticalRadiusToUse3),
					new PointF32(bottomLeft.x,		startPt3.y));
			}
			else
				LineTo(bottomLeft);

			// Only the rounded case draws the last line and curve back to the start point. With a
			// sharp top-left corner, Close joins the bottom-left corner straight to the starting
			// corner.
			if (topLeftRadius > 0.0f) {
				LineTo(new PointF32(topLeft.x,		startPt.y));
				BezierTo(
					new PointF32(topLeft.x,			startPt.y - 0.5f * verticalRadiusToUse),
					new PointF32(startPt.x - 0.5f * leftRadiusToUse, topLeft.y),
					new PointF32(startPt.x,			topLeft.y));
			}

			Close ();
		}
	}

	public class TextLine : DisplayObject {
		// Init
		public TextLine(string text, Font font, ColorRGBA color) {
			this.text = text;
			this.font = font;
			this.color = color;
		}

		public TextLine(string text, Font font) {
			this.text = text;
			this.font = font;
			// Without a color argument the text is drawn in black.
			this.color = ColorRGBA.kBlack;
		}

		public TextLine(string text, string fontName, string style, float size, ColorRGBA color) {
			this.text = text;
			this.font = new Font (fontName, style, size);
			this.color = color;
		}

		public TextLine(string text, string fontName, string style, float size) {
			this.text = text;
			this.font = new Font (fontName, style, size);
			this.color = ColorRGBA.kBlack;
		}

		protected override void DoDispose() {
			// Disposes the font whether it was passed in or created here, so a TextLine takes
			// ownership of any Font it is given.
			if (font != null)
				font.Dispose ();
			
			base.DoDispose ();
		}

		public string text { get; set; }
		public Font font { get; set; }
		public ColorRGBA color { get; set; }
		/// <summary>
		/// No constructor sets alignment, truncation or truncationLimit, so they keep their type
		/// defaults until assigned.
		/// </summary>
		public TextAlignment alignment { get; set; }
		public TextTruncation truncation { get; set; }
		public float truncationLimit { get; set; }

		// Drawing
		protected override void DoDraw(IntPtr drawbot) {
			// Empty text or a missing font draws nothing. Otherwise the drawbot is handed to the
			// font just before the string is drawn at point (0, 0).
			if (text.Length > 0 && font != null) {
				font.drawbot = drawbot;
				font.DrawString (color, text, new PointF32 (0, 0), alignment, truncation, truncationLimit);
			}
		}
	}
}
