/*
 * Bridges managed code and the native host executable. Init stores the assembly name in a struct
 * of Cdecl delegates and passes it, with its unmanaged size, to the native RegisterCallbacks, so
 * the host can report startup states, deliver IMS tokens and request new documents. Native state
 * reports arrive through SetStartupState, which raises the static startupStateChanged event. On
 * kDone, the handler subscribed by Init asks the ActionScript DataBase to call the native
 * StartupComplete after pending recovery work, then unsubscribes itself. The static sCallbacks
 * field keeps the delegates reachable, so the garbage collector does not reclaim them while native
 * code holds their pointers.
 */
using System;
using System.Runtime.InteropServices;


namespace MuseCore
{
    public class MuseCore
    {
        /// <summary>
        /// The empty lambda means raising the event never hits a null delegate, even with no
        /// subscribers.
        /// </summary>
        public static event Action<StartupState> startupStateChanged = (state) => { };

        private static MuseCoreCallbacks sCallbacks = new MuseCoreCallbacks()
        {
            assemblyName = "",
            startupStateChanged = new StartupStateChangedDelegate(SetStartupState),
            imsTokenFetched = new IMSTokenFetchedDelegate(IMSManager.instance.IMSTokenFetchedCallback),
            newDocument = new NewDocumentDelegate(Site.Site.Create)
        };



        /// <summary>
        /// kFirst is 0 and the others count up by position, so the number the host passes maps by
        /// order; reordering members changes that mapping.
        /// </summary>
        public enum StartupState
        {
            kFirst = 0,
            kInitialize,
            kSubscription,
            kStartIMS,
            kUpdateCheck,
            kUpdateNotify,    
            kStart_app,
            kBeta_check,
            kLaunch_app,
            kFinishInit,
            kStartRecovery,
            kStartHello,
            kDone
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StartupStateChangedDelegate(StartupState state);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DocumentCreationCompleteDelegate(IntPtr siteAtom);

        /// <summary>
        /// U1 marshals the bool as one byte, and LPWStr passes the name as a UTF-16 string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewDocumentDelegate(DocumentCreationCompleteDelegate completeFn,
                                           [MarshalAs(UnmanagedType.U1)] Boolean withUI,
                                           [MarshalAs(UnmanagedType.LPWStr)] String name);

        /// <summary>
        /// LPStr marshals token and adobeID as single-byte ANSI strings, unlike the wide strings
        /// used elsewhere here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IMSTokenFetchedDelegate(int imsStatus,
                                               [MarshalAs(UnmanagedType.LPStr)] String token,
                                               [MarshalAs(UnmanagedType.LPStr)] String adobeID);
    
        /// <summary>
        /// The field order forms the unmanaged layout handed to RegisterCallbacks: one string
        /// pointer followed by three function pointers.
        /// </summary>
        public struct MuseCoreCallbacks {

            [MarshalAs(UnmanagedType.LPWStr)]
            public String assemblyName;
			public StartupStateChangedDelegate startupStateChanged;
            public IMSTokenFetchedDelegate imsTokenFetched;
            public NewDocumentDelegate newDocument;
        };

        [DllImport("Muse.exe", EntryPoint = "RegisterCallbacks", CallingConvention = CallingConvention.Cdecl)]
        static extern void RegisterCallbacks(ref MuseCoreCallbacks callbacks, int nEntries);

        [DllImport("Muse.exe", EntryPoint = "StartupComplete", CallingConvention = CallingConvention.Cdecl)]
        static extern void StartupComplete();

        public static void SetStartupState(StartupState state)
        {
            startupStateChanged(state);
        }

        private static void MuseCoreStartupStateHandler(MuseCore.StartupState state)
        {
            // Only the final state schedules completion; all earlier states pass through with no
            // effect here.
            if (state == StartupState.kDone)
            {
                // Let the JS side finish its pending work before startup is reported complete;
                // the callback runs directly after the ongoing work is done.

                dynamic dataBase = Common.Actionscript.Obj.WrapClass("com.adobe.muse.framework.objectModel::DataBase");
                // The callback runs after the DataBase's outstanding work, so StartupComplete is
                // reported to the host last.
                dataBase.afterRecoveryRunFunc(new Common.Actionscript.Callback(new Action(MuseCore.StartupComplete)));
                // Unsubscribing means a later kDone does not schedule StartupComplete again.
                // Removing a handler while the event is being raised does not affect the current
                // invocation.
                startupStateChanged -= MuseCoreStartupStateHandler;
            }
        }

        static public int Init(String assemblyName)
        {
            sCallbacks.assemblyName = assemblyName;
            // This is the struct's unmanaged byte size, not a field count: four pointer-sized
            // fields give 32 in a 64-bit process and 16 in a 32-bit one.
            int nEntries = Marshal.SizeOf(typeof(MuseCoreCallbacks));
            RegisterCallbacks(ref sCallbacks, nEntries);

			// The handler is attached after registration; Init always returns 0.
			startupStateChanged += MuseCoreStartupStateHandler;

			return 0;
        }
    }
}
