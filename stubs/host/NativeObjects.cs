/*
 * Part of the stand-in for the absent native host: the native objects that managed wrappers pair with
 * (widgets, drawing objects, I/O proxies), by handle; Toolkit.cs gives them their behaviour.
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
		public NativeObject parent;
		public readonly List<NativeObject> children = new List<NativeObject>();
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
			lock (All)
			{
				var o = new NativeObject { handle = (IntPtr)(sNext += 16), typeName = typeName, objID = objID, constructorData = constructorData };
				All[o.handle] = o;
				return o;
			}
		}

		public static NativeObject Find(object pointer)
		{
			NativeObject o;
			lock (All) return pointer is IntPtr && All.TryGetValue((IntPtr)pointer, out o) ? o : null;
		}

		public static void Install()
		{
			Native.Export("CreateHybridNativeObject", new CreateHybridHandler((type, objID) => Create(Native.Utf8(type), objID, null).handle));
			Native.Export("CreateProxiedNativeObject", new CreateProxiedHandler((type, data) => Create(Native.Utf8(type), 0, Native.Utf8(data)).handle));
			Native.Export("ReleaseProxiedNativeObject", new ReleaseHandler(p => { lock (All) All.Remove(p); }));
		}
	}
}
