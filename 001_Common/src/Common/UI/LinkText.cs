/*
 * Draws one line of text in which a character range acts as a clickable link, and measures that
 * text itself with Drawbot fonts. The setters for text, range and font size clear two cached
 * boxes. extents and linkArea rebuild those boxes on demand through Measure, which splits the text
 * into before, link and after pieces. The nested Visual drawer uses the same pieces and link box
 * to place three text lines side by side. The mouse handlers test that link box to change the
 * cursor and to raise linkClicked.
 */
using Common.Drawbot;
using Common.Geometry;
using System;
using System.Linq;

namespace Common.UI
{
    public class LinkText : OwnerDrawView
    {
        /// <summary>
        /// The font family and the style name are chosen together per platform, because the two
        /// families use different style names.
        /// </summary>
        public LinkText()
        {
            if (Native.platform == Native.Platform.kMac)
            {
                mFont = "LucidaGrande";
                mStyle = "Regular";
            }
            else
            {
                mFont = "Tahoma";
                mStyle = "Normal";
            }

            fontSize = 9;
            InvalidateBoxes();

            // Measure clips the link box to bounds.width, so any size change makes the cached
            // boxes stale.
            sizeChanged += (Widget sender) =>
            {
                InvalidateBoxes();
            };

            mouseMoved += HandleMouseMoved;
            mouseExit += HandleMouseExit;
            mouseDown += HandleMouseDown;
        }

        public string text
        {
            get { return mText; }
            set { mText = value; InvalidateBoxes(); }
        }

        /// <summary>
        /// The range holds (start, end) character indices into text, with start inclusive and end
        /// exclusive. Null means there is no link, and Measure then treats the whole text as the
        /// before piece.
        /// </summary>
        public Tuple<int, int> linkRange
        {
            get { return mLinkRange; }
            set { mLinkRange = value; InvalidateBoxes(); }
        }

        public string linkText
        {
            get
            {
                // Substring checks both indices, so this throws if the range lies outside the
                // current text.
                return linkRange == null ? null : mText.Substring(linkRange.Item1, linkRange.Item2 - linkRange.Item1);
            }
            set
            {
                if (value != null)
                {
                    // The last occurrence is used: text "Click here or here" with "here" gives
                    // range (14, 18). If the value is not found, the old range stays and nothing
                    // is invalidated.
                    int start = mText.LastIndexOf(value);
                    if (start >= 0)
                    {
                        mLinkRange = new Tuple<int, int>(start, start + value.Length);
                        InvalidateBoxes();
                    }
                }
                else
                {
                    mLinkRange = null;
                    InvalidateBoxes();
                }
            }
        }

        public float fontSize
        {
            get { return mFontSize; }
            set { mFontSize = value; InvalidateBoxes(); }
        }

        /// <summary>
        /// Colors affect only drawing, not measurement, so unlike the other setters these two leave
        /// the cached boxes intact.
        /// </summary>
        public ColorRGBA textColor { get; set; }

        public ColorRGBA linkColor { get; set; }

        /// <summary>
        /// An mDesiredWidth with a value takes priority. Otherwise the measured width is rounded
        /// up, so the reported width is never below the measured one.
        /// </summary>
        public override float desiredWidth
        {
            get { return mDesiredWidth ?? (float)Math.Ceiling(extents.x); }
        }

        public float textWidth
        {
            get { return extents.x; }
        }

        public override float desiredHeight
        {
            get { return mDesiredHeight ?? (float)Math.Ceiling(extents.y); }
        }

        public float textHeight
        {
            get { return extents.y; }
        }

        /// <summary>
        /// The event starts with an empty handler, so HandleMouseDown can invoke it without a null
        /// check.
        /// </summary>
        public event Action<LinkText> linkClicked = (LinkText sender) => { };

        protected override Type InitializeDrawbot()
        {
            return typeof(Visual);
        }

        /// <summary>
        /// Shows the finger cursor only while the pointer is inside the link box. Returning false
        /// leaves the event unconsumed.
        /// </summary>
        protected bool HandleMouseMoved(Widget sender, int x, int y)
        {
            if (sender == this && (linkArea.Contains(new PointF32(x, y))))
            {
                cursorID = CursorID.kFinger;
            }
            else
            {
                cursorID = CursorID.kDefault;
            }

            return false;
        }

        protected bool HandleMouseExit(Widget arg)
        {
            {
                cursorID = CursorID.kDefault;
            }

            return false;
        }

        /// <summary>
        /// Fires linkClicked only for a single left click inside the link box. A double click
        /// (numClicks 2) or any other button returns false, leaving the event unhandled.
        /// </summary>
        protected bool HandleMouseDown(Widget sender, int x, int y, MouseButton button, int numClicks)
        {
            bool handled = false;

            if (sender == this)
            {
                if (linkArea.Contains(new Geometry.PointF32(x, y)) && button == MouseButton.kLeft && numClicks == 1)
                {
                    linkClicked(this);

                    handled = true;
                }
            }

            return handled;
        }

        /// <summary>
        /// One Measure call fills both cached values, and InvalidateBoxes clears both together, so
        /// a null here means both are stale.
        /// </summary>
        protected PointF32 extents
        {
            get
            {
                if (mExtents == null)
                {
                    Measure();
                }

                return (PointF32)mExtents;
            }
        }

        protected RectF32 linkArea
        {
            get
            {
                if (mLinkArea == null)
                {
                    Measure();
                }

                return (RectF32)mLinkArea;
            }
        }

