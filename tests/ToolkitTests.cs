using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Geometry;
using Common.UI;
using MuseHost;
using Xunit;

namespace Tests
{
	// Dialogs, widgets and alerts of 001_Common as the widget-toolkit stand-in runs them, driven by typed commands.
	public class ToolkitTests
	{
		class FormEve : EveDialogController
		{
			public FormEve() : base("ToolkitTest") { }
			public readonly List<string> heard = new List<string>();
			public bool acceptOk;
			public string result;

			public override void InitControls() { AddAdamCell("name", this); AddAdamCell("agree", this); }
			public override void ConnectControls()
			{
				cells["name"].changed += (cell, value) => heard.Add(cell + "=" + value.stringValue);
				cells["agree"].changed += (cell, value) => heard.Add(cell + "=" + value.boolValue);
			}
			public override void HandleAction(string action, any_regular_t value) { heard.Add("action " + action); acceptOk |= action == "set_ok"; }
			public override bool CloseOnOk()
			{
				var r = get_cell_value("result");
				result = r.GetDictionaryValueForKey("name").stringValue + "/" + r.GetDictionaryValueForKey("count").intValue + "/" + r.GetDictionaryValueForKey("agree").boolValue;
				return acceptOk;
			}
			public override bool CloseOnCancel() { return true; }
		}

		static T RunWhileTyping<T>(Func<T> modal, params string[] lines)
		{
			var run = Task.Run(() => Program.Run(modal));
			foreach (var line in lines) Host.Enqueue(line);
			Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the modal run did not end");
			return run.Result;
		}

		static string InvokeWhileTyping(string callback, params string[] lines) { return Program.TypeWhileModal("invoke TestAssembly." + callback, lines); }

		[Fact]
		public void TestDialogWidgetsReachTheirHandlersAndOkOrCancelEndsIt()
		{
			var run = Task.Run(() => InvokeWhileTyping("testDialog"));
			// Once the dialog is up: its swatch with a chooser host, and its list box, heard through the list's own event.
			NativeObject chooserSwatch = null;
			var checks = new List<string>();
			for (var until = DateTime.UtcNow.AddSeconds(20); chooserSwatch == null && DateTime.UtcNow < until; System.Threading.Thread.Sleep(100))
				try { chooserSwatch = Toolkit.Descendants(Toolkit.Front).FirstOrDefault(w => w.typeName == "Swatch" && Equals(Toolkit.Get<string>(w, "ToolTip"), "Doesn't match")); }
				catch (Exception) { }
			var list = (ListBox)Toolkit.Managed(Toolkit.Descendants(Toolkit.Front).First(w => w.typeName == "ListBox"));
			list.checkStateUserChanged += (box, item, isChecked, isMixed) => checks.Add(item.text + "=" + isChecked);
			var swatch = "#" + chooserSwatch.handle.ToInt64().ToString("x");
			foreach (var line in new[] { "click " + swatch, "color " + swatch + " 0 0.5 1", "check Paul true", "set te Hello there", "check chk", "check r1", "click btn",
				"set te Again", "show", "ok" }) Host.Enqueue(line);
			var output = run.Result;
			// The chooser host is asked for the selection's colour, then takes the colour chosen; the swatch's own change is not raised.
			Assert.Contains("GetRGBColorFromSelection called for \nUpdatePopupSwatchColor called for  ColorRGBA #FF0000FF", output);
			Assert.Contains("CommitColor called for  Common.Actionscript.Obj ColorRGBA #0080FFFF\nUpdatePopupSwatchColor called for  ColorRGBA #0080FFFF\n"
				+ "UpdateColorToolTip called for  ColorRGBA #0080FFFF\nSwatchPropertyChange called for \n", output);
			Assert.DoesNotContain("This shouldn't happen", output);
			Assert.Equal(new[] { "Paul=True" }, checks);
			Assert.Contains("Text changed to: Hello there", output);
			// A disabled edit takes no typing.
			Assert.Contains("TextEdit id=te \"Hello there\" disabled is disabled", output);
			Assert.Contains("Checkbox value is now checked", output);
			Assert.Contains("Selected index is 1", output);
			// The button disables the others and empties the list.
			Assert.Contains("TextButton id=btn \"Clicked!\" disabled", output);
			Assert.Contains("Checkbox id=chk \"Check me\" checked=True disabled", output);
			Assert.Contains("Got dialog response kOK", output);
			Assert.Contains("Got dialog response kCancel", InvokeWhileTyping("testDialog", "click IDS__Dialogs__Cancel"));
		}

		[Fact]
		public void TestEveDialogHearsItsCellsAndReadsTheResultOnOk()
		{
			var output = InvokeWhileTyping("testEveDialog", "set ns_regexEdit a+b", "select ns_language Deutsch", "select ns_layout_Type 1", "ok");
			Assert.Contains("EveCell.changed callback for kRegexEdit called: a+b", output);
			Assert.Contains("EveCell.changed callback for kLayoutType called", output);
			Assert.Contains("layoutType = 1", output);
			Assert.Contains("siteLanguage = 1 name = Deutsch", output);
			Assert.Contains("EveTestDialog completed", output);
		}

		[Fact]
		public void EveDialogCellsActionsAndCloseOnOk()
		{
			FormEve dialog = null;
			RunWhileTyping(() =>
			{
				dialog = new FormEve();
				dialog.CreateEveDialog();
				dialog.UpdatePropertyModel();
				dialog.RunModal();
				return 0;
			}, "set nameEdit Alex", "click agreeBox", "click go", "ok", "set count 7", "action set_ok", "ok");
			// The first OK is refused (CloseOnOk answered false); the action lets the second through.
			Assert.Equal(new[] { "name=Alex", "agree=True", "action go_action", "action set_ok" }, dialog.heard);
			Assert.Equal("Alex/7/True", dialog.result);
		}

