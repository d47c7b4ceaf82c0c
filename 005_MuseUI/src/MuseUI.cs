/*
 * Hands the native host a struct of Cdecl function pointers. On entry, the static callback table
 * records the caller's assembly name. The table and its marshaled byte size are then passed by
 * reference to the host's exported RegisterCallbacks.
 */
using System;
using System.Runtime.InteropServices;

namespace MuseUI
{
    public class MuseUI
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MuseUIVoidDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool MuseUIBoolDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MuseUVoidAtomDelegate(IntPtr siteAtom);

        public struct MuseUICallbacks
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string assemblyName;

            public MuseUIVoidDelegate doPublishDialog;
            public MuseUIVoidDelegate doNewSiteDialog;
            public MuseUIBoolDelegate canDoGoToPageDialog;
            public MuseUIVoidDelegate doGoToPageDialog;
            public MuseUVoidAtomDelegate goToBCManagementConsole;
        }

        /// <summary>
        /// The static field keeps these delegates referenced, so the garbage collector does not
        /// reclaim them while the host holds their function pointers.
        /// </summary>
        private static MuseUICallbacks sCallbacks = new MuseUICallbacks
        {
            assemblyName = "",
            doPublishDialog = PublishDialog.DoPublishDialog,
            doNewSiteDialog = NewSiteDialog.DoNewSiteDialog,
            canDoGoToPageDialog = GoToPageDialog.CanGoToPage,
            doGoToPageDialog = GoToPageDialog.GoToPage,
            goToBCManagementConsole = BCUtils.GoToBCManagementConsole
        };

        [DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RegisterCallbacks(ref MuseUICallbacks callbacks, int nEntries);

        public static int MuseUIEntryPoint(string assemblyName)
        {
            sCallbacks.assemblyName = assemblyName;
            // The nEntries argument receives the struct's unmanaged size in bytes, not a count of
            // its fields.
            var length = Marshal.SizeOf(typeof(MuseUICallbacks));
            RegisterCallbacks(ref sCallbacks, length);
            return 0;
        }
    }
}
