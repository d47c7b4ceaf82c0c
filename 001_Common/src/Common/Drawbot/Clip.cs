/*
 * Clip copies another path's segments and hands them to native code as a clip region through
 * static callbacks, then removes that region when it is disposed. The mClipPushed flag makes
 * repeated push or pop calls no-ops, so at most one pop follows each push.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.Drawbot
{
    public class Clip : Path
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PushClipCallbackDelegate(IntPtr nativeObj, int fillType);
        /// <summary>
        /// Shared by every Clip and invoked without a null check, so it must be assigned before any
        /// push.
        /// </summary>
        private static PushClipCallbackDelegate pushClipCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PopClipCallbackDelegate(IntPtr nativeObj);
        private static PopClipCallbackDelegate popClipCallback = null;

        protected override string nativeTypeName { get { return "DotNetClip"; } }
        protected bool mClipPushed = false;


        public Clip(IntPtr drawbot)
            : base(drawbot)
        {
        }

        public Clip(IntPtr drawbot, Path clipPath, bool push = true)
            : base(drawbot)
        {
            mPathSegments = (Segment)clipPath.pathSegments.Clone();
            if (push)
            {
                PushClip();
            }
        }

        protected override void DoDispose()
        {
            PopClip();
            base.DoDispose();
        }

        public void PushClip()
        {
            if (!mClipPushed)
            {
                // The flag is set before the native call, so disposal still attempts a pop even if
                // the push call throws.
                mClipPushed = true;
                pushClipCallback(nativePath, (int)fillType);
            }
        }

        public void PopClip()
        {
            if (mClipPushed)
            {
                popClipCallback(nativePath);
                mClipPushed = false;
            }
        }
    }
}
