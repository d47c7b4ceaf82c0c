/*
 * Part of the stand-in for the absent native widget toolkit: native widgets as plain objects that keep
 * their state (id, bounds, visibility, text, values, children), dialogs and windows, alerts, context menus
 * and the managed callbacks raised when the user acts through a typed command. Nothing is drawn on a
 * screen: a widget's owner drawing is recorded as the list of draw calls it makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		// Open dialogs and windows, front last.
		public static readonly List<NativeObject> Windows = new List<NativeObject>();
		static readonly Dictionary<string, Func<NativeObject, object[], object>> sHandlers = new Dictionary<string, Func<NativeObject, object[], object>>();
		// The draw calls of the drawing in progress.
		static List<string> sRecording;

		static void On(string field, Func<NativeObject, object[], object> handler) { sHandlers[field] = handler; }

		public static object Call(Type type, string field, object[] args)
		{
			var target = args.Length > 0 ? NativeObjects.Find(args[0]) : null;
			if (sRecording != null && target != null && target.typeName.StartsWith("DotNet"))
				sRecording.Add(target.typeName.Substring(6) + "." + field.Replace("Callback", "") + "(" + string.Join(", ", args.Skip(1).Select(ShowArg)) + ")");
			Func<NativeObject, object[], object> handler;
			if ((target != null && sHandlers.TryGetValue(target.typeName + "." + field, out handler)) || sHandlers.TryGetValue(type.Name + "." + field, out handler)
				|| sHandlers.TryGetValue(field, out handler))
				return handler(target, args);
			return Generic(target, type, field, args);
		}

		static string ShowArg(object a)
		{
			if (a == null) return "null";
			if (a is string) return "\"" + a + "\"";
			if (a is IntPtr) { var o = NativeObjects.Find(a); return o != null ? o.typeName : "0x" + ((IntPtr)a).ToInt64().ToString("x"); }
			var t = a.GetType();
			if (t.IsValueType && !t.IsPrimitive && !t.IsEnum)
				return "{" + string.Join(" ", t.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + ShowArg(f.GetValue(a)))) + "}";
			if (a is Array) return "[" + string.Join(" ", ((Array)a).Cast<object>().Select(ShowArg)) + "]";
			return Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture);
		}

		#region Generic state: setX stores, getX/isX answer; show/hide, enable/disable
		static readonly Dictionary<string, object> kDefaults = new Dictionary<string, object> { { "Visible", true }, { "Enabled", true } };

		static object Generic(NativeObject target, Type type, string field, object[] args)
		{
			var stem = field.EndsWith("Callback") ? field.Substring(0, field.Length - "Callback".Length) : field;
			if (target == null)
			{
				MuseExports.Trace("host", string.Format("native {0}.{1} has no stand-in", type.Name, field));
				return null;
			}
			switch (stem)
			{
				case "show": target.values["Visible"] = true; return null;
				case "hide": target.values["Visible"] = false; return null;
				case "enable": target.values["Enabled"] = true; return null;
				case "disable": target.values["Enabled"] = false; return null;
			}
			if (stem.StartsWith("set") && stem.Length > 3)
			{
				var key = stem.Substring(3);
				target.values[key] = args.Length == 2 ? args[1] : args.Length == 1 ? (object)true : args.Skip(1).ToArray();
				return null;
			}
			foreach (var prefix in new[] { "get", "is", "has" })
			{
				if (!stem.StartsWith(prefix) || stem.Length <= prefix.Length) continue;
				var key = stem.Substring(prefix.Length);
				object value;
				if (!target.values.TryGetValue(key, out value)) kDefaults.TryGetValue(key, out value);
				// A text getter: (object, buffer, size) answers the size and fills the buffer.
				if (args.Length == 3 && args[1] is IntPtr && args[2] is int)
					return Native.WriteUtf16(value as string ?? (value != null ? Convert.ToString(value) : ""), (IntPtr)args[1], (int)args[2]);
				// getX(object, out value)
				if (args.Length == 2 && value != null) args[1] = value;
				return value;
			}
			MuseExports.Trace("host", string.Format("native {0}.{1} has no stand-in", type.Name, field));
			return null;
		}

		public static T Get<T>(NativeObject o, string key, T fallback = default(T))
		{
			object v;
			return o.values.TryGetValue(key, out v) && v is T ? (T)v : fallback;
		}

		public static string Text(NativeObject o)
		{
			foreach (var key in new[] { "Text", "Label", "Value", "LabelText" })
			{
				object v;
				if (o.values.TryGetValue(key, out v) && v is string) return (string)v;
			}
			return null;
		}
		#endregion

		#region The managed side
		static readonly Type sProxyManager = Type.GetType("Common.Utils.ProxyManager, Common");

		public static object Managed(long objID)
		{
			return objID == 0 ? null : sProxyManager.GetMethod("GetProxiedObject").Invoke(null, new object[] { objID });
		}

		public static object Managed(NativeObject o) { return o != null ? Managed(o.objID) : null; }

		// Calls XxxCallback(objID, ...) that the widget's managed class registered; a widget without a wrapper is skipped.
		public static object Raise(NativeObject o, string callback, params object[] args)
		{
			var managed = Managed(o);
			if (managed != null) return Bridge.CallManaged(managed, callback, args);
			// A widget of the host's own (no managed wrapper) may answer the callback itself.
			object own;
			return o.values.TryGetValue(callback, out own) && own is Func<object[], object> ? ((Func<object[], object>)own)(args) : null;
		}

		public static Type FindType(string fullName)
		{
			foreach (var part in Bridge.Parts)
			{
				var t = part.GetType(fullName);
				if (t != null) return t;
			}
			return Type.GetType(fullName + ", Common");
		}

		// The managed wrapper of a native object, made through Program's createManagedObjectForHybrid when it has none.
		public static long Wrap(NativeObject o, string managedTypeName)
		{
			if (o == null) return 0;
			if (o.objID != 0 && Managed(o.objID) != null) return o.objID;
			var type = FindType(managedTypeName);
			if (type == null) throw new InvalidOperationException("no managed type " + managedTypeName);
			o.objID = (long)Bridge.Callback("Muse", "createManagedObjectForHybrid").DynamicInvoke(o.handle, type.Assembly.GetName().Name, type.FullName);
			return o.objID;
		}

		public static NativeObject Create(string typeName, NativeObject parent = null)
		{
			var o = NativeObjects.Create(typeName, 0, null);
			if (parent != null) AddChild(parent, o);
			return o;
		}
		#endregion

		#region Trees
		public static void AddChild(NativeObject parent, NativeObject child, int index = -1)
		{
			if (child.parent != null) child.parent.children.Remove(child);
			child.parent = parent;
			if (index < 0 || index > parent.children.Count) parent.children.Add(child); else parent.children.Insert(index, child);
		}

		public static string ID(NativeObject o) { return Get<string>(o, "ID"); }

		public static IEnumerable<NativeObject> Descendants(NativeObject o)
		{
			var root = Get<NativeObject>(o, "Root");
			foreach (var c in root != null ? root.children.Concat(o.children) : o.children)
			{
				yield return c;
				foreach (var d in Descendants(c)) yield return d;
			}
		}

		// A widget of the front window by id, cell or handle.
		public static NativeObject Find(string name, NativeObject scope = null)
		{
			scope = scope ?? Front;
			if (name.StartsWith("#")) return NativeObjects.Find((IntPtr)Convert.ToInt64(name.Substring(1), 16));
			if (scope == null) throw new InvalidOperationException("no window is open");
			var found = Descendants(scope).FirstOrDefault(o => ID(o) == name) ?? Descendants(scope).FirstOrDefault(o => Get<string>(o, "Cell") == name)
				?? Descendants(scope).FirstOrDefault(o => Text(o) == name);
			if (found == null) throw new ArgumentException("no widget " + name + " in " + Title(scope));
			return found;
		}

		public static NativeObject Front { get { return Windows.LastOrDefault(w => !Get<bool>(w, "Closed")); } }

		public static string Title(NativeObject w) { return Get<string>(w, "Title") ?? Get<string>(w, "Label") ?? w.typeName; }
		#endregion

		#region Modal runs
		// Runs typed commands until done() (the real toolkit runs its event loop here).
		public static void RunModal(Func<bool> done)
		{
			Host.CommandLoop(() => done() || Host.Quitting);
		}

		public static void Open(NativeObject window)
		{
			Windows.Remove(window);
			Windows.Add(window);
			Console.WriteLine("[opened {0} \"{1}\"]", window.typeName, Title(window));
		}

		public static void Close(NativeObject window)
		{
			window.values["Closed"] = true;
			Windows.Remove(window);
			Console.WriteLine("[closed {0} \"{1}\"]", window.typeName, Title(window));
		}
		#endregion
	}
}
