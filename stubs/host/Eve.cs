/*
 * Part of the stand-in for the absent native widget toolkit: layout-driven (EVE) dialogs and their cell
 * values (any_regular_t). A dialog's layout is read from layouts/NAME.json beside the parts (each part
 * ships the layouts it names): its title, its cells with their first values, its output cells, and its
 * widgets (id, type, label, the cell each shows, the action each runs).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MuseHost
{
	// A cell value: empty, bool, double, string, name, array or dictionary.
	public class AnyValue
	{
		public const string Empty = "empty_t:version_1:adobe", Name = "name_t:version_1:adobe", String = "string_t:version_1:adobe",
			Array = "vector:version_1:adobe", Dictionary = "closed_hash_map:version_1:adobe", Bool = "bool", Double = "double";
		public string type = Empty;
		public object value;

		public List<AnyValue> items { get { if (type != Array) { type = Array; value = new List<AnyValue>(); } return (List<AnyValue>)value; } }
		public Dictionary<string, AnyValue> entries { get { if (type != Dictionary) { type = Dictionary; value = new Dictionary<string, AnyValue>(); } return (Dictionary<string, AnyValue>)value; } }

		public static AnyValue FromJson(JToken t)
		{
			var a = new AnyValue();
			switch (t == null ? JTokenType.Null : t.Type)
			{
				case JTokenType.Boolean: a.type = Bool; a.value = (bool)t; break;
				case JTokenType.Integer:
				case JTokenType.Float: a.type = Double; a.value = (double)t; break;
				case JTokenType.String:
					var s = (string)t;
					if (s.StartsWith("@")) { a.type = Name; a.value = s.Substring(1); } else { a.type = String; a.value = s; }
					break;
				case JTokenType.Array: foreach (var i in t) a.items.Add(FromJson(i)); break;
				case JTokenType.Object: foreach (var p in (JObject)t) a.entries[p.Key] = FromJson(p.Value); break;
			}
			return a;
		}

		// What a person types: true/false, a number, or text.
		public static AnyValue Parse(string text, AnyValue like = null)
		{
			double d;
			bool b;
			if ((like == null || like.type == Bool) && bool.TryParse(text, out b)) return new AnyValue { type = Bool, value = b };
			if ((like == null || like.type == Double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new AnyValue { type = Double, value = d };
			return new AnyValue { type = like != null && like.type == Name ? Name : String, value = text };
		}

		public AnyValue Clone()
		{
			var c = new AnyValue { type = type, value = value };
			if (type == Array) c.value = items.Select(i => i.Clone()).ToList();
			if (type == Dictionary) c.value = entries.ToDictionary(e => e.Key, e => e.Value.Clone());
			return c;
		}

		public override string ToString()
		{
			switch (type)
			{
				case Empty: return "empty";
				case String: return "\"" + value + "\"";
				case Name: return "@" + value;
				case Double: return ((double)value).ToString(CultureInfo.InvariantCulture);
				case Bool: return (bool)value ? "true" : "false";
				case Array: return "[" + string.Join(", ", items) + "]";
				default: return "{" + string.Join(", ", entries.Select(e => e.Key + ": " + e.Value)) + "}";
			}
		}
	}

	public static partial class Toolkit
	{
		public class EveState
		{
			public readonly Dictionary<string, AnyValue> cells = new Dictionary<string, AnyValue>();
			public readonly Dictionary<string, List<string>> outputs = new Dictionary<string, List<string>>();
			public readonly HashSet<string> monitored = new HashSet<string>();
		}

		public static string LayoutDirectory;

		static EveState Eve(NativeObject dialog) { return Get<EveState>(dialog, "Eve"); }

		static AnyValue AnyOf(object pointer) { var o = NativeObjects.Find(pointer); return o != null ? AnyOf(o) : new AnyValue(); }

		static AnyValue AnyOf(NativeObject o)
		{
			var a = Get<AnyValue>(o, "Any");
			if (a == null) o.values["Any"] = a = new AnyValue();
			return a;
		}

		// A native any_regular_t holding value, with its managed wrapper; answers the wrapper's objID.
		public static long NewAny(AnyValue value)
		{
			var o = Create("any_regular_t");
			o.values["Any"] = value;
			return Wrap(o, "Common.UI.any_regular_t");
		}

		static void LoadLayout(NativeObject dialog, string layoutName)
		{
			var file = Path.Combine(LayoutDirectory, layoutName + ".json");
			if (!File.Exists(file)) throw new FileNotFoundException("no layout " + layoutName, file);
			var layout = JObject.Parse(File.ReadAllText(file));
			var eve = new EveState();
			dialog.values["Eve"] = eve;
			dialog.values["Title"] = (string)layout["title"] ?? layoutName;
			var root = Create("DialogRoot");
			dialog.values["Root"] = root;
			foreach (var cell in (JObject)layout["cells"] ?? new JObject()) eve.cells[cell.Key] = AnyValue.FromJson(cell.Value);
			foreach (var output in (JObject)layout["outputs"] ?? new JObject()) eve.outputs[output.Key] = output.Value.Select(v => (string)v).ToList();
			foreach (JObject spec in (JArray)layout["widgets"] ?? new JArray())
			{
				var w = Create((string)spec["type"], root);
				foreach (var p in spec)
				{
					switch (p.Key)
					{
						case "type": break;
						case "id": w.values["ID"] = (string)p.Value; break;
						case "label": w.values[w.typeName.Contains("Text") && !w.typeName.Contains("Button") ? "LabelText" : "Label"] = (string)p.Value; break;
						case "text": w.values["Text"] = (string)p.Value; break;
						case "cell": w.values["Cell"] = (string)p.Value; break;
						case "action": w.values["Action"] = (string)p.Value; break;
						// A popup's own items: its cell holds the index of the one chosen.
						case "items": foreach (var i in p.Value) AddPopupItem(w, (string)i, -1); w.values["IndexCell"] = true; break;
						default: w.values[char.ToUpperInvariant(p.Key[0]) + p.Key.Substring(1)] = p.Value.ToObject<object>(); break;
					}
				}
				var bound = Get<string>(w, "Cell");
				if (bound != null && eve.cells.ContainsKey(bound)) ShowCell(w, eve.cells[bound], dialog);
			}
		}

		// A widget bound to a cell shows its value.
		static void ShowCell(NativeObject w, AnyValue v, NativeObject dialog = null)
		{
			if (w.typeName == "Checkbox" || w.typeName == "RadioButton") w.values["Checked"] = v.type == AnyValue.Bool && (bool)v.value;
			else if (w.typeName == "NumericTextEdit" && v.type == AnyValue.Double) { w.values["Value"] = v.value; w.values["Text"] = ((double)v.value).ToString(CultureInfo.InvariantCulture); }
			else if (w.typeName.Contains("Popup") || w.typeName == "ComboBox")
			{
				var item = EveItems(w, dialog)?.FirstOrDefault(i => i.Value.ToString() == v.ToString()).Key;
				if (Get<bool>(w, "IndexCell") && v.type == AnyValue.Double && (int)(double)v.value < PopupItems(w).Count) item = PopupItems(w)[(int)(double)v.value].label;
				w.values["Value"] = item ?? Plain(v);
			}
			else w.values["Text"] = Plain(v);
		}

		static string Plain(AnyValue v) { return v.type == AnyValue.String || v.type == AnyValue.Name ? (string)v.value : v.ToString(); }

		static AnyValue CellValue(EveState eve, string name)
		{
			List<string> output;
			if (eve.outputs.TryGetValue(name, out output))
			{
				var result = new AnyValue();
				foreach (var cell in output) result.entries[cell] = eve.cells.ContainsKey(cell) ? eve.cells[cell].Clone() : new AnyValue();
				return result;
			}
			AnyValue v;
			return eve.cells.TryGetValue(name, out v) ? v.Clone() : new AnyValue();
		}

		// A person changed a cell (through its widget or by name): the dialog hears of it if it monitors the cell.
		public static void ChangeCell(NativeObject dialog, string name, AnyValue value)
		{
			var eve = Eve(dialog);
			eve.cells[name] = value;
			ShowCellWidgets(dialog, name);
			if (eve.monitored.Contains(name)) Raise(dialog, "CellValueChangedCallback", name, NewAny(value.Clone()));
			// The controls follow each change a person makes: the controller enables them anew. (It updates their values
			// itself where a change needs it: an update here would put back values that the dialog keeps until OK.)
			if (!Get<bool>(dialog, "Closed")) Raise(dialog, "EnableControlsCallback");
		}

		// An EVE popup whose items come from a cell (an array of {name, value}): the names shown, the values its cell takes.
		static List<KeyValuePair<string, AnyValue>> EveItems(NativeObject popup, NativeObject dialog = null)
		{
			var cell = Get<string>(popup, "ItemsCell");
			dialog = dialog ?? WindowOf(popup);
			if (cell == null || dialog == null || Eve(dialog) == null) return null;
			AnyValue items;
			if (!Eve(dialog).cells.TryGetValue(cell, out items) || items.type != AnyValue.Array) return new List<KeyValuePair<string, AnyValue>>();
			return items.items.Where(i => i.type == AnyValue.Dictionary && i.entries.ContainsKey("name"))
				.Select(i => new KeyValuePair<string, AnyValue>(Plain(i.entries["name"]), i.entries.ContainsKey("value") ? i.entries["value"] : i.entries["name"])).ToList();
		}

		// The widgets that show a cell, or list their items from it, show its new value.
		static void ShowCellWidgets(NativeObject dialog, string name)
		{
			var cells = Eve(dialog).cells;
			foreach (var w in Descendants(Container(dialog)).Where(w => Get<string>(w, "Cell") == name || Get<string>(w, "ItemsCell") == name))
				if (cells.ContainsKey(Get<string>(w, "Cell") ?? "")) ShowCell(w, cells[Get<string>(w, "Cell")], dialog);
		}

		static void CellChangedByWidget(NativeObject w, object value)
		{
			var cell = Get<string>(w, "Cell");
			var dialog = WindowOf(w);
			if (cell == null || dialog == null || Eve(dialog) == null) return;
			var old = Eve(dialog).cells.ContainsKey(cell) ? Eve(dialog).cells[cell] : null;
			ChangeCell(dialog, cell, value is bool ? new AnyValue { type = AnyValue.Bool, value = value } : AnyValue.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), old));
		}

		public static void EveOk(NativeObject dialog, bool askController = true)
		{
			if (!askController || (bool)Raise(dialog, "CloseOnOkCallback")) Close(dialog);
			else Console.WriteLine("  the dialog stays open");
		}

		public static void EveCancel(NativeObject dialog, bool askController = true)
		{
			if (!askController || (bool)Raise(dialog, "CloseOnCancelCallback")) Close(dialog);
		}

		public static void EveAction(NativeObject dialog, string action, AnyValue value)
		{
			Raise(dialog, "HandleActionCallback", action, NewAny(value ?? new AnyValue()));
		}

		static void EveButton(NativeObject dialog, NativeObject button)
		{
			var action = Get<string>(button, "Action");
			// Every button's action reaches the controller; OK and Cancel then close the dialog.
			if (action == "ok" || action == "cancel") EveAction(dialog, action, null);
			if (Get<bool>(dialog, "Closed")) return;
			if (action == "ok") EveOk(dialog);
			else if (action == "cancel") EveCancel(dialog);
			else if (action != null) EveAction(dialog, action, button.values.ContainsKey("ActionValue") ? AnyValue.Parse(Convert.ToString(button.values["ActionValue"])) : null);
		}

		static void InstallEve()
		{
			On("EveDialogController.initDialogCallback", (o, a) =>
			{
				LoadLayout(o, (string)a[1]);
				foreach (var hook in new[] { "InitCellsCallback", "InitControlsCallback", "ConnectControlsCallback", "CreationCompleteCallback" }) Raise(o, hook);
				// Once built, the controller updates and enables its controls.
				Raise(o, "UpdateControlsCallback");
				Raise(o, "EnableControlsCallback");
				return null;
			});
			On("EveDialogController.runModalCallback", (o, a) => { Open(o); RunModal(() => Get<bool>(o, "Closed")); return null; });
			On("EveDialogController.isLiveUpdateEnabledCallback", (o, a) => false);
			On("EveDialogController.getDialogRootCallback", (o, a) => Wrap(Container(o), "Common.UI.Dialog+Root"));
			On("EveDialogController.simulateCloseOnOkCallback", (o, a) => { EveOk(o, (bool)a[1]); return null; });
			On("EveDialogController.simulateCloseOnCancelCallback", (o, a) => { EveCancel(o, (bool)a[1]); return null; });
			On("EveController.isClosedCallback", (o, a) => Get<bool>(o, "Closed"));
			On("EveController.doCloseCallback", (o, a) => { if (!Get<bool>(o, "Closed")) Close(o); return null; });
			On("EveController.getCellValueCallback", (o, a) => NewAny(CellValue(Eve(o), (string)a[1])));
			On("EveController.setCellValueCallback", (o, a) =>
			{
				Eve(o).cells[(string)a[1]] = AnyOf(a[2]).Clone();
				ShowCellWidgets(o, (string)a[1]);
				return null;
			});
			On("EveController.monitorCellValueCallback", (o, a) => { Eve(o).monitored.Add((string)a[1]); return null; });
			On("EveController.getCellWidgetCallback", (o, a) =>
			{
				var name = (string)a[2];
				var w = Descendants(Container(o)).FirstOrDefault(c => ID(c) == name) ?? Descendants(Container(o)).FirstOrDefault(c => Get<string>(c, "Cell") == name);
				return w != null ? Wrap(w, (string)a[1]) : 0L;
			});
			On("EveController.enableCellCallback", (o, a) => { foreach (var w in CellWidgets(o, a[1])) w.values["Enabled"] = a[2]; return null; });
			On("EveController.hideCellCallback", (o, a) => { foreach (var w in CellWidgets(o, a[1])) w.values["Visible"] = !(bool)a[2]; return null; });
			On("EveController.hideCellLabelCallback", (o, a) => { foreach (var w in CellWidgets(o, a[1])) w.values["LabelHidden"] = a[2]; return null; });
			On("EveController.setCellTipCallback", (o, a) => { foreach (var w in CellWidgets(o, a[1])) w.values["ToolTip"] = a[2]; return null; });
			On("EveController.focusCellCallback", (o, a) => { o.values["Focus"] = a[1]; return null; });
			On("EveController.hasOutputCellCallback", (o, a) => Eve(o).outputs.ContainsKey((string)a[1]));

			// Cell values
			On("any_regular_t.getTypeCallback", (o, a) => Native.WriteUtf16(AnyOf(o).type, (IntPtr)a[1], (int)a[2]));
			On("any_regular_t.setBoolCallback", (o, a) => { Set(o, AnyValue.Bool, a[1]); return null; });
			On("any_regular_t.getBoolCallback", (o, a) => AnyOf(o).value is bool && (bool)AnyOf(o).value);
			On("any_regular_t.setDoubleCallback", (o, a) => { Set(o, AnyValue.Double, a[1]); return null; });
			On("any_regular_t.getDoubleCallback", (o, a) => AnyOf(o).value is double ? (double)AnyOf(o).value : 0.0);
			On("any_regular_t.setStringCallback", (o, a) => { Set(o, AnyValue.String, a[1] ?? ""); return null; });
			On("any_regular_t.getStringCallback", (o, a) => Native.WriteUtf16(AnyOf(o).value as string, (IntPtr)a[1], (int)a[2]));
			On("any_regular_t.setNameCallback", (o, a) => { Set(o, AnyValue.Name, a[1] ?? ""); return null; });
			On("any_regular_t.getNameCallback", (o, a) => Native.WriteUtf16(AnyOf(o).value as string, (IntPtr)a[1], (int)a[2]));
			On("any_regular_t.getArrayLengthCallback", (o, a) => AnyOf(o).items.Count);
			On("any_regular_t.getArrayItemCallback", (o, a) => NewAny(AnyOf(o).items[(int)a[1]].Clone()));
			On("any_regular_t.addArrayItemCallback", (o, a) => { AnyOf(o).items.Add(AnyOf(a[1]).Clone()); return null; });
			On("any_regular_t.getDictionaryLengthCallback", (o, a) => AnyOf(o).entries.Count);
			On("any_regular_t.getDictionaryValueForKeyCallback", (o, a) =>
			{
				AnyValue v;
				return NewAny(AnyOf(o).entries.TryGetValue((string)a[1], out v) ? v.Clone() : new AnyValue());
			});
			On("any_regular_t.addDictionaryValueForKeyCallback", (o, a) => { AnyOf(o).entries[(string)a[1]] = AnyOf(a[2]).Clone(); return null; });
		}

		static void Set(NativeObject o, string type, object value)
		{
			var a = AnyOf(o);
			a.type = type;
			a.value = type == AnyValue.Double ? System.Convert.ToDouble(value) : value;
		}

		static IEnumerable<NativeObject> CellWidgets(NativeObject dialog, object cell)
		{
			var name = (string)cell;
			return Descendants(Container(dialog)).Where(w => Get<string>(w, "Cell") == name || ID(w) == name).ToList();
		}
	}
}
