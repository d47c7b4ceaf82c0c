/*
 * Wraps a native UI object, reached through nativeObjPtr, in a managed Widget whose properties and
 * methods forward to static delegate fields that hold native function pointers. Calls in the other
 * direction enter through the static *Callback methods. Native code passes an object ID,
 * ProxyManager.GetProxiedObject turns it back into the Widget, and a protected virtual method
 * raises the matching C# event. Every constructor first calls RegisterCallbacks, which registers
 * the ten managed callback delegate types once per process. Mouse capture links MouseDown to
 * MouseUp through the captured flag, and the KeyCode enum carries per-platform key numbers that
 * are read back by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Common.Geometry;
using Common.Utils;

namespace Common.UI {
    /// <summary>
    /// The static delegate fields below are shared by all instances and start as null. Any member
    /// whose delegate is still null throws NullReferenceException when used, so those fields must
    /// hold native functions before a Widget is touched.
    /// </summary>
    public abstract class Widget : HybridObject, IBoundedObject {
        /// <summary>
        /// Builds the managed side without an existing native pointer. Both constructors run
        /// RegisterCallbacks, so native events reach a Widget whichever constructor built it.
        /// </summary>
        public Widget() {
            RegisterCallbacks();
        }
        /// <summary>
        /// Wraps a native object that already exists. The pointer goes to the HybridObject base,
        /// and every member here reaches it through nativeObjPtr.
        /// </summary>
        public Widget(IntPtr nativeObj) : base(nativeObj) {
            RegisterCallbacks();
        }
        //
        // IBoundedObject
        //
        public LayoutBindingEdge leftBinding {
            // Reports kFar when the kLeft bit is set and kNear otherwise. It never returns
            // kCenter, because centering is reported by hCenterBinding.
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                return flags.HasFlag(LayoutBindingFlags.kLeft) ? LayoutBindingEdge.kFar : LayoutBindingEdge.kNear;
            }
            // Does a read-modify-write of the native flag word so the bits for other edges
            // survive. kNear clears kLeft and kHCenter together, kFar only adds kLeft, and kCenter
            // matches neither branch and leaves the flags unchanged. Example: flags kLeft|kHCenter
            // = 17, and setting kNear gives 17 & ~(1|16) = 0.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~(LayoutBindingFlags.kLeft | LayoutBindingFlags.kHCenter));
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kLeft);
                }
            }
        }
        public LayoutBindingEdge rightBinding {
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                return flags.HasFlag(LayoutBindingFlags.kRight) ? LayoutBindingEdge.kFar : LayoutBindingEdge.kNear;
            }
            // Same scheme as leftBinding, using kRight. kNear clears kRight and kHCenter (mask
            // 4|16 = 20), kFar sets kRight, and kCenter is ignored.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~(LayoutBindingFlags.kRight | LayoutBindingFlags.kHCenter));
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kRight);
                }
            }
        }
        public LayoutBindingEdge topBinding {
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                return flags.HasFlag(LayoutBindingFlags.kTop) ? LayoutBindingEdge.kFar : LayoutBindingEdge.kNear;
            }
            // Vertical counterpart of leftBinding. kNear clears kTop and kVCenter (mask 2|32 =
            // 34), kFar sets kTop, and kCenter changes nothing.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~(LayoutBindingFlags.kTop | LayoutBindingFlags.kVCenter));
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kTop);
                }
            }
        }
        public LayoutBindingEdge bottomBinding {
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                return flags.HasFlag(LayoutBindingFlags.kBottom) ? LayoutBindingEdge.kFar : LayoutBindingEdge.kNear;
            }
            // kNear clears kBottom and kVCenter (mask 8|32 = 40), kFar sets kBottom, and kCenter
            // changes nothing.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~(LayoutBindingFlags.kBottom | LayoutBindingFlags.kVCenter));
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kBottom);
                }
            }
        }
        public LayoutBindingEdge hCenterBinding {
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                // Reports kCenter when kHCenter is set and kNear otherwise. kFar is never reported
                // here, even when kRight is set.
                return flags.HasFlag(LayoutBindingFlags.kHCenter) ? LayoutBindingEdge.kCenter : LayoutBindingEdge.kNear;
            }
            // kCenter sets kHCenter, kNear clears only kHCenter, and kFar sets kRight without
            // touching kHCenter. Example: starting from 0, kCenter gives 16, then kFar gives 16|4
            // = 20. After that, hCenterBinding still reads kCenter and rightBinding reads kFar.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kCenter) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kHCenter);
                } else if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~LayoutBindingFlags.kHCenter);
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kRight);
                }
            }
        }
        public LayoutBindingEdge vCenterBinding {
            get {
                var flags = getLayoutBindingFlagsCallback(nativeObjPtr);
                return flags.HasFlag(LayoutBindingFlags.kVCenter) ? LayoutBindingEdge.kCenter : LayoutBindingEdge.kNear;
            }
            // Vertical form of hCenterBinding. kCenter sets kVCenter (32), kNear clears only that
            // bit, and kFar adds kBottom (8) while leaving kVCenter as it was.
            set {
                var cur = getLayoutBindingFlagsCallback(nativeObjPtr);
                if(value == LayoutBindingEdge.kCenter) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kVCenter);
                } else if(value == LayoutBindingEdge.kNear) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur & ~LayoutBindingFlags.kVCenter);
                } else if(value == LayoutBindingEdge.kFar) {
                    setLayoutBindingFlagsCallback(nativeObjPtr, cur | LayoutBindingFlags.kBottom);
                }
            }
        }

        public string id {
            get {
                // Uses a two-call pattern. The first call passes a null buffer with size 0, and
                // its int result sizes the StringBuilder. The second call fills that builder, with
                // the builder's Capacity passed as the buffer size.
                StringBuilder str = new StringBuilder(getIDCallback(nativeObjPtr, null, 0));
                getIDCallback(nativeObjPtr, str, str.Capacity);
                return str.ToString();
            }
            // The value crosses to native code as a wide string (LPWStr), as declared on
            // SetIDCallbackDelegate.
            set { setIDCallback(nativeObjPtr, value); }
        }
        public virtual string toolTip {
            get {
                // Uses the same two-call sizing pattern as id. The property is virtual, so
                // subclasses may replace both the read and the write.
                StringBuilder str = new StringBuilder(getToolTipCallback(nativeObjPtr, null, 0));
                getToolTipCallback(nativeObjPtr, str, str.Capacity);
                return str.ToString();
            }
            set { setToolTipCallback(nativeObjPtr, value); }
        }
        public virtual StrIDS toolTipID {
            // Write-only. It resolves the string ID through LocStrings.Get and assigns the result
            // through toolTip, so an override of toolTip also receives localized values.
            set { toolTip = LocStrings.Get(value); }
        }

        /// <summary>
        /// Null means no desired size was set, and desiredWidth then falls back to the live width.
        /// The field is protected, so subclasses can read it or reset it to null.
        /// </summary>
        protected System.Nullable<float> mDesiredWidth;
        protected System.Nullable<float> mDesiredHeight;

        public void ShowToolTipNow() {
            showToolTipNowCallback(nativeObjPtr);
        }
        public bool wantsFocus {
            // The value is stored on the native side. The getter's bool return and the setter's
            // bool argument each cross as one byte.
            get { return getWantsFocusCallback(nativeObjPtr); }
            set { setWantsFocusCallback(nativeObjPtr, value); }
        }
        public virtual RectF32 bounds {
            // Every read is a native call that returns a fresh RectF32, and the setter passes the
            // rectangle by ref. x, y, width and height all go through this virtual property, so an
            // override also governs them.
            get { return getBoundsCallback(this.nativeObjPtr); }
            set { setBoundsCallback(this.nativeObjPtr, ref value); }
        }
        public float x {
            get { return bounds.l; }
            // Reads bounds, changes only the left edge (l) and writes the whole rectangle back, so
            // t, w and h keep their current values. Each of these four setters costs a native get
            // and a native set. To change several fields at once, assign bounds directly.
            set {
                var rect = bounds;
                rect.l = value;
                bounds = rect;
            }
        }
        public float y {
            get { return bounds.t; }
            // Same read-modify-write as x, but on the top edge (t).
            set {
                var rect = bounds;
                rect.t = value;
                bounds = rect;
            }
        }
        public float width {
            get { return bounds.w; }
            set {
                var rect = bounds;
                rect.w = value;
                bounds = rect;
            }
        }
        public float height {
            get { return bounds.h; }
            set {
                var rect = bounds;
                rect.h = value;
                bounds = rect;
            }
        }
        public virtual float desiredWidth {
            // Returns the stored desired width if one was set, otherwise the live width. Example:
            // while unset with width 120 it gives 120. After desiredWidth = 200 it gives 200,
            // whatever the actual width becomes.
            get { return mDesiredWidth ?? width; }
            set { mDesiredWidth = value; }
        }
        public virtual float desiredHeight {
            // Same fallback as desiredWidth, using mDesiredHeight and the live height.
            get { return mDesiredHeight ?? height; }
            set { mDesiredHeight = value; }
        }
        public virtual RectF32 aperture {
            // Read-only, and fetched fresh from the native side on each read.
            get { return getApertureCallback(this.nativeObjPtr); }
        }
        public virtual PointF32 mousePosition {
            get {
                PointF32 pos;
                // The native callback writes the position through the out parameter, and this
                // property returns it.
                getMousePositionCallback(nativeObjPtr, out pos);
                return pos;
            }
        }
        
        /// <summary>
        /// Each event starts with an empty handler. Raising it never meets a null delegate, and
        /// GetInvocationList always has at least one entry.
        /// </summary>
        public event Action<Widget> sizeChanged = (sender) => {};
        public event Action<Widget> themeChanged = (sender) => {};

        /// <summary>
        /// Input events return bool. The default handlers return false, so they never change the
        /// OR'ed result that the dispatch methods below compute.
        /// </summary>
        public event Func<Widget, int, int, bool> mouseMoved = (sender, x, y) => false;
        public event Func<Widget, bool> mouseExit = (sender) => false;
        public event Func<Widget, int, int, Widget.MouseButton, int, bool> mouseDown = (sender, x, y, btn, clickCount) => false;
        public event Func<Widget, int, int, Widget.MouseButton, int, bool> mouseUp = (sender, x, y, btn, clickCount) => false;
        public event Func<Widget, Widget.MouseScrollAxis, int, bool> mouseScrolled = (sender, axis, delta) => false;

        public event Func<Widget, Widget.KeyCode, int, bool> keyDown = (sender, keyCode, osCode) => false;
        public event Func<Widget, Widget.KeyCode, int, bool> keyUp = (sender, keyCode, osCode) => false;
        public event Func<Widget, char, bool> keyChar = (sender, ch) => false;
        
        /// <summary>
        /// Finds the enum field named by ToString, reads its OSKeyCode attribute and returns the
        /// code for the current platform. A value that is not a named member, such as a
        /// combination, formats as digits. GetField then returns null, and the result is kUnknown
        /// (65535). If several attributes were present, the first one wins.
        /// </summary>
        private static int GetOSKeyCode(KeyCode code) {
            var fieldInfo = code.GetType().GetField(code.ToString());
            var attribs = fieldInfo != null ? fieldInfo.GetCustomAttributes<OSKeyCodeAttribute>(false) : Enumerable.Empty<OSKeyCodeAttribute>();
            if(!attribs.Any()) { return (int)KeyCode.kUnknown; }
            return attribs.First().keyCode;
        }

        //
        // Private Attributes
        //
        private bool captured {
            // True from a handled MouseDown with wantsCapture set until the next MouseUp. It tells
            // MouseUp that it must release the native capture.
            get;
            set;
        }

        //
        // Callback implementations
        //
        private static void SizeChangedCallback(long objID) {
            // Entry point from native code. It resolves objID to the proxied object and casts it
            // to Widget, so an ID belonging to a non-Widget object throws InvalidCastException
            // here.
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            sender.SizeChanged();
        }
        protected void SizeChanged() {
            // Raises the event directly. Every handler runs, and there is no result to collect.
            sizeChanged(this);
        }

        private static bool MouseMovedCallback(long objID, int x, int y) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.MouseMoved(x, y);
        }
        protected virtual bool MouseMoved(int x, int y) { 
            var res = false;
            // `res |= handler(...)` evaluates the right side every time, so later handlers still
            // run after one returns true. The method returns true if any handler returned true.
            foreach(var handler in mouseMoved.GetInvocationList()) {
                res |= ((Func<Widget, int, int, bool>)handler)(this, x, y);
            }
            return res;
        }
        private static bool MouseExitCallback(long objID) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.MouseExit();
        }
        /// <summary>
        /// Same OR-over-all-handlers dispatch as MouseMoved, with no coordinates.
        /// </summary>
        protected virtual bool MouseExit() { 
            var res = false;
            foreach(var handler in mouseExit.GetInvocationList()) {
                res |= ((Func<Widget, bool>)handler)(this);
            }
            return res;
        }
        private static bool MouseDownCallback(long objID, int x, int y, Widget.MouseButton button, int clickCount) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.MouseDown(x, y, button, clickCount);
        }
        /// <summary>
        /// Handlers see the raw ints and button from native code. clickCount passes through
        /// unchanged.
        /// </summary>
        protected virtual bool MouseDown(int x, int y, Widget.MouseButton button, int clickCount) { 
            var res = false;
            foreach(var handler in mouseDown.GetInvocationList()) {
                res |= ((Func<Widget, int, int, Widget.MouseButton, int, bool>)handler)(this, x, y, button, clickCount);
            }
            // Capture is taken only when some handler reported the press as handled and
            // wantsCapture is true. The native capture is then set, and captured records it so
            // that MouseUp releases it.
            if(res && wantsCapture) {
                setCaptureCallback(nativeObjPtr);
                captured = true;
            }
            return res;
        }
        private static bool MouseUpCallback(long objID, int x, int y, Widget.MouseButton button, int clickCount) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.MouseUp(x, y, button, clickCount);
        }
        protected virtual bool MouseUp(int x, int y, Widget.MouseButton button, int clickCount) { 
            var res = false;
            // Release happens before any handler runs and no matter which button went up or what
            // the handlers return. A throwing mouseUp handler therefore cannot leave the capture
            // held.
            if(captured) {
                captured = false;
                releaseCaptureCallback(nativeObjPtr);
            }
            foreach(var handler in mouseUp.GetInvocationList()) {
                res |= ((Func<Widget, int, int, Widget.MouseButton, int, bool>)handler)(this, x, y, button, clickCount);
            }
            return res;
        }
        private static bool MouseScrollCallback(long objID, Widget.MouseScrollAxis axis, int delta) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.MouseScrolled(axis, delta);
        }
        protected virtual bool MouseScrolled(Widget.MouseScrollAxis axis, int delta) {
            var res = false;
            // axis is kX or kY and delta passes through unchanged. The result is the OR of all
            // handlers.
            foreach(var handler in mouseScrolled.GetInvocationList()) {
                res |= ((Func<Widget, Widget.MouseScrollAxis, int, bool>)handler)(this, axis, delta);
            }
            return res; 
        }
        private static bool KeyDownCallback(long objID, int keyCode) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.KeyDown(keyCode);
        }
        protected virtual bool KeyDown(int keyCodeVal) {
            var res = false;
            // The native int is cast to KeyCode without checking. An unnamed value still reaches
            // the handlers, and its OS code comes out as kUnknown.
            var keyCode = (Widget.KeyCode)keyCodeVal;
            foreach(var handler in keyDown.GetInvocationList()) {
                // GetOSKeyCode runs once per handler, including the default one, so the reflection
                // lookup repeats for every subscriber.
                res |= ((Func<Widget, Widget.KeyCode, int, bool>)handler)(this, keyCode, GetOSKeyCode(keyCode));
            }
            return res;
        }
        private static bool KeyUpCallback(long objID, int keyCode) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.KeyUp(keyCode);
        }
        protected virtual bool KeyUp(int keyCodeVal) {
            var res = false;
            var keyCode = (Widget.KeyCode)keyCodeVal;
            // Mirrors KeyDown: unchecked cast, OS code looked up per handler, results OR'ed.
            foreach(var handler in keyUp.GetInvocationList()) {
                res |= ((Func<Widget, Widget.KeyCode, int, bool>)handler)(this, keyCode, GetOSKeyCode(keyCode));
            }
            return res;
        }
        private static bool KeyCharCallback(long objID, char ch) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            return sender.KeyChar(ch);
        }
        protected virtual bool KeyChar(char ch) {
            var res = false;
            // ch arrives as a 16-bit value, marshaled as U2 by KeyCharDelegate.
            foreach(var handler in keyChar.GetInvocationList()) {
                res |= ((Func<Widget, char, bool>)handler)(this, ch);
            }
            return res;
        }
        private static void ThemeChangedCallback(long objID) {
            Widget sender = (Widget)ProxyManager.GetProxiedObject(objID);
            sender.ThemeChanged();
        }
        protected void ThemeChanged() {
            // Same as SizeChanged. The event is raised directly, with no result.
            themeChanged(this);
        }

        public Type drawbotType {
            // Write-only. It sends the type's simple assembly name and its full name as narrow
            // strings (LPStr). A null value throws NullReferenceException before any native call.
            set { initializeDotNetDrawingCallback(nativeObjPtr, value.Assembly.GetName().Name, value.FullName); }
        }

        public bool visible {
            get { return isVisibleCallback(nativeObjPtr); }
            set {
                // true maps to show and false to hide. The getter asks the native side, so it
                // reports native state rather than the last value assigned.
                if(value) {
                    showCallback(nativeObjPtr);
                } else {
                    hideCallback(nativeObjPtr);
                }
            }
        }

        public bool enabled {
            get { return isEnabledCallback(nativeObjPtr); }
            set {
                // Same pattern as visible: true calls enable, false calls disable, and the getter
                // reads native state.
                if(value) {
                    enableCallback(nativeObjPtr);
                } else {
                    disableCallback(nativeObjPtr);
                }
            }
        }

        public void Invalidate() {
            invalidateCallback(nativeObjPtr);
        }

        //
        // Private Attributes
        //
        private static SetLayoutBindingFlagsCallbackDelegate setLayoutBindingFlagsCallback = null;
        /// <summary>
        /// The six binding properties share these two delegates. Each binding read is one native
        /// call, and each binding write is two.
        /// </summary>
        private static GetLayoutBindingFlagsCallbackDelegate getLayoutBindingFlagsCallback = null;

        /// <summary>
        /// The bits cross the native boundary unchanged in both directions, so changing any value
        /// changes what the native side reads. The enum is private, and callers only see
        /// LayoutBindingEdge.
        /// </summary>
        [Flags]
        private enum LayoutBindingFlags {
            kLeft = 1 << 0,
            kTop = 1 << 1,
            kRight = 1 << 2,
            kBottom = 1 << 3,
            kHCenter = 1 << 4,
            kVCenter = 1 << 5
        }
        
        /// <summary>
        /// kNear is what the edge getters report when their bit is clear. kCenter only has meaning
        /// for hCenterBinding and vCenterBinding, and the four edge setters ignore it.
        /// </summary>
        public enum LayoutBindingEdge {
            kNear,
            kFar,
            kCenter
        }

        /// <summary>
        /// Process-wide flag. Once it is true, constructors skip the lock entirely.
        /// </summary>
        private static bool sCallbacksRegistered = false;
        private static readonly object sCallbackLock = new object();

        private static void RegisterCallbacks() {
            // Double-checked test. The outer check avoids taking the lock after registration. The
            // inner check stops a thread that was waiting on the lock from registering a second
            // time.
            if(!sCallbacksRegistered) {
                lock(sCallbackLock) {
                    if(!sCallbacksRegistered) {
                        ProxiedObject.SetManagedCallback(typeof(SizeChangedDelegate));
                        ProxiedObject.SetManagedCallback(typeof(MouseMovedDelegate));
                        ProxiedObject.SetManagedCallback(typeof(MouseExitDelegate));
                        ProxiedObject.SetManagedCallback(typeof(MouseDownDelegate));
                        ProxiedObject.SetManagedCallback(typeof(MouseUpDelegate));
                        ProxiedObject.SetManagedCallback(typeof(MouseScrollDelegate));
                        ProxiedObject.SetManagedCallback(typeof(KeyDownDelegate));
                        ProxiedObject.SetManagedCallback(typeof(KeyUpDelegate));
                        ProxiedObject.SetManagedCallback(typeof(KeyCharDelegate));
                        ProxiedObject.SetManagedCallback(typeof(ThemeChangedDelegate));
                        // Set only after all ten registrations succeed. If one throws, the flag
                        // stays false and the next constructor starts again from the first type.
                        sCallbacksRegistered = true;
                    }
                }
            }
        }

        /// <summary>
        /// Native function pointers shared by every Widget. Each property or method that uses one
        /// throws NullReferenceException while its field is still null.
        /// </summary>
        private static SetIDCallbackDelegate setIDCallback = null;
        private static GetIDCallbackDelegate getIDCallback = null;
        private static SetBoundsCallbackDelegate setBoundsCallback = null;
        private static GetBoundsCallbackDelegate getBoundsCallback = null;
        private static GetApertureCallbackDelegate getApertureCallback = null;
        private static GetMousePositionCallbackDelegate getMousePositionCallback = null;
        private static ShowCallbackDelegate showCallback = null;
        private static HideCallbackDelegate hideCallback = null;
        private static IsVisibleCallbackDelegate isVisibleCallback = null;
        private static EnableCallbackDelegate enableCallback = null;
        private static DisableCallbackDelegate disableCallback = null;
        private static IsEnabledCallbackDelegate isEnabledCallback = null;
        private static SetToolTipCallbackDelegate setToolTipCallback = null;
        private static GetToolTipCallbackDelegate getToolTipCallback = null;
        private static ShowToolTipNowCallbackDelegate showToolTipNowCallback = null;
        private static SetWantsFocusCallbackDelegate setWantsFocusCallback = null;
        private static GetWantsFocusCallbackDelegate getWantsFocusCallback = null;
        private static GainFocusCallbackDelegate gainFocusCallback = null;
        private static LoseFocusCallbackDelegate loseFocusCallback = null;
        private static HasFocusCallbackDelegate hasFocusCallback = null;
        /// <summary>
        /// These are protected so subclasses can call the native side directly for drawing, menus,
        /// cursors, coordinate conversion and capture.
        /// </summary>
        protected static InitializeDotNetDrawingCallbackDelegate initializeDotNetDrawingCallback = null;
        protected static InvalidateCallbackDelegate invalidateCallback = null;
        protected static DoContextMenuCallbackDelegate doContextMenuCallback = null;
        protected static SetCursorIDCallbackDelegate setCursorIDCallback = null;
        protected static SetCursorResourceCallbackDelegate setCursorResourceCallback = null;
        protected static ClearCursorCallbackDelegate clearCursorCallback = null;
        protected static LocalToGlobalCallbackDelegate localToGlobalCallback = null;
        protected static GlobalToLocalCallbackDelegate globalToLocalCallback = null;
        protected static SetCaptureCallbackDelegate setCaptureCallback = null;
        protected static ReleaseCaptureCallbackDelegate releaseCaptureCallback = null;

        /// <summary>
        /// Used only by BeginDrag, which turns the returned ID back into a managed object.
        /// </summary>
        private static BeginDragCallbackDelegate beginDragCallback = null;

        //
        // C++ callback delegates
        //

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetIDCallbackDelegate(IntPtr nativeObj,
                                                   [MarshalAs(UnmanagedType.LPWStr)]
                                                   StringBuilder idBuffer,
                                                   int bufferSize);
        /// <summary>
        /// Native-call delegates use Cdecl. Strings cross as wide strings (LPWStr) unless a
        /// parameter is marked LPStr.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetIDCallbackDelegate( IntPtr nativeObj, 
                                                     [MarshalAs(UnmanagedType.LPWStr)] string nodeID );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetBoundsCallbackDelegate(IntPtr nativeObj, ref RectF32 bounds);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate RectF32 GetBoundsCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetLayoutBindingFlagsCallbackDelegate(IntPtr nativeObj, LayoutBindingFlags flags);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate LayoutBindingFlags GetLayoutBindingFlagsCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate RectF32 GetApertureCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// The native side fills the point through the out parameter, and nothing is returned.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GetMousePositionCallbackDelegate(IntPtr nativeObj, out PointF32 pos);
        /// <summary>
        /// The managed callback delegates take the long object ID rather than a pointer. Unlike the
        /// native-call delegates, they carry no calling-convention attribute.
        /// </summary>
        private delegate bool MouseMovedDelegate(long objID, int x, int y);
        private delegate bool MouseExitDelegate(long objID);

        private delegate bool MouseDownDelegate(long objID, int x, int y, MouseButton button, int clickCount);
        private delegate bool MouseUpDelegate(long objID, int x, int y, MouseButton button, int clickCount);
        private delegate bool MouseScrollDelegate(long objID, MouseScrollAxis axis, int delta);

        private delegate bool KeyDownDelegate(long objID, int keyCode);
        private delegate bool KeyUpDelegate(long objID, int keyCode);
        /// <summary>
        /// The char is marshaled as U2, a 16-bit value, matching the char KeyChar hands to
        /// handlers.
        /// </summary>
        private delegate bool KeyCharDelegate(long objID, [MarshalAs(UnmanagedType.U2)]char ch);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ShowCallbackDelegate(IntPtr nativeObj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void HideCallbackDelegate(IntPtr nativeObj);
        /// <summary>
        /// The bool return is marshaled as one byte (U1), here and on the other query delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool IsVisibleCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EnableCallbackDelegate(IntPtr nativeObj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DisableCallbackDelegate(IntPtr nativeObj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool IsEnabledCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetToolTipCallbackDelegate(IntPtr nativeObj,
                                                         [MarshalAs(UnmanagedType.LPWStr)]
                                                         string tip);
        /// <summary>
        /// Returns an int that the toolTip getter uses to size its buffer, under the same two-call
        /// contract as GetIDCallbackDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetToolTipCallbackDelegate(IntPtr nativeObj,
                                                        [MarshalAs(UnmanagedType.LPWStr)]
                                                        StringBuilder tipBuffer,
                                                        int bufferSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ShowToolTipNowCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// The bool argument crosses as one byte (I1).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetWantsFocusCallbackDelegate(IntPtr nativeObj,
                                                            [MarshalAs(UnmanagedType.I1)]
                                                            bool wantsFocus);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetWantsFocusCallbackDelegate(IntPtr nativeObj);
        /// <summary>
        /// Receives FocusChangeReason cast to int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GainFocusCallbackDelegate(IntPtr nativeObj, int reason);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LoseFocusCallbackDelegate(IntPtr nativeObj);
        /// <summary>
        /// Both the bool return and the leaf argument cross as single bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool HasFocusCallbackDelegate(IntPtr nativeObj,
                                                       [MarshalAs(UnmanagedType.I1)]
                                                       bool leaf);
        
        private delegate void SizeChangedDelegate(long objID);
        private delegate void ThemeChangedDelegate(long objID);
        
        //
        // protected utility proxy methods
        //
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void InitializeDotNetDrawingCallbackDelegate(IntPtr nativeObj, 
                                                                        [MarshalAs(UnmanagedType.LPStr)]string assembly, 
                                                                        [MarshalAs(UnmanagedType.LPStr)] string drawbotType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void InvalidateCallbackDelegate(IntPtr nativeObj);
        /// <summary>
        /// Returns a uint item ID, which DoContextMenu resolves through PopupMenu.FromID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate uint DoContextMenuCallbackDelegate(IntPtr nativeObj, int x, int y, IntPtr nativeMenu);

        /// <summary>
        /// CursorID crosses as its underlying int value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetCursorIDCallbackDelegate(IntPtr nativeObj, CursorID id);
        /// <summary>
        /// The resource ID is a wide string. The hot spot coordinates are plain ints.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetCursorResourceCallbackDelegate(IntPtr nativeObj, 
                                                                  [MarshalAs(UnmanagedType.LPWStr)] string resourceID, 
                                                                  int hotX, int hotY);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void ClearCursorCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void LocalToGlobalCallbackDelegate(IntPtr nativeObj, ref PointF32 point);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void GlobalToLocalCallbackDelegate(IntPtr nativeObj, ref PointF32 point);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void SetCaptureCallbackDelegate(IntPtr nativeObj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate void ReleaseCaptureCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// Returns a long object ID for ProxyManager rather than a pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long BeginDragCallbackDelegate(IntPtr nativeObj);

        //
        //
        //
        private class OSKeyCodeAttribute : Attribute {
            /// <summary>
            /// mac and win default to 0 when omitted. Every KeyCode member here sets both.
            /// </summary>
            public OSKeyCodeAttribute() {}
            public int mac { get; set; }
            public int win { get; set; }

            public int keyCode {
                get {
                    switch(Native.platform) {
                        // kWindows selects win. Every other platform value falls to the default
                        // branch and gets mac.
                        default: return mac;
                        case Native.Platform.kWindows: return win; 
                    }
                }
            }
        }
        //
        //
        //
        public enum KeyCode {
            /// <summary>
            /// A value of 65535 in an attribute means the key has no code on that platform, and
            /// GetOSKeyCode returns it unchanged, equal to kUnknown. Bit 30 (kExtended) separates
            /// pad and extended keys from main keys with the same low bits, e.g. kInsert = 34 and
            /// kPadInsert = (1 &lt;&lt; 30) | 34. Bit 31 (kPrintable) marks printable keys, and
            /// because it is the int sign bit, those values are negative.
            /// </summary>
            [OSKeyCode(mac=65535, win=65535)] kUnknown = 65535,  // Used for OS Specific Invalid
            [OSKeyCode(mac=65535, win=65535)] kExtended = 1 << 30,       // Extended Key Code. Not searchable, use for custom codes
            [OSKeyCode(mac=65535, win=65535)] kPrintable = 1 << 31,      // Printable Code. Not searchable, used to distinguish keydown messages that are printable chars
            [OSKeyCode(mac=49, win=32)] kSpace = 1,
            [OSKeyCode(mac=51, win=8)] kBackspace = 2,
            [OSKeyCode(mac=48, win=9)] kTab = 3,
            [OSKeyCode(mac=36, win=13)] kReturn = 4,
            [OSKeyCode(mac=76, win=-13)] kEnter = 5,                    // kEnter is a seperate key from kReturn - on a mac it's the key on the keypad.
            [OSKeyCode(mac=53, win=27)] kEscape = 6,
            [OSKeyCode(mac=122, win=112)] kF1 = 7,                      // function keys.
            [OSKeyCode(mac=120, win=113)] kF2 = 8,
            [OSKeyCode(mac=99, win=114)] kF3 = 9,
            [OSKeyCode(mac=118, win=115)] kF4 = 10,
            [OSKeyCode(mac=96, win=116)] kF5 = 11,
            [OSKeyCode(mac=97, win=117)] kF6 = 12,
            [OSKeyCode(mac=98, win=118)] kF7 = 13,
            [OSKeyCode(mac=100, win=119)] kF8 = 14,
            [OSKeyCode(mac=101, win=120)] kF9 = 15,
            [OSKeyCode(mac=109, win=121)] kF10 = 16,
            [OSKeyCode(mac=103, win=122)] kF11 = 17,
            [OSKeyCode(mac=111, win=123)] kF12 = 18,
            [OSKeyCode(mac=105, win=124)] kF13 = 19,
            [OSKeyCode(mac=107, win=125)] kF14 = 20,
            [OSKeyCode(mac=113, win=126)] kF15 = 21,
            [OSKeyCode(mac=106, win=127)] kF16 = 22,
            [OSKeyCode(mac=64, win=128)] kF17 = 23,
            [OSKeyCode(mac=79, win=129)] kF18 = 24,
            [OSKeyCode(mac=80, win=130)] kF19 = 25,
            [OSKeyCode(mac=65535, win=131)] kF20 = 26,
            [OSKeyCode(mac=65535, win=132)] kF21 = 27,
            [OSKeyCode(mac=65535, win=133)] kF22 = 28,
            [OSKeyCode(mac=65535, win=134)] kF23 = 29,
            [OSKeyCode(mac=65535, win=135)] kF24 = 30,
            [OSKeyCode(mac=65535, win=-44)] kPrintScreen = 31,       // system keys.
            [OSKeyCode(mac=65535, win=145)] kScrollLock = 32,
            [OSKeyCode(mac=65535, win=19)] kPause = 33,
            [OSKeyCode(mac=65535, win=-45)] kInsert = 34,          // special keys.
            [OSKeyCode(mac=117, win=-46)] kDelete = 35,
            [OSKeyCode(mac=115, win=-36)] kHome = 36,
            [OSKeyCode(mac=119, win=-35)] kEnd = 37,
            [OSKeyCode(mac=116, win=-33)] kPageUp = 38,
            [OSKeyCode(mac=121, win=-34)] kPageDown = 39,
            [OSKeyCode(mac=114, win=47)] kHelp = 40,       // help <-> insert on mac
            [OSKeyCode(mac=71, win=12)] kClear = 41,      // clear <-> num lock on mac
            [OSKeyCode(mac=123, win=-37)] kLeft = 42,          // cursor keys.
            [OSKeyCode(mac=124, win=-39)] kRight = 43,
            [OSKeyCode(mac=126, win=-38)] kUp = 44,
            [OSKeyCode(mac=125, win=-40)] kDown = 45,
            [OSKeyCode(mac=65535, win=-144)] kNumLock = 46,
            [OSKeyCode(mac=55, win=17)] kCommand = 47,          // modifier keys.
            [OSKeyCode(mac=58, win=18)] kOption = 48,
            /// <summary>
            /// kAlt repeats kOption's value 48 with an identical attribute. ToString may yield
            /// either name, and GetOSKeyCode returns the same code in both cases.
            /// </summary>
            [OSKeyCode(mac=58, win=18)] kAlt = 48,          // alt <-> option on mac
            [OSKeyCode(mac=59, win=65535)] kControl = 49,
            [OSKeyCode(mac=56, win=16)] kShift = 50,
            [OSKeyCode(mac=57, win=20)] kCapsLock = 51,
            [OSKeyCode(mac=65535, win=93)] kContextMenu = 52,
            [OSKeyCode(mac=65535, win=45)] kPadInsert = (1 << 30) | 34,       // pad keys
            [OSKeyCode(mac=65535, win=46)] kPadDelete = (1 << 30) | 35,
            [OSKeyCode(mac=65535, win=36)] kPadHome = (1 << 30) | 36,
            [OSKeyCode(mac=65535, win=35)] kPadEnd = (1 << 30) | 37,
            [OSKeyCode(mac=116, win=33)] kPadPageUp = (1 << 30) | 38,
            [OSKeyCode(mac=121, win=34)] kPadPageDown = (1 << 30) | 39,
            [OSKeyCode(mac=65535, win=37)] kPadLeft = (1 << 30) | 42,
            [OSKeyCode(mac=65535, win=39)] kPadRight = (1 << 30) | 43,
            [OSKeyCode(mac=65535, win=38)] kPadUp = (1 << 30) | 44,
            [OSKeyCode(mac=65535, win=40)] kPadDown = (1 << 30) | 45,
            [OSKeyCode(mac=65535, win=-144)] kPadNumLock = (1 << 30) | 46,
            /// <summary>
            /// Printable pad keys set both marker bits. Their low bits are the character's ASCII
            /// code, e.g. kPadDecimal ends in 46 ('.') and kPadPlus ends in 43 ('+').
            /// </summary>
            [OSKeyCode(mac=65, win=110)] kPadDecimal = kPrintable | (1 << 30) | 46,
            [OSKeyCode(mac=69, win=107)] kPadPlus = kPrintable | (1 << 30) | 43,
            [OSKeyCode(mac=78, win=109)] kPadMinus = kPrintable | (1 << 30) | 45,
            [OSKeyCode(mac=67, win=106)] kPadMultiply = kPrintable | (1 << 30) | 42,
            [OSKeyCode(mac=75, win=-111)] kPadDivide = kPrintable | (1 << 30) | 47,
            [OSKeyCode(mac=81, win=65535)] kPadEqual = kPrintable | (1 << 30) | 61,
            [OSKeyCode(mac=71, win=65535)] kPadClear = (1 << 30) | 41,
            /// <summary>
            /// For printable keys, the low bits are the ASCII code of the key's character, e.g. kA
            /// = kPrintable | 65 and kComma = kPrintable | 44.
            /// </summary>
            [OSKeyCode(mac=0, win=65)] kA = kPrintable | 65,                      // printable keys.
            [OSKeyCode(mac=11, win=66)] kB = kPrintable | 66,
            [OSKeyCode(mac=8, win=67)] kC = kPrintable | 67,
            [OSKeyCode(mac=2, win=68)] kD = kPrintable | 68,
            [OSKeyCode(mac=14, win=69)] kE = kPrintable | 69,
            [OSKeyCode(mac=3, win=70)] kF = kPrintable | 70,
            [OSKeyCode(mac=5, win=71)] kG = kPrintable | 71,
            [OSKeyCode(mac=4, win=72)] kH = kPrintable | 72,
            [OSKeyCode(mac=34, win=73)] kI = kPrintable | 73,
            [OSKeyCode(mac=38, win=74)] kJ = kPrintable | 74,
            [OSKeyCode(mac=40, win=75)] kK = kPrintable | 75,
            [OSKeyCode(mac=37, win=76)] kL = kPrintable | 76,
            [OSKeyCode(mac=46, win=77)] kM = kPrintable | 77,
            [OSKeyCode(mac=45, win=78)] kN = kPrintable | 78,
            [OSKeyCode(mac=31, win=79)] kO = kPrintable | 79,
            [OSKeyCode(mac=35, win=80)] kP = kPrintable | 80,
            [OSKeyCode(mac=12, win=81)] kQ = kPrintable | 81,
            [OSKeyCode(mac=15, win=82)] kR = kPrintable | 82,
            [OSKeyCode(mac=1, win=83)] kS = kPrintable | 83,
            [OSKeyCode(mac=17, win=84)] kT = kPrintable | 84,
            [OSKeyCode(mac=32, win=85)] kU = kPrintable | 85,
            [OSKeyCode(mac=9, win=86)] kV = kPrintable | 86,
            [OSKeyCode(mac=13, win=87)] kW = kPrintable | 87,
            [OSKeyCode(mac=7, win=88)] kX = kPrintable | 88,
            [OSKeyCode(mac=16, win=89)] kY = kPrintable | 89,
            [OSKeyCode(mac=6, win=90)] kZ = kPrintable | 90,
            [OSKeyCode(mac=18, win=49)] k1 = kPrintable | 49,                     // top row
            [OSKeyCode(mac=19, win=50)] k2 = kPrintable | 50,
            [OSKeyCode(mac=20, win=51)] k3 = kPrintable | 51,
            [OSKeyCode(mac=21, win=52)] k4 = kPrintable | 52,
            [OSKeyCode(mac=23, win=53)] k5 = kPrintable | 53,
            [OSKeyCode(mac=22, win=54)] k6 = kPrintable | 54,
            [OSKeyCode(mac=26, win=55)] k7 = kPrintable | 55,
            [OSKeyCode(mac=28, win=56)] k8 = kPrintable | 56,
            [OSKeyCode(mac=25, win=57)] k9 = kPrintable | 57,
            [OSKeyCode(mac=29, win=48)] k0 = kPrintable | 48,
            /// <summary>
            /// Pad digits share low bits with the top-row digits. kPad1 and k1 both end in 49 and
            /// differ only in bit 30.
            /// </summary>
            [OSKeyCode(mac=83, win=97)] kPad1 = kPrintable | (1 << 30) | 49,       // pad digits
            [OSKeyCode(mac=84, win=98)] kPad2 = kPrintable | (1 << 30) | 50,
            [OSKeyCode(mac=85, win=99)] kPad3 = kPrintable | (1 << 30) | 51,
            [OSKeyCode(mac=86, win=100)] kPad4 = kPrintable | (1 << 30) | 52,
            [OSKeyCode(mac=87, win=101)] kPad5 = kPrintable | (1 << 30) | 53,
            [OSKeyCode(mac=88, win=102)] kPad6 = kPrintable | (1 << 30) | 54,
            [OSKeyCode(mac=89, win=103)] kPad7 = kPrintable | (1 << 30) | 55,
            [OSKeyCode(mac=91, win=104)] kPad8 = kPrintable | (1 << 30) | 56,
            [OSKeyCode(mac=92, win=105)] kPad9 = kPrintable | (1 << 30) | 57,
            [OSKeyCode(mac=82, win=96)] kPad0 = kPrintable | (1 << 30) | 48,
            [OSKeyCode(mac=50, win=192)] kAccent = kPrintable | 96,
            [OSKeyCode(mac=27, win=189)] kMinus = kPrintable | 45,
            [OSKeyCode(mac=24, win=187)] kEqual = kPrintable | 61,
            [OSKeyCode(mac=33, win=219)] kLeftBracket = kPrintable | 91,
            [OSKeyCode(mac=30, win=221)] kRightBracket = kPrintable | 93,
            [OSKeyCode(mac=42, win=220)] kBackslash = kPrintable | 92,
            [OSKeyCode(mac=41, win=186)] kSemicolon = kPrintable | 59,
            [OSKeyCode(mac=39, win=222)] kApostrophe = kPrintable | 39,
            [OSKeyCode(mac=43, win=188)] kComma = kPrintable | 44,
            [OSKeyCode(mac=47, win=190)] kPeriod = kPrintable | 46,
            [OSKeyCode(mac=44, win=191)] kForwardSlash = kPrintable | 47
        }
        public enum MouseButton {
            /// <summary>
            /// Bit values 1, 2 and 4 arrive unchanged from native code in MouseDownDelegate and
            /// MouseUpDelegate.
            /// </summary>
            kLeft = 1 << 0,
            kMiddle = 1 << 1,
            kRight = 1 << 2
        }

        public enum MouseScrollAxis {
            /// <summary>
            /// Implicit values: kX is 0 and kY is 1.
            /// </summary>
            kX,
            kY
        }

        /// <summary>
        /// Truncates the point toward zero before the native call, e.g. (10.7, 3.2) becomes (10,
        /// 3). The returned uint is mapped through menu.FromID. A non-null item has Select called
        /// on it before it is returned, so callers get an item that has already been acted on.
        /// </summary>
        public PopupMenu.Item DoContextMenu(PointF32 pt, PopupMenu menu) {
            var item = menu.FromID(doContextMenuCallback(nativeObjPtr, (int)pt.x, (int)pt.y, menu.nativeMenu));
            if(item != null) item.Select();
            return item;
        }

        public enum CursorID {
            /// <summary>
            /// The numbers pass unchanged to setCursorIDCallback, so the gaps in the sequence must
            /// stay as they are. Renumbering changes the value native code receives.
            /// </summary>
            kDefault = 0,
            kIBeam = 1,
            kWait = 2,
            kNoDrop = 4,
            kHand = 13,
            kFist = 14,
            kResizeHorizontal = 15,
            kResizeVertical = 16,
            kFinger = 17,
            kResizeRightBottom = 24,
            kResizeLeftBottom = 25,
            kFistNo = 28,
            kCrosshair = 100,
            kCrosshairCenter = 101,
            kIBeamVertical = 102,
            kIBeamCreation = 103,
            kIBeamCreationVertical = 104,
            kPointer = 105,
            kPointerSelect = 106,
            kPointerMove = 107,
            kPointerCopy = 108,
            kPointerContextMenu = 109,
            kCrop = 110,
            kZoomIn = 111,
            kZoomOut = 112,
            kNoEdit = 113,
            kColorPicker = 114,
            kColorSampler = 115,
            kRotate = 116,
            kFistAdd = 117,
            kFistAddSingleSelection = 118,
            kFistAddMultipleSelection = 119,
            kFistSingleSelection = 120,
            kFistMultipleSelection = 121,
        }

        public CursorID cursorID {
            // Write-only. The current cursor lives on the native side, and there is no getter.
            set { setCursorIDCallback(nativeObjPtr, value); }
        }

        public void SetCursorResource(string resourceID, int hotX, int hotY) {
            // The resource ID crosses as a wide string. hotX and hotY pass through unchanged.
            setCursorResourceCallback(nativeObjPtr, resourceID, hotX, hotY);
        }

        public void ClearCursor() {
            clearCursorCallback(nativeObjPtr);
        }

        public PointF32 LocalToGlobal(PointF32 localPoint) {
            // The native callback rewrites the point in place through ref, and the converted value
            // is returned.
            var globalPt = localPoint;
            localToGlobalCallback(nativeObjPtr, ref globalPt);
            return globalPt;
        }

        public PointF32 GlobalToLocal(PointF32 globalPoint) {
            // The reverse direction of LocalToGlobal, using the same in-place ref rewrite.
            var localPt = globalPoint;
            globalToLocalCallback(nativeObjPtr, ref localPt);
            return localPt;
        }

        public SendData BeginDrag() {
            // The native side returns an object ID. The cast throws InvalidCastException if that
            // ID belongs to an object that is not SendData.
            return (SendData)ProxyManager.GetProxiedObject(beginDragCallback(nativeObjPtr));
        }

        public enum FocusChangeReason {
            /// <summary>
            /// Declaration order fixes the ints 0 to 5 that GainFocus sends. Reordering changes
            /// what native code receives.
            /// </summary>
            ADVANCE = 0,
            MNEMONIC,
            CLICK,
            ACTIVATION,
            LOSS_FROM_CHILD,
            LOSS,
        }

        public void GainFocus(FocusChangeReason reason) {
            // The reason crosses as its int value.
            gainFocusCallback(nativeObjPtr, (int)reason);
        }

        public void LoseFocus() {
            loseFocusCallback(nativeObjPtr);
        }

        public bool HasFocus(bool leafB) {
            // leafB passes through as one byte, and the native side decides what it means.
            return hasFocusCallback(nativeObjPtr, leafB);
        }

        public IntPtr nativeWidget {
            // Exposes the same pointer the wrapper uses internally, for code that must call native
            // APIs directly.
            get { return nativeObjPtr; }
        }

        /// <summary>
        /// Defaults to false, so MouseDown never takes capture unless a caller opts in. Purely
        /// managed, with no native call.
        /// </summary>
        public bool wantsCapture { get; set; }

        private static SuspendToolTipsCallbackDelegate suspendToolTipsCallback = null;
        /// <summary>
        /// The resume delegate takes no widget pointer, unlike suspend.
        /// </summary>
        private static ResumeToolTipsCallbackDelegate resumeToolTipsCallback = null;
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SuspendToolTipsCallbackDelegate(IntPtr nativeObj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ResumeToolTipsCallbackDelegate();

        /// <summary>
        /// Meant for a using block. The constructor suspends tool tips for the given widget, and
        /// disposal resumes them. The resume call names no widget.
        /// </summary>
        public class SuspendToolTips : IDisposable {
            public SuspendToolTips(Widget widget) {
                suspendToolTipsCallback(widget.nativeObjPtr);
            }

            /// <summary>
            /// If Dispose is never called, the finalizer performs the resume on the finalizer
            /// thread, at whatever time the GC chooses.
            /// </summary>
            ~SuspendToolTips() {
                Dispose(false);
            }

            public void Dispose() {
                Dispose(true);
                // Once the resume has run, suppressing finalization keeps the finalizer from being
                // queued for this instance.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// disposing is not consulted, so both paths do the same thing. mDisposed makes the
            /// resume happen at most once per instance.
            /// </summary>
            protected virtual void Dispose(bool disposing) {
                if(!mDisposed) {
                    resumeToolTipsCallback();
                    mDisposed = true;
                }
            }

            /// <summary>
            /// Set after the first resume so that repeated Dispose calls do nothing.
            /// </summary>
            private bool mDisposed;
        }
    }
}
