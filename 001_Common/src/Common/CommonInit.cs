namespace Common
{
	/// <summary>
	/// Init stores the assembly name in the static callback table and registers the table with the
	/// host executable. It always returns 0.
	/// </summary>
	public class CommonInit
	{
		public static int Init(string assemblyName) 
		{
			sCallbacks.assemblyName = assemblyName;
			// The unmanaged size of the struct, taken from Marshal.SizeOf, is sent along with the
			// table.
			int size = global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(global::Common.CommonInit.CommonCallbacks));
			RegisterCallbacks(ref sCallbacks, size);
			return 0;
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "RegisterCallbacks")]
		private static extern void RegisterCallbacks(ref global::Common.CommonInit.CommonCallbacks callbacks, int nEntries);
		/// <summary>
		/// Kept in a static field so the delegate in registerPlatformDataTypes stays referenced for
		/// the whole process. A delegate marshalled as a function pointer must not be collected
		/// while native code can still call it.
		/// </summary>
		private static global::Common.CommonInit.CommonCallbacks sCallbacks =  new global::Common.CommonInit.CommonCallbacks() {
			assemblyName = "", 
			registerPlatformDataTypes = global::Common.UI.DataTypes.RegisterTypes, 
		};
		/// <summary>
		/// C# structs use sequential layout by default, so the order of these fields is the order
		/// native code reads them in.
		/// </summary>
		public struct CommonCallbacks
		{
			/// <summary>
			/// Marshalled as a pointer to a UTF-16 string.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
			public string assemblyName;
			public global::Common.CommonInit.RegisterPlatformDataTypesDelegate registerPlatformDataTypes;
		}
		/// <summary>
		/// Uses Cdecl to match the calling convention of the imported functions.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public delegate void RegisterPlatformDataTypesDelegate();
	}
}
