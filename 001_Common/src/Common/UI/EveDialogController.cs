using System;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.UI {
/// <summary>
/// The meat and potatoes of the EVE dialogs.
/// </summary>
public abstract class EveDialogController : EveController {
	/// <summary>
	/// General purpose dialog result cell.
	/// </summary>
	protected const string kDialogResultCell = "result";

	/// <summary>
	/// Dialog containing this controller is open.
	/// </summary>
	public override bool isOpen { get; protected set; }

	/// <summary>
	/// Subclass should return true if it should close on a successful conclusion--probably most dialogs.
	/// </summary>
	public abstract bool CloseOnOk();

	/// <summary>
	/// Subclass should return true if it should close on the user hitting cancel or escape key--probably most dialogs.
	/// </summary>
	public abstract bool CloseOnCancel();

    protected EveDialogController(string eveLayoutStr, string adamSheetStr = null) : base(eveLayoutStr, adamSheetStr) {
        RegisterCallbacks();
    }

	protected override string nativeTypeName {
		get { return "EveDialogController"; }
	}

	#region Instantiate EveDialog
	/// <summary>
	/// Internal use.
	/// Create the EveDialog for this controller/flipper pair.
	/// </summary>
	public void CreateEveDialog() {
		initDialogCallback(nativeObjPtr, mEveLayoutName, mAdamSheetName);
	}

	/// <summary>
	/// Internal use.
	/// Delegate for said creation.
	/// </summary>
	/// <param name="nativeObj">Pointer to the subject of this method, aka, me.</param>
	/// <param name="eveLayoutName">Path to the EVE layout HTML file.</param>
	/// <param name="adamSheetName">Path to the Adam StyleSheet CSS file.</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void InitDialogCallbackDelegate(
		IntPtr			nativeObj, 
		[MarshalAs(UnmanagedType.LPWStr)] 
		string			eveLayoutName,
		[MarshalAs(UnmanagedType.LPWStr)]
		string			adamSheetName);

	/// <summary>
	/// Internal use.
	/// Delegate for running the dialog modally.
	/// </summary>
	[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
	private delegate void RunModalCallbackDelegate(IntPtr nativeObj);
	#endregion

	#region Close handlers
	/// <summary>
	/// Internal use.
	/// Ask our subclass if it will close when the user hits OK (Windows) or Enter (Mac) within the dialog.
	/// </summary>
	/// <param name="objID">ProxiedObject for the subclass of EveDialogController with the true override.</param>
	private static bool CloseOnOkCallback(long objID) {
		var target = (EveDialogController)ProxyManager.GetProxiedObject(objID);
		return target.CloseOnOk();
	}

	/// <summary>
	/// Internal use.
	/// Ask our subclass if it will close when the user hits the cancel button (Windows) or presses the Escape
	/// key (both platforms) while the dialog is open.
	/// </summary>
	/// <param name="objID">ProxiedObject for the subclass of EveDialogController with the true override.</param>
	private static bool CloseOnCancelCallback(long objID) {
		var target = (EveDialogController)ProxyManager.GetProxiedObject(objID);
		return target.CloseOnCancel();
	}
	#endregion

	#region RunModal
	/// <summary>
	/// Internal use.
	/// A Cocoa EveDialog intended for such things is created, displayed in app-modal fashion,
	/// and disposed of before this call returns.
	/// </summary>
	public void RunModal() {
		isOpen = true;
		runModalCallback(nativeObjPtr);
		isOpen = false;
	}
	#endregion

	#region IsClosed
	/// <summary>
	/// Internal use.
	/// Check if the dialog containing this controller is closed.
	/// </summary>
	/// <returns>True for closed, false for open.</returns>
	public override bool IsClosed() {
		return isClosedCallback(nativeObjPtr);
	}
	#endregion

	#region SimulateCloseOnOk/Cancel
	/// <summary>
	/// Simulates the user hitting OK (on Windows)/Enter or Return (on Mac). Don't hate the playa, hate the game.
	/// </summary>
	public void SimulateCloseOnOk(bool callCloseOnOKCallback = true) {
		simulateCloseOnOkCallback(nativeObjPtr, callCloseOnOKCallback);
	}

	/// <summary>
	/// Simulates the user hitting Cancel/Escape. Don't hate the playa, hate the game.
	/// </summary>
	public void SimulateCloseOnCancel(bool callCloseOnCancelCallback = true) {
		simulateCloseOnCancelCallback(nativeObjPtr, callCloseOnCancelCallback);
	}
	#endregion

	#region doClose
	/// <summary>
	/// API. Assume the dialog has closed.
	/// </summary>
	public override void DoClose() {
		doCloseCallback(nativeObjPtr);
	}
	#endregion

	#region IsLiveUpdateEnabled
	/// <summary>
	/// API. Indicator that any relevant control in this dialog requests that the dialog update
	/// not only when it closes, but whenever idle. This is normally used for Scrubbies and the like.
	/// </summary>
	public bool IsLiveUpdateEnabled() {
		return isLiveUpdateEnabledCallback(nativeObjPtr);
	}

	/// <summary>
	/// Internal use.
	/// Reports the dialog's preference regarding non-control-based updates.
	/// </summary>
	/// <param name="nativeObj">Native ID of the EveDialogController.</param>
    [return: MarshalAs(UnmanagedType.U1)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool IsLiveUpdateEnabledCallbackDelegate(
		IntPtr								nativeObj);
	#endregion

    #region EveDialog control root
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate long GetDialogRootCallbackDelegate(IntPtr nativeObj);

	private Dialog.Root mRoot;

	public Dialog.Root root {
		get {
			return mRoot ?? (mRoot = (Dialog.Root) ProxyManager.GetProxiedObject(getDialogRootCallback(nativeObjPtr)));
		}
	}

	protected override void DoDispose() {
		if (mRoot != null) {
			mRoot.Dispose();
			mRoot = null;
		}
		base.DoDispose();
	}
	#endregion

	#region Callback stuff
    /// <summary>
    /// Internal use: register static callbacks from the native code.
    /// </summary>
    private static void RegisterCallbacks() {
        if (!sCallbacksRegistered) {
            lock (sCallbackLock) {
                if (!sCallbacksRegistered) {
                    ProxiedObject.SetManagedCallback(typeof(CloseOnOkDelegate));
					ProxiedObject.SetManagedCallback(typeof(CloseOnCancelDelegate));

					sCallbacksRegistered = true;
                }
            }
        }
    }
    /// <summary>
    /// Internal use.
    /// </summary>
    protected static string kDialogTitleCell = "dialogTitle";

    /// <summary>
    /// Internal use.
    /// </summary>
    private static InitDialogCallbackDelegate initDialogCallback = null;
    /// <summary>
    /// Internal use.
    /// </summary>
    private static RunModalCallbackDelegate runModalCallback = null;
    /// <summary>
    /// Internal use.
    /// </summary>
    private static IsLiveUpdateEnabledCallbackDelegate isLiveUpdateEnabledCallback = null;
    /// <summary>
    /// Internal use.
    /// </summary>
    private static GetDialogRootCallbackDelegate getDialogRootCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SimulateCloseOnOkCallbackDelegate(
        IntPtr nativeObj,
        [MarshalAs(UnmanagedType.U1)] 
        bool callCallback);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SimulateCloseOnCancelCallbackDelegate(
        IntPtr nativeObj,
        [MarshalAs(UnmanagedType.U1)] 
        bool callCallback);

    private delegate bool CloseOnOkDelegate(long objID);
	private delegate bool CloseOnCancelDelegate(long objID);

	private static SimulateCloseOnOkCallbackDelegate simulateCloseOnOkCallback = null;
	private static SimulateCloseOnCancelCallbackDelegate simulateCloseOnCancelCallback = null;

	/// <summary>
    /// Internal use: Reports whether the callbacks have been registered yet.
    /// </summary>
    private static bool sCallbacksRegistered = false;

    /// <summary>
    /// Internal use: Lock object for callback registration.
    /// </summary>
    private static readonly object sCallbackLock = new object();
    #endregion
}
}
