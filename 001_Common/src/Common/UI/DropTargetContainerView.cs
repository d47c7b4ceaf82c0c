using System;
using System.Runtime.InteropServices;
using Common.Geometry;
using Common.Utils;

namespace Common.UI {
/// <summary>
/// Implements a DropTarget on a ContainerView. For now this works on Mac top-level windows (e.g., palettes and inline
/// frames, but not yet on the main HTML widget) and natural controls within them; any other use of this out-of-the-box
/// will simply cause the drag to fail. Most drag and drop work is still done on the native side, but we're slowly working
/// out from there.
/// </summary>
public class DropTargetContainerView : ContainerView {
    #region Construction/destruction
	public DropTargetContainerView(IntPtr nativeObj) : base(nativeObj) {
		RegisterCallbacks();
	}

	public DropTargetContainerView() {
		RegisterCallbacks();
	}

	protected override string nativeTypeName {
		get { return "DropTargetContainerView"; }
	}
	#endregion

	#region Native app DropTarget API
	/// <summary>
	/// Report whether or not this container view wants to be informed of drag and drop events..
	/// </summary>
	/// <returns>True iff it wants events.</returns>
	protected virtual bool WantsDragDropEvents() {
		return true;
	}

	/// <summary>
	/// Determine the drop effect of this supposed drag/drop gesture in its initial state of drag over on a DropTargetContainerView.
	/// This method will not be called if WantsDragDropEvents returns false.
	///
	/// If this method returns true and the drag is from another view and continues to move over
	/// another (or the same) DropTargetContainerView, HandleDragOver will presently be called at the new location (or the same one).
	/// </summary>
	/// <param name="inPt">Local mouse coordinate.</param>
	/// <param name="inRecData">Data about the dragged object.</param>
	/// <param name="outDropEffect">This is what the app should do if the user drops the dragged object. Set it to indicate
	///	your app is prepared to copy, move, or do nothing after the drop. You may call ClearDragCursor()
	///	or SetDragCursor(cursorID) in order to indicate the intended action to the users.</param>
	/// <returns>True iff the drag has proceeded normally and a value has been agreed upon; also false iff the
	///	client decides the values to be inappropriate for this subclass of DropTargetContainerView at this time.</returns>
	protected virtual bool HandleDragEnter(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
		outDropEffect = DropAction.kCopy;
		return true;
	}

	/// <summary>
	/// Determine the drop effect of this supposed drag/drop gesture as it moves over this
	/// DropTargetContainerView. This method will not be called if WantsDragDropEvents returns false or if HandleDragEnter
	/// returns false.
	/// </summary>
	/// <param name="inPt">Local mouse coordinate.</param>
	/// <param name="inRecData">Data about the dragged object.</param>
	/// <param name="outDropEffect">This is what the app should do if the user drops the dragged object. Set it to indicate
	///	your app is prepared to copy, move, or do nothing after the drop. You may call ClearDragCursor()
	///	or SetDragCursor(cursorID) in order to indicate the intended action to the users.</param>
	/// <returns>True iff the drag has proceeded normally and a value has been agreed upon; also false iff the
	///	client decides the values to be inappropriate for this subclass of DropTargetContainerView at this time.</returns>
	protected virtual bool HandleDragOver(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
		outDropEffect = DropAction.kCopy;
		return true;
	}

	/// <summary>
	/// Performs whatever notifications and manipulations are required when a drag and drop leaves this
	/// view. This method will not be called if WantsDragDropEvents returns false or if HandleDragEnter
	/// returns false.
	/// One use of HandleDragLeave is to remove highlighting, arrows, etc., that were established in the
	/// HandleDragEnter and/or HandleDragOver.</summary>
	/// <param name="inRecData">Data about the dragged object.</param>
	protected virtual void HandleDragLeave(ReceiveData inRecData) {}

	/// <summary>
	/// Performs whatever manipulations are required when a drag and drop ends on this DropTargetContainerView.
	/// This method will not be called if WantsDragDropEvents returns false or if HandleDragEnter
	/// returns false.
	/// </summary>
	/// <param name="inPt">Local mouse coordinate.</param>
	/// <param name="inRecData">Data about the dragged object.</param>
	/// <param name="outDropEffect">This is what the app should do with the dropped object. Set it to indicate
	///	your app is prepared to copy, move, or do nothing after the drop.</param>
	/// <returns>True iff the drop succeeds.</returns>
	protected virtual bool HandleDrop (PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
		outDropEffect = DropAction.kCopy;
		return true;
	}
	#endregion

	#region Callback support
	private bool DoWantsDragDropEvents() {
        return WantsDragDropEvents();
	}

	private bool DoHandleDragEnter(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
		return HandleDragEnter(inPt, inRecData, out outDropEffect);
	}

	private bool DoHandleDragOver(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
        return HandleDragOver(inPt, inRecData, out outDropEffect);
	}

	private void DoHandleDragLeave(ReceiveData inRecData) {
        HandleDragLeave(inRecData);
	}

	private bool DoHandleDrop(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect) {
        return HandleDrop(inPt, inRecData, out outDropEffect);
	}

