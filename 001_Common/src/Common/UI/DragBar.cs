/*
 * A thin resize bar that turns a left-button press, move and release into dragStart, dragMove and
 * dragEnd events carrying global-coordinate points. It also draws a short patch of hash lines
 * across its middle. Its shape sets its orientation, which decides both the resize cursor and the
 * line direction. A drag exists only between a single-click left press and the next release, and
 * mMouseDown carries that state across the three mouse handlers.
 */
using System;
using Common.Drawbot;
using Common.Geometry;

namespace Common.UI
{
  public class DragBar : OwnerDrawView
  {
    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check even when there
    /// are no subscribers.
    /// </summary>
    public event Action<DragBar, PointF32> dragStart = (DragBar sender, PointF32 startPt) => { };
    public event Action<DragBar, PointF32, PointF32> dragMove = (DragBar sender, PointF32 startPt, PointF32 pt) => { };
    public event Action<DragBar, PointF32, PointF32> dragEnd = (DragBar sender, PointF32 startPt, PointF32 endPt) => { };

    public DragBar(IntPtr nativeObj) : base(nativeObj)
    {
      InitMouseHandling();
    }

    public DragBar()
    {
      InitMouseHandling();
    }

    public bool horizontal
    {
      get
      {
        // A square or tall bar counts as vertical.
        return width > height;
      }
    }

    protected void InitMouseHandling()
    {
      wantsCapture = true;
      // The cursor is chosen once here, from the size at this moment, and does not follow later
      // size changes.
      cursorID = horizontal ? CursorID.kResizeHorizontal :  CursorID.kResizeVertical;

      mouseDown += HandleMouseDown;
      mouseMoved += HandleMouseMoved;
      mouseUp += HandleMouseUp;
    }

    private PointF32 mMouseDownPt;
    private bool mMouseDown = false;
    private bool HandleMouseDown(Widget sender, int x, int y, MouseButton button, int clickCount)
    {
      if (clickCount == 1 && button == MouseButton.kLeft)
      {
        // Points are stored in global coordinates, so the start and current points share one frame
        // even if the bar moves during the drag.
        mMouseDownPt = sender.LocalToGlobal(new PointF32(x, y));
        mMouseDown = true;
        dragStart(this, mMouseDownPt);
      }
      return true;
    }

    private bool HandleMouseMoved(Widget sender, int x, int y)
    {
      if (mMouseDown)
      {
        var pt = sender.LocalToGlobal(new PointF32(x, y));
        dragMove(this, mMouseDownPt, pt);
      }
      // Moves are claimed only while a drag is under way.
      return mMouseDown;
    }

    private bool HandleMouseUp(Widget sender, int x, int y, MouseButton button, int clickCount)
    {
      if (mMouseDown && button == MouseButton.kLeft && clickCount == 1)
      {
        var pt = sender.LocalToGlobal(new PointF32(x, y));
        dragEnd(this, mMouseDownPt, pt);
      }
      // This is cleared on every release, whatever the button, so any release ends the drag state.
      mMouseDown = false;
      return true;
    }

    protected override Type InitializeDrawbot()
    {
      return typeof(Visual);
    }

    private class Visual : Drawbot.Drawbot
    {
      private static readonly float[] kHashMarks = new float[] { .09f, .1f, .96f, .96f };

      public Visual()
      {
      }

      public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
      {
        using (var gr = new Graphic())
        {
          var isHorizontal = ((DragBar) drawingWidget).horizontal;
          // The bounds are inset by round(half the length) - 25 along the bar and by 2 across it.
          // For a horizontal bar 200 wide, the horizontal inset is 75.
          var lengthenedBounds = isHorizontal ? bounds.Inset(((float) Math.Round(bounds.width / 2)) - 25, 2) : bounds.Inset(2, ((float) Math.Round(bounds.height / 2)) - 25);
          if (isHorizontal)
          {
            // Lines are drawn every 2 units, offset by half a unit so that a 1-unit stroke lands
            // on pixel centers.
            for (var x = lengthenedBounds.left + .5f; x <= lengthenedBounds.right; x += 2)
            {
              gr.MoveTo(new PointF32(x, lengthenedBounds.top));
              gr.LineTo(new PointF32(x, lengthenedBounds.bottom));
            }
          }
          else
          {
            for (var y = lengthenedBounds.top + .5f; y <= lengthenedBounds.bottom; y += 2)
            {
              gr.MoveTo(new PointF32(lengthenedBounds.left, y));
              gr.LineTo(new PointF32(lengthenedBounds.right, y));
            }
          }
          // Theme brightness from 0 to 1 maps to index 0 to 3. For example, 0.5 gives 1.5, which
          // Math.Round rounds to even, giving index 2.
          gr.stroke = new Drawbot.Stroke(new ColorRGBA(kHashMarks[(int) Math.Round(ColorRGBA.GetThemeBrightness() * 3)], 1), 1);
          gr.Draw(this.drawbot);
        }
        return false;
      }
    }
  }
}
