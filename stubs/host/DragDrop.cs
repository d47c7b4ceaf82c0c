/*
 * Part of the stand-in for the absent native widget toolkit: drag and drop between widgets. A drag's data
 * (SendData) keeps what its source puts in it; while the drag runs, a typed `drag` command drops it on a
 * widget (or cancels it): the drop target that holds the widget (a DropTargetContainerView) is asked through
 * its managed callbacks, reads the data through a ReceiveData, and its answer is the drag's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		// The Descriptions of DataTypes.TransferType UnicodeText and Files.
		const string kTextType = "DVAUI/UnicodeText", kFilesType = "DVAUI/FileDrop";
		static readonly Dictionary<string, int> kDropActions = new Dictionary<string, int> { { "copy", 1 }, { "move", 4 }, { "link", 8 } };
		// The SendData of the drag in progress.
		static NativeObject sDragging;

		static T Kept<T>(NativeObject o, string key) where T : class, new()
		{
			var value = Get<T>(o, key);
			if (value == null) o.values[key] = value = new T();
			return value;
		}

		// Type -> a string, bytes, or null for a promise.
		static Dictionary<string, object> DragData(NativeObject send) { return Kept<Dictionary<string, object>>(send, "Data"); }

		static NativeObject Sent(NativeObject received) { return Get<NativeObject>(received, "Send"); }

		static List<string> DragTypes(NativeObject send)
		{
			var types = DragData(send).Keys.ToList();
			if (DragPaths(send, "Path").Count > 0) types.Add(kFilesType);
			return types;
		}

		// The files, the folders, or both (paths).
		static List<string> DragPaths(NativeObject send, string kind)
		{
			return kind == "Path" ? Kept<List<string>>(send, "Files").Concat(Kept<List<string>>(send, "Dirs")).ToList() : Kept<List<string>>(send, kind + "s");
		}

		// The bytes of a type: kept ones, or a promise's, asked of the source (the size, then the bytes).
		static byte[] DragBytes(NativeObject send, string type)
		{
			object value;
			if (!DragData(send).TryGetValue(type, out value)) return null;
			if (value != null) return value as byte[];
			var size = (uint)Raise(send, "SatisfyPromiseCallback", type, IntPtr.Zero, 0u);
			var buffer = Marshal.AllocHGlobal((int)size);
			try
			{
				Raise(send, "SatisfyPromiseCallback", type, buffer, size);
				var bytes = new byte[size];
				Marshal.Copy(buffer, bytes, 0, bytes.Length);
				return bytes;
			}
			finally { Marshal.FreeHGlobal(buffer); }
		}

		// getAsString/getAsText (..., buffer, size, out count): whether the type holds a string; its size in characters, and the text.
		static bool DragString(NativeObject received, string type, object[] a, int at)
		{
			object value;
			if (!DragData(Sent(received)).TryGetValue(type, out value) || !(value is string)) return false;
			a[at + 2] = (ulong)Native.WriteUtf16((string)value, (IntPtr)a[at], (int)(ulong)a[at + 1]);
			return true;
		}

		// Drops on the drop target that holds the widget, if it wants drops: enter, over (answering an action), then
		// drop, or leave when the action answered is not one asked for; the drop's answer is the result. The drop is at
		// a point inside the widget (X Y), else at the target's middle.
		static int Drop(NativeObject send, NativeObject widget, int asked, float[] at)
		{
			var target = widget;
			// The point in the target's own coordinates.
			for (; target != null && target.typeName != "DropTargetContainerView"; target = target.parent)
			{
				var bounds = Get<object>(target, "Bounds");
				if (at != null && bounds != null) { var r = Rect(bounds); at = new[] { at[0] + r[0], at[1] + r[1] }; }
			}
			if (target == null || !Equals(Raise(target, "DoWantsDragDropEventsCallback"), true)) { Console.WriteLine("  " + Describe(widget) + " takes no drops"); return 0; }
			var received = Create("ReceiveData");
			received.values["Send"] = send;
			if (at == null) at = new[] { Viewable(target)[2] / 2, Viewable(target)[3] / 2 };
			var args = new object[] { Activator.CreateInstance(FindType("Common.Geometry.PointF32"), at[0], at[1]), Wrap(received, "Common.UI.ReceiveData"),
				Enum.ToObject(FindType("Common.UI.DropAction"), 0) };
			try
			{
				if (!Equals(Raise(target, "DoHandleDragEnterCallback", args), true)) return 0;
				if (!Equals(Raise(target, "DoHandleDragOverCallback", args), true) || (Convert.ToInt32(args[2]) & asked) == 0)
				{
					Raise(target, "DoHandleDragLeaveCallback", args[1]);
					return 0;
				}
				return Equals(Raise(target, "DoHandleDropCallback", args), true) ? Convert.ToInt32(args[2]) & asked : 0;
			}
			finally { foreach (var buffer in Kept<List<IntPtr>>(received, "Buffers")) Marshal.FreeHGlobal(buffer); }
		}

		static void InstallDragDrop()
		{
			On("Widget.beginDragCallback", (o, a) =>
			{
				var send = Create("SendData");
				send.values["Source"] = o;
				return Wrap(send, "Common.UI.SendData");
			});
			On("SendData.putAsBytesCallback", (o, a) =>
			{
				var bytes = new byte[(uint)a[3]];
				Marshal.Copy((IntPtr)a[2], bytes, 0, bytes.Length);
				DragData(o)[(string)a[1]] = bytes;
				return true;
			});
			On("SendData.putAsStringCallback", (o, a) => { DragData(o)[(string)a[1]] = a[2]; return true; });
			On("SendData.putAsPromiseCallback", (o, a) => { DragData(o)[(string)a[1]] = null; return true; });
			On("SendData.putTextCallback", (o, a) => { DragData(o)[kTextType] = a[1]; return true; });
			On("SendData.addFileCallback", (o, a) => { Kept<List<string>>(o, "Files").Add((string)a[1]); return null; });
			On("SendData.addDirectoryCallback", (o, a) => { Kept<List<string>>(o, "Dirs").Add((string)a[1]); return null; });
			// The drag runs modally until a typed `drag` drops or cancels it.
			On("SendData.doDragAndDropCallback", (o, a) =>
			{
				o.values["Allowed"] = Convert.ToInt32(a[1]);
				sDragging = o;
				Console.WriteLine("[dragging {0} from {1}] (drag TARGET [X Y] [copy|move|link] or drag cancel)", DragTypes(o).Count > 0 ? string.Join(", ", DragTypes(o)) : "nothing", Describe(Get<NativeObject>(o, "Source")));
				RunModal(() => sDragging != o);
				return Get<int>(o, "Result");
			});
			On("DropTargetContainerView.clearDragCursorCallback", (o, a) => { o.values.Remove("DragCursor"); return null; });

			On("ReceiveData.getNumAvailableDataTypesCallback", (o, a) => (ulong)DragTypes(Sent(o)).Count);
			On("ReceiveData.getNthDataTypeCallback", (o, a) => (ulong)Native.WriteUtf16(DragTypes(Sent(o))[(int)(ulong)a[1]], (IntPtr)a[2], (int)(ulong)a[3]));
			On("ReceiveData.dataAvailableCallback", (o, a) => DragTypes(Sent(o)).Contains((string)a[1]));
			On("ReceiveData.getAsStringCallback", (o, a) => DragString(o, (string)a[1], a, 2));
			On("ReceiveData.getAsTextCallback", (o, a) => DragString(o, kTextType, a, 1));
			// The bytes stay in a buffer of the host's until the drop is over.
			On("ReceiveData.getAsBytesCallback", (o, a) =>
			{
				var bytes = DragBytes(Sent(o), (string)a[1]);
				if (bytes == null) return false;
				var buffer = Marshal.AllocHGlobal(Math.Max(1, bytes.Length));
				Marshal.Copy(bytes, 0, buffer, bytes.Length);
				Kept<List<IntPtr>>(o, "Buffers").Add(buffer);
				a[2] = buffer;
				a[3] = (ulong)bytes.Length;
				return true;
			});
			foreach (var kind in new[] { "Path", "File", "Dir" })
			{
				On("ReceiveData.getNumAvailable" + kind + "sCallback", (o, a) => kind == "Path" ? (object)(uint)DragPaths(Sent(o), kind).Count : (ulong)DragPaths(Sent(o), kind).Count);
				On("ReceiveData.getNth" + kind + "Callback", (o, a) => (ulong)Native.WriteUtf16(DragPaths(Sent(o), kind)[(int)(ulong)a[1]], (IntPtr)a[2], (int)(ulong)a[3]));
			}
			On("ReceiveData.getModKeysCallback", (o, a) => HeldKeys);
			On("ReceiveData.getRecentModKeysCallback", (o, a) => HeldKeys);

			Commands.Add("drag", "drag TARGET [X Y] [copy|move|link]|cancel   drop what is being dragged on a widget (id or #handle; X Y inside it, else its middle), or cancel the drag", a =>
			{
				var send = sDragging;
				if (send == null) { Console.WriteLine("nothing is being dragged"); return; }
				int allowed = Get<int>(send, "Allowed"), asked = allowed;
				Func<string, bool> isNumber = x => float.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);
				var numbers = a.Skip(1).Where(isNumber).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				var action = a.Skip(1).FirstOrDefault(x => !isNumber(x));
				if (a[0] != "cancel" && (numbers.Length != 0 && numbers.Length != 2 || action != null && (!kDropActions.TryGetValue(action, out asked) || (asked & allowed) == 0)))
				{
					Console.WriteLine(numbers.Length == 1 ? "a point is X Y" : "the drag allows no " + action);
					return;
				}
				var widget = a[0] == "cancel" ? null : Find(a[0]);
				if (a[0] != "cancel" && widget == null) { Console.WriteLine("no widget " + a[0]); return; }
				var result = widget == null ? 0 : Drop(send, widget, asked, numbers.Length == 2 ? numbers : null);
				send.values["Result"] = result;
				sDragging = null;
				Console.WriteLine("[drag ended: {0}]", Enum.ToObject(FindType("Common.UI.DropAction"), result));
			});
		}
	}
}
