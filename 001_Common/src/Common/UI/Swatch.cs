/*
 * Wraps a native swatch widget and its colour-chooser host as managed objects. Swatch properties
 * and methods do not keep their own state: they call static Cdecl function-pointer delegates,
 * passing nativeObjPtr, and read every value back from the native side. Native events come in
 * through static handlers. These look up the instance by object id with ProxyManager and raise the
 * C# events, and a click opens the popup while the swatch is editable. SwatchChooserHost passes
 * the native chooser's requests to an ISwatchChooserCallbacks implementation, tagged with a cell
 * name. A Swatch disposes the host it has been given when the Swatch itself is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using Common.Utils;

namespace Common.UI {
    /// <summary>
    /// Colour, none/unknown flags, border, inset and highlight are fetched from the native object
    /// on every read. Only _editable and the chooser host reference are stored in this managed
    /// instance.
    /// </summary>
    public class Swatch : Common.UI.Widget {

#region Native->Managed Callbacks
        /// <summary>
        /// These four delegate types describe calls from native code into the static
        /// Handle*Callback methods further down. They are the only types that RegisterCallbacks
        /// hands to SetManagedCallback for this class.
        /// </summary>
        private delegate void HandleClickDelegate(Int64 objID);
        private delegate void HandleChangeDelegate(Int64 objID,ref Common.Drawbot.ColorRGBA color);
        private delegate void HandleSwatchChangeDelegate(Int64 objID,ref Common.Drawbot.ColorRGBA color,[MarshalAs(UnmanagedType.LPWStr)] string uid);
        private delegate void HandlePopupClosingDelegate(Int64 objID);

        /// <summary>
        /// The Cdecl function-pointer types from here on are for calls from managed code into
        /// native code, and each takes the native object pointer first. Bools cross the boundary as
        /// a single byte (U1), both as arguments and as return values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetColorCallbackDelegate(IntPtr nativeObj, ref Common.Drawbot.ColorRGBA color);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GetColorCallbackDelegate(IntPtr nativeObj, out Common.Drawbot.ColorRGBA color);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetColorNoneCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.U1)] bool isNone);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool IsColorNoneCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetColorUnknownCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.U1)] bool isNone);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool IsColorUnknownCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetSwatchCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.LPWStr)] string uid);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 GetSwatchCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer,Int32 bufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetDisplayBorderCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.U1)] bool displayBorder);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool GetDisplayBorderCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetDisplayInsetCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.U1)] bool displayInset);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool GetDisplayInsetCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetHighlightedCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.U1)] bool highlighted);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool GetHighlightedCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetSwatchChooserHostCallbackDelegate(IntPtr nativeObj, IntPtr chooserHostNativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OpenPopupCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ClosePopupCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// These take an explicit uid, so they query whichever swatch that uid names rather than
        /// the swatch this widget currently shows.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ColorFromSwatchCallbackDelegate(IntPtr nativeObj,[MarshalAs(UnmanagedType.LPWStr)] string uid,out Common.Drawbot.ColorRGBA color);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private delegate bool SwatchIsNoneCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string uid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetSwatchCursorCallbackDelegate(IntPtr nativeObj,int cursorID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ClearSwatchCursorCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// Shared by every Swatch instance. The flag is read once outside the lock to keep the
        /// common path cheap, then checked again inside it. This way two swatches built at the same
        /// moment still register the handler types only once.
        /// </summary>
        private static bool sCallbacksRegistered = false;
        private static readonly Object sCallbackLock = new Object();

        // Swatch Callbacks
        private static SetColorCallbackDelegate setColorCallback = null;
        private static GetColorCallbackDelegate getColorCallback = null;
        private static SetColorNoneCallbackDelegate setColorNoneCallback = null;
        private static IsColorNoneCallbackDelegate isColorNoneCallback = null;
        private static SetColorUnknownCallbackDelegate setColorUnknownCallback = null;
        private static IsColorUnknownCallbackDelegate isColorUnknownCallback = null;
        private static SetSwatchCallbackDelegate setSwatchCallback = null;
        private static GetSwatchCallbackDelegate getSwatchCallback = null;
        private static SetDisplayBorderCallbackDelegate setDisplayBorderCallback = null;
        private static GetDisplayBorderCallbackDelegate getDisplayBorderCallback = null;
        private static SetDisplayInsetCallbackDelegate setDisplayInsetCallback = null;
        private static GetDisplayInsetCallbackDelegate getDisplayInsetCallback = null;
        private static SetHighlightedCallbackDelegate setHighlightedCallback = null;
        private static GetHighlightedCallbackDelegate getHighlightedCallback = null;

        private static SetSwatchChooserHostCallbackDelegate setSwatchChooserHostCallback = null;

        private static OpenPopupCallbackDelegate openPopupCallback = null;
        private static ClosePopupCallbackDelegate closePopupCallback = null;

        private static ColorFromSwatchCallbackDelegate colorFromSwatchCallback = null;
        private static SwatchIsNoneCallbackDelegate swatchIsNoneCallback = null;
        
        private static SetSwatchCursorCallbackDelegate setSwatchCursorCallback = null;
        private static ClearSwatchCursorCallbackDelegate clearSwatchCursorCallback = null;

#endregion

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check and
        /// GetInvocationList always returns at least one entry.
        /// </summary>
        public event Action<Swatch> clicked = delegate{};
        public event Action<Swatch,Common.Drawbot.ColorRGBA,string> swatchChanged = delegate{};
        public event Action<Swatch> popupClosing = delegate {};

        bool _editable;
        /// <summary>
        /// One stored instance is added and removed by both editable and showPopupOnClick. The
        /// Contains checks and the -= removals depend on finding this exact delegate in the
        /// invocation list.
        /// </summary>
        Action<Swatch> mShowPopupDelegate = delegate(Swatch sender) {
            sender.OpenPopup();
        };

        /// <summary>
        /// Kept so DoDispose can detach the host from the native swatch and dispose it; once
        /// assigned, this swatch owns the host.
        /// </summary>
        SwatchChooserHost mChooserHost = null;

        /// <summary>
        /// Both constructors register the handler types first and then set editable to true. As a
        /// result, every new swatch opens its popup on click unless told otherwise.
        /// </summary>
        public Swatch(IntPtr nativeObj) : base(nativeObj) {
            RegisterCallbacks();

            editable = true;
        }

        public Swatch() {
            RegisterCallbacks();

            editable = true;
        }

        /// <summary>
        /// Declared static new, so it hides the base class's method of the same name instead of
        /// overriding it. Each class therefore keeps its own registration flag and lock.
        /// </summary>
        static new protected void RegisterCallbacks() {
            if(!sCallbacksRegistered) {
                lock(sCallbackLock) {
                    if(!sCallbacksRegistered) {
                        ProxiedObject.SetManagedCallback(typeof(HandleClickDelegate));
                        ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
                        ProxiedObject.SetManagedCallback(typeof(HandleSwatchChangeDelegate));
                        ProxiedObject.SetManagedCallback(typeof(HandlePopupClosingDelegate));

                        sCallbacksRegistered = true;
                    }
                }
            }
        }

        override protected string nativeTypeName {
            get { return "Swatch"; }
        }

#region Properties

        /// <summary>
        /// The getter lets the native side fill an out struct. The setter passes the new value by
        /// ref, which is the only way the delegate signature accepts it.
        /// </summary>
        public Common.Drawbot.ColorRGBA color {
            get {
                Common.Drawbot.ColorRGBA rslt;
                getColorCallback.Invoke(nativeObjPtr,out rslt);
                return rslt;
            }
            set {
                setColorCallback.Invoke(nativeObjPtr,ref value);
            }
        }

        public String swatchUID {
            get {
                // The first call passes a null buffer and size 0, and its result becomes the
                // StringBuilder's requested capacity. The second call fills the buffer up to
                // buffer.Capacity. For example, if the first call returns 8, the second writes at
                // most the capacity that StringBuilder actually reserved for that request.
                StringBuilder buffer = new StringBuilder(getSwatchCallback.Invoke(nativeObjPtr,null,0));
                getSwatchCallback.Invoke(nativeObjPtr,buffer,buffer.Capacity);
                return buffer.ToString();
            } 

            set {
                setSwatchCallback.Invoke(nativeObjPtr,value);
            }
        }

        /// <summary>
        /// A swatch can be marked as showing no colour. The flag lives only on the native side, and
        /// isUnknown below works the same way.
        /// </summary>
        public Boolean isNone {
            get {
                return isColorNoneCallback.Invoke(nativeObjPtr);
            }
            set {
                setColorNoneCallback.Invoke(nativeObjPtr,value);
            }
        }

        public Boolean isUnknown {
            get {
                return isColorUnknownCallback.Invoke(nativeObjPtr);
            }
            set {
                setColorUnknownCallback.Invoke(nativeObjPtr,value);
            }
        }

        /// <summary>
        /// Stores the flag and keeps the popup handler in sync with it. Turning it on subscribes
        /// mShowPopupDelegate if it is missing, and turning it off removes it if present, so
        /// repeated assignments never add duplicates.
        /// </summary>
        public Boolean editable {
            get { return _editable; }
            set {
                _editable = value;

                // Contains uses delegate equality (same target and method), which the single
                // stored mShowPopupDelegate instance satisfies.
                if(value && !clicked.GetInvocationList().Contains(mShowPopupDelegate)) 
                    clicked += mShowPopupDelegate;
                else if(!value && clicked.GetInvocationList().Contains(mShowPopupDelegate)) 
                    clicked -= mShowPopupDelegate;
            }
        }

        public Boolean showBorder {
            get { return getDisplayBorderCallback.Invoke(nativeObjPtr); }
            set {
                setDisplayBorderCallback.Invoke(nativeObjPtr,value);
            }
        }

        public Boolean showInset {
            get { return getDisplayInsetCallback.Invoke(nativeObjPtr); }
            set {
                setDisplayInsetCallback.Invoke(nativeObjPtr,value);
            }
        }

        public Boolean highlighted {
            get { return getHighlightedCallback.Invoke(nativeObjPtr); }
            set {
                setHighlightedCallback.Invoke(nativeObjPtr,value);
            }
        }

        /// <summary>
        /// This uses the same subscription as editable but does not touch _editable. For example,
        /// after editable = true and then showPopupOnClick = false, editable still reads true while
        /// clicks no longer open the popup.
        /// </summary>
        public Boolean showPopupOnClick {
            get { return clicked.GetInvocationList().Contains(mShowPopupDelegate); }
            set {
                // Removal in the false branch is unconditional because removing a handler that is
                // not subscribed leaves the event unchanged.
                if(value && !clicked.GetInvocationList().Contains(mShowPopupDelegate)) 
                    clicked += mShowPopupDelegate;
                else if(!value) 
                    clicked -= mShowPopupDelegate;
            }
        }
#endregion

        /// <summary>
        /// The cursor enum crosses to native code as its underlying int value.
        /// </summary>
        public void SetSwatchCursor(Widget.CursorID cursorID) {
            setSwatchCursorCallback.Invoke(nativeObjPtr,(int)cursorID);
        }

        public void ClearSwatchCursor() {
            clearSwatchCursorCallback.Invoke(nativeObjPtr);
        }

        /// <summary>
        /// Write-only. The managed host is stored for later disposal, and its native pointer is
        /// handed to the native swatch. A null value throws when nativeHost is read.
        /// </summary>
        public SwatchChooserHost chooserHost {
            set {
                mChooserHost = value;
                setSwatchChooserHostCallback.Invoke(nativeObjPtr,value.nativeHost);
            }
        }

        /// <summary>
        /// Reached on click through mShowPopupDelegate while the popup handler is subscribed, or
        /// called directly.
        /// </summary>
        public void OpenPopup() {
            openPopupCallback.Invoke(nativeObjPtr);
        }

        public void ClosePopup() {
            closePopupCallback.Invoke(nativeObjPtr);
        }

        /// <summary>
        /// The native side writes the colour for the given uid into an out struct, which is
        /// returned as is.
        /// </summary>
        public Common.Drawbot.ColorRGBA GetColorFromSwatch(String uid) {
            Common.Drawbot.ColorRGBA rslt;
            colorFromSwatchCallback.Invoke(nativeObjPtr,uid,out rslt);
            return rslt;
        }

        public Boolean SwatchIsNone(String uid) {
            return swatchIsNoneCallback.Invoke(nativeObjPtr,uid);
        }

        /// <summary>
        /// The native swatch is detached by passing IntPtr.Zero before the host is disposed, so its
        /// native side no longer holds the host's pointer when the host goes away. Base disposal
        /// runs last, after the host reference is cleared.
        /// </summary>
        override protected void DoDispose() {
            if(mChooserHost != null) {
                setSwatchChooserHostCallback.Invoke(nativeObjPtr,System.IntPtr.Zero);
                mChooserHost.Dispose();
                mChooserHost = null;
            }

            base.DoDispose();
        }

#region Managed->Native Callback Handlers
        /// <summary>
        /// Native code identifies the swatch only by object id. The proxy is recovered from
        /// ProxyManager and cast to Swatch before the instance method raises the event.
        /// </summary>
        static void HandleClickCallback(Int64 objID) {
            ((Swatch)ProxyManager.GetProxiedObject(objID)).HandleClick();
        }

        protected void HandleClick() {
            clicked(this);
        }

        /// <summary>
        /// A plain colour change carries no swatch, so subscribers to swatchChanged receive an
        /// empty uid here. HandleSwatchChangeCallback passes the real uid instead.
        /// </summary>
        static void HandleChangeCallback(Int64 objID,ref Common.Drawbot.ColorRGBA color) {
            ((Swatch)ProxyManager.GetProxiedObject(objID)).HandleChange(color,"");
        }

        static void HandleSwatchChangeCallback(Int64 objID,ref Common.Drawbot.ColorRGBA color,string uid) {
            ((Swatch)ProxyManager.GetProxiedObject(objID)).HandleChange(color,uid);
        }

        protected void HandleChange(Common.Drawbot.ColorRGBA color,string uid) {
            swatchChanged(this,color,uid);
        }

        static void HandlePopupClosingCallback(Int64 objID) {
            ((Swatch)ProxyManager.GetProxiedObject(objID)).HandlePopupClosing();
        }

        protected void HandlePopupClosing() {
            popupClosing(this);
        }
#endregion
    }

    /// <summary>
    /// Gives the native swatch chooser a managed counterpart. Each native request is forwarded to
    /// the ISwatchChooserCallbacks object together with cellName, so one callback object can serve
    /// several cells told apart by name.
    /// </summary>
    public class SwatchChooserHost : Common.Utils.HybridObject {
#region Callback Proxying Members
        delegate void SwatchPropertyChangedDelegate(Int64 objID);

        /// <summary>
        /// Colours arrive from native code as packed uint values and are turned into ColorRGBA by
        /// the static callbacks below.
        /// </summary>
        delegate void UpdatePopupSwatchColorDelegate(Int64 objID,uint rgbColor);
        delegate void UpdateColorToolTipDelegate(Int64 objID,uint rgbColor);
        
        [return:MarshalAs(UnmanagedType.U1)]
        delegate bool IsEditableDelegate(Int64 objID);

        /// <summary>
        /// The callback copies the uid's UTF-8 bytes into a buffer that native code supplies, and
        /// returns how many bytes it wrote.
        /// </summary>
        delegate Int64 GetSwatchUIDFromSelectionDelegate(Int64 objID,IntPtr nativeBuffer,Int64 bufferLen);
        delegate uint GetRGBColorFromSelectionDelegate(Int64 objID);

        delegate void CommitColorDelegate(Int64 objID,IntPtr siteAtom,uint rgbColor);
        delegate void CommitSwatchDelegate(Int64 objID,IntPtr siteAtom,[MarshalAs(UnmanagedType.LPWStr)] string swatchUID);


        /// <summary>
        /// These are separate from Swatch's flag and lock because RegisterCallbacks is hidden per
        /// class, not shared.
        /// </summary>
        private static bool sCallbacksRegistered = false;
        private static readonly Object sCallbackLock = new Object();
#endregion

        /// <summary>
        /// Callback types are registered before the callback host and cell name are stored. Every
        /// forwarding method below depends on both properties being set.
        /// </summary>
        public SwatchChooserHost(ISwatchChooserCallbacks myCallbackHost,String cell) {
            RegisterCallbacks();
            callBackHost = myCallbackHost;
            cellName = cell;
        }

        protected ISwatchChooserCallbacks callBackHost {get;set;}
        protected String cellName {get;set;}


        /// <summary>
        /// Native notifications with no payload reduce to telling the callback host which cell
        /// changed.
        /// </summary>
        protected void SwatchPropertyChanged() {
            callBackHost.SwatchPropertyChanged(cellName);
        }

        /// <summary>
        /// The remaining forwarders are virtual, so a subclass can handle a request itself instead
        /// of passing it to callBackHost.
        /// </summary>
        virtual public void UpdatePopupSwatchColor(Common.Drawbot.ColorRGBA color) {
            callBackHost.UpdatePopupSwatchColor(cellName,color);
        }

        virtual public void UpdateColorToolTip(Common.Drawbot.ColorRGBA color) {
            callBackHost.UpdateColorToolTip(cellName,color);
        }

        virtual public bool IsColorEditable() {
            return callBackHost.IsColorEditable(cellName);
        }

        virtual public Common.Drawbot.ColorRGBA GetRGBColorFromSelection() {
            return callBackHost.GetRGBColorFromSelection(cellName);
        }

        virtual public string GetSwatchUIDFromSelection() {
             return callBackHost.GetSwatchUIDFromSelection(cellName);
        }

        virtual public void CommitColor(Common.Actionscript.Obj site,Common.Drawbot.ColorRGBA color) {
            callBackHost.CommitColor(cellName,site,color);
        }

        virtual public void CommitSwatch(Common.Actionscript.Obj site,string swatchUID) {
            callBackHost.CommitSwatch(cellName,site,swatchUID);
        }

        static private void SwatchPropertyChangedCallback(Int64 objID) {
            ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).SwatchPropertyChanged();
        }

        /// <summary>
        /// The packed uint is expanded with the ColorRGBA(uint) constructor before the instance is
        /// found and called.
        /// </summary>
        static private void UpdatePopupSwatchColorCallback(Int64 objID,uint rgbColor) {
            Common.Drawbot.ColorRGBA color = new Common.Drawbot.ColorRGBA(rgbColor);
            ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).UpdatePopupSwatchColor(color);
        }

        static private void UpdateColorToolTipCallback(Int64 objID,uint rgbColor) {
            Common.Drawbot.ColorRGBA color = new Common.Drawbot.ColorRGBA(rgbColor);
            ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).UpdateColorToolTip(color);
        }

        static private bool IsEditableCallback(Int64 objID) {
            return ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).IsColorEditable();
        }

        /// <summary>
        /// Answers a fixed-size native buffer request with the selection's swatch uid encoded as
        /// UTF-8.
        /// </summary>
        static private Int64 GetSwatchUIDFromSelectionCallback(Int64 objID,IntPtr nativeBuffer,Int64 bufferLen) {
            string from = ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).GetSwatchUIDFromSelection();

            // The byte count is capped at bufferLen. The (int) cast only runs when bufferLen is
            // smaller than an int value, so it cannot overflow. For example, "abcdef" with
            // bufferLen 4 copies "abcd" and returns 4. A cut can fall inside a multi-byte
            // character, and no terminator is written.
            int bytesToCopy = Encoding.UTF8.GetByteCount(from);
            if(bytesToCopy > bufferLen)
                bytesToCopy = (int)bufferLen;

            // Encodes the whole string but copies only the capped prefix into the native buffer.
            Marshal.Copy(Encoding.UTF8.GetBytes(from),0,nativeBuffer,bytesToCopy);
            return bytesToCopy;
        }

        /// <summary>
        /// Converts back to the packed form native code expects, using the explicit
        /// ColorRGBA-to-uint conversion that this cast requires.
        /// </summary>
        static private uint GetRGBColorFromSelectionCallback(Int64 objID) {
            return (uint)((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).GetRGBColorFromSelection();
        }

        /// <summary>
        /// The raw site pointer is wrapped as an Atom and then as an Obj, so managed commit code
        /// receives a scripting object instead of an IntPtr.
        /// </summary>
        static private void CommitColorCallback(Int64 objID,IntPtr siteAtom,uint rgbColor) {
            Common.Drawbot.ColorRGBA color = new Common.Drawbot.ColorRGBA(rgbColor);
            ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).CommitColor(Common.Actionscript.Obj.Wrap(new Common.Actionscript.Atom(siteAtom)),color);
        }

        static private void CommitSwatchCallback(Int64 objID,IntPtr siteAtom,string swatchUID) {
            ((SwatchChooserHost)ProxyManager.GetProxiedObject(objID)).CommitSwatch(Common.Actionscript.Obj.Wrap(new Common.Actionscript.Atom(siteAtom)),swatchUID);
        }

        /// <summary>
        /// Registers all eight SwatchChooserHost delegate types once, with the same double-checked
        /// locking that Swatch uses.
        /// </summary>
        static new protected void RegisterCallbacks() {
            if(!sCallbacksRegistered) {
                lock(sCallbackLock) {
                    if(!sCallbacksRegistered) {

                        ProxiedObject.SetManagedCallback(typeof(SwatchPropertyChangedDelegate));

                        ProxiedObject.SetManagedCallback(typeof(UpdatePopupSwatchColorDelegate));
                        ProxiedObject.SetManagedCallback(typeof(UpdateColorToolTipDelegate));

                        ProxiedObject.SetManagedCallback(typeof(IsEditableDelegate));

                        ProxiedObject.SetManagedCallback(typeof(GetSwatchUIDFromSelectionDelegate));
                        ProxiedObject.SetManagedCallback(typeof(GetRGBColorFromSelectionDelegate));

                        ProxiedObject.SetManagedCallback(typeof(CommitColorDelegate));
                        ProxiedObject.SetManagedCallback(typeof(CommitSwatchDelegate));

                        sCallbacksRegistered = true;
                    }
                }
            }
        }

        override protected string nativeTypeName {
            get {return "SwatchChooserHost";}
        }

        /// <summary>
        /// The pointer that Swatch.chooserHost passes to the native swatch to link the two objects.
        /// </summary>
        public IntPtr nativeHost {
            get { return nativeObjPtr; }
        }
    }
}
