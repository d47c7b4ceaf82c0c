/*
 * Part of the stand-in for the absent native host: joins the host's managed handlers to the exports of
 * native/host.c, which the parts' DllImports reach.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MuseHost
{
	static class Native
	{
		[DllImport("musehost", CallingConvention = CallingConvention.Cdecl)]
		static extern int HostSetExport([MarshalAs(UnmanagedType.LPStr)] string name, IntPtr fn);

		[DllImport("musehost", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr HostGetSlot(int index);

		// When the process ends, finalizers of the parts' objects may still call the host: they then reach nothing.
		[DllImport("musehost", CallingConvention = CallingConvention.Cdecl)]
		public static extern void HostDisableExports();

		[DllImport("musehost", CallingConvention = CallingConvention.Cdecl)]
		static extern void HostSetSlot(int index, IntPtr fn);

		// Every delegate handed to native code stays referenced here.
		static readonly List<Delegate> sKeepAlive = new List<Delegate>();
		static int sNextSlot;

		public static IntPtr Pointer(Delegate handler)
		{
			sKeepAlive.Add(handler);
			return Marshal.GetFunctionPointerForDelegate(handler);
		}

		public static void Export(string name, Delegate handler)
		{
			if (HostSetExport(name, Pointer(handler)) == 0)
				throw new InvalidOperationException("native/host.c has no export " + name);
		}

		// A native function that forwards to handler: what managed code gets where the real host hands it a native one.
		public static IntPtr Forwarder(Delegate handler)
		{
			var slot = sNextSlot++;
			HostSetSlot(slot, Pointer(handler));
			var result = HostGetSlot(slot);
			if (result == IntPtr.Zero) throw new InvalidOperationException("no native forwarder slot left");
			return result;
		}

		public static string Utf8(IntPtr p)
		{
			if (p == IntPtr.Zero) return null;
			int n = 0;
			while (Marshal.ReadByte(p, n) != 0) n++;
			var bytes = new byte[n];
			Marshal.Copy(p, bytes, 0, n);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		// Writes text (UTF-16, NUL-terminated) into a buffer of capacity chars; answers the size a caller must allocate.
		public static int WriteUtf16(string text, IntPtr buffer, int capacity)
		{
			text = text ?? "";
			if (buffer != IntPtr.Zero && capacity > 0)
			{
				var n = Math.Min(text.Length, capacity - 1);
				Marshal.Copy(text.ToCharArray(), 0, buffer, n);
				Marshal.WriteInt16(buffer, n * 2, 0);
			}
			return text.Length + 1;
		}

		// Writes text as UTF-8 (no terminator) into a buffer of size bytes; answers the byte count.
		public static int WriteUtf8(string text, IntPtr buffer, int size)
		{
			var bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
			if (buffer != IntPtr.Zero && size > 0)
				Marshal.Copy(bytes, 0, buffer, Math.Min(size, bytes.Length));
			return bytes.Length;
		}
	}
}
