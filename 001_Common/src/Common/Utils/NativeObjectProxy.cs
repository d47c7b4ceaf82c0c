/*
 * Creates a native object by type name when a subclass is built and records its pointer against
 * the managed wrapper in a static table, so FromNativePtr can map native pointers back. Dispose or
 * the finalizer removes that entry and releases the native object, at most once.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils
{
	public abstract class NativeObjectProxy : IDisposable
	{
		/// <summary>
		/// nativeTypeName is read before the derived constructor runs, so an override must not
		/// depend on fields that constructor sets. A null or empty name skips native creation,
		/// leaving nativeObjPtr zero. constructorDataProvider receives the partly built object.
		/// </summary>
		public NativeObjectProxy( Func<NativeObjectProxy, string> constructorDataProvider = null )
		{
			if ( !string.IsNullOrEmpty( nativeTypeName ) )
			{
				nativeObjPtr = ProxyManager.CreateProxiedNativeObject( nativeTypeName, constructorDataProvider != null ? constructorDataProvider( this ) : null );
				sProxies[ nativeObjPtr ] = this;
			}
		}

		~NativeObjectProxy()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Returns null for pointers never registered or already removed by Dispose.
		/// </summary>
		public static NativeObjectProxy FromNativePtr( IntPtr nativePtr )
		{
			if ( !sProxies.ContainsKey( nativePtr ) )
				return null;

			return sProxies[ nativePtr ];
		}

		/// <summary>
		/// disposing is true only when called from Dispose(), so DoDispose runs only then;
		/// finalization still releases the native side.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if ( !mDisposed )
			{
				if ( disposing )
					DoDispose();

				if ( nativeObjPtr != IntPtr.Zero )
				{
					lock ( sProxiesLock )
					{
						sProxies.Remove( nativeObjPtr );
						ProxyManager.ReleaseProxiedNativeObject( nativeObjPtr );
					}
				}

				mDisposed = true;
			}
		}

		protected virtual void DoDispose()
		{

		}

		protected abstract string nativeTypeName { get; }

		protected IntPtr nativeObjPtr { get; private set; }
		private static Dictionary<IntPtr, NativeObjectProxy> sProxies = new Dictionary<IntPtr, NativeObjectProxy>();
		private static readonly object sProxiesLock = new object();
		private bool mDisposed;
	}
}
