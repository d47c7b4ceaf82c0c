/*
 * Adds a searchOnly flag to the popup wrapper: the getter and setter call static native delegates
 * with this control's pointer, marshaling the bool as one byte both ways. Items, selection and
 * change events all come from Popup.
 */
using System;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.UI
{
	public class ComboBox : Popup
	{
		#region Public

		public ComboBox(IntPtr nativeObj) : base(nativeObj) { }
		public ComboBox() {}

		public bool searchOnly {
			get {
				return getSearchOnlyCallback(nativeObjPtr);
			}
			set {
				setSearchOnlyCallback(nativeObjPtr, value);
			}
		}
		#endregion
		#region Private
		#region P/Invokes
		/// <summary>
		/// U1 makes the bool cross as one byte rather than the default four-byte form.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetSearchOnlyCallbackDelegate(IntPtr nativeObj,
													[MarshalAs(UnmanagedType.U1)]bool searchOnly);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool GetSearchOnlyCallbackDelegate(IntPtr nativeObj);

		static SetSearchOnlyCallbackDelegate setSearchOnlyCallback;
		static GetSearchOnlyCallbackDelegate getSearchOnlyCallback;
		#endregion
		#endregion

		protected override string nativeTypeName { get { return "ComboBox"; } }
	}
}
