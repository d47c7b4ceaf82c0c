using System;
using System.Runtime.InteropServices;
using System.Text;

using Common.Utils;

namespace Common.UI
{
    /// <summary>
    /// A Wrapper around the RadioButton Widget
    /// </summary>
    public class RadioButton : Widget
    {


        /// <summary>
        /// Event delegate containing the RadioButton that was changed and the isSelected value.
        /// </summary>
        public event Action<RadioButton, bool> changed = delegate{};


        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public RadioButton (IntPtr nativeObj)
            : base(nativeObj)
        {
            RegisterCallbacks();
        }


        /// <summary>
        /// Public constructor for consumers to create a RadioButton
        /// </summary>
        /// <remarks>
        ///Direct usage discouraged. Call ButtonContainer.GetRadioButton() instead.
        /// </remarks>
        public RadioButton ()
            : base()
        {
            RegisterCallbacks();
        }


        /// <summary>
        /// The display text for the RadioButton. NOTE: Full update only occurs when the native RadioButton is 
        /// recreated
        /// </summary>
        public string label
        {
            get
            {
                StringBuilder labelBuffer = new StringBuilder(getLabelCallback(nativeObjPtr, null, 0));
                getLabelCallback(nativeObjPtr, labelBuffer, labelBuffer.Capacity);
                return labelBuffer.ToString();
            }
            set { setLabelCallback(nativeObjPtr, value); }
        }

        
        /// <summary>
        /// Gets or sets whether this radio button is currently checked is selected.
        /// </summary>
        public bool isChecked
        {
            get
            {
                return isCheckedCallback(nativeObjPtr);
            }
            set
            {
                setCheckedCallback(nativeObjPtr, value);
            }
        }

        
        #region Overrides

        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "RadioButton"; }
        }

        #endregion

        #region Private & Protected Member methods

        // Forwards the changed callback to the proxy object
        private static void HandleChangeCallback(long objID, bool isChecked)
        {
            RadioButton radioButton = (RadioButton)(object)ProxyManager.GetProxiedObject(objID);
            radioButton.HandleChange(isChecked);
        }


        protected void HandleChange(bool isChecked)
        {
            changed(this, isChecked);
        }


        // Static initializer ensures sequence for "just in time" construction in C#
        // Must be called before QueueEntry, so that callback pointer is set before enqueueing callback
        // Can be called multiple times without harm
        protected static void RegisterCallbacks()
        {
            if (sCallbacksRegistered)
                return;
            
            lock (sCallbackLock)
            {
                if (sCallbacksRegistered)
                    return;

                ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
                sCallbacksRegistered = true;
            }
        }

        #endregion           

        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]string label);
        static SetLabelCallbackDelegate setLabelCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder labelBuffer, int bufferSize);
        static GetLabelCallbackDelegate getLabelCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetCheckedCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)]bool isChecked);
        static SetCheckedCallbackDelegate setCheckedCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool IsCheckedCallbackDelegate(IntPtr nativeObj);
        static IsCheckedCallbackDelegate isCheckedCallback = null;

        private delegate void HandleChangeDelegate(long objID, bool isChecked);
        static bool sCallbacksRegistered = false;
        static readonly object sCallbackLock = new object();

        #endregion // Delegates
    }
}
