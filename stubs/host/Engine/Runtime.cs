/*
 * Part of the stand-in for the absent script engine (the embedded ActionScript player): values, atoms and
 * member access. Script classes are plain C# classes (Classes.cs); a member is found by its name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MuseHost.Engine
{
	public sealed class Undefined
	{
		public static readonly Undefined Value = new Undefined();
		public override string ToString() { return "undefined"; }
	}

	// Thrown by a member; the player keeps it for APEPlayerRetrieveException.
	public class ScriptException : Exception
	{
		public ScriptException(object value) : base(Runtime.ToStringValue(value)) { Value = value; }
		public readonly object Value;
	}

	// Marks a script class with its qualified name ("pkg::Name"); its public members are its script members.
	[AttributeUsage(AttributeTargets.Class)]
	public class ScriptClassAttribute : Attribute
	{
		public ScriptClassAttribute(string name) { Name = name; }
		public readonly string Name;
	}

	public static class Runtime
	{
		#region Atoms
		// Handles: one per object (by identity) and one per primitive value; handle = index * 16, never zero.
		static readonly List<object> sValues = new List<object> { null, null, Undefined.Value };
		static readonly Dictionary<object, long> sHandles = new Dictionary<object, long>(new HandleComparer());
		public static readonly IntPtr NullAtom = (IntPtr)16;
		public static readonly IntPtr UndefinedAtom = (IntPtr)32;

		class HandleComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y) { return x is ASObject || y is ASObject ? ReferenceEquals(x, y) : x.Equals(y); }
			public int GetHashCode(object o) { return o is ASObject ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o) : o.GetHashCode(); }
		}

		public static IntPtr ToAtom(object value)
		{
			if (value == null) return NullAtom;
			if (value is Undefined) return UndefinedAtom;
			value = Normalize(value);
			lock (sValues)
			{
				long handle;
				if (!sHandles.TryGetValue(value, out handle))
				{
					sValues.Add(value);
					handle = (sValues.Count - 1) * 16L;
					sHandles[value] = handle;
				}
				return (IntPtr)handle;
			}
		}

		public static object FromAtom(IntPtr atom)
		{
			var index = atom.ToInt64() / 16;
			lock (sValues)
			{
				if (atom.ToInt64() % 16 != 0 || index <= 0 || index >= sValues.Count)
					throw new ArgumentException(string.Format("not an atom: 0x{0:x}", atom.ToInt64()));
				return sValues[(int)index];
			}
		}

		// Script numbers are int or double; other managed numbers become one of them.
		public static object Normalize(object value)
		{
			if (value is int || value is double || value is bool || value is string || value is ASObject || value is Undefined) return value;
			if (value is short || value is byte || value is sbyte || value is ushort) return Convert.ToInt32(value);
			if (value is uint || value is long || value is ulong || value is float || value is decimal)
			{
				var d = Convert.ToDouble(value);
				return d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue ? (object)(int)d : d;
			}
			if (value is char) return value.ToString();
			if (value is Enum) return Convert.ToInt32(value);
			throw new ArgumentException("no script value for " + value.GetType().FullName);
		}
		#endregion

		#region Conversions (as the language converts)
		public static string ToStringValue(object v)
		{
			if (v == null) return "null";
			if (v is string) return (string)v;
			if (v is bool) return (bool)v ? "true" : "false";
			if (v is int) return ((int)v).ToString(CultureInfo.InvariantCulture);
			if (v is double)
			{
				var d = (double)v;
				if (double.IsNaN(d)) return "NaN";
				if (double.IsInfinity(d)) return d > 0 ? "Infinity" : "-Infinity";
				return d.ToString("R", CultureInfo.InvariantCulture);
			}
			if (v is ASObject) return ToStringValue(Invoke(v, "toString"));
			return v.ToString();
		}

		public static double ToNumber(object v)
		{
			if (v == null) return 0;
			if (v is Undefined) return double.NaN;
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is int) return (int)v;
			if (v is double) return (double)v;
			if (v is string)
			{
				double d;
				var s = ((string)v).Trim();
				return s.Length == 0 ? 0 : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
			}
			return ToNumber(ToStringValue(v));
		}

		public static int ToInt(object v)
		{
			var d = ToNumber(v);
			if (double.IsNaN(d) || double.IsInfinity(d)) return 0;
			return unchecked((int)(long)Math.Truncate(d));
		}

		public static bool ToBoolean(object v)
		{
			if (v == null || v is Undefined) return false;
			if (v is bool) return (bool)v;
			if (v is int) return (int)v != 0;
			if (v is double) return (double)v != 0 && !double.IsNaN((double)v);
			if (v is string) return ((string)v).Length > 0;
			return true;
		}

		// Converts a script value to a parameter of a C# member.
		public static object Coerce(object v, Type type)
		{
			if (type == typeof(object)) return v;
			if (type == typeof(string)) return v == null || v is Undefined ? null : ToStringValue(v);
			if (type == typeof(int)) return ToInt(v);
			if (type == typeof(uint)) return (uint)ToNumber(v);
			if (type == typeof(double)) return ToNumber(v);
			if (type == typeof(float)) return (float)ToNumber(v);
			if (type == typeof(bool)) return ToBoolean(v);
			if (v == null || v is Undefined) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(v)) return v;
			throw new ScriptException(new ErrorObject("TypeError", string.Format("cannot convert {0} to {1}", Describe(v), type.Name)));
		}
		#endregion

		#region Classes
		static readonly Dictionary<string, Type> sClasses = new Dictionary<string, Type>();
		static readonly Dictionary<Type, ClassObject> sClassObjects = new Dictionary<Type, ClassObject>();

		public static void RegisterClasses(Assembly assembly)
		{
			foreach (var type in assembly.GetTypes())
			{
				var attr = type.GetCustomAttribute<ScriptClassAttribute>(false);
				if (attr != null) sClasses[attr.Name] = type;
			}
		}

		public static string QualifiedName(Type type)
		{
			var attr = type.GetCustomAttribute<ScriptClassAttribute>(false);
			return attr != null ? attr.Name : type.Name;
		}

		// "pkg::Name", "pkg.Name" or "Name".
		public static ClassObject FindClass(string name)
		{
			Type type;
			if (!sClasses.TryGetValue(name, out type))
			{
				var dot = name.LastIndexOf('.');
				if (dot < 0 || !sClasses.TryGetValue(name.Substring(0, dot) + "::" + name.Substring(dot + 1), out type))
					return null;
			}
			lock (sClassObjects)
			{
				ClassObject result;
				if (!sClassObjects.TryGetValue(type, out result)) sClassObjects[type] = result = new ClassObject(type);
				return result;
			}
		}

		public static object Construct(string className, object[] args)
		{
			var cls = FindClass(className);
			if (cls == null) throw new ScriptException(new ErrorObject("ReferenceError", "class not found: " + className));
			return cls.Construct(args);
		}
		#endregion

		#region Members
		const BindingFlags kInstance = BindingFlags.Public | BindingFlags.Instance;
		const BindingFlags kStatic = BindingFlags.Public | BindingFlags.Static;

		static bool IsScriptMember(MemberInfo m)
		{
			return m.DeclaringType != typeof(object) && !(m is MethodInfo && ((MethodInfo)m).IsSpecialName);
		}

		static object Target(object obj, out Type type, out BindingFlags flags)
		{
			var cls = obj as ClassObject;
			type = cls != null ? cls.Type : obj.GetType();
			flags = cls != null ? kStatic : kInstance;
			return cls != null ? null : obj;
		}

		public static string Key(object name)
		{
			return name is string ? (string)name : ToStringValue(name);
		}

		public static object GetProperty(object obj, object name)
		{
			var key = Key(name);
			var o = obj as ASObject;
			if (o == null) return GetPrimitiveProperty(obj, key);
			var special = o.GetSpecial(key);
			if (special != NotFound) return special;
			Type type; BindingFlags flags;
			var target = Target(obj, out type, out flags);
			var prop = type.GetProperty(key, flags);
			if (prop != null && prop.GetIndexParameters().Length == 0 && prop.CanRead && IsScriptMember(prop)) return Wrap(prop.GetValue(target));
			var field = type.GetField(key, flags);
			if (field != null) return Wrap(field.GetValue(target));
			var methods = type.GetMethods(flags).Where(m => m.Name == key && IsScriptMember(m)).ToArray();
			if (methods.Length > 0) return o.BoundMethod(key, (self, args) => InvokeMethods(methods, target, args, key));
			object value;
			if (o.dynamicProperties.TryGetValue(key, out value)) return value;
			return Undefined.Value;
		}

		static object GetPrimitiveProperty(object obj, string key)
		{
			if (obj is string && key == "length") return ((string)obj).Length;
			if (obj == null || obj is Undefined) throw new ScriptException(new ErrorObject("TypeError", "cannot read " + key + " of " + ToStringValue(obj)));
			return Undefined.Value;
		}

		public static void SetProperty(object obj, object name, object value)
		{
			var key = Key(name);
			var o = obj as ASObject;
			if (o == null) throw new ScriptException(new ErrorObject("TypeError", "cannot set " + key + " on " + ToStringValue(obj)));
			if (o.SetSpecial(key, value)) return;
			Type type; BindingFlags flags;
			var target = Target(obj, out type, out flags);
			var prop = type.GetProperty(key, flags);
			if (prop != null && prop.GetIndexParameters().Length == 0 && IsScriptMember(prop))
			{
				if (!prop.CanWrite) throw new ScriptException(new ErrorObject("ReferenceError", "property " + key + " is read-only"));
				var old = prop.CanRead ? prop.GetValue(target) : null;
				prop.SetValue(target, Coerce(value, prop.PropertyType));
				o.PropertyChanged(key, old, value);
				return;
			}
			var field = type.GetField(key, flags);
			if (field != null) { field.SetValue(target, Coerce(value, field.FieldType)); return; }
			if (o.isSealed) throw new ScriptException(new ErrorObject("ReferenceError", "cannot create property " + key + " on " + Describe(obj)));
			object previous;
			o.dynamicProperties.TryGetValue(key, out previous);
			o.dynamicProperties[key] = value;
			o.PropertyChanged(key, previous, value);
		}

		public static bool DeleteProperty(object obj, object name)
		{
			var o = obj as ASObject;
			return o != null && (o.DeleteSpecial(Key(name)) || o.dynamicProperties.Remove(Key(name)));
		}

		[Flags]
		public enum PropertyFlags : uint { Gettable = 1, Puttable = 2, Callable = 4, Enumerable = 8, Creatable = 16 }

		public static PropertyFlags GetPropertyFlags(object obj, object name)
		{
			var key = Key(name);
			var o = obj as ASObject;
			if (o == null) return 0;
			if (o.GetSpecial(key) != NotFound) return PropertyFlags.Gettable | PropertyFlags.Puttable | PropertyFlags.Enumerable;
			Type type; BindingFlags flags;
			Target(obj, out type, out flags);
			var prop = type.GetProperty(key, flags);
			if (prop != null && prop.GetIndexParameters().Length == 0 && IsScriptMember(prop))
				return (prop.CanRead ? PropertyFlags.Gettable : 0) | (prop.CanWrite ? PropertyFlags.Puttable : 0);
			if (type.GetField(key, flags) != null) return PropertyFlags.Gettable | PropertyFlags.Puttable;
			if (type.GetMethods(flags).Any(m => m.Name == key && IsScriptMember(m))) return PropertyFlags.Gettable | PropertyFlags.Callable;
			object value;
			if (o.dynamicProperties.TryGetValue(key, out value))
				return PropertyFlags.Gettable | PropertyFlags.Puttable | PropertyFlags.Enumerable | (value is FunctionObject ? PropertyFlags.Callable : 0);
			return o.isSealed ? 0 : PropertyFlags.Creatable;
		}

		public static object Invoke(object obj, string name, params object[] args)
		{
			var fn = GetProperty(obj, name) as FunctionObject;
			if (fn == null) throw new ScriptException(new ErrorObject("TypeError", string.Format("{0} is not a function of {1}", name, Describe(obj))));
			return fn.Call(obj, args);
		}

		static object InvokeMethods(MethodInfo[] methods, object target, object[] args, string name)
		{
			var method = methods.FirstOrDefault(m => Fits(m, args.Length)) ?? methods[0];
			var parameters = method.GetParameters();
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				var p = parameters[i];
				if (p.GetCustomAttribute<ParamArrayAttribute>() != null)
				{
					values[i] = args.Skip(i).ToArray();
					break;
				}
				values[i] = i < args.Length ? Coerce(args[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : Coerce(Undefined.Value, p.ParameterType);
			}
			try
			{
				var result = method.Invoke(target, values);
				return method.ReturnType == typeof(void) ? Undefined.Value : Wrap(result);
			}
			catch (TargetInvocationException e)
			{
				if (e.InnerException is ScriptException) throw e.InnerException;
				throw new ScriptException(new ErrorObject("Error", name + ": " + e.InnerException.Message));
			}
		}

		static bool Fits(MethodInfo m, int count)
		{
			var ps = m.GetParameters();
			if (ps.Length > 0 && ps[ps.Length - 1].GetCustomAttribute<ParamArrayAttribute>() != null) return count >= ps.Length - 1;
			return count <= ps.Length && count >= ps.Count(p => !p.HasDefaultValue);
		}

		// Managed results of members become script values.
		public static object Wrap(object value)
		{
			if (value == null || value is ASObject || value is Undefined) return value;
			if (value is System.Collections.IList && !(value is string)) return new ArrayObject(((System.Collections.IList)value).Cast<object>().Select(Wrap));
			return Normalize(value);
		}

		// Ordered names of an object's enumerable properties.
		public static List<string> EnumerableNames(object obj)
		{
			var o = obj as ASObject;
			return o == null ? new List<string>() : o.EnumerableNames();
		}

		public static string Describe(object v)
		{
			if (v is string) return "\"" + v + "\"";
			if (v is ByteArrayObject) return string.Format("[object {0} 0x{1:x} {2} bytes \"{3}\"]", ((ASObject)v).className, ToAtom(v).ToInt64(), ((ByteArrayObject)v).length, ((ByteArrayObject)v).toString());
			if (v is ASObject) return string.Format("[object {0} 0x{1:x}]", ((ASObject)v).className, ToAtom(v).ToInt64());
			return ToStringValue(v);
		}

		public static readonly object NotFound = new object();
		#endregion
	}
}
