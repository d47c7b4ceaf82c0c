/*
 * Wraps a native HTTP session. Each public method forwards to a static Cdecl delegate, passing the
 * native pointer held by NativeObjectProxy and remote and local paths as wide strings, and returns
 * the native int status where there is one. DownloadData works synchronously through an unmanaged
 * buffer. The Queue methods instead pass a ProgressMonitor's native pointer and return without a
 * result.
 */
using System;
using System.Runtime.InteropServices;
using Common.Utils;

namespace MuseCore
{
	public class HTTPSessionProxy : NativeObjectProxy
	{
		/// <summary>
		/// The URL becomes the base's constructor data through a lambda that ignores the proxy
		/// argument it is given.
		/// </summary>
		public HTTPSessionProxy( string url ) : base( ( NativeObjectProxy p ) => url ) {}

		public int GetContentLength( string remotePath, out double contentLength )
	    {
	    	return getContentLengthCallback( nativeObjPtr, remotePath, out contentLength );
	    }

		public int GetFileTimestamp( string remotePath, out int timestamp )
		{
			return getFileTimestampCallback( nativeObjPtr, remotePath, out timestamp );
		}

		/// <summary>
		/// With the default dataLength of -1, or any negative value, the length is first fetched
		/// with GetContentLength.
		/// </summary>
		public int DownloadData( string remotePath, out byte[] data, double dataLength = -1 )
		{
			int result = -1;

			if( dataLength < 0 )
			{
				GetContentLength( remotePath, out dataLength );
			}

			// Rounds a fractional length up; for example, 1023.4 becomes a 1024-byte buffer.
			int dataSize = ( int )Math.Ceiling( dataLength );

			// The native call writes into this unmanaged block. The finally block frees it even if
			// the call or the copy throws.
			IntPtr buffer = Marshal.AllocHGlobal( dataSize );
			try
			{
				result = downloadDataCallback( nativeObjPtr, remotePath, buffer, dataSize );

				// All dataSize bytes are copied into the managed array, whatever status the
				// download returned.
				data = new byte[dataSize];
				Marshal.Copy( buffer, data, 0, dataSize );
			}
			finally
			{
				Marshal.FreeHGlobal( buffer );
			}

			return result;
		}

		public int DownloadToFile( string remotePath, string localPath )
	    {
	    	return downloadToFileCallback( nativeObjPtr, remotePath, localPath );
	    }	

		/// <summary>
		/// progressMonitor must not be null, because its getPtr value is read here.
		/// </summary>
		public void QueueDownload( string remotePath, ProgressMonitor progressMonitor )
		{
			queueDownloadCallback( nativeObjPtr, remotePath, progressMonitor.getPtr() );
		}

		public void QueueDownloadToFile( string remotePath, string localPath, ProgressMonitor progressMonitor )
		{
			queueDownloadToFileCallback( nativeObjPtr, remotePath, localPath, progressMonitor.getPtr() );
		}

		/// <summary>
		/// Sends the close request to the native session.
		/// </summary>
		public void Close()
		{
			closeCallback( nativeObjPtr );
		}

		protected override string nativeTypeName { get { return "HTTPSessionObj"; } }

		/// <summary>
		/// Each delegate type below has a matching static field, and the public methods call
		/// through those fields.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetContentLengthCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, out double contentLength );
		private static GetContentLengthCallbackDelegate getContentLengthCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetFileTimestampCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, out int timestamp );
		private static GetFileTimestampCallbackDelegate getFileTimestampCallback;	

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int DownloadDataCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, IntPtr blockOMemory, int blockOMemoryLen );
		private static DownloadDataCallbackDelegate downloadDataCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int DownloadToFileCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath );
		private static DownloadToFileCallbackDelegate downloadToFileCallback;	

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void QueueDownloadCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, IntPtr progressMonitor );
		private static QueueDownloadCallbackDelegate queueDownloadCallback;		

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void QueueDownloadToFileCallbackDelegate( IntPtr nativeObj, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath, IntPtr progressMonitor );
		private static QueueDownloadToFileCallbackDelegate queueDownloadToFileCallback;		

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void CloseCallbackDelegate( IntPtr nativeObj );
		private static CloseCallbackDelegate closeCallback;		

		/// <summary>
		/// A public status constant, exposed for callers to compare against results.
		/// </summary>
		public const int kNoConnection = 10001;
	}
}
