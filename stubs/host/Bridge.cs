/*
 * Part of the stand-in for the absent native host: what the host does with the managed parts. It loads
 * them and calls their entry points by reflection (as CLR hosting does), keeps the callback tables they
 * register, pushes its native functions into their static delegate fields and calls back into them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using MuseHost.Engine;

namespace MuseHost
{
	public static class Bridge
	{
		// Part name (assembly name) -> the callback table it registered.
		public static readonly Dictionary<string, object> Tables = new Dictionary<string, object>();
		public static readonly List<Assembly> Parts = new List<Assembly>();
		public static readonly List<string> DataTypes = new List<string>();
		// "Type.CallbackName" -> the managed callback that SetManagedCallback handed over.
		public static readonly Dictionary<string, IntPtr> ManagedCallbacks = new Dictionary<string, IntPtr>();
		static Type sRegisteringType;
		static string sRegisteringPart;

		public static readonly string[][] EntryPoints =
		{
			new[] { "Muse", "Muse.Program", "Init" },
			new[] { "Common", "Common.CommonInit", "Init" },
			new[] { "MuseCore", "MuseCore.MuseCore", "Init" },
			new[] { "MuseUI", "MuseUI.MuseUI", "MuseUIEntryPoint" },
			new[] { "TestAssembly", "TestAssembly.TestAssembly", "TestEntryPoint" },
		};

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void RegisterCallbacksHandler(IntPtr table, int size);

		public static void Install()
		{
			Native.Export("RegisterCallbacks", new RegisterCallbacksHandler((table, size) =>
			{
				// The table's struct is the parameter type of the registering class's own RegisterCallbacks import.
				var import = sRegisteringType.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
					.First(m => m.Name == "RegisterCallbacks" && m.GetParameters().Length == 2);
				var structType = import.GetParameters()[0].ParameterType.GetElementType();
				if (Marshal.SizeOf(structType) != size) throw new InvalidOperationException("callback table of the wrong size from " + sRegisteringPart);
				Tables[sRegisteringPart] = Marshal.PtrToStructure(table, structType);
			}));
		}

		// Loads every part found beside the host and calls its entry point with arg (Program) or its assembly name.
		public static void Start(string directory, string arg)
		{
			foreach (var entry in EntryPoints)
			{
				var file = Path.Combine(directory, entry[0] + ".dll");
				if (!File.Exists(file))
				{
					Console.WriteLine("part {0}: not in the build, skipped", entry[0]);
					continue;
				}
				var assembly = Assembly.LoadFrom(file);
				Parts.Add(assembly);
				Runtime.RegisterClasses(assembly);
				var type = assembly.GetType(entry[1], false);
				if (type == null)
				{
					Console.WriteLine("part {0}: {1} not in the build yet, skipped", entry[0], entry[1]);
					continue;
				}
				sRegisteringType = type;
				sRegisteringPart = entry[0];
				var method = type.GetMethod(entry[2], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
				method.Invoke(null, new object[] { entry[0] == "Muse" ? arg : entry[0] });
				// The assemblies a part brings in get the host's native functions.
				foreach (var referenced in assembly.GetReferencedAssemblies().Select(Assembly.Load).Concat(new[] { assembly }))
					if (Path.GetDirectoryName(referenced.Location) == Path.GetDirectoryName(file))
						PushNativeFunctions(referenced);
			}
			var registerDataTypes = Callback("Common", "registerPlatformDataTypes");
			if (registerDataTypes != null) registerDataTypes.DynamicInvoke();
		}

		public static object Table(string part) { object t; return Tables.TryGetValue(part, out t) ? t : null; }

		public static Delegate Callback(string part, string name)
		{
			var table = Table(part);
			var field = table != null ? table.GetType().GetField(name) : null;
			return field != null ? (Delegate)field.GetValue(table) : null;
		}

		#region Native functions in managed fields
		static readonly HashSet<Assembly> sPushed = new HashSet<Assembly>();
		// Answers a native function called through a static delegate field: (declaring type, field, args) -> result.
		public static Func<Type, string, object[], object> NativeFunction = (type, field, args) => null;

		// Every static field xxx of a delegate type XxxDelegate gets a host function of that exact type.
		static void PushNativeFunctions(Assembly assembly)
		{
			if (!sPushed.Add(assembly) || Callback("Muse", "setProxiedObjectNativeCallback") == null) return;
			var set = Callback("Muse", "setProxiedObjectNativeCallback");
			foreach (var type in SafeTypes(assembly))
				foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var ft = field.FieldType;
					if (!typeof(Delegate).IsAssignableFrom(ft) || !ft.Name.EndsWith("Delegate")) continue;
					var stem = ft.Name.Substring(0, ft.Name.Length - "Delegate".Length);
					if (stem.Length == 0 || field.Name != char.ToLowerInvariant(stem[0]) + stem.Substring(1)) continue;
					var pointer = NativeFunctionPointer(type, field);
					if (pointer != IntPtr.Zero)
						set.DynamicInvoke(assembly.GetName().Name, type.FullName, field.Name, pointer);
				}
		}

		static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		static IntPtr NativeFunctionPointer(Type type, FieldInfo field)
		{
			var invoke = field.FieldType.GetMethod("Invoke");
			var ps = invoke.GetParameters();
			// Mono cannot make a native entry for a delegate with a UTF-16 StringBuilder: such a field gets a
			// native forwarder to a host delegate whose buffer is a plain pointer.
			var textBuffer = ps.Any(p => p.ParameterType == typeof(StringBuilder));
			var handlerType = textBuffer ? DelegateTypes.WithPointers(field.FieldType) : field.FieldType;
			var parameters = handlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			var array = Expression.Variable(typeof(object[]), "args");
			var result = Expression.Variable(typeof(object), "result");
			var body = new List<Expression>
			{
				Expression.Assign(array, Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))))),
				Expression.Assign(result, Expression.Invoke(Expression.Constant(NativeFunctionCall), Expression.Constant(type), Expression.Constant(field.Name), array, Expression.Constant(handlerType.GetMethod("Invoke").ReturnType))),
			};
			for (int i = 0; i < parameters.Length; i++)
				if (parameters[i].IsByRef)
					body.Add(Expression.Assign(parameters[i], Expression.Convert(Expression.ArrayIndex(array, Expression.Constant(i)), parameters[i].Type)));
			var returnType = handlerType.GetMethod("Invoke").ReturnType;
			body.Add(returnType == typeof(void) ? (Expression)Expression.Empty() : Expression.Convert(result, returnType));
			var handler = Expression.Lambda(handlerType, Expression.Block(returnType, new[] { array, result }, body), parameters).Compile();
			return textBuffer ? Native.Forwarder(handler) : Native.Pointer(handler);
		}

		static readonly Func<Type, string, object[], Type, object> NativeFunctionCall = (type, field, args, returnType) =>
		{
			var value = NativeFunction(type, field, args);
			if (returnType == typeof(void)) return null;
			if (value == null && returnType.IsValueType) return Activator.CreateInstance(returnType);
			return returnType.IsEnum && value != null && !returnType.IsInstanceOfType(value) ? Enum.ToObject(returnType, value) : value;
		};
		#endregion

		#region Calls into managed code
		// What the player does to call a managed static by name: Program's callMethod.
		public static object CallMethod(string typeName, string method, params object[] args)
		{
			var handled = TryCallMethod(typeName, method, args, out var result);
			if (!handled) throw new ScriptException(new ErrorObject("ReferenceError", string.Format("{0}.{1} was not handled", typeName, method)));
			return result;
		}

		public static bool TryCallMethod(string typeName, string method, object[] args, out object result)
		{
			var callMethod = Callback("Muse", "callMethod");
			var atoms = args.Select(Runtime.ToAtom).ToArray();
			var call = new object[] { typeName, method, atoms, atoms.Length, IntPtr.Zero };
			var handled = (bool)callMethod.DynamicInvoke(call);
			var ret = (IntPtr)call[4];
			result = ret != IntPtr.Zero ? Runtime.FromAtom(ret) : Undefined.Value;
			return handled;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void RegisterManagedCallbackHandler(IntPtr assemblyName, IntPtr typeName, IntPtr callbackName, IntPtr callback);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void RegisterDataTypeHandler(IntPtr name);

		public static void InstallRegistrations()
		{
			Native.Export("RegisterManagedCallback", new RegisterManagedCallbackHandler((asm, type, name, fn) =>
			{
				lock (ManagedCallbacks) ManagedCallbacks[Native.Utf8(type) + "." + Native.Utf8(name)] = fn;
			}));
			Native.Export("RegisterCustomDataType", new RegisterDataTypeHandler(name => DataTypes.Add(Native.Utf8(name))));
		}

		// Calls the managed callback XxxCallback that the object's class (or a base class) registered.
		public static object CallManaged(object managedObject, string callbackName, params object[] args)
		{
			for (var type = managedObject.GetType(); type != null; type = type.BaseType)
			{
				IntPtr fn;
				lock (ManagedCallbacks)
					if (!ManagedCallbacks.TryGetValue(type.FullName + "." + callbackName, out fn)) continue;
				var delegateType = type.GetNestedType(callbackName.Replace("Callback", "Delegate"), BindingFlags.Public | BindingFlags.NonPublic);
				var objID = (long)managedObject.GetType().GetProperty("objID").GetValue(managedObject);
				var count = delegateType.GetMethod("Invoke").GetParameters().Length - 1;
				// A callback gets as many of the arguments as it takes; what it writes to ref and out ones comes back in args.
				var call = new object[] { objID }.Concat(args.Take(count)).ToArray();
				var result = Marshal.GetDelegateForFunctionPointer(fn, delegateType).DynamicInvoke(call);
				Array.Copy(call, 1, args, 0, call.Length - 1);
				return result;
			}
			throw new InvalidOperationException(callbackName + " is not registered for " + managedObject.GetType().FullName);
		}
		#endregion
	}
}
