using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.Actionscript
{
	// A managed handle to a player atom. The handle is retained while the Atom lives and released by Dispose;
	// one script object is always the same handle, so atom can serve as its identity.
	public class Atom : IDisposable
	{
		#region Player Functions
		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomGetType(IntPtr playerRef, IntPtr atomRef, out AtomKind kind);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomToUTF16(IntPtr playerRef, IntPtr atomRef, IntPtr utf16Buffer, int bufferLength, out int length);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomToInt(IntPtr playerRef, IntPtr atomRef, out int value);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomToNumber(IntPtr playerRef, IntPtr atomRef, out double value);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomToBool(IntPtr playerRef, IntPtr atomRef, [MarshalAs(UnmanagedType.U1)] out bool value);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomToBytes(IntPtr playerRef, IntPtr atomRef, byte[] buffer, int bufferLength, out int length);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomFromUTF16(IntPtr playerRef, IntPtr utf16Value, int length, bool isStatic, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomFromInt(IntPtr playerRef, int value, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomFromNumber(IntPtr playerRef, double value, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomFromBool(IntPtr playerRef, [MarshalAs(UnmanagedType.U1)] bool value, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomFromBytes(IntPtr playerRef, byte[] data, int length, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomGetNull(IntPtr playerRef, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomGetUndefined(IntPtr playerRef, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomRetain(IntPtr playerRef, IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Player.Error APEAtomRelease(IntPtr playerRef, IntPtr atomRef);
		#endregion

		public enum AtomKind
		{
			Undefined,
			Null,
			Boolean,
			Int,
			Number,
			String,
			Object,
		}

		public Atom(IntPtr atom)
		{
			this.atom = atom;
			Player.Check(APEAtomRetain(Player.GetPlayer(), atom));
			lock (sLocker)
			{
				int count;
				sLocker.TryGetValue(atom, out count);
				sLocker[atom] = count + 1;
			}
		}

		~Atom()
		{
			Dispose(false);
		}

		public IntPtr atom { get; private set; }

		public AtomKind kind
		{
			get
			{
				AtomKind result;
				Player.Check(APEAtomGetType(Player.GetPlayer(), atom, out result));
				return result;
			}
		}

		public bool IsNullOrUndefined()
		{
			var k = kind;
			return k == AtomKind.Null || k == AtomKind.Undefined;
		}

		// The managed type that GetObject answers; null and undefined answer Obj, so a method lookup by types never meets a null Type.
		public Type atomType
		{
			get
			{
				switch (kind)
				{
					case AtomKind.Boolean:	return typeof(bool);
					case AtomKind.Int:		return typeof(int);
					case AtomKind.Number:	return typeof(double);
					case AtomKind.String:	return typeof(string);
					default:				return typeof(Obj);
				}
			}
		}

		public object GetObject()
		{
			switch (kind)
			{
				case AtomKind.Boolean:	return (bool)this;
				case AtomKind.Int:		return (int)this;
				case AtomKind.Number:	return (double)this;
				case AtomKind.String:	return (string)this;
				case AtomKind.Object:	return new Obj(atom);
				default:				return null;
			}
		}

		public override string ToString()
		{
			return (string)this;
		}

		public static Atom GetNull()
		{
			IntPtr result;
			Player.Check(APEAtomGetNull(Player.GetPlayer(), out result));
			return new Atom(result);
		}

		public static Atom GetUndefined()
		{
			IntPtr result;
			Player.Check(APEAtomGetUndefined(Player.GetPlayer(), out result));
			return new Atom(result);
		}

		public static Atom FromObject(object value)
		{
			IntPtr result = IntPtr.Zero;
			var player = Player.GetPlayer();
			if (value == null)				return GetNull();
			if (value is Atom)				return (Atom)value;
			if (value is Obj)				return ((Obj)value).atom;
			if (value is AS.Wrapper)		return ((AS.Wrapper)value).obj != null ? ((AS.Wrapper)value).obj.atom : GetNull();
			if (value is Enum)				return EnumUtils.StringValue((Enum)value);
			if (value is string)			return (string)value;
			if (value is bool)				Player.Check(APEAtomFromBool(player, (bool)value, out result));
			else if (value is int || value is short || value is byte || value is sbyte || value is ushort)
											Player.Check(APEAtomFromInt(player, Convert.ToInt32(value), out result));
			else if (value is uint || value is long || value is ulong || value is float || value is double || value is decimal)
											Player.Check(APEAtomFromNumber(player, Convert.ToDouble(value), out result));
			else if (value is byte[])		Player.Check(APEAtomFromBytes(player, (byte[])value, ((byte[])value).Length, out result));
			else if (value is char)			return value.ToString();
			else							throw new ArgumentException("No atom for a value of type " + value.GetType().FullName);
			return new Atom(result);
		}

		public static void DumpLocker()
		{
			lock (sLocker)
			{
				Trace.WriteLine(string.Format("{0} locked atoms", sLocker.Count), "Atom");
				foreach (var entry in sLocker.OrderBy(e => e.Key.ToInt64()))
				{
					Trace.WriteLine(string.Format("  0x{0:x} x{1}", entry.Key.ToInt64(), entry.Value), "Atom");
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!mDisposed)
			{
				mDisposed = true;
				lock (sLocker)
				{
					int count;
					if (sLocker.TryGetValue(atom, out count))
					{
						if (count > 1) sLocker[atom] = count - 1;
						else sLocker.Remove(atom);
					}
				}
				if (Player.IsPlayerRunning())
				{
					Player.RunOnAPEThread(() => APEAtomRelease(Player.GetPlayer(), atom));
				}
			}
		}

		#region Conversions
		public static explicit operator string(Atom a)
		{
			if (a == null) return null;
			var player = Player.GetPlayer();
			if (a.IsNullOrUndefined()) return null;
			int length;
			Player.Check(APEAtomToUTF16(player, a.atom, IntPtr.Zero, 0, out length));
			var buffer = Marshal.AllocHGlobal((length + 1) * 2);
			try
			{
				Player.Check(APEAtomToUTF16(player, a.atom, buffer, length + 1, out length));
				return Marshal.PtrToStringUni(buffer, length);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		public static explicit operator double(Atom a)
		{
			double result;
			Player.Check(APEAtomToNumber(Player.GetPlayer(), a.atom, out result));
			return result;
		}

		public static explicit operator int(Atom a)
		{
			int result;
			Player.Check(APEAtomToInt(Player.GetPlayer(), a.atom, out result));
			return result;
		}

		public static explicit operator bool(Atom a)
		{
			bool result;
			Player.Check(APEAtomToBool(Player.GetPlayer(), a.atom, out result));
			return result;
		}

		public static explicit operator byte[](Atom a)
		{
			int length;
			Player.Check(APEAtomToBytes(Player.GetPlayer(), a.atom, null, 0, out length));
			var result = new byte[length];
			Player.Check(APEAtomToBytes(Player.GetPlayer(), a.atom, result, length, out length));
			return result;
		}

		public static explicit operator Obj(Atom a)
		{
			return (a == null || a.IsNullOrUndefined()) ? null : new Obj(a.atom);
		}

		public static implicit operator Atom(string value)
		{
			if (value == null) return GetNull();
			IntPtr result;
			var utf16 = Marshal.StringToHGlobalUni(value);
			try
			{
				Player.Check(APEAtomFromUTF16(Player.GetPlayer(), utf16, value.Length, false, out result));
			}
			finally
			{
				Marshal.FreeHGlobal(utf16);
			}
			return new Atom(result);
		}

		public static implicit operator Atom(int value)		{ return FromObject(value); }
		public static implicit operator Atom(bool value)	{ return FromObject(value); }
		public static implicit operator Atom(double value)	{ return FromObject(value); }
		#endregion

		bool mDisposed;
		static Dictionary<IntPtr, int> sLocker = new Dictionary<IntPtr, int>();
	}
}
