using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Common.Utils
{
	// A managed object that native code reaches by its objID. Native code calls back into managed code through the
	// static XxxCallback(long objID, ...) methods that SetManagedCallback hands it, one per XxxDelegate.
	public abstract class ProxiedObject
	{
		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
		static extern void RegisterManagedCallback([MarshalAs(UnmanagedType.LPStr)] string assemblyName, [MarshalAs(UnmanagedType.LPStr)] string typeName, [MarshalAs(UnmanagedType.LPStr)] string callbackName, IntPtr callback);

		protected ProxiedObject()
		{
			objID = Interlocked.Increment(ref sNextObjID);
		}

		public long objID { get; private set; }

		// delegateType is a nested XxxDelegate; its static XxxCallback in the same declaring type is handed to the host.
		public static void SetManagedCallback(Type delegateType)
		{
			var declaringType = delegateType.DeclaringType;
			var callbackName = delegateType.Name.Replace("Delegate", "Callback");
			var method = declaringType.GetMethod(callbackName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
			{
				throw new MissingMethodException(declaringType.FullName, callbackName);
			}
			var callback = Delegate.CreateDelegate(delegateType, method);
			lock (sCallbacks)
			{
				sCallbacks.Add(callback);
			}
			RegisterManagedCallback(declaringType.Assembly.GetName().Name, declaringType.FullName, callbackName, Marshal.GetFunctionPointerForDelegate(callback));
		}

		static long sNextObjID;
		// Keeps every delegate handed to native code alive for the life of the process.
		static List<Delegate> sCallbacks = new List<Delegate>();
	}
}
