namespace AS.flash.geom
{
	/// <summary>
	/// The constructor hands x, y, width and height to the host in that order. Every getter asks
	/// the host again and keeps no local copy.
	/// </summary>
	public class Rectangle : global::AS.Wrapper
	{
		public Rectangle(float x, float y, float width, float height) : base(new object[] { x, y, width, height }) {}
		public float x {
			get {
				return (float)(double)obj.GetProperty(Property.x);
			}
		}
		public float y {
			get {
				return (float)(double)obj.GetProperty(Property.y);
			}
		}
		public float width {
			get {
				return (float)(double)obj.GetProperty(Property.width);
			}
		}
		public float height {
			get {
				return (float)(double)obj.GetProperty(Property.height);
			}
		}
		public float left {
			get {
				return (float)(double)obj.GetProperty(Property.left);
			}
		}
		public float top {
			get {
				return (float)(double)obj.GetProperty(Property.top);
			}
		}
		public float right {
			get {
				return (float)(double)obj.GetProperty(Property.right);
			}
		}
		public float bottom {
			get {
				return (float)(double)obj.GetProperty(Property.bottom);
			}
		}
		/// <summary>
		/// Reads x, y, width and height, so one conversion makes four host property reads.
		/// </summary>
		public static implicit operator global::Common.Geometry.RectF32 (global::AS.flash.geom.Rectangle r) { return new global::Common.Geometry.RectF32(r.x, r.y, r.width, r.height); }
		/// <summary>
		/// Passes r.l, r.t, r.w and r.h as the constructor's x, y, width and height, which creates
		/// a new host rectangle.
		/// </summary>
		public static implicit operator global::AS.flash.geom.Rectangle (global::Common.Geometry.RectF32 r) { return new global::AS.flash.geom.Rectangle(r.l, r.t, r.w, r.h); }
		public enum Property
		{
			x,
			y,
			width,
			height,
			left,
			top,
			right,
			bottom,
		}
	}
}
