/*
 * Wraps a native receive-data object in a managed class. Each public query passes the stored
 * native pointer to one of the Cdecl delegates held in static fields, then converts what comes
 * back. Text results use two calls: the first asks for a size with a null buffer, and the second
 * fills a StringBuilder of that capacity. Byte results arrive as a native pointer and length, and
 * are copied into a managed array. Transfer-type enums are sent to native code as UTF-16 strings
 * produced by EnumUtils.StringValue, and the constructor hands the pointer to HybridObject before
 * running the once-per-process RegisterCallbacks step.
 */
using Common.Utils;
using Common;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common.UI
{
    public class ReceiveData : HybridObject
    {
        // C++ Pointer
        public ReceiveData(IntPtr nativeObj) : base(nativeObj)
        {
            // Runs after the base constructor has stored the pointer; only the first instance in
            // the process gets past the flag check.
            RegisterCallbacks();
        }

        //
        // UNMANAGED METHODS DEFINITION
        //

        #region Unmanaged method delegates

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool DataAvailableCallbackDelegate(IntPtr nativeObj,
            [MarshalAs(UnmanagedType.LPWStr)] string dataType);

        /// <summary>
        /// The native side reports the block through out parameters (a pointer and a byte count)
        /// instead of filling a caller-supplied buffer, so the managed side does no size query for
        /// bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetAsBytesCallbackDelegate(IntPtr nativeObj,
            [MarshalAs(UnmanagedType.LPWStr)] string dataType, out IntPtr buffer, out UInt64 numBytes);

        /// <summary>
        /// LPWStr marshals strings as UTF-16, and a StringBuilder argument is passed as a writable
        /// buffer whose size travels separately in bufferSize. The U1 return attribute makes the
        /// native bool a single byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetAsStringCallbackDelegate(IntPtr nativeObj,
            [MarshalAs(UnmanagedType.LPWStr)] string dataType,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize, out UInt64 numBytes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool GetAsTextCallbackDelegate(IntPtr nativeObj,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize, out UInt64 numBytes);

        /// <summary>
        /// Returns the modifier-key state as one byte, which the managed wrappers cast to
        /// ModKey.Keys.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Byte GetModKeysCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// These Nth-item delegates return a count instead of a bool. The callers treat the count
        /// from a null buffer of size 0 as the capacity to allocate for the real call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNthDataTypeCallbackDelegate(IntPtr nativeObj, UInt64 n,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNthDirCallbackDelegate(IntPtr nativeObj, UInt64 n,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNthFileCallbackDelegate(IntPtr nativeObj, UInt64 n,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNthPathCallbackDelegate(IntPtr nativeObj, UInt64 n,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, UInt64 bufferSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNumAvailableDataTypesCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNumAvailableDirsCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt64 GetNumAvailableFilesCallbackDelegate(IntPtr nativeObj);

        /// <summary>
        /// Unlike the other count delegates this one returns 32 bits; GetNumAvailablePaths widens
        /// it to UInt64.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt32 GetNumAvailablePathsCallbackDelegate(IntPtr nativeObj);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Byte GetRecentModKeysCallbackDelegate(IntPtr nativeObj);

        #endregion  // unmanaged delegates

        //
        // MANAGED METHODS FOR UNMANAGED SUPERCLASS
        //

        #region Overrides

        private static bool sCallbacksRegistered = false;
        /// <summary>
        /// Shared by all instances, so the check and the set of sCallbacksRegistered inside
        /// RegisterCallbacks happen under one lock.
        /// </summary>
        private static readonly object sCallbackLock = new object();
        private static GetNumAvailableDataTypesCallbackDelegate getNumAvailableDataTypesCallback = null;
        private static GetNthDataTypeCallbackDelegate getNthDataTypeCallback = null;
        private static DataAvailableCallbackDelegate dataAvailableCallback = null;
        private static GetAsStringCallbackDelegate getAsStringCallback = null;
        private static GetAsTextCallbackDelegate getAsTextCallback = null;
        private static GetAsBytesCallbackDelegate getAsBytesCallback = null;
        private static GetNumAvailablePathsCallbackDelegate getNumAvailablePathsCallback = null;
        private static GetNthPathCallbackDelegate getNthPathCallback = null;
        private static GetNumAvailableFilesCallbackDelegate getNumAvailableFilesCallback = null;
        private static GetNthFileCallbackDelegate getNthFileCallback = null;
        private static GetNumAvailableDirsCallbackDelegate getNumAvailableDirsCallback = null;
        private static GetNthDirCallbackDelegate getNthDirCallback = null;
        private static GetModKeysCallbackDelegate getModKeysCallback = null;
        private static GetRecentModKeysCallbackDelegate getRecentModKeysCallback = null;

        /// <summary>
        /// Uses double-checked locking: the outer test skips the lock once the flag is set, and the
        /// inner test stops a second thread that waited on the lock from repeating the work.
        /// </summary>
        private static void RegisterCallbacks()
        {
            if (!sCallbacksRegistered)
            {
                lock (sCallbackLock)
                {
                    if (!sCallbacksRegistered)
                    {
                        sCallbacksRegistered = true;
                    }
                }
            }
        }

        #endregion  // overrides

        public virtual UInt64 GetNumAvailableDataTypes()
        {
            // Pairs with GetNthDataType. Valid indices run from 0 to this count minus one, as far
            // as the native side defines them.
            return getNumAvailableDataTypesCallback(nativeObjPtr);
        }

        public virtual string GetNthDataType(UInt64 n)
        {
            string textData = string.Empty;

            // The first call passes a null buffer and size 0, and its return value becomes the
            // capacity. For example, a return of 12 gives a builder of capacity 12. A value above
            // int.MaxValue wraps on the (int) cast, and a negative capacity makes the
            // StringBuilder constructor throw ArgumentOutOfRangeException.
            StringBuilder sb = new StringBuilder((int)getNthDataTypeCallback(nativeObjPtr, n, null, 0));
            // Passes sb.Capacity, the builder's real capacity, instead of the requested value, so
            // the size given to native code matches the buffer allocated.
            getNthDataTypeCallback(nativeObjPtr, n, sb, (UInt64)sb.Capacity);

            return sb.ToString();
        }

        public virtual bool DataAvailable(DataTypes.TransferType dataType)
        {
            // The enum is turned into its string form here, so the native side compares data types
            // by string.
            return dataAvailableCallback(nativeObjPtr, EnumUtils.StringValue(dataType));
        }

        // Get data as std::wstring
        public virtual bool GetAsString(DataTypes.TransferType dataType, out string stringData)
        {
            UInt64 outNumBytes = 0;
            stringData = String.Empty;

            // First, query THE SIZE IN CHARACTERS of the requested data so that we can allocate an appropriately sized buffer
            if (getAsStringCallback(nativeObjPtr, EnumUtils.StringValue(dataType), null, 0, out outNumBytes))
            {
                // Allocate a buffer of that size and call the actual function
                UInt64 bufferSize = (UInt64)outNumBytes;
                StringBuilder sb = new StringBuilder((int)bufferSize);

                // The bool from this second call is not checked: once the size query has succeeded
                // the method returns true with whatever text the buffer holds.
                getAsStringCallback(nativeObjPtr, EnumUtils.StringValue(dataType), sb, (UInt64)sb.Capacity, out outNumBytes);
                stringData = sb.ToString();

                return true;
            }

            return false;
        }

        // Get data as std::wstring
        public virtual bool GetAsText(out string textData)
        {
            UInt64 outNumBytes = 0;
            textData = String.Empty;

            // First, query THE SIZE IN CHARACTERS of the requested data so that we can allocate an appropriately sized buffer
            if (getAsTextCallback(nativeObjPtr, null, 0, out outNumBytes))
            {
                // Allocate a buffer of that size and call the actual function
                UInt64 bufferSize = (UInt64)outNumBytes;
                StringBuilder sb = new StringBuilder((int)bufferSize);

                getAsTextCallback(nativeObjPtr, sb, (UInt64)sb.Capacity, out outNumBytes);
                textData = sb.ToString();

                return true;
            }

            return false;
        }

        // Get data as byte array
        public bool GetAsBytes(DataTypes.TransferType dataType, out byte[] bytes)
        {
            IntPtr outBuffer = IntPtr.Zero;
            UInt64 outNumBytes = 0;

            // The bool result decides whether outBuffer and outNumBytes are read at all.
            bool getAsBytesResult = getAsBytesCallback(nativeObjPtr, EnumUtils.StringValue(dataType), out outBuffer, out outNumBytes);

            if (getAsBytesResult)
            {
                bytes = new byte[outNumBytes];
                // Copies outNumBytes bytes from native memory into the new array. A count of 0
                // yields an empty array, while a failed call yields null rather than an empty
                // array.
                Marshal.Copy(outBuffer, bytes, 0, (int)outNumBytes);
                return getAsBytesResult;
            }
            else
            {
                bytes = null;
                return getAsBytesResult;
            }
        }

        public virtual UInt64 GetNumAvailablePaths()
        {
            // The 32-bit native count widens to UInt64 here without loss.
            return getNumAvailablePathsCallback(nativeObjPtr);
        }

        public virtual string GetNthPath(UInt64 n)
        {
            string textData = string.Empty;

            // Same size-then-fill sequence as GetNthDataType, using the path delegate.
            StringBuilder sb = new StringBuilder((int)getNthPathCallback(nativeObjPtr, n, null, 0));
            getNthPathCallback(nativeObjPtr, n, sb, (UInt64)sb.Capacity);

            return sb.ToString();
        }

        public virtual UInt64 GetNumAvailableFiles()
        {
            return getNumAvailableFilesCallback(nativeObjPtr);
        }

        public virtual string GetNthFile(UInt64 n)
        {
            string textData = string.Empty;

            // Same size-then-fill sequence, using the file delegate.
            StringBuilder sb = new StringBuilder((int)getNthFileCallback(nativeObjPtr, n, null, 0));
            getNthFileCallback(nativeObjPtr, n, sb, (UInt64)sb.Capacity);

            return sb.ToString();
        }

        public virtual UInt64 GetNumAvailableDirs()
        {
            return getNumAvailableDirsCallback(nativeObjPtr);
        }

        public virtual string GetNthDir(UInt64 n)
        {
            string textData = string.Empty;

            // Same size-then-fill sequence, using the directory delegate.
            StringBuilder sb = new StringBuilder((int)getNthDirCallback(nativeObjPtr, n, null, 0));
            getNthDirCallback(nativeObjPtr, n, sb, (UInt64)sb.Capacity);

            return sb.ToString();
        }

        public ModKey.Keys GetModKeys()
        {
            // The byte from native code is cast straight to ModKey.Keys with no range check, so
            // any bit pattern passes through unchanged.
            return (ModKey.Keys)getModKeysCallback(nativeObjPtr);
        }

        public ModKey.Keys GetRecentModKeys()
        {
            // Same cast as GetModKeys, but reads the native recent-modifier state.
            return (ModKey.Keys)getRecentModKeysCallback(nativeObjPtr);
        }

        protected override string nativeTypeName
        {
            get
            {
                // Overrides the HybridObject member, supplying this constant as the type name.
                return "ReceiveData";
            }
        }
    }
}
