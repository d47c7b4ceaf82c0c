/*
 * Part of the stand-in for the absent script engine: the player's exported functions ("adbeape.dll"),
 * answered from Runtime. Out parameters arrive as pointers; a member that throws leaves its error for
 * APEPlayerRetrieveException, as the real player does.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost.Engine
{
	static class Player
	{
		public static readonly IntPtr Handle = (IntPtr)0x1000;
		const ulong kNone = 0, kInvalidArgument = 7;
		static object sPendingException;
		static bool sHasPendingException;

		enum AtomKind { Undefined, Null, Boolean, Int, Number, String, Object }

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong A1(IntPtr player, IntPtr a);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong A2(IntPtr player, IntPtr a, IntPtr b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong A3(IntPtr player, IntPtr a, IntPtr b, IntPtr c);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong AInt(IntPtr player, int value, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong ANumber(IntPtr player, double value, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong ABool(IntPtr player, byte value, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong ABuffer(IntPtr player, IntPtr atom, IntPtr buffer, int length, IntPtr outLength);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong AFromBytes(IntPtr player, IntPtr data, int length, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong AFromUtf16(IntPtr player, IntPtr utf16, int length, int isStatic, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong ACall(IntPtr player, IntPtr obj, IntPtr name, uint argc, IntPtr argv, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong ACreate(IntPtr player, IntPtr name, uint argc, IntPtr argv, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate ulong AEnumerate(IntPtr player, IntPtr obj, IntPtr propertyID, int getValue, IntPtr outAtom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate byte ARetrieve(IntPtr player, IntPtr exceptionAtom);

		static object V(IntPtr atom) { return Runtime.FromAtom(atom); }
		static void Out(IntPtr p, object value) { Marshal.WriteIntPtr(p, Runtime.ToAtom(value)); }

		// Runs a player call; a script error is kept for APEPlayerRetrieveException.
		static ulong Run(Action body)
		{
			try
			{
				body();
				return kNone;
			}
			catch (ScriptException e)
			{
				sPendingException = e.Value;
				sHasPendingException = true;
				return kNone;
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine("player: " + e.Message);
				return kInvalidArgument;
			}
		}

		static object[] Args(IntPtr argv, uint argc)
		{
			return Enumerable.Range(1, (int)argc).Select(i => V(Marshal.ReadIntPtr(argv, i * IntPtr.Size))).ToArray();
		}

		public static void Install()
		{
			Native.Export("APEAtomGetType", new A2((p, atom, outKind) => Run(() => Marshal.WriteInt32(outKind, (int)Kind(V(atom))))));
			Native.Export("APEAtomToUTF16", new ABuffer((p, atom, buffer, capacity, outLength) => Run(() =>
			{
				var text = Runtime.ToStringValue(V(atom));
				Native.WriteUtf16(text, buffer, capacity);
				Marshal.WriteInt32(outLength, text.Length);
			})));
			Native.Export("APEAtomToInt", new A2((p, atom, outValue) => Run(() => Marshal.WriteInt32(outValue, Runtime.ToInt(V(atom))))));
			Native.Export("APEAtomToNumber", new A2((p, atom, outValue) => Run(() => Marshal.WriteInt64(outValue, BitConverter.DoubleToInt64Bits(Runtime.ToNumber(V(atom)))))));
			Native.Export("APEAtomToBool", new A2((p, atom, outValue) => Run(() => Marshal.WriteByte(outValue, (byte)(Runtime.ToBoolean(V(atom)) ? 1 : 0)))));
			Native.Export("APEAtomToBytes", new ABuffer((p, atom, buffer, capacity, outLength) => Run(() =>
			{
				var bytes = V(atom) as ByteArrayObject;
				if (bytes == null) throw new ScriptException(new ErrorObject("TypeError", "not a ByteArray"));
				if (buffer != IntPtr.Zero) Marshal.Copy(bytes.data.ToArray(), 0, buffer, Math.Min(capacity, bytes.data.Count));
				Marshal.WriteInt32(outLength, bytes.data.Count);
			})));
			Native.Export("APEAtomFromUTF16", new AFromUtf16((p, utf16, length, isStatic, outAtom) => Run(() => Out(outAtom, Marshal.PtrToStringUni(utf16, length)))));
			Native.Export("APEAtomFromInt", new AInt((p, value, outAtom) => Run(() => Out(outAtom, value))));
			Native.Export("APEAtomFromNumber", new ANumber((p, value, outAtom) => Run(() => Out(outAtom, value))));
			Native.Export("APEAtomFromBool", new ABool((p, value, outAtom) => Run(() => Out(outAtom, value != 0))));
			Native.Export("APEAtomFromBytes", new AFromBytes((p, data, length, outAtom) => Run(() =>
			{
				var bytes = new byte[length];
				if (length > 0) Marshal.Copy(data, bytes, 0, length);
				Out(outAtom, new ByteArrayObject(bytes));
			})));
			Native.Export("APEAtomGetNull", new A1((p, outAtom) => Run(() => Out(outAtom, null))));
			Native.Export("APEAtomGetUndefined", new A1((p, outAtom) => Run(() => Out(outAtom, Undefined.Value))));
			// Handles are never reused, so retain and release only check the handle.
			Native.Export("APEAtomRetain", new A1((p, atom) => Run(() => V(atom))));
			Native.Export("APEAtomRelease", new A1((p, atom) => Run(() => V(atom))));

			Native.Export("APEObjectGetClassObject", new A2((p, name, outAtom) => Run(() =>
			{
				var cls = Runtime.FindClass(Runtime.ToStringValue(V(name)));
				if (cls == null) throw new ScriptException(new ErrorObject("ReferenceError", "class not found: " + Runtime.ToStringValue(V(name))));
				Out(outAtom, cls);
			})));
			Native.Export("APEObjectGetClassName", new A2((p, obj, outAtom) => Run(() =>
			{
				var o = V(obj);
				Out(outAtom, o is ASObject ? ((ASObject)o).className : o == null ? "null" : o is Undefined ? "void" : o is string ? "String" : o is bool ? "Boolean" : o is int ? "int" : "Number");
			})));
			Native.Export("APEObjectCreate", new ACreate((p, name, argc, argv, outAtom) => Run(() => Out(outAtom, Runtime.Construct(Runtime.ToStringValue(V(name)), Args(argv, argc))))));
			Native.Export("APEObjectGetPropertyFlags", new A3((p, obj, name, outFlags) => Run(() => Marshal.WriteInt32(outFlags, (int)Runtime.GetPropertyFlags(V(obj), V(name))))));
			Native.Export("APEObjectGetProperty", new A3((p, obj, name, outAtom) => Run(() => Out(outAtom, Runtime.GetProperty(V(obj), V(name))))));
			Native.Export("APEObjectPutProperty", new A3((p, obj, name, value) => Run(() => Runtime.SetProperty(V(obj), V(name), V(value)))));
			Native.Export("APEObjectDeleteProperty", new A3((p, obj, name, outDeleted) => Run(() => Marshal.WriteByte(outDeleted, (byte)(Runtime.DeleteProperty(V(obj), V(name)) ? 1 : 0)))));
			Native.Export("APEObjectInvokeMethod", new ACall((p, obj, name, argc, argv, outAtom) => Run(() => Out(outAtom, Runtime.Invoke(V(obj), Runtime.ToStringValue(V(name)), Args(argv, argc))))));
			Native.Export("APEObjectEnumerate", new AEnumerate((p, obj, propertyID, getValue, outAtom) => Run(() =>
			{
				var o = V(obj);
				var names = Runtime.EnumerableNames(o);
				var index = Math.Max(0, Marshal.ReadInt32(propertyID));
				if (index >= names.Count)
				{
					Marshal.WriteInt32(propertyID, -1);
					Out(outAtom, Undefined.Value);
					return;
				}
				Marshal.WriteInt32(propertyID, index + 1 < names.Count ? index + 1 : -1);
				Out(outAtom, getValue != 0 ? Runtime.GetProperty(o, names[index]) : names[index]);
			})));
			Native.Export("APEPlayerRetrieveException", new ARetrieve((p, exceptionAtom) =>
			{
				if (!sHasPendingException) return 0;
				sHasPendingException = false;
				Marshal.WriteIntPtr(exceptionAtom, Runtime.ToAtom(sPendingException));
				return 1;
			}));
		}

		static AtomKind Kind(object v)
		{
			if (v == null) return AtomKind.Null;
			if (v is Undefined) return AtomKind.Undefined;
			if (v is bool) return AtomKind.Boolean;
			if (v is int) return AtomKind.Int;
			if (v is double) return AtomKind.Number;
			if (v is string) return AtomKind.String;
			return AtomKind.Object;
		}
	}
}
