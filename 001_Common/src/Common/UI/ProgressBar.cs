using System;
using System.Runtime.InteropServices;

namespace Common.UI
{

    /// <summary>
    /// A Wrapper around the ProgressBar Widget
    /// </summary>
    public class ProgressBar : Widget
    {

        public ProgressBar (IntPtr nativeObj)
            : base(nativeObj)
        {

        }


        public ProgressBar ()
            : base()
        {
  
        }


        /// <summary>
        /// The total to be used to calculate the progress bar value a "value/total" percentage for the progress bar.
        /// </summary>
        public uint total 
        {
            get 
            {
                return getTotalCallback(nativeObjPtr);
            }

            set
            {
                setTotalCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// The value to be used to calculate the progress bar visible percentage.
        /// </summary>
        public uint value
        {
            get
            {
                return getValueCallback(nativeObjPtr);
            }

            set
            {
                setValueCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Makes the ProgressBar show an indeterminate animation for when the true value cannot be calculated or is unknown.
        /// </summary>
        public void MakeIndeterminate()
        {
            setValueUnknownCallback(nativeObjPtr);
        }

        
        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "ProgressBar"; }
        }


        // Explicit static constructor keeps the type from being marked beforefieldinit
        static ProgressBar()
        {
        }

        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetTotalCallbackDelegate(IntPtr nativeObj, uint value);
        static SetTotalCallbackDelegate setTotalCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint GetTotalCallbackDelegate(IntPtr nativeObj);
        static GetTotalCallbackDelegate getTotalCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetValueCallbackDelegate(IntPtr nativeObj, uint value);
        static SetValueCallbackDelegate setValueCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint GetValueCallbackDelegate(IntPtr nativeObj);
        static GetValueCallbackDelegate getValueCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetValueUnknownCallbackDelegate(IntPtr nativeObj);
        static SetValueUnknownCallbackDelegate setValueUnknownCallback;

        #endregion // Delegates
    }
}
