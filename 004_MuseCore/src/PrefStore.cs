/*
 * Reads and writes typed values in a native preference store chosen by name at construction. Every
 * getter passes a default value along with the key, and returns whatever the native side gives
 * back. Setters send the value, and Flush sends a separate flush request. Keys and set strings
 * cross as ANSI LPStr, while GetString reads into a wide-character buffer using two calls for long
 * values.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Common.Utils;

namespace MuseCore
{
	public class PrefStore : NativeObjectProxy
	{
		/// <summary>
		/// The constructor data is the store name, fetched by calling GetStringConstructorData on
		/// the instance that the base passes to the lambda.
		/// </summary>
		public PrefStore( string storeName ) : base( ( NativeObjectProxy p ) => ( ( PrefStore )p ).GetStringConstructorData( storeName ) ) {}

		public bool GetBool( string key, bool defaultVal )
	    {
	    	return getBoolCallback( nativeObjPtr, key, defaultVal );
	    }

	    public void SetBool( string key, bool value )
	    {
	    	setBoolCallback( nativeObjPtr, key, value );
	    }

	    public int GetInt( string key, int defaultVal )
	    {
	    	return getIntCallback( nativeObjPtr, key, defaultVal );
	    }

	    public void SetInt( string key, int value )
	    {
	    	setIntCallback( nativeObjPtr, key, value );
	    }

	    public double GetNumber( string key, double defaultVal )
	    {
	    	return getNumberCallback( nativeObjPtr, key, defaultVal );
	    }

	    public void SetNumber( string key, double value )
	    {
	    	setNumberCallback( nativeObjPtr, key, value );
	    }

	    public string GetString( string key, string defaultVal )
	    {
	    	// Do two calls: first one with a reasonably sized string buffer re-allocate in case
	    	// there is more data.
	    	StringBuilder str = new StringBuilder( 256 );
	    	// The capacity is 256 but the size passed is 255, leaving room for a terminator. The
	    	// return value is taken as the value's length. Example: a 300-character value returns
	    	// 300, so a buffer with capacity 301 is allocated and the call is repeated with size
	    	// 300. A 40-character value is complete after the first call.
	    	int strSize = getStringCallback( nativeObjPtr, key, defaultVal, str, 255 );
	    	if( strSize > 255 )
	    	{
	    		str = new StringBuilder( strSize + 1 );
	    		getStringCallback( nativeObjPtr, key, defaultVal, str, strSize );
	    	}
	    	return str.ToString();
	    }

	    public void SetString( string key, string value )
	    {
	    	setStringCallback( nativeObjPtr, key, value );
	    }

		/// <summary>
		/// The Set methods never call this themselves, so callers decide when a flush request is
		/// sent.
		/// </summary>
		public void Flush()
		{
			flushCallback( nativeObjPtr );
		}

		/// <summary>
		/// Returns the name unchanged.
		/// </summary>
		private string GetStringConstructorData( string storeName )
		{
			return storeName;
		}

		protected override string nativeTypeName { get { return "PreferenceProxy"; } }

		/// <summary>
		/// These bool parameters and returns have no MarshalAs, so they cross as the default 4-byte
		/// Win32 BOOL, unlike the U1 results in BaseCommand.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate bool GetBoolCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, bool defaultValue );
		private static GetBoolCallbackDelegate getBoolCallback;
	    
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetBoolCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, bool value );
		private static SetBoolCallbackDelegate setBoolCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetIntCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, int defaultValue );
		private static GetIntCallbackDelegate getIntCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetIntCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, int value );
		private static SetIntCallbackDelegate setIntCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate double GetNumberCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, double defaultValue );
		private static GetNumberCallbackDelegate getNumberCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetNumberCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, double value );
		private static SetNumberCallbackDelegate setNumberCallback;

		/// <summary>
		/// The int result is the value's length, which GetString compares against the buffer size.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetStringCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, [MarshalAs(UnmanagedType.LPStr)] string defaultValue, [ MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, int bufferSize );
		private static GetStringCallbackDelegate getStringCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetStringCallbackDelegate( IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string prefKey, [MarshalAs(UnmanagedType.LPStr)]string value );
		private static SetStringCallbackDelegate setStringCallback;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void FlushCallbackDelegate( IntPtr nativeObj );
		private static FlushCallbackDelegate flushCallback;     
	}
}
