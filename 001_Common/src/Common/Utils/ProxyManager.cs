using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Common.Utils
{
	// The registry of proxied objects by objID, and the host's entries for pairing native and managed objects.
	public static class ProxyManager
	{
		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateHybridNativeObject")]
		static extern IntPtr NativeCreateHybridObject([MarshalAs(UnmanagedType.LPStr)] string nativeTypeName, long objID);

		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateProxiedNativeObject")]
		static extern IntPtr NativeCreateProxiedNativeObject([MarshalAs(UnmanagedType.LPStr)] string nativeTypeName, [MarshalAs(UnmanagedType.LPStr)] string constructorData);

		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleaseProxiedNativeObject")]
		static extern void NativeReleaseProxiedNativeObject(IntPtr nativeObj);

		public static ProxiedObject GetProxiedObject(long objID)
		{
			lock (sObjects)
			{
				ProxiedObject result;
				return sObjects.TryGetValue(objID, out result) ? result : null;
			}
		}

		public static void RegisterProxiedObject(ProxiedObject obj)
		{
			lock (sObjects)
			{
				sObjects[obj.objID] = obj;
			}
		}

		public static IntPtr CreateHybridObject(string nativeTypeName, long objID)
		{
			return NativeCreateHybridObject(nativeTypeName, objID);
		}

		public static IntPtr CreateProxiedNativeObject(string nativeTypeName, string constructorData)
		{
			return NativeCreateProxiedNativeObject(nativeTypeName, constructorData);
		}

		public static void ReleaseProxiedNativeObject(IntPtr nativeObj)
		{
			NativeReleaseProxiedNativeObject(nativeObj);
		}

		// The host hands a native function for the static delegate field 'methodName' of the type.
		public static void SetProxiedObjectNativeCallback(string assemblyName, string typeName, string methodName, IntPtr callback)
		{
			var type = FindType(assemblyName, typeName);
			var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var field = type.GetField(methodName, flags) ?? type.GetField(char.ToLowerInvariant(methodName[0]) + methodName.Substring(1), flags);
			if (field == null)
			{
				throw new MissingFieldException(typeName, methodName);
			}
			field.SetValue(null, callback != IntPtr.Zero ? Marshal.GetDelegateForFunctionPointer(callback, field.FieldType) : null);
		}

		public static long CreateProxiedManagedObject(string assemblyName, string typeName)
		{
			var obj = (ProxiedObject)Activator.CreateInstance(FindType(assemblyName, typeName), true);
			RegisterProxiedObject(obj);
			return obj.objID;
		}

		public static long CreateManagedObjectForHybrid(IntPtr nativeObj, string assemblyName, string typeName)
		{
			var type = FindType(assemblyName, typeName);
			var obj = (ProxiedObject)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { nativeObj }, null);
			return obj.objID;
		}

		public static void ReleaseProxiedManagedObject(long objID)
		{
			lock (sObjects)
			{
				sObjects.Remove(objID);
			}
		}

		static Type FindType(string assemblyName, string typeName)
		{
			var type = Type.GetType(string.IsNullOrEmpty(assemblyName) ? typeName : typeName + ", " + assemblyName, true);
			return type;
		}

		static Dictionary<long, ProxiedObject> sObjects = new Dictionary<long, ProxiedObject>();
	}
}
