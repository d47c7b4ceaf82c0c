/*
 * Part of the stand-in for the absent native host: typed commands for managed objects that the parts' own code
 * makes and uses (e.g. the merge's `new FTP(1)`): create one by type and constructor values and hold it under
 * a name; call its methods, printing the result and out values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MuseHost
{
	public static class ManagedCommands
	{
		static readonly Dictionary<string, object> sHeld = new Dictionary<string, object>();

		public static void Install()
		{
			Commands.Add("create", "create NAME \"TYPE, ASSEMBLY\" [VALUE...]  make a managed object (as a part's code does) and hold it under NAME", a =>
			{
				var type = Type.GetType(a[1].Trim('"'), true);
				var ctor = Pick(type.GetConstructors(), a.Count - 2);
				sHeld[a[0]] = ctor.Invoke(Values(ctor.GetParameters(), a.Skip(2).ToList()));
				Console.WriteLine(a[0] + " = " + type.FullName);
			});
			Commands.Add("method", "method NAME METHOD [VALUE...]         call a held managed object's method; prints the result and out values", a =>
			{
				var target = sHeld[a[0]];
				var method = Pick(target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == a[1]), a.Count - 2);
				var ps = method.GetParameters();
				var values = Values(ps, a.Skip(2).ToList());
				var result = method.Invoke(target, values);
				if (method.ReturnType != typeof(void)) Console.WriteLine("=> " + Describe(result));
				for (int i = 0; i < ps.Length; i++)
					if (ps[i].IsOut) Console.WriteLine("   " + ps[i].Name + " = " + Describe(values[i]));
			});
		}

		// The member that takes that many values (out parameters aside; optional ones may be left off), those with out values first, then the fewest parameters.
		static T Pick<T>(IEnumerable<T> members, int count) where T : MethodBase
		{
			return members.OrderByDescending(m => m.GetParameters().Count(p => p.IsOut)).ThenBy(m => m.GetParameters().Length).First(m =>
			{
				var inputs = m.GetParameters().Where(p => !p.IsOut).ToList();
				return inputs.Count >= count && inputs.Skip(count).All(p => p.IsOptional);
			});
		}

		static object[] Values(ParameterInfo[] ps, List<string> words)
		{
			var values = new object[ps.Length];
			int next = 0;
			for (int i = 0; i < ps.Length; i++)
			{
				if (ps[i].IsOut) continue;
				if (next >= words.Count) values[i] = ps[i].DefaultValue;
				else if (ps[i].ParameterType == typeof(byte[])) values[i] = System.Text.Encoding.UTF8.GetBytes((string)Commands.ParseValue(words[next++]));
				else values[i] = Commands.Convert(words[next++], ps[i].ParameterType);
			}
			return values;
		}

		// Bytes as their count and UTF-8 text; an object as its public properties.
		static string Describe(object value)
		{
			var bytes = value as byte[];
			if (bytes != null) return bytes.Length + " bytes \"" + System.Text.Encoding.UTF8.GetString(bytes).TrimEnd('\0') + "\"";
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return Commands.Show(value);
			return value.GetType().Name + " { " + string.Join(", ", value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name + "=" + Commands.Show(p.GetValue(value)))) + " }";
		}
	}
}
