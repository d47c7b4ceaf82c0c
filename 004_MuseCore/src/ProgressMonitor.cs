/*
 * Receives download events from native code for a managed object. The constructors make sure nine
 * delegate types have been passed to ProxiedObject.SetManagedCallback, once per process. Each
 * private static callback takes an object ID, looks up the object through
 * ProxyManager.GetProxiedObject, casts it to ProgressMonitor and calls the matching abstract
 * method. Subclasses implement those methods. getPtr exposes the native pointer, which
 * HTTPSessionProxy's queue methods pass along with each queued download.
 */
using System;
using System.Runtime.InteropServices;
using Common.Utils;

namespace MuseCore
{
	public abstract class ProgressMonitor : HybridObject
	{
		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();

		protected override string nativeTypeName { get { return "ProgressMonitorProxy"; } }

		/// <summary>
		/// Calls the HybridObject base with no arguments and registers callbacks.
		/// </summary>
		protected ProgressMonitor() {
			RegisterCallbacks();
		}

		/// <summary>
		/// Wraps an existing native object pointer, and registers callbacks just as the other
		/// constructor does.
		/// </summary>
		protected ProgressMonitor( IntPtr nativeObj ) : base( nativeObj ) {
			RegisterCallbacks();
		}

		/// <summary>
		/// Uses double-checked locking: the outer check skips the lock after the first
		/// registration, and the inner check stops a thread that waited on the lock from
		/// registering a second time.
		/// </summary>
		protected static void RegisterCallbacks()
		{
			if( !sCallbacksRegistered )
			{
				lock( sCallbackLock )
				{
					if( !sCallbacksRegistered )
					{
						ProxiedObject.SetManagedCallback( typeof( FileDownloadStartedDelegate ));
						ProxiedObject.SetManagedCallback( typeof( FileDownloadProgressDelegate ));
						ProxiedObject.SetManagedCallback( typeof( FileDownloadErrorDelegate ));
						ProxiedObject.SetManagedCallback( typeof( FileDownloadCompleteDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DataDownloadStartedDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DataDownloadProgressDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DataDownloadCompleteDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DataDownloadErrorDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DownloadQueueEmptyDelegate ));

						// The flag is set only after all nine types have been passed.
						sCallbacksRegistered = true;
					}
				}
			}
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void FileDownloadStartedDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath );
		/// <summary>
		/// Every static callback here assumes the ID resolves to a ProgressMonitor; any other
		/// object type makes the cast throw InvalidCastException.
		/// </summary>
		private static void FileDownloadStartedCallback( Int64 objID, string remotePath, string localPath )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).FileDownloadStarted( remotePath, localPath );
		}

		/// <summary>
		/// The bool result from the subclass goes back to native code as a single byte (U1).
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return : MarshalAs(UnmanagedType.U1)]
		private delegate bool FileDownloadProgressDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath, UInt64 total, UInt64 current );
		private static bool FileDownloadProgressCallback( Int64 objID, string remotePath, string localPath, UInt64 total, UInt64 current )
		{
			return (( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).FileDownloadProgress( remotePath, localPath, total, current );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void FileDownloadErrorDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath, Int32 code );
		private static void FileDownloadErrorCallback( Int64 objID, string remotePath, string localPath, Int32 code )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).FileDownloadError( remotePath, localPath, code );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void FileDownloadCompleteDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, [MarshalAs( UnmanagedType.LPWStr )] string localPath );
		private static void FileDownloadCompleteCallback( Int64 objID, string remotePath, string localPath )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).FileDownloadComplete( remotePath, localPath );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DataDownloadStartedDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath );
		private static void DataDownloadStartedCallback( Int64 objID, string remotePath )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).DataDownloadStarted( remotePath );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return : MarshalAs(UnmanagedType.U1)]
		private delegate bool DataDownloadProgressDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, UInt64 total, UInt64 current );
		private static bool DataDownloadProgressCallback( Int64 objID, string remotePath, UInt64 total, UInt64 current )
		{
			return (( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).DataDownloadProgress( remotePath, total, current );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DataDownloadErrorDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, Int32 code );
		private static void DataDownloadErrorCallback( Int64 objID, string remotePath, Int32 code )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).DataDownloadError( remotePath, code );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DataDownloadCompleteDelegate( Int64 objID, [MarshalAs( UnmanagedType.LPWStr )] string remotePath, IntPtr data, UInt64 dataLen );
		/// <summary>
		/// Copies the native bytes into a managed array before dispatching, so the subclass
		/// receives an array rather than the native pointer.
		/// </summary>
		private static void DataDownloadCompleteCallback( Int64 objID, string remotePath, IntPtr data, UInt64 dataLen )
		{
			byte[] dataByte = new byte[dataLen];

			// When dataLen is 0 the array is empty, no copy is made, and DataDownloadComplete
			// still runs.
			if( dataLen > 0 )
			{
				Marshal.Copy( data, dataByte, 0, ( int )dataLen );
			}

			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).DataDownloadComplete( remotePath, dataByte );
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DownloadQueueEmptyDelegate( Int64 objID );
		private static void DownloadQueueEmptyCallback( Int64 objID )
		{
			(( ProgressMonitor )ProxyManager.GetProxiedObject( objID )).DownloadQueueEmpty();
		}

		/// <summary>
		/// Hands out the native pointer so HTTPSessionProxy.QueueDownload and QueueDownloadToFile
		/// can pass this monitor to the native session.
		/// </summary>
		public IntPtr getPtr() { return nativeObjPtr; }

		public abstract void FileDownloadStarted( string remotePath, string LocalPath );

		/// <summary>
		/// total and current are unsigned 64-bit values. The bool result is returned to the native
		/// caller as one byte.
		/// </summary>
		public abstract bool FileDownloadProgress( string remotePath, string localPath, UInt64 total, UInt64 current );

		public abstract void FileDownloadError( string remotePath, string localPath, Int32 code );

		public abstract void FileDownloadComplete( string remotePath, string localPath );

		public abstract void DataDownloadStarted( string remotePath );

		public abstract bool DataDownloadProgress( string remotePath, UInt64 total, UInt64 current );

		public abstract void DataDownloadError( string remotePath, Int32 code );

		/// <summary>
		/// data is the managed copy made in DataDownloadCompleteCallback, and it can be empty.
		/// </summary>
		public abstract void DataDownloadComplete( string remotePath, byte[] data );

		/// <summary>
		/// Receives only the object ID from native code, so the subclass gets no further arguments.
		/// </summary>
		public abstract void DownloadQueueEmpty();
	}
}
