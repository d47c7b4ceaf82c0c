/*
 * Part of the stand-in for the absent native widget toolkit: the typed commands by which a person uses
 * the open windows and dialogs (see README, "Typed commands").
 */
using System;
using System.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		static readonly string[] kModKeys = { "ctrl", "shift", "cmd", "caps", "alt", "altgr" };

		static void InstallCommands()
		{
			Commands.Add("windows", "windows                               the open windows and dialogs, front last", a =>
			{
				foreach (var w in Windows) Console.WriteLine("{0} \"{1}\" #{2:x}{3}", w.typeName, Title(w), w.handle.ToInt64(), Get<bool>(w, "Visible", true) ? "" : " hidden");
			});
			Commands.Add("show", "show [ID]                             the front window's widgets (ids, types, values, cells, drawing)", a =>
			{
				var o = a.Count > 0 ? Find(a[0]) : Front;
				if (o == null) { Console.WriteLine("no window is open"); return; }
				Show(o);
				var eve = Eve(o);
				if (eve != null) foreach (var c in eve.cells) Console.WriteLine("  cell " + c.Key + " = " + c.Value);
			});
			Commands.Add("set", "set ID|CELL VALUE                     type a value into a widget (or set a dialog cell)", a =>
			{
				var value = string.Join(" ", a.Skip(1)).Trim('"');
				var front = Front;
				if (front != null && Eve(front) != null && Eve(front).cells.ContainsKey(a[0]) && !Descendants(Container(front)).Any(w => ID(w) == a[0] || Get<string>(w, "Cell") == a[0]))
					ChangeCell(front, a[0], AnyValue.Parse(value, Eve(front).cells[a[0]]));
				else
					SetValue(Usable(Find(a[0])), value);
			});
			Commands.Add("click", "click ID [shift|alt|ctrl|cmd...]      click a button (with modifier keys)", a =>
			{
				byte keys = 0;
				foreach (var k in a.Skip(1)) keys |= (byte)(1 << Array.IndexOf(kModKeys, k));
				Click(Find(a[0]), keys);
			});
			Commands.Add("check", "check ID [true|false]                 check or uncheck a checkbox, radio button or list item", a =>
				SetChecked(Usable(Find(a[0])), a.Count < 2 || bool.Parse(a[1])));
			Commands.Add("action", "action NAME [VALUE]                   run a named action of the front dialog", a =>
				EveAction(Front, a[0], a.Count > 1 ? AnyValue.Parse(string.Join(" ", a.Skip(1)).Trim('"')) : null));
			Commands.Add("ok", "ok                                    OK (Enter) in the front dialog", a => Confirm(true));
			Commands.Add("cancel", "cancel                                Cancel (Escape) in the front dialog", a => Confirm(false));
			Commands.Add("answer", "answer ok|cancel|yes|no|retry         answer the alert that is showing", a =>
			{
				var alert = Front;
				if (alert == null || alert.typeName != "Alert") { Console.WriteLine("no alert is showing"); return; }
				var bit = kAlertBits[Array.IndexOf(kAlertButtons, a[0])];
				if ((Get<int>(alert, "Buttons") & bit) == 0) { Console.WriteLine("the alert has no " + a[0] + " button"); return; }
				// With save labels, yes is Save and no is Don't Save.
				if ((Get<int>(alert, "Buttons") & 0x10) != 0 && (bit == 0x04 || bit == 0x08)) bit |= 0x10;
				alert.values["Answer"] = bit;
				Close(alert);
			});
			Commands.Add("keys", "keys [shift|alt|ctrl|cmd...]          the modifier keys held down from now on (none: release them)", a =>
			{
				HeldKeys = 0;
				foreach (var k in a) HeldKeys |= (byte)(1 << Array.IndexOf(kModKeys, k));
			});
			Commands.Add("color", "color ID R G B [A]                    choose a swatch's colour (channels 0..1)", a =>
			{
				var swatch = Find(a[0]);
				var channels = a.Skip(1).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToList();
				if (channels.Count == 3) channels.Add(1f);
				var color = Activator.CreateInstance(FindType("Common.Drawbot.ColorRGBA"));
				foreach (var f in new[] { "red", "green", "blue", "alpha" }.Select((n, i) => new { n, i }))
					color.GetType().GetField(f.n).SetValue(color, channels[f.i]);
				swatch.values["Color"] = color;
				swatch.values.Remove("ColorNone");
				var host = NativeObjects.Find(Get<object>(swatch, "SwatchChooserHost"));
				if (host == null) Raise(swatch, "HandleChangeCallback", color);
				else
				{
					// A swatch with a chooser host hands the colour to the host, as the toolkit's chooser does: committed
					// to the front site, then shown in the chooser and the tool tip (colours cross packed as ARGB).
					Func<int, uint> channel = i => (uint)Math.Round(channels[i] * 255) & 0xFF;
					var argb = channel(3) << 24 | channel(0) << 16 | channel(1) << 8 | channel(2);
					Raise(host, "IsEditableCallback");
					Raise(host, "CommitColorCallback", Engine.Runtime.ToAtom(Engine.ActiveContext.instance.frontDoc), argb);
					Raise(host, "UpdatePopupSwatchColorCallback", argb);
					Raise(host, "UpdateColorToolTipCallback", argb);
					Raise(host, "SwatchPropertyChangedCallback");
				}
				CloseChooser(swatch);
			});
			Commands.Add("mouse", "mouse ID move|down|up|exit [X Y] [right] [double]  the mouse over a widget (X Y inside it, else its middle)", a =>
			{
				var w = Find(a[0]);
				var words = a.Skip(2).ToList();
				var numbers = words.Where(x => x.All(char.IsDigit)).Select(int.Parse).ToList();
				var bounds = Get<object>(w, "Bounds");
				Func<string, int> half = f => bounds != null ? (int)((float)bounds.GetType().GetField(f).GetValue(bounds) / 2) : 0;
				int x = numbers.Count > 1 ? numbers[0] : half("w"), y = numbers.Count > 1 ? numbers[1] : half("h");
				var button = Enum.Parse(FindType("Common.UI.Widget+MouseButton"), words.Contains("right") ? "kRight" : "kLeft");
				var clicks = words.Contains("double") ? 2 : 1;
				switch (a[1])
				{
					case "move": Raise(w, "MouseMovedCallback", x, y); break;
					case "down": Raise(w, "MouseDownCallback", x, y, button, clicks); break;
					case "up": Raise(w, "MouseUpCallback", x, y, button, clicks); break;
					case "exit": Raise(w, "MouseExitCallback"); break;
				}
			});
			Commands.Add("close", "close                                 close the front window as its close box does", a =>
			{
				var w = Front;
				if (w == null) return;
				var allowed = Raise(w, "UserCloseCallback");
				if (allowed == null || (bool)allowed) CloseWindow(w);
			});
		}

		static void Confirm(bool ok)
		{
			var front = Front;
			if (front == null) { Console.WriteLine("no dialog is open"); return; }
			if (front.typeName == "EveDialogController") { if (ok) EveOk(front); else EveCancel(front); return; }
			var button = NativeObjects.Find(Get<object>(front, ok ? "OKButton" : "CancelButton"));
			if (button != null) Click(button);
			else EndDialog(front, ok ? 1 : 0);
		}
	}
}
