/*
 * Part of the stand-in for the absent native widget toolkit: what the widget types do beyond keeping
 * their values (see Toolkit.cs), and what a person's input does to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MuseHost
{
	public static partial class Toolkit
	{
		public static void Install(string layoutDirectory)
		{
			LayoutDirectory = layoutDirectory;
			Bridge.NativeFunction = Call;
			InstallEve();
			InstallServices();
			InstallMenus();
			InstallLists();
			InstallBrowse();
			InstallImages();
			InstallDocuments();
			InstallSitePlanToolbar();
			InstallModals();
			InstallMerge();
			InstallCommands();
			InstallDragDrop();
			InstallScrollViews();
			InstallFtp();
			// Widgets and containers
			On("setBoundsCallback", (o, a) =>
			{
				var old = Get<object>(o, "Bounds");
				o.values["Bounds"] = a[1];
				if (old == null || Size(old) != Size(a[1])) Raise(o, "SizeChangedCallback");
				return null;
			});
			// The part of a widget that can be seen: all of it, in its own coordinates (nothing overlaps here).
			On("getApertureCallback", (o, a) =>
			{
				var bounds = Get<object>(o, "Bounds") ?? Activator.CreateInstance(FindType("Common.Geometry.RectF32"));
				return Activator.CreateInstance(bounds.GetType(), 0f, 0f, bounds.GetType().GetField("w").GetValue(bounds), bounds.GetType().GetField("h").GetValue(bounds));
			});
			On("addChildCallback", (o, a) => { AddChild(Container(o), NativeObjects.Find(a[1])); return null; });
			On("insertChildBeforeCallback", (o, a) => { Insert(o, a[1], a[2], 0); return null; });
			On("insertChildAfterCallback", (o, a) => { Insert(o, a[1], a[2], 1); return null; });
			On("removeChildCallback", (o, a) => { var c = NativeObjects.Find(a[1]); if (c != null) { Container(o).children.Remove(c); c.parent = null; } return null; });
			// An inline edit (a HotTextEdit) is being edited until the person types into it.
			On("HotTextEdit.beginEditCallback", (o, a) => { o.values["Editing"] = true; return null; });
			On("RadioGroup.addRadioButtonCallback", (o, a) => { AddChild(o, NativeObjects.Find(a[1])); return null; });
			On("RadioGroup.removeRadioButtonCallback", (o, a) => { var c = NativeObjects.Find(a[1]); if (c != null && o.children.Remove(c)) c.parent = null; return 0; });
			On("getChildFromIDCallback", (o, a) =>
			{
				var child = Descendants(o).FirstOrDefault(c => ID(c) == (string)a[2]);
				return child != null ? Wrap(child, (string)a[1]) : 0L;
			});
			// Text is measured as the absent renderer would roughly lay it out: half the font size a character, one
			// line of 1.25 times the size.
			On("DotNetFont.getStringWidthCallback", (o, a) => (float)(((string)a[1] ?? "").Length * Convert.ToSingle(Get<object>(o, "Size") ?? 12f) / 2));
			On("DotNetFont.getStringHeightCallback", (o, a) => Convert.ToSingle(Get<object>(o, "Size") ?? 12f) * 1.25f);
			On("initializeDotNetDrawingCallback", (o, a) =>
			{
				var drawbotID = (long)Bridge.Callback("Muse", "createProxiedManagedObject").DynamicInvoke((string)a[1], (string)a[2]);
				var drawbot = Create("Drawbot");
				drawbot.objID = drawbotID;
				o.values["Drawbot"] = drawbot;
				Bridge.CallManaged(Managed(drawbotID), "InitializeCallback", drawbot.handle);
				Bridge.CallManaged(Managed(drawbotID), "SetDrawingWidgetCallback", o.objID);
				return null;
			});

			// A swatch's colour chooser: open until a colour is chosen (`color`) or the code closes it.
			On("Swatch.openPopupCallback", (o, a) =>
			{
				o.values["ChooserOpen"] = true;
				Console.WriteLine("[colour chooser of {0} open] (color ID R G B)", Describe(o));
				// A chooser host tells the chooser the colour of what is selected.
				var host = NativeObjects.Find(Get<object>(o, "SwatchChooserHost"));
				if (host != null)
				{
					Raise(host, "IsEditableCallback");
					Raise(host, "UpdatePopupSwatchColorCallback", Raise(host, "GetRGBColorFromSelectionCallback"));
				}
				return null;
			});
			On("Swatch.closePopupCallback", (o, a) => { CloseChooser(o); return null; });

			// Code-built dialogs: the children live in the dialog's root.
			On("Dialog.initDialogCallback", (o, a) =>
			{
				o.values["Title"] = a[1];
				o.values["Root"] = Create("DialogRoot");
				Raise(o, "CreateChildrenCallback");
				return null;
			});
			On("Dialog.getRootCallback", (o, a) => Wrap(Container(o), "Common.UI.Dialog+Root"));
			On("Dialog.runModalCallback", (o, a) =>
			{
				Open(o);
				Raise(o, "AfterBeginModalCallback");
				RunModal(() => Get<bool>(o, "Closed"));
				return Get<int>(o, "Response", -1);
			});
			On("Dialog.closeOkCallback", (o, a) => { EndDialog(o, 1); return null; });
			On("Dialog.closeCancelCallback", (o, a) => { EndDialog(o, 0); return null; });
			On("Dialog.isClosedCallback", (o, a) => Get<bool>(o, "Closed"));

			// Windows
			On("Window.initializeWindowCallback", (o, a) =>
			{
				// A new window has the toolkit's default frame until the code sets one.
				if (!o.values.ContainsKey("Bounds")) o.values["Bounds"] = Activator.CreateInstance(FindType("Common.Geometry.RectF32"), 0f, 0f, 800f, 600f);
				Raise(o, "CreateChildrenCallback");
				if (o.typeName == "DocWindow") Raise(o, "UpdateTitlesCallback");
				Open(o);
				Raise(o, "DidShowCallback");
				Raise(o, "ActivatedCallback");
				return null;
			});
			On("Window.closeCallback", (o, a) => { CloseWindow(o); return null; });
			On("Window.activateCallback", (o, a) => { Windows.Remove(o); Windows.Add(o); Raise(o, "ActivatedCallback"); return null; });
			On("Window.isActiveCallback", (o, a) => Front == o);

			Native.Export("GetDVAThemeColor", new ColorHandler((id, color) => ThemeColor(id.ToInt32(), color)));
			Native.Export("GetOWLThemeColor", new ColorHandler((name, color) => ThemeColor((Native.Utf8(name) ?? "").GetHashCode() & 0xff, color)));
			Native.Export("GetBrightness", new BrightnessHandler(() => Brightness));
			Native.Export("SetBrightness", new SetBrightnessHandler(b => Brightness = b));
			Native.Export("DVAGetCurrentModKeys", new KeysHandler(() => HeldKeys));
			Native.Export("DVAAreModKeysDown", new KeysDownHandler(keys => (byte)((HeldKeys & keys) != 0 ? 1 : 0)));
			Native.Export("OWLAdjustUIVisibility", new IntArgHandler(option => 0));
			Native.Export("GetOWLPaletteState", new KeysHandler(() => 0));

			// Alerts: printed, answered by command.
			Native.Export("DotNetAlert", new AlertHandler((title, message, buttons, defaultButton, icon) =>
				ShowAlert(System.Runtime.InteropServices.Marshal.PtrToStringUni(title), System.Runtime.InteropServices.Marshal.PtrToStringUni(message), buttons, defaultButton)));
		}

		// An alert runs until it is answered; it answers the button chosen.
		public static int ShowAlert(string title, string text, int buttons, int defaultButton)
		{
			var alert = Create("Alert");
			alert.values["Title"] = title;
			alert.values["Text"] = text;
			alert.values["Buttons"] = buttons;
			Open(alert);
			Console.WriteLine("  {0}: {1} [{2}] (answer BUTTON; default {3})", title, text, AlertButtonNames(buttons), AlertButtonNames(defaultButton));
			RunModal(() => Get<bool>(alert, "Closed"));
			return Get<int>(alert, "Answer", defaultButton);
		}

		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate int AlertHandler(IntPtr title, IntPtr message, int buttons, int defaultButton, int icon);
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate byte ColorHandler(IntPtr id, IntPtr color);
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate double BrightnessHandler();
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate void SetBrightnessHandler(float brightness);
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate byte KeysHandler();
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate byte KeysDownHandler(byte keys);
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		delegate int IntArgHandler(int value);

		// The theme: one brightness; a colour is a grey that follows it, told apart per colour id.
		public static float Brightness = 0.5f;
		// The modifier keys held down (typed with `keys`).
		public static byte HeldKeys;

		static byte ThemeColor(int id, IntPtr color)
		{
			var level = Math.Max(0f, Math.Min(1f, Brightness * 0.8f + (id % 16) / 80f));
			foreach (var i in new[] { 0, 1, 2 }) System.Runtime.InteropServices.Marshal.Copy(new[] { level }, 0, color + i * 4, 1);
			System.Runtime.InteropServices.Marshal.Copy(new[] { 1f }, 0, color + 12, 1);
			return 1;
		}

		static readonly string[] kAlertButtons = { "ok", "cancel", "yes", "no", "save", "retry" };
		static readonly int[] kAlertBits = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20 };

		static string AlertButtonNames(int buttons)
		{
			return string.Join(" ", kAlertButtons.Where((n, i) => (buttons & kAlertBits[i]) != 0 && n != "save"));
		}

		static NativeObject Container(NativeObject o)
		{
			return Get<NativeObject>(o, "Root") ?? o;
		}

		static void Insert(NativeObject o, object child, object relative, int after)
		{
			var c = NativeObjects.Find(child);
			var parent = Container(o);
			var index = parent.children.IndexOf(NativeObjects.Find(relative));
			AddChild(parent, c, index < 0 ? -1 : index + after);
		}

		static string Size(object rect)
		{
			var t = rect.GetType();
			return t.GetField("w").GetValue(rect) + "x" + t.GetField("h").GetValue(rect);
		}

		static void CloseChooser(NativeObject swatch)
		{
			if (!swatch.values.Remove("ChooserOpen")) return;
			Raise(swatch, "HandlePopupClosingCallback");
			Console.WriteLine("[colour chooser closed]");
		}

		public static void EndDialog(NativeObject dialog, int response)
		{
			Raise(dialog, "BeforeEndModalCallback");
			dialog.values["Response"] = response;
			Close(dialog);
		}

		// A window that is closed already (its own code closed it) is not closed again.
		public static void CloseWindow(NativeObject window)
		{
			if (Get<bool>(window, "Closed")) return;
			Raise(window, "WillCloseCallback");
			Close(window);
			Raise(window, "DidCloseCallback");
		}

		#region Input
		// A person can use a widget only while it is enabled.
		static NativeObject Usable(NativeObject w)
		{
			if (!Get<bool>(w, "Enabled", true)) throw new InvalidOperationException(Describe(w) + " is disabled");
			return w;
		}

		public static void Click(NativeObject w, byte modKeys = 0)
		{
			Usable(w);
			var window = WindowOf(w);
			switch (w.typeName)
			{
				case "Checkbox":
				case "RadioButton":
					SetChecked(w, w.typeName == "RadioButton" || !Get<bool>(w, "Checked"));
					return;
			}
			if (Get<bool>(w, "IsToggle")) w.values["Marked"] = !Get<bool>(w, "Marked");
			Raise(w, "HandleClickCallback", modKeys);
			if (window != null && window.typeName == "EveDialogController") { EveButton(window, w); return; }
			if (window != null && !Get<bool>(window, "Closed"))
			{
				if (Equals(Get<object>(window, "OKButton"), w.handle)) EndDialog(window, 1);
				else if (Equals(Get<object>(window, "CancelButton"), w.handle)) EndDialog(window, 0);
			}
		}

		public static void SetChecked(NativeObject w, bool isChecked)
		{
			if (w.typeName == "ListBoxItem" && !Get<bool>(w.parent, "UseCheckboxes")) throw new InvalidOperationException(Describe(w) + " has no check box");
			w.values["Checked"] = isChecked;
			w.values.Remove("Mixed");
			// A list item's check box tells the item itself.
			if (w.typeName == "ListBoxItem") { Raise(w, "HandleCheckStateChangedCallback", isChecked, false); return; }
			if (w.typeName == "RadioButton" && w.parent != null && isChecked)
				foreach (var sibling in w.parent.children.Where(s => s != w && s.typeName == "RadioButton")) sibling.values["Checked"] = false;
			Raise(w, "HandleChangeCallback", isChecked);
			CellChangedByWidget(w, isChecked);
		}

		// A person types text (or a number) into an edit, or chooses a value of a popup.
		public static void SetValue(NativeObject w, string text)
		{
			w.values.Remove("Editing");
			switch (w.typeName)
			{
				case "Checkbox":
				case "RadioButton":
					SetChecked(w, bool.Parse(text));
					return;
				case "NumericTextEdit":
					double number;
					if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					{
						Console.WriteLine("  not a number: the edit keeps {0}", Get<double>(w, "Value"));
						return;
					}
					number = Math.Max(Get<double>(w, "MinValue", double.MinValue), Math.Min(Get<double>(w, "MaxValue", double.MaxValue), number));
					w.values["Value"] = number;
					text = number.ToString(CultureInfo.InvariantCulture);
					w.values["Text"] = text;
					break;
				case "Popup":
				case "ComboBox":
				case "PicturePopup":
				case "ListBoxPopup":
					w.values["Value"] = text;
					Raise(w, "HandleChangeCallback", text);
					CellChangedByWidget(w, text);
					return;
				default:
					w.values["Text"] = text;
					break;
			}
			Raise(w, "HandleChangingCallback", text);
			Raise(w, "HandleChangeCallback", text);
			CellChangedByWidget(w, text);
		}

		public static NativeObject WindowOf(NativeObject w)
		{
			for (var o = w; o != null; o = o.parent)
				if (Windows.Contains(o)) return o;
			return Windows.FirstOrDefault(win => Descendants(Container(win)).Contains(w) || Descendants(win).Contains(w));
		}
		#endregion

		#region Showing
		public static string Describe(NativeObject o)
		{
			var parts = new List<string> { o.typeName };
			var id = ID(o);
			// A widget without an id is named by its handle.
			parts.Add(id != null ? "id=" + id : "#" + o.handle.ToInt64().ToString("x"));
			var text = Text(o);
			if (text != null) parts.Add("\"" + text + "\"");
			foreach (var key in new[] { "Checked", "Marked", "Mixed", "Selected", "Value", "Color", "SelectedIndex", "Cell", "ToolTip", "Editing" })
			{
				object v;
				if (o.values.TryGetValue(key, out v) && !(key == "Value" && v is string)) parts.Add(key.ToLowerInvariant() + "=" + ShowArg(v));
			}
			if (!Get<bool>(o, "Visible", true)) parts.Add("hidden");
			if (!Get<bool>(o, "Enabled", true)) parts.Add("disabled");
			var items = Get<List<ListItem>>(o, "PopupItems");
			if (items != null) parts.Add("items=[" + string.Join(", ", items.Select(i => "\"" + i.label + "\"" + (i.icon != null ? " " + i.icon : ""))) + "]");
			return string.Join(" ", parts);
		}

		public static void Show(NativeObject o, string indent = "")
		{
			Console.WriteLine(indent + Describe(o));
			var drawing = Draw(o);
			if (drawing != null) foreach (var call in drawing) Console.WriteLine(indent + "  | " + call);
			foreach (var c in Container(o).children) Show(c, indent + "  ");
			if (Container(o) != o) foreach (var c in o.children) Show(c, indent + "  ");
		}

		// Asks the widget's Drawbot to draw and answers the draw calls it made.
		public static List<string> Draw(NativeObject o)
		{
			var drawbot = Get<NativeObject>(o, "Drawbot");
			if (drawbot == null) return null;
			var calls = new List<string>();
			var saved = sRecording;
			sRecording = calls;
			try
			{
				var bounds = Get<object>(o, "Bounds") ?? Activator.CreateInstance(FindType("Common.Geometry.RectF32"));
				var local = Activator.CreateInstance(bounds.GetType(), 0f, 0f, (float)bounds.GetType().GetField("w").GetValue(bounds), (float)bounds.GetType().GetField("h").GetValue(bounds));
				var matrix = Activator.CreateInstance(FindType("Common.Geometry.UIMatrixF32"));
				Bridge.CallManaged(Managed(drawbot.objID), "DrawCallback", local, matrix);
			}
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				calls.Add("drawing failed: " + e.Message);
			}
			finally { sRecording = saved; }
			return calls;
		}
		#endregion
	}
}
