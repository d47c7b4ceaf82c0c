/*
 * Represents a rectangle as a left/top origin plus width and height, with right and bottom always
 * derived as l + w and t + h. Geometric operations such as Inset, Offset, Scale, Union and
 * Intersection return new values, while Set and the property setters change the rectangle in
 * place. Width or height of zero or less counts as empty. Emptiness makes every Contains test
 * false and makes an empty operand drop out of Union.
 */
using System;
using Common.Utils;

namespace Common.Geometry
{
    /// <summary>32 Bit Float Rectangle Type.</summary>
    public struct RectF32
    {
        /// <summary>
        /// These fields are the only stored state. Nothing keeps w or h non-negative, so a
        /// rectangle built or set from out-of-order corners simply holds a negative size.
        /// </summary>
        public float l;                            /// <summary>Left</summary>
        public float t;                             /// <summary>Top</summary>
        public float w;                            /// <summary>Width</summary>
        public float h;                            /// <summary>Height</summary>

        public RectF32(float left, float top, float width, float height)
        {
            l = left;
            t = top;
            w = width;
            h = height;
        }

        /// <summary>
        /// Size is the difference of the two corners. A bottomRight lying left of or above topLeft
        /// gives a negative width or height, which IsEmpty then reports as empty.
        /// </summary>
        public RectF32(PointF32 topLeft, PointF32 bottomRight)
        {
            l = topLeft.x;
            t = topLeft.y;
            w = bottomRight.x - l;
            h = bottomRight.y - t;
        }

        // the accessors flow down but only maintain their aspect size across those calls, left and top trumps
        // providing left and width upon concurrent instantiation
        public float left { get { return l; } set { float r = l + w; l = value; w = r - value; } }
        /// <summary>
        /// Setting right keeps left fixed and changes only the width; with l = 10 and w = 5,
        /// setting right to 20 gives w = 10. The left and top setters do the reverse and hold the
        /// opposite edge still.
        /// </summary>
        public float right { get { return l + w; } set { w = value - l; } }
        /// <summary>
        /// Top moves while bottom stays put: with t = 0 and h = 10, setting top to 4 gives t = 4
        /// and h = 6.
        /// </summary>
        public float top { get { return t; } set { float b = t + h; t = value; h = b - value; } }
        public float bottom { get { return t + h; } set { h = value - t; } }
        public PointF32 topLeft { get { return new PointF32(left, top); } }
        public PointF32 topRight { get { return new PointF32(right, top); } }
        public PointF32 bottomLeft { get { return new PointF32(left, bottom); } }
        public PointF32 bottomRight { get { return new PointF32(right, bottom); } }
        public float width { get { return w; } set { w = value; } }
        public float height { get { return h; } set { h = value; } }
        public PointF32 size { get { return new PointF32(width, height); } }
        /// <summary>
        /// Area is the signed product, so it is negative when exactly one of w or h is negative.
        /// </summary>
        public float area { get { return w * h; } }

        public override string ToString()
        {
            return "RectF32 [left:" + l + " top:" + t + " width:" + w + " height:" + h + "]";
        }

        public override int GetHashCode()
        {
            return -2128831035 * (16777619 ^ l.GetHashCode()) * (16777619 ^ t.GetHashCode()) * (16777619 ^ w.GetHashCode()) * (16777619 ^ h.GetHashCode());
        }

        public override bool Equals(Object obj)
        {
            bool is_equal = false;
            if (obj is RectF32)
            {
                RectF32 r = (RectF32)obj;
                // Equality compares the four stored floats exactly, with no tolerance.
                is_equal = (r.l == l && r.t == t && r.w == w && r.h == h);
            }
            return is_equal;
        }

        public static bool operator==(RectF32 a, RectF32 b)
        {
            return a.l == b.l && a.t == b.t && a.w == b.w && a.h == b.h;
        }

        public static bool operator!=(RectF32 a, RectF32 b)
        {
            return a.l != b.l || a.t != b.t || a.w != b.w || a.h != b.h;
        }

        public void Set(float left, float top, float width, float height)
        {
            l = left;
            t = top;
            w = width;
            h = height;
        }

        public void Set(PointF32 topLeft, PointF32 bottomRight)
        {
            l = topLeft.x;
            t = topLeft.y;
            w = bottomRight.x - l;
            h = bottomRight.y - t;
        }

        public void SetZero()
        {
            Set(0, 0, 0, 0);
        }

        public RectF32 Inset(float leftInset, float topInset, float rightInset, float bottomInset)
        {
            // A positive inset shrinks the rectangle from each side and a negative one grows it;
            // (0,0,10,10).Inset(2) gives (2,2,6,6). An inset larger than half the size leaves a
            // negative width or height.
            return new RectF32(l + leftInset, t + topInset, (w - leftInset - rightInset), (h - topInset - bottomInset));
        }

        public RectF32 Inset(float hInset, float vInset)
        {
            return Inset(hInset, vInset, hInset, vInset);
        }

        public RectF32 Inset(PointF32 inset)
        {
            return Inset(inset.x, inset.y);
        }

        public RectF32 Inset(float inset)
        {
            return Inset(inset, inset);
        }

        public RectF32 Offset(float hOffset, float vOffset)
        {
            return new RectF32(l + hOffset, t + vOffset, w, h);
        }

