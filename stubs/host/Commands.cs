/*
 * Part of the stand-in for the absent native host: the typed commands (see README, "Typed commands").
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using MuseHost.Engine;

namespace MuseHost
{
	public static class Commands
	{
		// Script values held by name (let/new), read by paths.
		public static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
		public static readonly Dictionary<string, Action<List<string>>> Table = new Dictionary<string, Action<List<string>>>();
		static readonly List<string> sHelp = new List<string>();

		public static void Add(string name, string help, Action<List<string>> run)
		{
			Table[name] = run;
			sHelp.Add(help);
		}

		static Commands()
		{
			Add("help", "help                                  this list", a => sHelp.ForEach(Console.WriteLine));
			Add("quit", "quit                                  stop the program", a => Host.Quitting = true);
			Add("idle", "idle [N]                              pump the idle queue N times", a =>
			{
				for (int i = 0, n = a.Count > 0 ? int.Parse(a[0]) : 1; i < n; i++) Host.Idle();
			});
			Add("wait", "wait MS                               pump the idle queue for MS milliseconds (lets work in flight finish)", a =>
			{
				var until = DateTime.UtcNow.AddMilliseconds(int.Parse(a[0]));
				while (DateTime.UtcNow < until) { Host.Idle(); System.Threading.Thread.Sleep(10); }
			});
			Add("invoke", "invoke PART.CALLBACK [ARG...]         call a callback that a part registered", Invoke);
			Add("call", "call \"TYPE, ASSEMBLY\" METHOD [VALUE...] the engine calls a managed static (callMethod)", a =>
			{
				object result;
				var handled = Bridge.TryCallMethod(Unquote(a[0]), a[1], a.Skip(2).Select(ParseValue).ToArray(), out result);
				Console.WriteLine(handled ? "=> " + Runtime.Describe(result) : "not handled");
			});
			Add("acquire", "acquire ASSEMBLY TYPE METHOD [ARG...]  take a native pointer to a managed static, call it, release it", Acquire);
			Add("eval", "eval \"TYPE, ASSEMBLY\" MEMBER [ARG...]  read or call a managed static member directly", Eval);
			Add("let", "let NAME VALUE                        hold a script value under a name", a => Globals[a[0]] = ParseValue(a[1]));
			Add("new", "new NAME CLASS [VALUE...]             create a script object and hold it under a name", a =>
			{
				Globals[a[0]] = Runtime.Construct(a[1], a.Skip(2).Select(ParseValue).ToArray());
				Console.WriteLine(a[0] + " = " + Runtime.Describe(Globals[a[0]]));
			});
			Add("get", "get PATH                              print a script value (name.prop..., pkg::Class.prop)", a => Print(ParseValue(a[0])));
			Add("put", "put PATH VALUE                        set a script property", a =>
			{
				var dot = a[0].LastIndexOf('.');
				Runtime.SetProperty(ParseValue(a[0].Substring(0, dot)), a[0].Substring(dot + 1), ParseValue(a[1]));
			});
			Add("callfn", "callfn PATH METHOD [VALUE...]         call a script method", a =>
				Console.WriteLine("=> " + Runtime.Describe(Runtime.Invoke(ParseValue(a[0]), a[1], a.Skip(2).Select(ParseValue).ToArray()))));
			Add("linktext", "linktext SITEPATH URL                  the text the host shows for a link (HyperlinkUtils, acquired as the host does)", a =>
			{
				var acquire = Bridge.Callback("Muse", "acquireDelegateCallback");
				var pointer = (IntPtr)acquire.DynamicInvoke("MuseCore", "MuseCore.Site.Styles.HyperlinkUtils", "GetDisplayTextForHyperlink");
				var type = Type.GetType("MuseCore.Site.Styles.HyperlinkUtils+getDisplayTextForHyperlinkDelegate, MuseCore", true);
				var url = Marshal.StringToHGlobalUni(Unquote(a[1]));
				var buffer = Marshal.AllocHGlobal(4096);
				try
				{
					var size = (int)Marshal.GetDelegateForFunctionPointer(pointer, type).DynamicInvoke(Runtime.ToAtom(ParseValue(a[0])), url, buffer, 4096);
					Console.WriteLine("=> \"" + Marshal.PtrToStringUni(buffer, Math.Max(0, size / 2 - 1)) + "\"");
				}
				finally
				{
					Marshal.FreeHGlobal(url);
					Marshal.FreeHGlobal(buffer);
					Bridge.Callback("Muse", "releaseDelegateCallback").DynamicInvoke(pointer);
				}
			});
			Add("command", "command TYPE [run]                    create a menu command by type name; show enabled/checked/label; run it", a =>
			{
				var type = Toolkit.FindType(a[0]);
				if (type == null) { Console.WriteLine("no command type " + a[0]); return; }
				var objID = (long)Bridge.Callback("Muse", "createProxiedManagedObject").DynamicInvoke(type.Assembly.GetName().Name, type.FullName);
				var command = Toolkit.Managed(objID);
				Console.WriteLine(string.Format("{0}: enabled={1} enabledInModal={2} checked={3} label=\"{4}\"", type.Name,
					Show(Bridge.CallManaged(command, "DoCalcEnabledCallback")), Show(Bridge.CallManaged(command, "IsEnabledInModalCallback")),
					Show(Bridge.CallManaged(command, "DoCalcCheckedCallback")), Bridge.CallManaged(command, "DoGetUpdatedLabelCallback")));
				if (a.Count > 1 && a[1] == "run") Console.WriteLine("=> " + Show(Bridge.CallManaged(command, "DoCommandCallback")));
				Bridge.Callback("Muse", "releaseProxiedManagedObject").DynamicInvoke(objID);
			});
			Add("types", "types                                 the drag data types registered", a => Bridge.DataTypes.ForEach(Console.WriteLine));
			Add("tables", "tables                                the callback tables the parts registered", a =>
			{
				foreach (var t in Bridge.Tables)
					Console.WriteLine(t.Key + ": " + string.Join(" ", t.Value.GetType().GetFields().Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).Select(f => f.Name)));
			});
			Add("log", "log [N]                               the last N lines of the host's log", a =>
			{
				MuseExports.Log.Flush();
				var lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(MuseExports.RunDirectory, "host.log"));
				foreach (var l in lines.Skip(Math.Max(0, lines.Length - (a.Count > 0 ? int.Parse(a[0]) : 20)))) Console.WriteLine(l);
			});
		}

		public static void Run(string line)
		{
			var words = Split(line);
			if (words.Count == 0 || words[0].StartsWith("#")) return;
			Action<List<string>> run;
			if (!Table.TryGetValue(words[0], out run)) { Console.WriteLine("unknown command: " + words[0] + " (help lists them)"); return; }
			run(words.Skip(1).ToList());
		}

		// Words split at blanks; "quoted text" is one word and keeps its quotes (a string value).
		public static List<string> Split(string line)
		{
			var words = new List<string>();
			var current = new StringBuilder();
			bool quoted = false, any = false;
			foreach (var c in line)
			{
				if (c == '"') { quoted = !quoted; current.Append(c); any = true; }
				else if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(current.ToString()); current.Clear(); any = false; }
				else { current.Append(c); any = true; }
			}
			if (any) words.Add(current.ToString());
			return words;
		}

		static string Unquote(string word) { return word.Length >= 2 && word[0] == '"' && word[word.Length - 1] == '"' ? word.Substring(1, word.Length - 2) : word; }

		// "text", 12, 1.5, true, false, null, undefined, fn[:LABEL] (a function that prints its calls), or a path.
		public static object ParseValue(string word)
		{
			if (word.StartsWith("\"")) return Unquote(word).Replace("\\n", "\n");
			int i; double d;
			if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
			if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
			switch (word)
			{
				case "true": return true;
				case "false": return false;
				case "null": return null;
				case "undefined": return Undefined.Value;
			}
			if (word == "fn" || word.StartsWith("fn:"))
			{
				var label = word.Length > 3 ? word.Substring(3) : "fn";
				return new FunctionObject(label, (self, args) =>
				{
					Console.WriteLine(label + " called with (" + string.Join(", ", args.Select(Runtime.Describe)) + ")");
					if (args.Length > 0) Globals[label] = args[0];
					return Undefined.Value;
				});
			}
			return Resolve(word);
		}

		// name.prop.prop or pkg::Class.prop (a class object and its statics).
		public static object Resolve(string path)
		{
			string head, rest;
			var sep = path.IndexOf("::", StringComparison.Ordinal);
			var dot = path.IndexOf('.', sep < 0 ? 0 : sep);
			head = dot < 0 ? path : path.Substring(0, dot);
			rest = dot < 0 ? "" : path.Substring(dot + 1);
			object value;
			if (!Globals.TryGetValue(head, out value))
			{
				value = Runtime.FindClass(head);
				if (value == null) throw new ArgumentException("nothing is named " + head);
			}
			foreach (var name in rest.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
				value = Runtime.GetProperty(value, name);
			return value;
		}

		public static void Print(object value)
		{
			Console.WriteLine(Runtime.Describe(value));
			var o = value as ASObject;
			if (o != null && !(o is FunctionObject) && !(o is ClassObject))
				foreach (var name in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.DeclaringType != typeof(object) && p.GetIndexParameters().Length == 0).Select(p => p.Name).Concat(Runtime.EnumerableNames(o)))
					Console.WriteLine("  " + name + ": " + Runtime.Describe(Runtime.GetProperty(o, name)));
		}

		// Managed values for the parameters of a delegate or method: enums by name, atoms from script values.
		public static object Convert(string word, Type type)
		{
			if (typeof(Delegate).IsAssignableFrom(type) && (word == "fn" || word.StartsWith("fn:"))) return PrintingDelegate(type, word.Length > 3 ? word.Substring(3) : "fn");
			if (type == typeof(string)) return Unquote(word);
			// #HANDLE: the managed object paired with that native one (a window or widget that `show` or `windows` lists).
			if (word.StartsWith("#") && !type.IsValueType) return Toolkit.Managed(Toolkit.Find(word));
			if (type.IsEnum) return Enum.Parse(type, word);
			if (type == typeof(IntPtr)) return Runtime.ToAtom(ParseValue(word));
			if (type == typeof(bool)) return bool.Parse(word);
			return System.Convert.ChangeType(Unquote(word), type, CultureInfo.InvariantCulture);
		}

		// A delegate of that type that prints what it is called with (an atom as the script value it stands for).
		public static Delegate PrintingDelegate(Type type, string label)
		{
			var ps = type.GetMethod("Invoke").GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			Action<object[]> print = args =>
			{
				Console.WriteLine(label + " called with (" + string.Join(", ", args.Select(ShowArgument)) + ")");
				if (args.Length > 0 && args[0] is IntPtr)
					try { Globals[label] = Runtime.FromAtom((IntPtr)args[0]); } catch (ArgumentException) { }
			};
			var body = System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(print),
				System.Linq.Expressions.Expression.NewArrayInit(typeof(object), ps.Select(p => System.Linq.Expressions.Expression.Convert(p, typeof(object)))));
			return System.Linq.Expressions.Expression.Lambda(type, body, ps).Compile();
		}

		static string ShowArgument(object a)
		{
			if (a is IntPtr && (IntPtr)a != IntPtr.Zero)
				try { return Runtime.Describe(Runtime.FromAtom((IntPtr)a)); } catch (ArgumentException) { }
			return Show(a);
		}

		static void Invoke(List<string> a)
		{
			var dot = a[0].IndexOf('.');
			var callback = Bridge.Callback(a[0].Substring(0, dot), a[0].Substring(dot + 1));
			if (callback == null) { Console.WriteLine("no callback " + a[0]); return; }
			var ps = callback.Method.GetParameters();
			var result = callback.DynamicInvoke(ps.Select((p, i) => Convert(a[i + 1], p.ParameterType)).ToArray());
			if (callback.Method.ReturnType != typeof(void)) Console.WriteLine("=> " + Show(result));
		}

		static void Acquire(List<string> a)
		{
			var acquire = Bridge.Callback("Muse", "acquireDelegateCallback");
			var pointer = (IntPtr)acquire.DynamicInvoke(a[0], a[1], a[2]);
			if (pointer == IntPtr.Zero) { Console.WriteLine("no such delegate"); return; }
			var type = Type.GetType(a[1] + ", " + a[0], true);
			var delegateType = type.GetNestedType(char.ToLowerInvariant(a[2][0]) + a[2].Substring(1) + "Delegate");
			var fn = Marshal.GetDelegateForFunctionPointer(pointer, delegateType);
			var ps = delegateType.GetMethod("Invoke").GetParameters();
			Console.WriteLine(string.Format("acquired 0x{0:x}", pointer.ToInt64()));
			Console.WriteLine("=> " + Show(fn.DynamicInvoke(ps.Select((p, i) => Convert(a[i + 3], p.ParameterType)).ToArray())));
			Bridge.Callback("Muse", "releaseDelegateCallback").DynamicInvoke(pointer);
			Console.WriteLine("released");
		}

		static void Eval(List<string> a)
		{
			var type = Type.GetType(Unquote(a[0]), true);
			var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			var args = a.Skip(2).ToList();
			// MEMBER.MEMBER...: each but the last is read (a property, or a method without arguments) from the value before.
			var path = a[1].Split('.');
			object target = null;
			foreach (var name in path.Take(path.Length - 1))
			{
				var step = type.GetProperty(name, flags);
				target = step != null ? step.GetValue(target) : type.GetMethod(name, flags, null, Type.EmptyTypes, null).Invoke(target, null);
				if (target == null) { Console.WriteLine("=> null"); return; }
				type = target.GetType();
				flags = BindingFlags.Instance | BindingFlags.Public;
			}
			var member = path.Last();
			var prop = type.GetProperty(member, flags);
			if (prop != null && args.Count == 0) { Console.WriteLine("=> " + Show(prop.GetValue(target))); return; }
			var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == args.Count)
				?? type.GetMethods(flags).First(m => m.Name == member && m.GetParameters().Length > 0 && m.GetParameters().Last().GetCustomAttribute<ParamArrayAttribute>() != null);
			var ps = method.GetParameters();
			var values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				if (ps[i].GetCustomAttribute<ParamArrayAttribute>() != null)
				{
					var element = ps[i].ParameterType.GetElementType();
					var rest = args.Skip(i).Select(w => ConvertElement(w, element)).ToArray();
					var array = Array.CreateInstance(element, rest.Length);
					for (int j = 0; j < rest.Length; j++) array.SetValue(rest[j], j);
					values[i] = array;
					break;
				}
				values[i] = Convert(args[i], ps[i].ParameterType);
			}
			var result = method.Invoke(target, values);
			if (method.ReturnType != typeof(void)) Console.WriteLine("=> " + Show(result));
		}

		// KEY=VALUE makes a two-string object (e.g. a substitution); else as Convert.
		static object ConvertElement(string word, Type type)
		{
			var eq = word.IndexOf('=');
			var ctor = type.GetConstructor(new[] { typeof(string), typeof(string) });
			if (eq > 0 && ctor != null) return ctor.Invoke(new object[] { word.Substring(0, eq), Unquote(word.Substring(eq + 1)) });
			return Convert(word, type);
		}

		public static string Show(object value)
		{
			if (value == null) return "null";
			if (value is string) return "\"" + value + "\"";
			if (value is IntPtr) return string.Format("0x{0:x}", ((IntPtr)value).ToInt64());
			if (value is bool) return (bool)value ? "true" : "false";
			// A managed object paired with a native one: as `windows` and `show` list it.
			var objID = value.GetType().GetProperty("objID");
			NativeObject native = null;
			if (objID != null && objID.PropertyType == typeof(long)) lock (NativeObjects.All) native = NativeObjects.All.Values.FirstOrDefault(o => o.objID == (long)objID.GetValue(value));
			if (native != null) return Toolkit.Describe(native);
			if (value is System.Collections.IEnumerable) return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(Show)) + "]";
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
