/*
 * Draws a toggle button in one of three styles, using a nested Visual. The triangle style is
 * filled directly with a theme colour. The chevron styles fall back to the base Draw, which uses
 * BuildGraphic to supply a path of two nested chevrons. The marked state picks the direction each
 * shape points.
 */
using Common.Drawbot;
using Common.Geometry;

namespace Common.UI
{
	public class DisclosureButton : OwnerDrawButton
	{
		public enum VisualStyle
		{
			kChevron,
			kHorizontalChevron,
			kTriangle
		}
		
		public DisclosureButton(System.IntPtr nativeObj) : base(nativeObj)
		{
			// Both constructors set the same toggle flag and visual type, so a button built either
			// way draws through Visual.
			isToggle = true;
			drawbotType = typeof(Visual);
		}

		public DisclosureButton()
		{
			isToggle = true;
			drawbotType = typeof(Visual);
		}

		public VisualStyle visualStyle { get; set; }

		class Visual : GraphicButtonVisual
		{
			public Visual()
			{
			}

			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				DisclosureButton that = (DisclosureButton)drawingWidget;

				bool didDraw = false;
				if(that.visualStyle == DisclosureButton.VisualStyle.kTriangle) {
					using (Graphic g = new Graphic()) {

						// The pressed theme colour is used while the button is held down, and the
						// normal colour otherwise.
						var themeColorID = that.down ? ColorRGBA.ThemeColor.kDisclosureTrianglePressedEnabled : ColorRGBA.ThemeColor.kDisclosureTriangleNormalEnabled;
						g.fill = new Fill(ColorRGBA.GetThemeColor(themeColorID));
						if (that.marked) {
							// When marked, the triangle points down; otherwise it points right.
							// For bounds (0, 0, 16, 16), marked gives the points (0,4), (16,4),
							// (8,12), and unmarked gives (4,0), (4,16), (12,8).
							g.MoveTo(bounds.topLeft.Offset(0, bounds.height / 4));
							g.LineTo(bounds.topRight.Offset(0, bounds.height / 4));
							g.LineTo(bounds.Center().Offset(0, bounds.height / 4));
						} else {
							g.MoveTo(bounds.topLeft.Offset(bounds.width / 4, 0));
							g.LineTo(bounds.bottomLeft.Offset(bounds.width / 4, 0));
							g.LineTo(bounds.Center().Offset(bounds.width / 4, 0));
						}
						g.Close();
						g.Draw(drawbot);

						didDraw = true;
					}
				} else {
					// The chevron styles use the base drawing, which calls BuildGraphic below.
					didDraw = base.Draw(bounds, localToGlobalMatrix);
				}

				return didDraw;
			}

			protected override void BuildGraphic(Graphic graphic, RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				DisclosureButton that = (DisclosureButton)drawingWidget;

				// Shrinks the bounds by 4 on every side.
				RectF32 insetBounds = bounds.Inset(4);

				Path path = new Path { fillType = PathFillType.kEvenOdd };

				// This negative offset is the distance between the two chevrons, rounded down. For
				// an inset height of 9, -4.5 floors to -5.
				float offsetToCenterLine = (float)System.Math.Floor(-insetBounds.height / 2);

				if (that.visualStyle == DisclosureButton.VisualStyle.kHorizontalChevron) {
					// The horizontal style has its apex at the centre. When marked, the arms open
					// to the right and the second apex sits offsetToCenterLine to the left. When
					// unmarked, both are mirrored.
					if (that.marked) {
						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(offsetToCenterLine, 0));
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2 + offsetToCenterLine, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(offsetToCenterLine, 0));
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2 + offsetToCenterLine, insetBounds.height / 2));
					} else {
						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(-offsetToCenterLine, 0));
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2 - offsetToCenterLine, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(-offsetToCenterLine, 0));
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2 - offsetToCenterLine, insetBounds.height / 2));
					}
				} else {
					// The vertical style follows the same pattern. When marked, the arms run
					// downward and the second apex sits above the centre. When unmarked, the arms
					// run upward and the second apex sits below.
					if (that.marked) {
						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, insetBounds.height / 2));

						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(0, offsetToCenterLine));
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, insetBounds.height / 2 + offsetToCenterLine));

						path.MoveTo(insetBounds.Center().Offset(0, offsetToCenterLine));
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, insetBounds.height / 2 + offsetToCenterLine));
					} else {
						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center());
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, -insetBounds.height / 2));

						path.MoveTo(insetBounds.Center().Offset(0, -offsetToCenterLine));
						path.LineTo(insetBounds.Center().Offset(-insetBounds.width / 2, -insetBounds.height / 2 - offsetToCenterLine));

						path.MoveTo(insetBounds.Center().Offset(0, -offsetToCenterLine));
						path.LineTo(insetBounds.Center().Offset(insetBounds.width / 2, -insetBounds.height / 2 - offsetToCenterLine));
					}
				}

				graphic.path = path;
			}
		}
	}
}
