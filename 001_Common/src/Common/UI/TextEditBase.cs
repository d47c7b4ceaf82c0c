/*
 * Shared base for native text-edit widgets. Every property forwards to a static Cdecl function
 * pointer acting on nativeObjPtr, and strings coming back from native code are fetched with a size
 * query followed by a fill call. Change notifications travel the other way: a call carries an
 * object ID, a static handler resolves it through ProxyManager to the managed instance, and that
 * instance raises changed or changing. Each constructor calls RegisterCallbacks, which hands the
 * two handler delegate types to ProxiedObject only once.
 */
using Common.Drawbot;
using Common.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common.UI
{
    public abstract class TextEditBase : Widget
    {
        //
        // Properties
        //

        public string text
        {
            get
            {
                // The first call, with a null buffer and size 0, supplies the capacity. The second
                // call fills a StringBuilder of that capacity.
                StringBuilder sb = new StringBuilder(getTextCallback(nativeObjPtr, null, 0));
                getTextCallback(nativeObjPtr, sb, sb.Capacity);
                return sb.ToString();
            }
            set { setTextCallback(nativeObjPtr, value); }
        }

        public string label
        {
            get
            {
                StringBuilder sb = new StringBuilder(getLabelTextCallback(nativeObjPtr, null, 0));
                getLabelTextCallback(nativeObjPtr, sb, sb.Capacity);
                return sb.ToString();
            }
            set { setLabelTextCallback(nativeObjPtr, value); }
        }

        public float fontSize
        {
            get { return getFontSizeCallback(nativeObjPtr); }
            set { setFontSizeCallback(nativeObjPtr, value); }
        }

        public bool bold
        {
            get { return getBoldCallback(nativeObjPtr); }
            set { setBoldCallback(nativeObjPtr, value); }
        }

        public bool italic
        {
            get { return getItalicCallback(nativeObjPtr); }
            set { setItalicCallback(nativeObjPtr, value); }
        }

        /// <summary>
        /// The type is unsigned, so negative limits cannot be expressed, and the value is forwarded
        /// unchecked.
        /// </summary>
        public uint maxChars
        {
            get { return getMaxCharsCallback(nativeObjPtr); }
            set { setMaxCharsCallback(nativeObjPtr, value); }
        }

        public bool readOnly
        {
            get { return getReadOnlyCallback(nativeObjPtr); }
            set { setReadOnlyCallback(nativeObjPtr, value); }
        }

        public bool valueKnown
        {
            get { return isValueKnownCallback(nativeObjPtr); }
            // True and false each pick one of two argument-less native calls instead of passing
            // the bool along.
            set
            {
                if (value) setValueKnownCallback(nativeObjPtr);
                else setValueUnknownCallback(nativeObjPtr);
            }
        }

        /// <summary>
        /// Reads with the same size-then-fill pattern as text.
        /// </summary>
        public string unknownStateText
        {
            get
            {
                StringBuilder sb = new StringBuilder(getUnknownStateTextCallback(nativeObjPtr, null, 0));
                getUnknownStateTextCallback(nativeObjPtr, sb, sb.Capacity);
                return sb.ToString();
            }
            set { setUnknownStateTextCallback(nativeObjPtr, value); }
        }

        //
        // Events
        //

        public event Action<TextEditBase, string> changed = (TextEditBase sender, string value) => { };

        /// <summary>
        /// Both events start with an empty handler, so HandleChange and HandleChanging can invoke
        /// them without a null check.
        /// </summary>
        public event Action<TextEditBase, string> changing = (TextEditBase sender, string value) => { };

        //
        // Static methods
        //

        private static void HandleChangeCallback(Int64 objID, String newText)
        {
            ((TextEditBase)ProxyManager.GetProxiedObject(objID)).HandleChange(newText);
        }

        /// <summary>
        /// Reached from the static HandleChangeCallback after ProxyManager maps the object ID back
        /// to this object. The cast there throws if the ID maps to an object that is not a
        /// TextEditBase.
        /// </summary>
        protected void HandleChange(String newText)
        {
            changed(this, newText);
        }

        /// <summary>
        /// Static entry for the in-progress notification. Like HandleChangeCallback, it needs the
        /// ID to resolve to a TextEditBase.
        /// </summary>
        private static void HandleChangingCallback(Int64 objID, String newText)
        {
            ((TextEditBase)ProxyManager.GetProxiedObject(objID)).HandleChanging(newText);
        }

        protected void HandleChanging(String newText)
        {
            changing(this, newText);
        }

        /// <summary>
        /// Double-checked lock. The unlocked test skips the lock once registration is done, and the
        /// test inside the lock stops two threads that both saw false from registering twice.
        /// </summary>
        protected static void RegisterCallbacks()
        {
            if (!sCallbacksRegistered)
            {
                lock (sCallbackLock)
                {
                    if (!sCallbacksRegistered)
                    {
                        // These delegate types take the same arguments as HandleChangeCallback and
                        // HandleChangingCallback: an Int64 object ID and a UTF-16 string.
                        ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
                        ProxiedObject.SetManagedCallback(typeof(HandleChangingDelegate));
                        // The flag is set only after both calls return, so an exception in either
                        // leaves it false and the next constructor tries again.
                        sCallbacksRegistered = true;
                    }
                }
            }
        }

        //
        // Constructors
        //

        protected TextEditBase(IntPtr nativeObj)
            : base(nativeObj)
        {
            // Every instance, whatever its subclass, runs registration, so registration has
            // happened by the time any TextEditBase finishes constructing.
            RegisterCallbacks();
        }

        protected TextEditBase()
            : base()
        {
            RegisterCallbacks();
        }

        //
        // Native function imports
        //

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] String text);
        /// <summary>
        /// All native function fields start null and must be assigned before the matching property
        /// is read or written.
        /// </summary>
        static SetTextCallbackDelegate setTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int GetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, int bufferSize);
        /// <summary>
        /// The text getter takes the return value of a call with a null buffer and size 0 as its
        /// buffer capacity.
        /// </summary>
        static GetTextCallbackDelegate getTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetLabelTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] String text);
        static SetLabelTextCallbackDelegate setLabelTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int GetLabelTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathBuffer, int bufferSize);
        static GetLabelTextCallbackDelegate getLabelTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetFontSizeCallbackDelegate(IntPtr nativeObj, float size);
        static SetFontSizeCallbackDelegate setFontSizeCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate float GetFontSizeCallbackDelegate(IntPtr nativeObj);
        static GetFontSizeCallbackDelegate getFontSizeCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetBoldCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool bold);
        /// <summary>
        /// Bools in this class marshal as a single byte (U1) in both directions.
        /// </summary>
        static SetBoldCallbackDelegate setBoldCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate bool GetBoldCallbackDelegate(IntPtr nativeObj);
        static GetBoldCallbackDelegate getBoldCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetItalicCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool italic);
        static SetItalicCallbackDelegate setItalicCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate bool GetItalicCallbackDelegate(IntPtr nativeObj);
        static GetItalicCallbackDelegate getItalicCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetMaxCharsCallbackDelegate(IntPtr nativeObj, uint maxChars);
        static SetMaxCharsCallbackDelegate setMaxCharsCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate uint GetMaxCharsCallbackDelegate(IntPtr nativeObj);
        static GetMaxCharsCallbackDelegate getMaxCharsCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetReadOnlyCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool readOnly);
        static SetReadOnlyCallbackDelegate setReadOnlyCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate bool GetReadOnlyCallbackDelegate(IntPtr nativeObj);
        static GetReadOnlyCallbackDelegate getReadOnlyCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetValueUnknownCallbackDelegate(IntPtr nativeObj);
        static SetValueUnknownCallbackDelegate setValueUnknownCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetValueKnownCallbackDelegate(IntPtr nativeObj);
        static SetValueKnownCallbackDelegate setValueKnownCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate bool IsValueKnownCallbackDelegate(IntPtr nativeObj);
        static IsValueKnownCallbackDelegate isValueKnownCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetUnknownStateTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] String text);
        static SetUnknownStateTextCallbackDelegate setUnknownStateTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int GetUnknownStateTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, int bufferSize);
        static GetUnknownStateTextCallbackDelegate getUnknownStateTextCallback = null;

        /// <summary>
        /// These describe the managed entry points rather than native imports, and their parameters
        /// match the two static handler methods.
        /// </summary>
        delegate void HandleChangeDelegate(Int64 objID, [MarshalAs(UnmanagedType.LPWStr)] String newText);
        delegate void HandleChangingDelegate(Int64 objID, [MarshalAs(UnmanagedType.LPWStr)] String newText);

        //
        // Member fields
        //

        private static bool sCallbacksRegistered = false;
        /// <summary>
        /// Guards registration across threads; sCallbacksRegistered is set only while this lock is
        /// held.
        /// </summary>
        private static readonly Object sCallbackLock = new Object();
    }
}
