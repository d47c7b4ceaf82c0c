namespace AS.flash.utils
{
	/// <summary>
	/// The byte[] constructor turns data into an Atom with Atom.FromObject before wrapping it. The
	/// data getter casts that same atom back to byte[].
	/// </summary>
	public class ByteArray : global::AS.Wrapper
	{
		public ByteArray(byte[] data) : base(global::Common.Actionscript.Atom.FromObject(data)) {}
		public ByteArray(global::Common.Actionscript.Atom asByteArray) : base(asByteArray) {}
		public ByteArray(global::Common.Actionscript.Obj asByteArray) : base(asByteArray) {}
		/// <summary>
		/// Every property reads and writes through GetProperty and SetProperty. Setters convert the
		/// C# value to an Atom explicitly before sending it.
		/// </summary>
		public int bytesAvailable {
			get { return (int)obj.GetProperty(Property.bytesAvailable); }
		}
		public string endian {
			get {
				return (string)obj.GetProperty(Property.endian);
			}
			set {
				obj.SetProperty(Property.endian, (global::Common.Actionscript.Atom)value);
			}
		}
		public int length {
			get {
				return (int)obj.GetProperty(Property.length);
			}
			set {
				obj.SetProperty(Property.length, (global::Common.Actionscript.Atom)value);
			}
		}
		public int objectEncoding {
			get {
				return (int)obj.GetProperty(Property.objectEncoding);
			}
			set {
				obj.SetProperty(Property.objectEncoding, (global::Common.Actionscript.Atom)value);
			}
		}
		public int position {
			get {
				return (int)obj.GetProperty(Property.position);
			}
			set {
				obj.SetProperty(Property.position, (global::Common.Actionscript.Atom)value);
			}
		}
		/// <summary>
		/// Casts the wrapped atom itself, not a property of it, to byte[].
		/// </summary>
		public byte[] data {
			get { return (byte[])obj.atom; }
		}
		public enum Property
		{
			bytesAvailable,
			endian,
			length,
			objectEncoding,
			position,
		}
	}
}
