/*
 * Part of the stand-in for the absent native host: delegate types made at run time for native forwarders
 * (see Bridge.NativeFunctionPointer): the same signature and marshalling, with a text buffer as a pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;

namespace MuseHost
{
	static class DelegateTypes
	{
		static readonly ModuleBuilder sModule = AppDomain.CurrentDomain
			.DefineDynamicAssembly(new AssemblyName("MuseHostDelegates"), AssemblyBuilderAccess.Run).DefineDynamicModule("MuseHostDelegates");
		static readonly Dictionary<Type, Type> sMade = new Dictionary<Type, Type>();

		public static Type WithPointers(Type delegateType)
		{
			Type made;
			if (sMade.TryGetValue(delegateType, out made)) return made;
			var invoke = delegateType.GetMethod("Invoke");
			var ps = invoke.GetParameters();
			var tb = sModule.DefineType("Host_" + delegateType.FullName.Replace('.', '_').Replace('+', '_'),
				TypeAttributes.Sealed | TypeAttributes.Public, typeof(MulticastDelegate));
			tb.SetCustomAttribute(new CustomAttributeBuilder(typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new[] { typeof(CallingConvention) }), new object[] { CallingConvention.Cdecl }));
			var ctor = tb.DefineConstructor(MethodAttributes.RTSpecialName | MethodAttributes.HideBySig | MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) });
			ctor.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
			var types = ps.Select(p => p.ParameterType == typeof(StringBuilder) ? typeof(IntPtr) : p.ParameterType).ToArray();
			var mb = tb.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual, invoke.ReturnType, types);
			mb.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
			CopyMarshalAs(invoke.ReturnParameter, mb.DefineParameter(0, ParameterAttributes.Retval, null));
			for (int i = 0; i < ps.Length; i++)
			{
				var pb = mb.DefineParameter(i + 1, ps[i].Attributes, ps[i].Name);
				if (ps[i].ParameterType != typeof(StringBuilder)) CopyMarshalAs(ps[i], pb);
			}
			return sMade[delegateType] = tb.CreateType();
		}

		static void CopyMarshalAs(ParameterInfo from, ParameterBuilder to)
		{
			var attr = from.GetCustomAttributes(typeof(MarshalAsAttribute), false).Cast<MarshalAsAttribute>().FirstOrDefault();
			if (attr == null) return;
			var ctor = typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) });
			var fields = new List<FieldInfo>();
			var values = new List<object>();
			if (attr.Value == UnmanagedType.LPArray)
			{
				fields.Add(typeof(MarshalAsAttribute).GetField("SizeParamIndex")); values.Add(attr.SizeParamIndex);
			}
			to.SetCustomAttribute(new CustomAttributeBuilder(ctor, new object[] { attr.Value }, fields.ToArray(), values.ToArray()));
		}
	}
}
