/*
 * Drives one native FTP object with the same steps for each file or directory operation. First
 * __Reset clears the last error text and content and seeds default codes. The operation's delegate
 * then runs only if URL setup succeeded and a login has succeeded. After it, getFTPResultCallback
 * reads back the curl code and error text and returns a content length, and __GetFTPData copies
 * that many bytes for operations that return data. A skipped call still returns an FTPResult,
 * carrying the codes seeded by __Reset.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Common;

namespace MuseCore
{
	// wrapper class of native FTPNativeProxy
	// NativeObjectProxy set nativeObjPtr to an instance of the native FTPNativeProxy
	internal class FTPDotnetProxy : Common.Utils.NativeObjectProxy
	{
		/// <summary>
		/// None of these static delegates is assigned in this class; they must hold native function
		/// pointers before the constructor body runs, because it invokes setUrlModeCallback, and
		/// invoking a null delegate throws NullReferenceException.
		/// </summary>
		private static SetUrlModeCallbackDelegate setUrlModeCallback;
		private static GetFTPResultCallbackDelegate getFTPResultCallback;
		private static GetFTPDataCallbackDelegate getFTPDataCallback;
		private static LoginCallbackDelegate loginCallback;
		private static UploadDataCallbackDelegate uploadDataCallback;
		private static DownloadDataCallbackDelegate downloadDataCallback;
		private static RemoveFileCallbackDelegate removeFileCallback;
		private static GetCurrentDirectoryCallbackDelegate getCurrentDirectoryCallback;
		private static ChangeDirectoryCallbackDelegate changeDirectoryCallback;
		private static MakeDirectoryCallbackDelegate makeDirectoryCallback;
		private static RemoveDirectoryCallbackDelegate removeDirectoryCallback;
		private static DirectoryExistsCallbackDelegate directoryExistsCallback;
		private static GetInitialDirectoryCallbackDelegate getInitialDirectoryCallback;
		private static CloseCallbackDelegate closeCallback;

		/// <summary>
		/// False when native URL/mode setup failed; such an instance skips every operation except
		/// Close and returns the codes set by __Reset.
		/// </summary>
		private bool mCurlInited;
		/// <summary>
		/// Set true only by a successful Login; nothing in this class sets it back to false.
		/// </summary>
		public bool loggedIn { get; private set; }

		// internal variables to all Gets
		private int mResponseCode;
		private int mCurlCode;
		/// <summary>
		/// Byte count that getFTPResultCallback reports for the last operation; __GetFTPData sizes
		/// mFTPContent from it.
		/// </summary>
		private int mContentLength;
		private byte[] mFTPContent;
		/// <summary>
		/// Capacity is CURL_ERROR_SIZE plus one characters; getFTPResultCallback writes curl's
		/// error text into it as an ANSI string.
		/// </summary>
		private StringBuilder mLibCurlError = new StringBuilder(CURL_ERROR_SIZE + 1); //"256 casue crush"

		const int CURL_ERROR_SIZE = 256;
		/// <summary>
		/// Directory buffers get MAX_PATH plus one, 261 characters, for a wide-character path
		/// written by native code.
		/// </summary>
		const int MAX_PATH = 260;

		public FTPDotnetProxy(string url, bool useEPSV)
			: base(null)
		{
			// The base constructor has already run, so nativeObjPtr refers to the native object;
			// the bool result decides whether later operations call into native code at all.
			mCurlInited = setUrlModeCallback(nativeObjPtr, url, useEPSV);
			loggedIn = false;
		}

		protected override void Dispose( bool disposing )
		{
			// Close runs first, while this object still holds nativeObjPtr, and only then does the
			// base class release the native object.
			Close();

			base.Dispose( disposing );
		}

		// call native layer to login
		// should ALWAYS login before other actions
		public FTPResult Login(string user, string pass)
		{
            // __Reset runs here too, so a proxy that is set up but not logged in starts from
            // NotLoggedIn and CURLE_LOGIN_DENIED, which the native answer then overwrites.
            __Reset();

            if (mCurlInited)
            {
                // The reply code and the curl code come from two separate calls; the second reads
                // the state the first left behind, so this order must stay.
                mResponseCode = loginCallback(nativeObjPtr, user, pass);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);

                // A failed attempt leaves loggedIn as it was, so an earlier successful login keeps
                // later calls enabled.
                if(mCurlCode == (int)CURLErrorCode.CURLE_OK)
                    loggedIn = true;
            }

			return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		// call native layer to upload
		public FTPResult UploadData(string remotePath, byte[] data, bool isText)
		{
            __Reset();

            if (mCurlInited && loggedIn)
            {
                // data must not be null, because data.Length is read before the call; the length
                // travels as numBytes alongside the array.
                mResponseCode = uploadDataCallback( nativeObjPtr, remotePath, data, data.Length, isText );
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
            }

			return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		// call native layer to download
		public FTPResult DownloadData(string remotePath)
		{
            __Reset();

            if (mCurlInited && loggedIn)
            {
                mResponseCode = downloadDataCallback(nativeObjPtr, remotePath);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
                // mContentLength is known only after the result call, so __GetFTPData must come
                // after it; a zero length leaves mFTPContent null and the result carries no data.
                __GetFTPData();
            }

            return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString(), mFTPContent);
		}

        // call native layer to RemoveFile
		public FTPResult RemoveFile(string remotePath)
		{
            __Reset();

            if(mCurlInited && loggedIn)
            {
                mResponseCode = removeFileCallback(nativeObjPtr, remotePath);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
            }

			return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		public FTPResult GetCurrentDirectory(out string dirPath)
		{
            __Reset();
            dirPath = String.Empty;

            if (mCurlInited && loggedIn)
            {
                StringBuilder builder = new StringBuilder(MAX_PATH + 1);
                mResponseCode = getCurrentDirectoryCallback(nativeObjPtr, builder);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);

                // The path is copied whatever the curl code is, whereas GetInitialDirectory copies
                // it only on CURLE_OK.
                dirPath = builder.ToString();
            }

			return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		// call native layer to ChangeDirectory
		public FTPResult ChangeDirectory(string remotePath)
		{
            __Reset();

            if (mCurlInited && loggedIn)
            {
                mResponseCode = changeDirectoryCallback(nativeObjPtr, remotePath);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
            }

            return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		// call native layer to MakeDirectory
		public FTPResult MakeDirectory(string remotePath)
		{
            __Reset();

            if (mCurlInited && loggedIn)
            {
				mResponseCode = makeDirectoryCallback(nativeObjPtr, remotePath);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
			}

			return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		public FTPResult RemoveDirectory(string remotePath)
		{
            __Reset();

            if (mCurlInited && loggedIn)
            {
				mResponseCode = removeDirectoryCallback(nativeObjPtr, remotePath);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
			}

            return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		public FTPResult DirectoryExists(string remoteDir, out bool exists, bool getDirList)
		{
            __Reset();

            exists = false;

			if(mCurlInited && loggedIn)
            {
                // The native side writes exists through the ref parameter, and getDirList is
                // passed on unchanged; any bytes the call reports are gathered by __GetFTPData and
                // returned as the result's data.
                mResponseCode = directoryExistsCallback(nativeObjPtr, remoteDir, ref exists, getDirList);
				mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);
				__GetFTPData();
			}

            return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString(), mFTPContent);
		}

		public FTPResult GetInitialDirectory(out string dirPath)
		{
            __Reset();
            dirPath = String.Empty;

            if (mCurlInited && loggedIn)
            {
                StringBuilder builder = new StringBuilder(MAX_PATH + 1);
                mResponseCode = getInitialDirectoryCallback(nativeObjPtr, builder);
                mContentLength = getFTPResultCallback(nativeObjPtr, ref mCurlCode, mLibCurlError);

                // On any curl failure dirPath keeps the empty string set above.
                if(mCurlCode == (int)CURLErrorCode.CURLE_OK)
                    dirPath = builder.ToString();
            }

            return new FTPResult(mResponseCode, mCurlCode, mLibCurlError.ToString());
		}

		public void Close()
		{
			// Runs without checking mCurlInited or loggedIn, so FTP.Close and Dispose reach native
			// code even for an instance whose setup failed.
			closeCallback(nativeObjPtr);
		}

		private void __GetFTPData()
		{
			// For example, a reported length of 512 allocates 512 bytes for native code to fill; a
			// length of zero or less allocates nothing.
			if (mContentLength > 0)
			{
				mFTPContent = new byte[mContentLength];
				getFTPDataCallback( nativeObjPtr, mFTPContent, mContentLength ) ;
			}
		}

		// call before every action, so no need to worry about curlcode and content
		private void __Reset(bool isLoggin=false)
		{
            // A proxy that is set up but logged out gets NotLoggedIn and CURLE_LOGIN_DENIED. A
            // logged-in proxy, or one whose setup failed, gets Unset and CURLE_OBSOLETE, and a
            // call that then runs overwrites these with native codes.
            mLibCurlError.Clear();
            mFTPContent = null;

            if (mCurlInited && !loggedIn)
            {
                mCurlCode = (int)CURLErrorCode.CURLE_LOGIN_DENIED;
                mResponseCode = (int)FTPServerCode.NotLoggedIn;
            }
            else
            {
                mCurlCode = (int)CURLErrorCode.CURLE_OBSOLETE;
                mResponseCode = (int)FTPServerCode.Unset;
            }
		}

		protected override string nativeTypeName
		{
			get
			{
				return "FTPNativeProxy";
			}
		}

        #region Native Func Ptrs And Delegates Setup
        #region SetUrlModeCallback
        /// <summary>
        /// All delegates use the cdecl convention, and strings marked LPWStr are passed as UTF-16;
        /// this one's bool result becomes mCurlInited.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate bool SetUrlModeCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string url, bool useEPSV );
        #endregion
        #region LoginCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int LoginCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string user, [MarshalAs( UnmanagedType.LPWStr )] string pass );
        #endregion
        #region UploadDataCallback
        /// <summary>
        /// SizeParamIndex=3 names numBytes, the fourth parameter counting from zero, as the array's
        /// length for the marshaller.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int UploadDataCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath,
                                                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)]byte[] data,
                                                int numBytes, bool isText );
        #endregion
        #region DownloadDataCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int DownloadDataCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string path );
        #endregion
        #region RemoveFileCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int RemoveFileCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath );
        #endregion
        #region GetCurrentDirectoryCallback
        /// <summary>
        /// The StringBuilder is passed as a writable wide-character buffer of its capacity, which
        /// bounds what the native side may write.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int GetCurrentDirectoryCallbackDelegate(System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] StringBuilder dirPath );
        #endregion
        #region ChangeDirectoryCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int ChangeDirectoryCallbackDelegate(System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remoteDir );
        #endregion
        #region MakeDirectoryCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int MakeDirectoryCallbackDelegate(System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remoteDir );
        #endregion
        #region RemoveDirectoryCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int RemoveDirectoryCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remoteDir );
        #endregion
        #region DirectoryExistsCallback
        /// <summary>
        /// exists is passed by reference so the native side can set it; the int return is stored as
        /// the FTP reply code, as with the other operations.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int DirectoryExistsCallbackDelegate( System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remoteDir, ref bool exists, bool getDirList );
        #endregion
        #region GetInitialDirectoryCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int GetInitialDirectoryCallbackDelegate(System.IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] StringBuilder dirPath );
        #endregion
        #region CloseCallback
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate void CloseCallbackDelegate(System.IntPtr nativeObj );
        #endregion
        #region GetFTPResultCallback
        /// <summary>
        /// curlError is an ANSI buffer, unlike the wide-string parameters elsewhere. curlCode is
        /// written back by reference, and the return value becomes mContentLength.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int GetFTPResultCallbackDelegate( System.IntPtr nativeObj, ref int curlCode, [MarshalAs( UnmanagedType.LPStr )] StringBuilder curlError );
        #endregion
        #region GetFTPDataCallback
        /// <summary>
        /// SizeParamIndex = 2 ties the buffer length to numBytes; a byte array is blittable, so
        /// native code writes into the managed array allocated by __GetFTPData.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        private delegate int GetFTPDataCallbackDelegate( System.IntPtr nativeObj, 
                                                [MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2 )]byte[] buffer, int numBytes );
        #endregion
        #endregion
    }
}
