namespace Common
{
	public static class LocStrings
	{
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringGetTranslatedString")]
		private static extern int MuseStringGetTranslatedString(int id, global::System.IntPtr buffer, int bufferSize);
		/// <summary>
		/// Extension on StrIDS. A first call with IntPtr.Zero and size 0 returns the byte count. An
		/// unmanaged buffer of that size is filled, copied into a managed array, freed, and decoded
		/// as UTF-8.
		/// </summary>
		public static string Get(this global::Common.StrIDS id) 
		{
			int size = MuseStringGetTranslatedString((int)id, global::System.IntPtr.Zero, 0);
			global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
			byte[] bytes = new byte[size];
			MuseStringGetTranslatedString((int)id, buffer, size);
			global::System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			return global::System.Text.Encoding.UTF8.GetString(bytes);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringAddSubstitution", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		private static extern void MuseStringAddSubstitution([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string key, global::System.IntPtr utf8Substitution);
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringClearSubstitutions")]
		private static extern void MuseStringClearSubstitutions();
		/// <summary>
		/// Clears the native substitution set, registers each key and value, then calls the
		/// single-argument Get so the lookup uses exactly this call's substitutions. With no
		/// substitutions passed, it behaves like the plain Get after a clear.
		/// </summary>
		public static string Get(this global::Common.StrIDS id, params global::Common.LocStrings.Substitution[] substitutions) 
		{
			MuseStringClearSubstitutions();
			foreach (global::Common.LocStrings.Substitution substitution in substitutions)
			{
				string value = substitution.Value;
				// Allocates one byte more than the UTF-8 length and leaves it zero, so the value
				// reaches native code NUL-terminated. Example: "é" is 2 UTF-8 bytes, so the buffer
				// is 3 bytes.
				byte[] bytes = new byte[global::System.Text.Encoding.UTF8.GetByteCount(value) + 1];
				global::System.Text.Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
				global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length);
				global::System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, bytes.Length);
				MuseStringAddSubstitution(substitution.Key, buffer);
				// The buffer is freed right after the add-substitution call, so native code has to
				// copy the value during that call.
				global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			}
			return Get(id);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseGetLocale")]
		private static extern int MuseGetLocale(global::System.IntPtr buffer, int bufferSize);
		/// <summary>
		/// Uses the same sizing, copy and UTF-8 decoding steps as the single-argument Get.
		/// </summary>
		public static string GetLocale() 
		{
			int size = MuseGetLocale(global::System.IntPtr.Zero, 0);
			global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
			byte[] bytes = new byte[size];
			MuseGetLocale(buffer, size);
			global::System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			return global::System.Text.Encoding.UTF8.GetString(bytes);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringGetUnitString")]
		private static extern int MuseStringGetUnitString(double value, int decimalPlaces, global::Common.LocStrings.NumberEditUnit unit, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder buffer, int bufferSize);
		/// <summary>
		/// Both calls get the same value, decimalPlaces and units, so the size from the first call
		/// matches the string the second call writes.
		/// </summary>
		public static string GetUnitString(double value, int decimalPlaces, global::Common.LocStrings.NumberEditUnit units) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(MuseStringGetUnitString(value, decimalPlaces, units, null, 0));
			MuseStringGetUnitString(value, decimalPlaces, units, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public class Substitution
		{
			public Substitution(string key, string value) { mKey = key; mValue = value; }
			/// <summary>
			/// The StrIDS overload resolves the value right away through the single-argument Get,
			/// with no substitutions.
			/// </summary>
			public Substitution(string key, global::Common.StrIDS value) { mKey = key; mValue = global::Common.LocStrings.Get(value); }
			private string mKey;
			public string Key {
				get { return mKey; }
			}
			private string mValue;
			public string Value {
				get { return mValue; }
			}
		}
		/// <summary>
		/// Passed to the native unit-string call as its integer value, so inserting or reordering
		/// members shifts the values native code receives.
		/// </summary>
		public enum NumberEditUnit
		{
			NoUnit,
			Point,
			Inch,
			MM,
			CM,
			Pica,
			Percent,
			Degree,
			Q,
			Base16,
			Pixel,
			Ha,
			Time,
		}
	}
}