	/// <summary>
	/// Set what our drag cursor will look like when the mouse is positioned over this drop target.
	/// </summary>
	/// <param name="cursorID">The cursor ID to be set.</param>
	/// <seealso cref="Widget.CursorID"/>
    public void SetDragCursor(Widget.CursorID cursorID) {
		setDragCursorCallback(nativeObjPtr, (int) cursorID);
	}

	/// <summary>
	/// Restores the standard drag cursor over this drop target.
	/// </summary>
	public void ClearDragCursor() {
		clearDragCursorCallback(nativeObjPtr);
	}
	#endregion

	#region Callbacks
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SetDragCursorCallbackDelegate(IntPtr nativeObj, int cursorID);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void ClearDragCursorCallbackDelegate(IntPtr nativeObj);

	/// <summary>
	/// Internal use: Callback from native code.
	/// Ask if the target wants drag events.
	/// </summary>
	/// <param name="objID">ProxiedObject that represents a subclass of DropTargetContainerView that wants this call.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool DoWantsDragDropEventsDelegate(long objID);

    /// <summary>
    /// Register your, um, Entered method.
    /// </summary>
    /// <param name="objID">ProxiedObject that represents a subclass of DropTargetContainerView that represents the to-be-imprinted item.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool DoHandleDragEnterDelegate(
        long objID, 
		ref PointF32 inPt, 
        long inRecDataID, 
        [Out] out DropAction outDropEffect);

    /// <summary>
    /// Register your, um, Over method.
    /// </summary>
    /// <param name="objID">ProxiedObject that represents a subclass of DropTargetContainerView that represents the to-be-imprinted item.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool DoHandleDragOverDelegate(
        long objID,
		ref PointF32 inPt, 
        long inRecDataID, 
        [Out] out DropAction outDropEffect);

    /// <summary>
    /// Register your, um, Leave method.
    /// </summary>
    /// <param name="objID">ProxiedObject that represents a subclass of DropTargetContainerView that represents the to-be-imprinted item.</param>
    private delegate void DoHandleDragLeaveDelegate(
        long            objID,
        long 			inRecDataID);

    /// <summary>
    /// Register your, um, Drop method.
    /// </summary>
    /// <param name="objID">ProxiedObject that represents a subclass of DropTargetContainerView that represents the to-be-imprinted item.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool DoHandleDropDelegate(
        long            objID,
		ref PointF32    inPt, 
        long            inRecDataID,
        [Out]
		out DropAction	outDropEffect);

	private static DropTargetContainerView FromID(long objID) {
		return (DropTargetContainerView)ProxyManager.GetProxiedObject(objID);
	}

	private static ReceiveData RecDataFromID(long inRecDataID) {
		return (ReceiveData)ProxyManager.GetProxiedObject(inRecDataID);
	}

	private static bool DoWantsDragDropEventsCallback(long objID) {
		return FromID(objID).DoWantsDragDropEvents();
	}

	private static bool DoHandleDragEnterCallback(long objID, ref PointF32 inPt, long inRecDataID, out DropAction outDropEffect) {
		return FromID(objID).DoHandleDragEnter(inPt, RecDataFromID(inRecDataID), out outDropEffect);
	}

	private static bool DoHandleDragOverCallback(long objID, ref PointF32 inPt, long inRecDataID, out DropAction outDropEffect) {
		return FromID(objID).DoHandleDragOver(inPt, RecDataFromID(inRecDataID), out outDropEffect);
	}

	private static void DoHandleDragLeaveCallback(long objID, long inRecDataID) {
		FromID(objID).DoHandleDragLeave(RecDataFromID(inRecDataID));
	}

	private static bool DoHandleDropCallback(long objID, ref PointF32 inPt, long inRecDataID, out DropAction outDropEffect) {
		return FromID(objID).DoHandleDrop(inPt, RecDataFromID(inRecDataID), out outDropEffect);
	}
	#endregion

	#region Callback registration
    private static SetDragCursorCallbackDelegate setDragCursorCallback = null;
    private static ClearDragCursorCallbackDelegate clearDragCursorCallback = null;

    /// <summary>
    /// Internal use: Reports whether the callbacks have been registered.
    /// </summary>
    private static bool sCallbacksRegistered = false;

    /// <summary>
    /// Internal use: Lock object for callback registration.
    /// </summary>
    private static readonly object sCallbackLock = new object();
    #endregion

    protected static void RegisterCallbacks() {
        if (!sCallbacksRegistered) {
            lock (sCallbackLock) {
                if (!sCallbacksRegistered) {
                    ProxiedObject.SetManagedCallback(typeof(DoWantsDragDropEventsDelegate));
                    ProxiedObject.SetManagedCallback(typeof(DoHandleDragEnterDelegate));

                    ProxiedObject.SetManagedCallback(typeof(DoHandleDragOverDelegate));
                    ProxiedObject.SetManagedCallback(typeof(DoHandleDragLeaveDelegate));

                    ProxiedObject.SetManagedCallback(typeof(DoHandleDropDelegate));

					sCallbacksRegistered = true;
                }
            }
        }
    }
}
}
