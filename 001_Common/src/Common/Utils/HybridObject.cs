/*
 * Pairs a managed object with a native one, either adopting an existing pointer or creating one
 * from nativeTypeName and objID. In both cases it registers the pair in a static pointer-to-object
 * table and with ProxyManager. Dispose or the finalizer unregisters the pointer and releases the
 * native object once.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils
{
	public abstract class HybridObject : ProxiedObject, IDisposable
	{
		private bool mDisposed;
		/// <summary>
		/// A zero pointer leaves the object unpaired: it never enters the table, and Dispose
		/// releases nothing.
		/// </summary>
		public HybridObject( IntPtr nativeObj )
		{
			if ( nativeObj != IntPtr.Zero )
			{
				nativeObjPtr = nativeObj;
				sNativeManagedPairs[ nativeObjPtr ] = this;
				ProxyManager.RegisterProxiedObject( this );
			}
		}

		/// <summary>
		/// nativeTypeName is read during base construction, so an override must not rely on
		/// derived-constructor state. A null or empty name leaves nativeObjPtr zero.
		/// </summary>
		public HybridObject()
		{
			if ( !string.IsNullOrEmpty( nativeTypeName ) )
			{
				nativeObjPtr = ProxyManager.CreateHybridObject( nativeTypeName, objID );
				sNativeManagedPairs[ nativeObjPtr ] = this;
				ProxyManager.RegisterProxiedObject( this );
			}
		}

		~HybridObject()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		public static HybridObject FromNativePtr( IntPtr nativePtr )
		{
			if ( !sNativeManagedPairs.ContainsKey( nativePtr ) )
				return null;

			return sNativeManagedPairs[ nativePtr ];
		}

		/// <summary>
		/// mDisposed ensures the native release happens at most once. DoDispose runs only through
		/// Dispose(), not from the finalizer.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if ( !mDisposed )
			{
				if ( disposing )
					DoDispose();

				if ( nativeObjPtr != IntPtr.Zero )
				{
					sNativeManagedPairs.Remove( nativeObjPtr );
					ProxyManager.ReleaseProxiedNativeObject( nativeObjPtr );
				}

				mDisposed = true;
			}
		}

		protected virtual void DoDispose()
		{

		}

		protected abstract string nativeTypeName { get; }

		protected IntPtr nativeObjPtr { get; private set; }

		/// <summary>
		/// Shared by all instances and keyed by native pointer. It holds strong references, so
		/// registered objects stay reachable until disposed.
		/// </summary>
		private static Dictionary<IntPtr, HybridObject> sNativeManagedPairs = new Dictionary<IntPtr, HybridObject>();
	}
}
