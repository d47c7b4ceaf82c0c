using System;
using System.Runtime.InteropServices;
using Common.Geometry;

namespace Common.UI
{
    // declaring the PaletteController hosted by native library
    public abstract class EvePaletteController : EveController
    {
        protected EvePaletteController(string eveLayoutStr, string adamSheetStr = null) : base(eveLayoutStr, adamSheetStr)
        {
            RegisterCallbacks();
        }

        protected EvePaletteController(byte[] eveLayoutData, byte[] adamSheetData = null) : base(eveLayoutData, adamSheetData)
        {
            RegisterCallbacks();
        }

        protected override string nativeTypeName { get { return "EvePaletteController"; } }

        // special palette opener that is used by pretty much all of them
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitPaletteCallbackDelegate(IntPtr nativeObj,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string eveLayoutName,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string adamSheetName,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string paletteName,
                                                         int paletteTitle, int kbShortcut);
        private static InitPaletteCallbackDelegate initPaletteCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitPaletteFromBufferCallbackDelegate(IntPtr nativeObj,
                                                                    byte[] eveLayoutData, int eveLayoutLen,
                                                                    byte[] adamSheetData, int adamSheetLen,
                                                                    [MarshalAs(UnmanagedType.LPWStr)] string paletteName,
                                                                    int paletteTitle, int kbShortcut);
        private static InitPaletteFromBufferCallbackDelegate initPaletteFromBufferCallback = null;

        /// <summary>Creates a standalone palette window that floats in its normal position and set to close when its parent closes</summary>
        /// <param name="paletteName">  The name of the palette as referenced by the sheet that references it (refName)</param>
        /// <param name="paletteTitle">  The ID of the palette's title in the string table</param>
        /// <param name="kbShortcut">  The ID of the palette's kb shortcut in the string table</param>
        public void CreateEvePalette(string paletteName, StrIDS paletteTitle, StrIDS kbShortcut)
        {
            if (mEveLayoutName != null)
                initPaletteCallback(nativeObjPtr, mEveLayoutName, mAdamSheetName, paletteName, (int)paletteTitle, (int)kbShortcut);
            else if (mEveLayoutData != null)
                initPaletteFromBufferCallback(nativeObjPtr, mEveLayoutData, mEveLayoutData.Length, mAdamSheetData, mAdamSheetData.Length, paletteName, (int)paletteTitle, (int)kbShortcut);
        }


        // special palette opener that is used by pretty much all of them
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitPopupPaletteCallbackDelegate(IntPtr nativeObj,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string eveLayoutName,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string adamSheetName,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string paletteName,
                                                         int paletteTitle, int kbShortcut,
                                                         ref PointF32 windowLocation,
                                                         ref RectF32 ownerWidgetRect);
        private static InitPopupPaletteCallbackDelegate initPopupPaletteCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitPopupPaletteFromBufferCallbackDelegate(IntPtr nativeObj,
                                                                    byte[] eveLayoutData, int eveLayoutLen,
                                                                    byte[] adamSheetData, int adamSheetLen,
                                                                    [MarshalAs(UnmanagedType.LPWStr)] string paletteName,
                                                                    int paletteTitle, int kbShortcut,
                                                                    ref PointF32 windowLocation,
                                                                    ref RectF32 ownerWidgetRect);
        private static InitPopupPaletteFromBufferCallbackDelegate initPopupPaletteFromBufferCallback = null;

        /// <summary>Creates a standalone palette window that floats in its normal position and set to close when its parent closes</summary>
        /// <param name="paletteName">  The name of the palette as referenced by the sheet that references it (refName)</param>
        /// <param name="paletteTitle">  The ID of the palette's title in the string table</param>
        /// <param name="kbShortcut">  The ID of the palette's kb shortcut in the string table</param>
        /// <param name="windowLocation">  An offset that is applied to the calculated location of the palette</param>
        /// <param name="ownerWidgetRect">  A special rect that is used when the owner is not a standard rect</param>
        public void CreateEvePopupPalette(string paletteName, StrIDS paletteTitle, StrIDS kbShortcut, PointF32 windowLocation, RectF32 ownerWidgetRect)
        {
            if (mEveLayoutName != null)
                initPopupPaletteCallback(nativeObjPtr, mEveLayoutName, mAdamSheetName, paletteName, (int)paletteTitle, (int)kbShortcut,
                                         ref windowLocation, ref ownerWidgetRect);

            else if (mEveLayoutData != null)
                initPopupPaletteFromBufferCallback(nativeObjPtr, mEveLayoutData, mEveLayoutData.Length, mAdamSheetData, mAdamSheetData.Length,
                                                   paletteName, (int)paletteTitle, (int)kbShortcut,
                                                   ref windowLocation, ref ownerWidgetRect);
        }

        public override bool isOpen { get; protected set; }

        // since there is no question about whether the windows are closedable or not we forego that and have the close property
        // in the base class just call IsClosed
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BeginScopedChildModalCallbackDelegate(IntPtr nativeObj);
        private static BeginScopedChildModalCallbackDelegate beginScopedChildModalCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EndScopedChildModalCallbackDelegate(IntPtr nativeObj);
        private static EndScopedChildModalCallbackDelegate endScopedChildModalCallback = null;

        public class ScopedChildModal : IDisposable
        {
            private bool mDisposed = false;
            private EvePaletteController mController;

            public ScopedChildModal(EvePaletteController controller)
            {
                mController = controller;
                mController.BeginScopedChildModal();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if(!mDisposed)
                {
                    if(disposing)
                    {
                        DoDispose();
                    }
                    if(mController != null)
                    {
                        mController.EndScopedChildModal();
                        mController = null;
                    }
                    mDisposed = true;
                }
            }
        
            ~ScopedChildModal()
            {
                Dispose(false);
            }

            protected virtual void DoDispose()
            {
            }
        }

        public override bool IsClosed()
        {
            return isClosedCallback(nativeObjPtr);
        }

        public override void DoClose()
        {
            doCloseCallback(nativeObjPtr);
        }

        private void BeginScopedChildModal()
        {
            beginScopedChildModalCallback(nativeObjPtr);
        }

        private void EndScopedChildModal()
        {
            endScopedChildModalCallback(nativeObjPtr);
        }
        
        private static bool sCallbacksRegistered = false;
        private static readonly object sCallbackLock = new object();

        private static void RegisterCallbacks()
        {
            if(!sCallbacksRegistered)
            {
                lock (sCallbackLock)
                {
                    // Recheck to see if it is still false
                    if (!sCallbacksRegistered)
                    {
                        sCallbacksRegistered = true;
                    }
                }
            }
        }
    }
}
