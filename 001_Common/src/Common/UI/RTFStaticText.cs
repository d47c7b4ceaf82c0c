/*
 * Static text widget backed by a native control that accepts either plain text or RTF. Text size
 * and font size are read back from the native side on each access. The subclass below changes only
 * the native type name.
 */
using Common.Drawbot;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.UI
{
    public class RTFStaticText : Widget
    {
        public RTFStaticText(IntPtr nativeObj)
            : base(nativeObj)
        {
        }

        public RTFStaticText()
            : base()
        {
        }

        /// <summary>
        /// Write-only, like rtf and drawBackground. Each string crosses to native code as a UTF-16
        /// pointer.
        /// </summary>
        public string text
        {
            set { setTextCallback(nativeObjPtr, value); }
        }

        public string rtf
        {
            set { setRTFCallback(nativeObjPtr, value); }
        }

        public float fontSize
        {
            get { return getFontSizeCallback(nativeObjPtr); }
        }

        /// <summary>
        /// Rounds the native width up, so 87.3 becomes 88, while textWidth returns the unrounded
        /// value.
        /// </summary>
        public override float desiredWidth
        {
            get { return (float)Math.Ceiling(getTextWidthCallback(nativeObjPtr)); }
        }

        public float textWidth
        {
            get { return getTextWidthCallback(nativeObjPtr); }
        }

        public override float desiredHeight
        {
            get { return (float)Math.Ceiling(getTextHeightCallback(nativeObjPtr)); }
        }

        public float textHeight
        {
            get { return getTextHeightCallback(nativeObjPtr); }
        }

        public bool drawBackground
        {
            set { setDrawBackgroundCallback(nativeObjPtr, value); }
        }

        public enum LinkUnderlineStyle
        {
            kNone = 0,
            kSingleLine = 1,
        }

        /// <summary>
        /// The color is passed by reference, so native code receives a pointer to the struct. The
        /// underline style collapses to a bool that is true only for kSingleLine.
        /// </summary>
        public void SetTextLinkStyle(ref ColorRGBA linkColor, LinkUnderlineStyle drawUnderline)
        {
            setTextLinkStyleCallback(nativeObjPtr, ref linkColor, drawUnderline == LinkUnderlineStyle.kSingleLine);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] String text);
        /// <summary>
        /// Each static field starts null and must hold a native function before its property or
        /// method is used.
        /// </summary>
        static SetTextCallbackDelegate setTextCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetRTFCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] String text);
        static SetRTFCallbackDelegate setRTFCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate float GetFontSizeCallbackDelegate(IntPtr nativeObj);
        static GetFontSizeCallbackDelegate getFontSizeCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate float GetTextWidthCallbackDelegate(IntPtr nativeObj);
        static GetTextWidthCallbackDelegate getTextWidthCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate float GetTextHeightCallbackDelegate(IntPtr nativeObj);
        static GetTextHeightCallbackDelegate getTextHeightCallback = null;

        /// <summary>
        /// This bool has no MarshalAs attribute, so it uses the default four-byte marshaling rather
        /// than the one-byte form used in TextEditBase.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetDrawBackgroundCallbackDelegate(IntPtr nativeObj, bool drawBackground);
        static SetDrawBackgroundCallbackDelegate setDrawBackgroundCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetTextLinkStyleCallbackDelegate(IntPtr nativeObj, ref ColorRGBA linkColor, bool drawUnderline);
        static SetTextLinkStyleCallbackDelegate setTextLinkStyleCallback = null;

        
        protected override string nativeTypeName
        {
            get { return "RTFStaticText"; }
        }
    }

    /// <summary>
    /// Inherits every member and changes only the reported native type name.
    /// </summary>
    public class RTFStaticTextArea : RTFStaticText
    {
        public RTFStaticTextArea(IntPtr nativeObj)
            : base(nativeObj)
        {
        }

        public RTFStaticTextArea()
            : base()
        {
        }

        protected override string nativeTypeName
        {
            get { return "RTFStaticTextArea"; }
        }
    }
}
