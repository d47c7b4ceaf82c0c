/*
 * Defines two mutable 2D point structs: Point32 with integer coordinates and PointF32 with
 * single-precision ones. Both compare by exact field equality and hash by mixing each coordinate
 * with fixed constants in unchecked arithmetic. PointF32 also acts as a vector: its operators,
 * Offset, length and distance members return new values. Set, SetZero and the indexer change the
 * point in place. No state is shared, and calls need no particular order.
 */
namespace Common.Geometry
{
	using System;

	/// <summary>
	/// A 32bit integer 2D point
	/// </summary>
	public struct Point32
	{
		/// <summary>
		/// Fields are public and mutable, so changing a copy of the struct leaves the original
		/// unchanged.
		/// </summary>
		public Int32 x, y;

		public Point32(Int32 x, Int32 y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			// Example: new Point32(3, -1) gives "Point32 [x:3 y:-1]".
			return GetType().Name + " [x:" + x + " y:" + y + "]";
		}

		public override Boolean Equals(Object obj)
		{
			Boolean eq = false;
			// Null or any other type, including a PointF32 with the same values, compares unequal.
			if (obj is Point32) {
				var pt = (Point32)obj;
				eq = (pt.x == x && pt.y == y);
			}
			return eq;
		}

		public override Int32 GetHashCode()
		{
			// Each coordinate is XORed with a constant and the results are multiplied unchecked,
			// so overflow wraps instead of throwing. Because multiplication commutes, swapped
			// points such as (1,2) and (2,1) get the same hash.
			return unchecked(-2128831035 * (16777619 ^ x) * (16777619 ^ y));
		}
	}

	public struct PointF32
	{
		public Single x;
		public Single y;

		public PointF32(Single x, Single y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return string.Format("{0} [x:{1} y:{2}]", GetType().Name, x, y);
		}

		public override Int32 GetHashCode()
		{
			// Uses the same mixing as Point32, applied to each float's own hash code.
			return unchecked(-2128831035 * (16777619 ^ x.GetHashCode()) * (16777619 ^ y.GetHashCode()));
		}

		public override Boolean Equals(Object obj)
		{
			Boolean eq = false;
			if (obj is PointF32) {
				var pt = (PointF32)obj;
				// Uses float ==, so a point with a NaN coordinate is unequal even to itself.
				eq = (pt.x == x && pt.y == y);
			}
			return eq;
		}

		//! Equality
		public static Boolean operator ==(PointF32 a, PointF32 b) { return a.x == b.x && a.y == b.y; }
		//! Inequality
		public static Boolean operator !=(PointF32 a, PointF32 b) { return a.x != b.x || a.y != b.y; }

		//! Set the point to (x,y).
		public void Set(Single x, Single y)
		{
			this.x = x;
			this.y = y;
		}

		//! Set this point to all zeros.
		public void SetZero()
		{ Set(0f, 0f); }
		//! Returns true if the point is zero
		public Boolean isZero { get { return (x == 0 && y == 0); } }

		public PointF32 Offset(PointF32 offset)
		{
			// Returns a new point and leaves this one unchanged; for example, (1,2) offset by
			// (3,4) gives (4,6).
			return new PointF32(x + offset.x, y + offset.y);
		}

		public PointF32 Offset(Single offsetX, Single offsetY)
		{
			return new PointF32(x + offsetX, y + offsetY);
		}

		// Add vectors component-wise.
		public static PointF32 operator +(PointF32 a, PointF32 b) { return new PointF32(a.x + b.x, a.y + b.y); }
		// Add vectors single value.
		public static PointF32 operator +(PointF32 a, Single b) { return new PointF32(a.x + b, a.y + b); }

		// Subtract vectors component-wise.
		public static PointF32 operator -(PointF32 a, PointF32 b) { return new PointF32(a.x - b.x, a.y - b.y); }
		// Subtract vectors by single value.
		public static PointF32 operator -(PointF32 a, Single b) { return new PointF32(a.x - b, a.y - b); }

		// Multiply vectors component-wise.
		public static PointF32 operator *(PointF32 a, PointF32 b) { return new PointF32(a.x * b.x, a.y * b.y); }
		// Multiply vector by single value.
		public static PointF32 operator *(PointF32 a, Single b) { return new PointF32(a.x * b, a.y * b); }

		// Divide vectors component-wise.
		public static PointF32 operator /(PointF32 a, PointF32 b) { return new PointF32(a.x / b.x, a.y / b.y); }
		// Divide vector by single value.
		public static PointF32 operator /(PointF32 a, Single b) { return new PointF32(a.x / b, a.y / b); }

		//! Negate this vector.
		public static PointF32 operator -(PointF32 a) { return new PointF32(-a.x, -a.y); }
		//! Read from and write to an indexed element.
		public Single this[Int32 idx] {
			// Index 0 reads x, and every other index, including negative ones, reads y with no
			// range check.
			get { return idx == 0 ? x : y; }
			set {
				// Likewise, a write to any index but 0 goes to y.
				if (idx == 0) {
					x = value;
				}
				else { 
					y = value;
				}
			}
		}
		//! Get the length of this vector (the norm).
		public Single length { get { return (Single)Math.Sqrt(lengthSquared); } }
		//! Get the length squared.
		public Single lengthSquared { get { return x * x + y * y; } }

		//! Distance between points
		public Single DistanceTo(PointF32 pt) {
			// Computed in double by Math.Sqrt, then narrowed to Single; for example, (0,0) to
			// (3,4) gives 5.
			return (Single)Math.Sqrt(DistanceToSquared(pt)); }
		//! Distance between points (squared)
		public Single DistanceToSquared(PointF32 pt) {
			// The order of subtraction doesn't matter, because both differences are squared.
			var a = pt.y - y;
			var b = pt.x - x;
			return b * b + a * a; }

		//! Perform the dot product operation.
		public Single Dot(PointF32 pt) { return pt.x * x + pt.y * y; }
	}     
}
