/*
 * Nested drawing helpers for site map nodes: AddButtonVisual traces a plus sign inside its bounds,
 * and DeleteButtonVisual paints a round, gradient-filled button with an 'x' whose colours follow
 * the owning button's pressed and hover state. The thumbnail task part adds only two single-member
 * enums. Each visual builds its shapes from the bounds it is given on every draw, so nothing is
 * cached between calls.
 */
using AS.com.adobe.muse.pageitem.page;

using Common.Actionscript;
using Common.Drawbot;
using Common.Geometry;
using Common.UI;

using MuseCore;
using MuseCore.Framework.Queue;

using MuseCore.Site;



using System;

namespace MuseUI.Canvas
{
    partial class SiteMapNode : DropTargetContainerView
    {
        private partial class ThumbnailQueueTask : IdleTaskQueue.ITask
        {
            private enum BitmapMethod
            {
                getPixels
            }

            private enum BitmapProperty
            {
                bitmapData
            }
        }

        private class AddButtonVisual : OwnerDrawButton.GraphicButtonVisual
        {
            public AddButtonVisual() : base()
            {

            }

            protected override void BuildGraphic(
                Graphic graphic,
                RectF32 bounds,
                UIMatrixF32 localToGlobalMatrix)
            {
                // The plus sign is traced inside a box inset by 3 from the bounds, for example a
                // 20x20 button gives a 14x14 box, and both strokes cross its centre.
                RectF32 addButton = bounds.Inset(3);

                graphic.MoveTo(new PointF32(addButton.Center().x, addButton.top));
                graphic.LineTo(new PointF32(addButton.Center().x, addButton.bottom));

                graphic.MoveTo(new PointF32(addButton.left, addButton.Center().y));
                graphic.LineTo(new PointF32(addButton.right, addButton.Center().y));
            }
        }

        private class DeleteButtonVisual : Drawbot
        {
            public DeleteButtonVisual()
                : base()
            {
            }

            public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
            {
                // The cast requires the attached widget to be a ButtonBase; any other widget type
                // throws here.
                ButtonBase button = (ButtonBase)drawingWidget;

                using (Graphic buttonGraphic = new Graphic())
                {
                    // The radius is half the smaller side, so the circle fits non-square bounds:
                    // 24x16 gives radius 8.
                    buttonGraphic.AddArc(bounds.Center(), Math.Min(bounds.width / 2, bounds.height / 2), 0, 360);
                    buttonGraphic.Close();

                    buttonGraphic.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.LinkButtonBorderGrey), 1);
                    // The gradient runs vertically through the centre, and the pressed state wins
                    // over hover: down gives the darker pair, rolledOver the lighter pair,
                    // otherwise the default pair.
                    buttonGraphic.fill = new Fill(
                                                new PointF32(bounds.Center().x, bounds.top),
                                                new PointF32(bounds.Center().x, bounds.bottom),
                                                ColorRGBA.GetThemeColor(button.down ? ColorRGBA.ThemeColor.LinkButtonBackgroundGradientDarkerBottom : (button.rolledOver ? ColorRGBA.ThemeColor.LinkButtonBackgroundGradientLighterBottom : ColorRGBA.ThemeColor.LinkButtonBackgroundGradientBottom)),
                                                ColorRGBA.GetThemeColor(button.down ? ColorRGBA.ThemeColor.LinkButtonBackgroundGradientDarkerTop : (button.rolledOver ? ColorRGBA.ThemeColor.LinkButtonBackgroundGradientLighterTop : ColorRGBA.ThemeColor.LinkButtonBackgroundGradientTop)));

                    buttonGraphic.Draw(drawbot);
                }

                // draw 'x'
                RectF32 xRect = bounds.Inset(bounds.width / 4 + 1, bounds.height / 4 + 1);

                // The 'x' box is inset by a quarter of each dimension plus one, which is 5 for a
                // 16-pixel side.
                using (Graphic xGraphic = new Graphic())
                {
                    xGraphic.MoveTo(xRect.topLeft);
                    xGraphic.LineTo(xRect.bottomRight);

                    xGraphic.MoveTo(xRect.bottomLeft);
                    xGraphic.LineTo(xRect.topRight);

                    // Only a pressed button changes the cross colour; hover does not.
                    xGraphic.stroke = new Stroke(ColorRGBA.GetThemeColor(button.down ? ColorRGBA.ThemeColor.LinkButtonStroke : ColorRGBA.ThemeColor.LinkButtonSymbol), 1);

                    xGraphic.Draw(drawbot);
                }

                // Draw always reports success.
                return true;
            }
        }
    }
}
