/*
 * Abstract widget drawn in managed code: subclasses choose a Drawbot type, and GraphicVisual turns
 * a BuildGraphic call into a drawn Graphic.
 */
using System;

using Common.Geometry;
using Common.Drawbot;
using Common.Actionscript;
using Common.Utils;

namespace Common.UI
{
	public abstract class OwnerDrawView : Widget
	{
		public abstract class GraphicVisual : Drawbot.Drawbot
		{
			protected abstract void BuildGraphic(Graphic graphic, RectF32 bounds, UIMatrixF32 localToGlobalMatrix);
			
			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				OwnerDrawView view = (OwnerDrawView)drawingWidget;

				using (Graphic graphic = new Graphic())
				{
					// The default one-pixel theme-colored stroke is set before BuildGraphic, so
					// subclasses may replace it; the using block disposes the graphic after
					// drawing.
					graphic.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kButtonNormalUpTextColor), 1.0f);
					BuildGraphic(graphic, bounds, localToGlobalMatrix);
					graphic.Draw(drawbot);
				}

				return true;
			}
		}
		
		protected abstract Type InitializeDrawbot();

		public OwnerDrawView(IntPtr nativeObj)
			: base(nativeObj)
		{
			// This abstract call is made from the base constructor, so it runs before the subclass
			// constructor body.
			drawbotType = InitializeDrawbot();
		}

		public OwnerDrawView()
			: base()
		{
			drawbotType = InitializeDrawbot();
		}
		
		protected override string nativeTypeName
		{
			get { return "OwnerDrawView"; }
		}
	}
}