		[Fact]
		public void AlertIsAnsweredByCommand()
		{
			var answer = RunWhileTyping(() => Alert.Message("Title", "Proceed?", Alert.ResultButtons.kYesNo, Alert.ResultButtons.kYes, Alert.Icon.kWarn),
				"answer no");
			Assert.Equal(Alert.ResultButtons.kNo, answer);
		}

		[Fact]
		public void ContextMenuChoiceSelectsItsItemAndPopupChoiceIsHeard()
		{
			var chosen = RunWhileTyping(() =>
			{
				using (var view = new ContainerView())
				{
					var menu = new PopupMenu();
					var picked = new List<string>();
					menu.AppendString("Cut").selected += item => picked.Add("Cut");
					menu.AppendString("Paste").selected += item => picked.Add("Paste");
					var first = view.DoContextMenu(new PointF32(1, 2), menu);
					var none = view.DoContextMenu(new PointF32(1, 2), menu);
					return string.Join(",", picked) + "|" + (none == null);
				}
			}, "menu Paste", "menu none");
			Assert.Equal("Paste|True", chosen);

			var heard = Program.Run(() =>
			{
				var popup = new Popup { id = "size" };
				var values = new List<string>();
				popup.AppendString("Small");
				popup.AppendString("Large");
				popup.changed += (p, value) => values.Add(value + "@" + p.selectedIndex);
				Commands.Run("select #" + popup.nativeWidget.ToInt64().ToString("x") + " Large");
				return string.Join(",", values);
			});
			Assert.Equal("Large@1", heard);
		}

		[Fact]
		public void TestWindowOpensAndItsDrawingIsRecorded()
		{
			// The image file that the test drawing loads from the user's documents.
			var ducky = Common.Native.GetPath(Common.Native.PathID.kUserDoc, "Ducky.png", false);
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ducky));
			System.IO.File.WriteAllBytes(ducky, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8AAQv8BD/kD/YURmXYAAAAASUVORK5CYII="));
			var output = Program.Type("invoke TestAssembly.testWindow", "windows", "show");
			Program.Run(() => Commands.Run("close"));
			Assert.Contains("DocWindow \"Test\"", output);
			// The window's background is drawn over its whole frame.
			Assert.Contains("| Path.lineTo({x=800 y=600})", output);
			Assert.Contains("| Fill.fillPath", output);
			Assert.Contains("| Font.drawString", output);
			Assert.Contains("| Clip.pushClip", output);
			// The spectrum's pixels, white at the top; the image file's, decoded.
			Assert.Contains("250x100 pixels, first #FFFFFFFF", output);
			Assert.Contains("2x1 pixels, first #FFFF0000", output);
		}

		[Fact]
		public void FileChooserIsAnsweredWithPathsOrCancelled()
		{
			var chosen = RunWhileTyping(() =>
			{
				var browser = new BrowseDialog
				{
					title = "Choose images",
					filters = new BrowseDialog.BrowseFilterList(new BrowseDialog.BrowseFilter("Images", "*.png;*.ico")),
				};
				var first = browser.BrowseForOpen(true) ? string.Join(",", browser.chosenPaths) : "none";
				var second = browser.BrowseForOpen() ? "chosen" : "cancelled";
				return first + "|" + second;
			}, "browse /tmp/a.png /tmp/b.ico", "browse cancel");
			Assert.Equal("/tmp/a.png,/tmp/b.ico|cancelled", chosen);
		}

		[Fact]
		public void ListBoxSelectionByCodeAndByThePerson()
		{
			var result = Program.Run(() =>
			{
				var list = new ListBox { id = "names" };
				list.allowMultipleSelection = true;
				list.AppendString("Mick");
				list.AppendString("Keith");
				list.AppendString("Charlie");
				var userPicked = new List<string>();
				list.selectionUserChanged += (box, item, selected) => { if (selected) userPicked.Add(item.text); };
				list[0].SetSelected(true, true);
				var byCode = string.Join(",", list.selectedLabels);
				Commands.Run("select #" + list.nativeWidget.ToInt64().ToString("x") + " Keith 2");
				return byCode + "|" + string.Join(",", list.selectedLabels) + "|" + string.Join(",", userPicked);
			});
			Assert.Equal("Mick|Keith,Charlie|Keith,Charlie", result);
		}

		[Fact]
		public void NumericEditKeepsItsRangeAndIgnoresText()
		{
			var values = Program.Run(() =>
			{
				var edit = new NumericTextEdit { id = "pct", minValue = 0, maxValue = 100 };
				edit.value = 40;
				var heard = new List<string>();
				edit.changed += (sender, text) => heard.Add(text);
				var handle = "#" + edit.nativeWidget.ToInt64().ToString("x");
				Commands.Run("set " + handle + " 150");
				var clamped = edit.value;
				Commands.Run("set " + handle + " abc");
				return clamped + "," + edit.value + "," + string.Join("/", heard);
			});
			Assert.Equal("100,100,100", values);
		}

		[Fact]
		public void SwatchHearsTheChosenColour()
		{
			var values = Program.Run(() =>
			{
				var swatch = new Swatch { id = "fill" };
				var heard = new List<string>();
				swatch.swatchChanged += (sender, color, uid) => heard.Add(color.red + "/" + color.green + "/" + color.blue + "/" + color.alpha);
				Commands.Run("color #" + swatch.nativeWidget.ToInt64().ToString("x") + " 1 0.5 0");
				return string.Join(",", heard) + " " + swatch.color.green;
			});
			Assert.Equal("1/0.5/0/1 0.5", values);
		}
	}
}
