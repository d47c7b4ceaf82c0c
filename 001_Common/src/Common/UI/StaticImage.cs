using System;
using System.Runtime.InteropServices;

using Common.Geometry;

namespace Common.UI
{

    /// <summary>
    /// A Wrapper around the StaticImage Widget
    /// </summary>
    public class StaticImage : Widget
    {


        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public StaticImage (IntPtr nativeObj)
            : base(nativeObj)
        {

        }


        /// <summary>
        /// Public constructor for consumers to create a StaticImage
        /// </summary>
        public StaticImage ()
            : base()
        {
  
        }


        /// <summary>
        /// The name of the image resource to be loaded.
        /// </summary>
        public string resourceName
        {
            set
            {
                setResourceNameCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Sets the image for the static image.
        /// </summary>
        /// <param name="width">Width of the image in pixels.</param>
        /// <param name="height">Height of the image in pixels.</param>
        /// <param name="bytes">Array of RGBA pixels that are width * height * 4 bytes in length.</param>
        public void SetRGBA(int width, int height, byte[] bytes)
        {
            setImageRGBACallback(nativeObjPtr, width, height, bytes);
        }


        /// <summary>
        /// Clears the image being displayed by the static image.
        /// </summary>
        public void ClearImage()
        {
            clearImageCallback(nativeObjPtr);
        }


        #region Overrides

        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "StaticImage"; }
        }

        #endregion


        // Explicit static constructor keeps the type from being marked beforefieldinit
        static StaticImage()
        {
        }

        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetResourceNameCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]string name);
        private static SetResourceNameCallbackDelegate setResourceNameCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetImageRGBACallbackDelegate(IntPtr nativeObj, int width, int height, byte[] bytes);
        private static SetImageRGBACallbackDelegate setImageRGBACallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ClearImageCallbackDelegate(IntPtr nativeObj);
        private static ClearImageCallbackDelegate clearImageCallback = null;
        #endregion // Delegates
    }
}