        /// <summary>
        /// Clearing both caches makes the next read of extents or linkArea re-measure with the
        /// current text, range, font and size.
        /// </summary>
        private void InvalidateBoxes()
        {
            mExtents = null;
            mLinkArea = null;
        }

        private void Measure()
        {
            float totalWidth = 0;
            float extentsHeight = 0;

            using (Drawbot.Font textFont = new Drawbot.Font(mFont, mStyle, mFontSize))
            {
                // Each piece is rounded up on its own before summing. The total can therefore
                // exceed the exact string width by a few pixels, but it matches the left edge the
                // drawer uses for the link.
                float beforeWidth = (float)Math.Ceiling(textFont.GetStringWidth(beforeLink));
                float linkWidth = (float)Math.Ceiling(textFont.GetStringWidth(link));
                float afterWidth = (float)Math.Ceiling(textFont.GetStringWidth(afterLink));

                totalWidth = beforeWidth + linkWidth + afterWidth;

                float beforeHeight = (float)Math.Ceiling(textFont.GetStringHeight(beforeLink));
                float linkHeight = (float)Math.Ceiling(textFont.GetStringHeight(link));
                float afterHeight = (float)Math.Ceiling(textFont.GetStringHeight(afterLink));

                extentsHeight = Math.Max(beforeHeight, Math.Max(linkHeight, afterHeight));

                // Only the link box absorbs any overflow. For example, widths 40, 50 and 30 sum to
                // 120; with a bounds width of 100, the link box shrinks to 30. The extents keep
                // the full 120, so desiredWidth still reports the space needed.
                if (totalWidth > bounds.width)
                {
                    linkWidth -= totalWidth - bounds.width;
                }

                mLinkArea = new RectF32(beforeWidth, 0, linkWidth, linkHeight);
                mExtents = new PointF32(totalWidth, extentsHeight);

                // The font's descent is kept for Draw, which adds it to lift the baseline above
                // the bottom edge.
                mBaselineOffset = textFont.descent;
            }
        }

        /// <summary>
        /// This is the whole text when no range is set. It is empty when text is null or when the
        /// link starts at index 0.
        /// </summary>
        private string beforeLink
        {
            get
            {
                string val = "";

                if (mText != null)
                {
                    if (mLinkRange == null)
                    {
                        val = mText;
                    }
                    else
                    {
                        if (mLinkRange.Item1 > 0)
                        {
                            val = mText.Substring(0, mLinkRange.Item1);
                        }
                    }
                }

                return val;
            }
        }

        /// <summary>
        /// Empty when there is no text or range, or when the range is empty or reversed.
        /// </summary>
        private string link
        {
            get
            {
                if (mText == null || mLinkRange == null || mLinkRange.Item1 >= mLinkRange.Item2)
                {
                    return "";
                }

                return mText.Substring(mLinkRange.Item1, mLinkRange.Item2 - mLinkRange.Item1);
            }
        }

        /// <summary>
        /// Empty when the link reaches or passes the end of the text.
        /// </summary>
        private string afterLink
        {
            get
            {
                if (mText == null || mLinkRange == null || mLinkRange.Item2 >= mText.Length)
                {
                    return "";
                }

                return mText.Substring(mLinkRange.Item2);
            }
        }

        private string mText;
        private Tuple<int, int> mLinkRange;
        private string mFont;
        private string mStyle;
        private float mFontSize;
        private PointF32? mExtents;
        private RectF32? mLinkArea;
        private float mBaselineOffset;

        /// <summary>
        /// Renders the owning LinkText as three consecutive text lines that share one baseline.
        /// </summary>
        private class Visual : Drawbot.Drawbot
        {
            public Visual()
            {

            }

            public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
            {
                LinkText linkText = (LinkText)drawingWidget;

                float widgetHeight = linkText.height;
                float tHeight = linkText.textHeight;
                // Centers the text vertically and raises the baseline by the descent. For example,
                // height 20, text height 12 and descent 3 give an offset of 7 above the bottom.
                float bOffset = ((widgetHeight - tHeight) / 2) + linkText.mBaselineOffset;

                // before
                using (TextLine beforeLine = new TextLine(linkText.beforeLink, linkText.mFont, linkText.mStyle, linkText.mFontSize, linkText.textColor))
                {
                    beforeLine.x = bounds.left;
                    beforeLine.y = bounds.bottom - bOffset;
                    beforeLine.truncation = TextTruncation.kEndEllipsis;
                    // The leading text may use the whole widget width before an ellipsis, while
                    // the link is cut to the width of its possibly shrunk box.
                    beforeLine.truncationLimit = (float)Math.Ceiling(linkText.bounds.width);
                    beforeLine.Draw(drawbot);
                }

                // link
                using (TextLine linkLine = new TextLine(linkText.link, linkText.mFont, linkText.mStyle, linkText.mFontSize, linkText.linkColor))
                {
                    linkLine.x = bounds.left + linkText.linkArea.left;
                    linkLine.y = bounds.bottom - bOffset;
                    linkLine.truncation = TextTruncation.kEndEllipsis;
                    linkLine.truncationLimit = (float)Math.Ceiling(linkText.linkArea.width);
                    linkLine.Draw(drawbot);
                }

                // after
                using (TextLine afterLine = new TextLine(linkText.afterLink, linkText.mFont, linkText.mStyle, linkText.mFontSize, linkText.textColor))
                {
                    // The trailing text starts at the link box's right edge and has no truncation
                    // limit set.
                    afterLine.x = bounds.left + linkText.linkArea.right;
                    afterLine.y = bounds.bottom - bOffset;
                    afterLine.Draw(drawbot);
                }
                
                return true;
            }
        }
    }
}
