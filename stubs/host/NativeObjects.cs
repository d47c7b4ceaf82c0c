/*
 * Part of the stand-in for the absent native host: the native objects that managed wrappers pair with
 * (widgets, drawing objects, I/O proxies). Each keeps the values its managed side sets; a "getX" function
 * answers what "setX" stored. Later parts of the stand-in give types their own behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public class NativeObject
	{
		public IntPtr handle;
		public string typeName;
		public long objID;
		public string constructorData;
		public readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public override string ToString() { return string.Format("{0} 0x{1:x}", typeName, handle.ToInt64()); }
	}

	public static class NativeObjects
	{
		public static readonly Dictionary<IntPtr, NativeObject> All = new Dictionary<IntPtr, NativeObject>();
		static long sNext = 0x10000;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate IntPtr CreateHybridHandler(IntPtr typeName, long objID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate IntPtr CreateProxiedHandler(IntPtr typeName, IntPtr constructorData);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void ReleaseHandler(IntPtr obj);

		public static NativeObject Create(string typeName, long objID, string constructorData)
		{
			var o = new NativeObject { handle = (IntPtr)(sNext += 16), typeName = typeName, objID = objID, constructorData = constructorData };
			All[o.handle] = o;
			return o;
		}

		public static NativeObject Find(object pointer)
		{
			NativeObject o;
			return pointer is IntPtr && All.TryGetValue((IntPtr)pointer, out o) ? o : null;
		}

		public static void Install()
		{
			Native.Export("CreateHybridNativeObject", new CreateHybridHandler((type, objID) => Create(Native.Utf8(type), objID, null).handle));
			Native.Export("CreateProxiedNativeObject", new CreateProxiedHandler((type, data) => Create(Native.Utf8(type), 0, Native.Utf8(data)).handle));
			Native.Export("ReleaseProxiedNativeObject", new ReleaseHandler(p => All.Remove(p)));
			Bridge.NativeFunction = Call;
		}

		// A native function of a managed class: 'field' is the static delegate field it was called through.
		static object Call(Type type, string field, object[] args)
		{
			var target = args.Length > 0 ? Find(args[0]) : null;
			var stem = field.EndsWith("Callback") ? field.Substring(0, field.Length - "Callback".Length) : field;
			if (target != null && stem.StartsWith("set") && stem.Length > 3)
			{
				target.values[stem.Substring(3)] = args.Length == 2 ? args[1] : (object)args.Skip(1).ToArray();
				return null;
			}
			if (target != null && stem.StartsWith("get") && args.Length == 1)
			{
				object value;
				return target.values.TryGetValue(stem.Substring(3), out value) ? value : null;
			}
			MuseExports.Trace("host", string.Format("native {0}.{1} has no stand-in", type.Name, field));
			return null;
		}
	}
}
