/*
 * Extends the popup wrapper with two native calls. Both take this control's pointer, and the
 * resource-name call also passes a UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.UI
{
	public class PicturePopup : Popup
	{
		#region Public

		public PicturePopup(IntPtr nativeObj) : base(nativeObj) { }
		public PicturePopup()
		{
		}

		protected override string nativeTypeName { get { return "PicturePopup"; } }

		/// <summary>
		/// Forwards to the native side with no argument and no result; the managed object keeps no
		/// state about the call.
		/// </summary>
		public void WillProvideImageResourceNames()
		{
			willProvideImageResourceNamesCallback(nativeObjPtr);
		}

		/// <summary>
		/// Write-only: there is no getter, so the last name set cannot be read back here.
		/// </summary>
		public string resourceName {
			set {
				setResourceNameCallback(nativeObjPtr, value);
			}
		}
		#endregion
		#region Private
		#region P/Invokes

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void WillProvideImageResourceNamesCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetResourceNameCallbackDelegate(IntPtr nativeObj,
													[MarshalAs(UnmanagedType.LPWStr)]string name);


		static WillProvideImageResourceNamesCallbackDelegate willProvideImageResourceNamesCallback;
		static SetResourceNameCallbackDelegate setResourceNameCallback;

		#endregion
		#endregion

	}
}