        public RectF32 Offset(PointF32 offset)
        {
            return Offset(offset.x, offset.y);
        }

        public RectF32 Offset(float offset)
        {
            return Offset(offset, offset);
        }

        public RectF32 Scale(float hScale, float vScale)
        {
            // Scaling is about the origin (0,0), so the position scales along with the size;
            // (2,3,4,5).Scale(2) gives (4,6,8,10).
            return new RectF32(l * hScale, t * vScale, w * hScale, h * vScale);
        }

        public RectF32 Scale(PointF32 scale)
        {
            return Scale(scale.x, scale.y);
        }

        public RectF32 Scale(float scale)
        {
            return Scale(scale, scale);
        }

        // a component-level min / max
        public PointF32 Pin(PointF32 pt)
        {
            // Each axis is clamped on its own; for (0,0,10,10) the point (15,-3) becomes (10,0).
            PointF32 p = pt;
            if (p.x < left)
                p.x = left;
            if (p.x > right)
                p.x = right;
            if (p.y < top)
                p.y = top;
            if (p.y > bottom)
                p.y = bottom;
            return p;
        }

        public PointF32 Center()
        {
            return new PointF32(l + w / 2, t + h / 2);
        }

        public bool IsEmpty()
        {
            // Zero or negative extent on either axis counts as empty.
            return w <= 0 || h <= 0;
        }

        public bool Contains(PointF32 pt)
        {
            // Points on an edge are excluded, and an empty rectangle contains no point at all.
            return !IsEmpty() && pt.x > l && pt.y > t && pt.x < right && pt.y < bottom;
        }

        public bool ContainsInclusive(PointF32 pt)
        {
            return !IsEmpty() && pt.x >= l && pt.y >= t && pt.x <= right && pt.y <= bottom;
        }

        public bool Contains(RectF32 rect)
        {
            // Only the two extreme corners are tested. Because the test is strict, a rectangle
            // that shares an edge with this one is not contained.
            return Contains(rect.topLeft) && Contains(rect.bottomRight);
        }

        public bool ContainsInclusive(RectF32 rect)
        {
            return ContainsInclusive(rect.topLeft) && ContainsInclusive(rect.bottomRight);
        }

        public RectF32 Union(RectF32 rect)
        {
            RectF32 result = this;
            // An empty operand is ignored, and when both are empty the argument is returned.
            // (0,0,2,2) united with (5,5,1,1) gives (0,0,6,6).
            if (IsEmpty())
                result = rect;
            else if (!rect.IsEmpty())
            {
                float ul = Math.Min(l, rect.l);
                float ut = Math.Min(t, rect.t);
                result.Set(ul, ut, Math.Max(right, rect.right) - ul, Math.Max(bottom, rect.bottom) - ut);
            }
            return result;
        }

        // Made this an explicit static operator
        public static RectF32 operator|(RectF32 a, RectF32 b)
        {
            return a.Union(b);
        }

        public RectF32 Intersection(RectF32 rect)
        {
            float il = Math.Max(l, rect.l);
            float it = Math.Max(t, rect.t);
            float iw = Math.Min(right, rect.right) - il;
            float ih = Math.Min(bottom, rect.bottom) - it;
            // When there is no overlap the result is the all-zero rectangle rather than one with a
            // negative size. Touching edges give zero width and count as no overlap. (0,0,10,10)
            // intersected with (5,5,10,10) gives (5,5,5,5).
            if (ih <= 0 || iw <= 0)
                ih = iw = it = il = 0;
            return new RectF32(il, it, iw, ih);
        }

        // Made this an explicit static operator
        public static RectF32 operator&(RectF32 a, RectF32 b)
        {
            return a.Intersection(b);
        }

        public bool Intersects(RectF32 rect)
        {
            // Rectangles that only touch along an edge do not intersect, since their intersection
            // is the zero rectangle.
            return !Intersection(rect).IsEmpty();
        }

        // returns an X, Y value indicating the shortest distance between this and the supplied point in either direction
        public PointF32 DistanceTo(PointF32 pt)
        {
            // Distance is measured per axis, not as a straight line, and is zero on any axis where
            // the point falls within the rectangle's span. For (0,0,10,10) and the point (13,-4)
            // the result is (3,4).
            float distance_x = 0;
            float distance_y = 0;
            if (pt.x > right)
                distance_x = pt.x - right;
            else if (pt.x < left)
                distance_x = left - pt.x;
            if (pt.y > bottom)
                distance_y = pt.y - bottom;
            else if (pt.y < top)
                distance_y = top - pt.y;
            return new PointF32(distance_x, distance_y);
        }

        // a rect that lies within this one should have a negative distance value for the given axis
        public PointF32 DistanceTo(RectF32 rect)
        {
            // Each axis measures the gap between the nearest facing edges and stays zero wherever
            // the spans overlap. For (0,0,10,10) and (15,2,3,3) the result is (5,0).
            float distance_x = 0;
            float distance_y = 0;
            if (rect.left > right)
                distance_x = rect.left - right;
            else if (rect.right < left)
                distance_x = left - rect.right;
            if (rect.top > bottom)
                distance_y = rect.top - bottom;
            else if (rect.bottom < top)
                distance_y = top - rect.bottom;
            return new PointF32(distance_x, distance_y);
        }
    }
}
