/*
 * Hands a native host a struct of managed callbacks so the host can call this assembly's test
 * routines. The static struct is filled at type initialization with delegates to TestMe methods.
 * TestEntryPoint writes the caller's name into it and passes it by reference, with its unmanaged
 * byte size, to RegisterCallbacks in Muse.exe.
 */
using MuseUI;
using Path = System.IO.Path;

using System.Runtime.InteropServices;

namespace TestAssembly
{
    public class TestAssembly
	{
		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RegisterCallbacks(ref TestAssemblyCallbacks callbacks, int nEntries);

		// this is called from the launching assembly to register the callback into here and also receive the pointer to our other callbacks.
		public static int TestEntryPoint(string assemblyName)
		{
            sCallbacks.assemblyName = assemblyName;

			// Marshal.SizeOf yields the struct's unmanaged size in bytes, which is what goes out
			// as nEntries.
			var callbackCount = Marshal.SizeOf(typeof(TestAssemblyCallbacks));
			RegisterCallbacks(ref sCallbacks, callbackCount);

			return 0;
		}

        /// <summary>
        /// Being static, this field keeps the delegates reachable for as long as native code may
        /// hold their pointers.
        /// </summary>
        private static TestAssemblyCallbacks sCallbacks = new TestAssemblyCallbacks()
        {
            assemblyName = "",
            testDialog = TestMe.TestDialog,
            testCodeSnippet = TestMe.TestCodeSnippet,
            testEveDialog = TestMe.TestEveDialog,
            testSite = TestMe.TestSite,
            testWindow = TestMe.TestWindow,
            testNativeDocumentManager = TestMe.TestNativeDocumentManager,
            testRPropDialog = TestMe.TestResponsivePropertyDialog
        };


        /// <summary>
        /// Declaration order, not initializer order, sets the native field layout.
        /// </summary>
        public struct TestAssemblyCallbacks
        {

            /// <summary>
            /// Marshalled as a null-terminated ANSI char pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string assemblyName;
            public TestBoolDelegate testDialog;
            public TestBoolDelegate testEveDialog;
            public TestVoidDelegate testCodeSnippet;
            public TestBoolDelegate testSite;
            public TestBoolDelegate testWindow;
            public TestBoolDelegate testNativeDocumentManager;
            public TestBoolFromInt16Delegate testRPropDialog;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool TestBoolDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool TestBoolFromInt16Delegate(short intParam);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TestVoidDelegate();
    }
}
