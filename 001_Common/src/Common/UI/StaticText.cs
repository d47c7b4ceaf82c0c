using System;
using System.Runtime.InteropServices;
using System.Text;

using Common.Drawbot;

namespace Common.UI
{

    /// <summary>
    /// A Wrapper around the StaticText Widget for displaying unchanging text to the user.
    /// </summary>
    public class StaticText : Widget
    {
        /// <summary>
        /// Vertical and horizontal alignment options for StaticText.
        /// </summary>
        public enum Alignment
        {
            kLeft = 0,                  /// Left or bottom horizontal or vertical placement
            kCenter = 1,                /// Centered horizontal or vertical placement
            kRight = 2                  /// Right or top horizontal or vertical placement
        }


        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public StaticText (IntPtr nativeObj)
            : base(nativeObj)
        {

        }


        /// <summary>
        /// Public constructor for consumers to create a StaticText
        /// </summary>
        public StaticText ()
            : base()
        {
  
        }


        /// <summary>
        /// Plain text for the control.
        /// </summary>
        public string text
        {
            get
            {
                StringBuilder textBuffer = new StringBuilder(getTextCallback(nativeObjPtr, null, 0));
                getTextCallback(nativeObjPtr, textBuffer, textBuffer.Capacity);
                return textBuffer.ToString();
            }
            set
            {
                setTextCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        public float fontSize
        {
            get
            {
                return getFontSizeCallback(nativeObjPtr);
            }
            set
            {
                setFontSizeCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Gets or sets whether to display the text in bold.
        /// </summary>
        public bool bold
        {
            get
            {
                return getBoldCallback(nativeObjPtr);
            }
            set
            {
                setBoldCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Gets or sets whether to display the text in italics.
        /// </summary>
        public bool italic
        {
            get
            {
                return getItalicCallback(nativeObjPtr);
            }
            set
            {
                setItalicCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// The preferred width for this widget.  Can be adjusted by setting the width property on the Widget base class.
        /// </summary>
        public override float desiredWidth 
        { 
            get 
            {
                if(mDesiredWidth != null)
                {
                    return (float)mDesiredWidth;
                }
                return (float)Math.Ceiling(getTextWidthCallback(nativeObjPtr));
            }
        }


        /// <summary>
        /// The measured width in pixels of the text in the StaticText with its current format properties.
        /// </summary>
        public float textWidth { get { return getTextWidthCallback(nativeObjPtr); } }


        /// <summary>
        /// The preferred height for this widget.  Can be adjusted by setting the width property on the Widget base class.
        /// </summary>
        public override float desiredHeight 
        { 
            get 
            {
                if(mDesiredHeight != null)
                {
                    return (float)mDesiredHeight;
                }
                return (float)Math.Ceiling(getTextHeightCallback(nativeObjPtr));
            }
        }

        
        /// <summary>
        /// the measured height in pixels of the text in the StaticText with its current format properties (single line vs multi-line).
        /// </summary>
        public float textHeight { get { return getTextHeightCallback(nativeObjPtr); } }


        /// <summary>
        /// IsMultiline? makes the StaticText a multiline new line parser where a sufficiently long string can make the vertical height bigger.
        /// </summary>
        public bool multiline
        {
            get
            {
                return getIsMultilineCallback(nativeObjPtr);
            }
            set
            {
                setIsMultilineCallback(nativeObjPtr, value);
            }
        }

        
        /// <summary>
        /// Sets the alignment, which sets how text will be displayed horizontal and vertical when set to multiline.
        /// Defaults to bottom left.
        /// </summary>
        public Alignment alignment
        {
            get
            {
                return getAlignmentCallback(nativeObjPtr);
            }
            set
            {
                setAlignmentCallback(nativeObjPtr, value);
            }
        }


        /// <summary>
        /// Sets the color of the text inside of the StaticText widget.
        /// </summary>
        public ColorRGBA textColor
        {
            set
            {
                setCustomColorCallback(nativeObjPtr, ref value);
            }
        }
        
        
        #region Overrides

        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "StaticText"; }
        }

        #endregion


        // Explicit static constructor keeps the type from being marked beforefieldinit
        static StaticText()
        {
        }

        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]string text);
        private static SetTextCallbackDelegate setTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder textBuffer, int bufferSize);
        private static GetTextCallbackDelegate getTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetFontSizeCallbackDelegate(IntPtr nativeObj, float size);
        private static SetFontSizeCallbackDelegate setFontSizeCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate float GetFontSizeCallbackDelegate(IntPtr nativeObj);
        private static GetFontSizeCallbackDelegate getFontSizeCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetBoldCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)]bool bold);
        private static SetBoldCallbackDelegate setBoldCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetBoldCallbackDelegate(IntPtr nativeObj);
        private static GetBoldCallbackDelegate getBoldCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetItalicCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)]bool italic);
        private static SetItalicCallbackDelegate setItalicCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetItalicCallbackDelegate(IntPtr nativeObj);
        private static GetItalicCallbackDelegate getItalicCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate float GetTextWidthCallbackDelegate(IntPtr nativeObj);
        private static GetTextWidthCallbackDelegate getTextWidthCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate float GetTextHeightCallbackDelegate(IntPtr nativeObj);
        private static GetTextHeightCallbackDelegate getTextHeightCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetIsMultilineCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)]bool isMultiline);
        private static SetIsMultilineCallbackDelegate setIsMultilineCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetIsMultilineCallbackDelegate(IntPtr nativeObj);
        private static GetIsMultilineCallbackDelegate getIsMultilineCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetAlignmentCallbackDelegate(IntPtr nativeObj, Alignment alignment);
        private static SetAlignmentCallbackDelegate setAlignmentCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Alignment GetAlignmentCallbackDelegate(IntPtr nativeObj);
        private static GetAlignmentCallbackDelegate getAlignmentCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetCustomColorCallbackDelegate(IntPtr nativeObj, ref ColorRGBA color);
        private static SetCustomColorCallbackDelegate setCustomColorCallback = null;

        #endregion // Delegates
    }
}
