/*
 * Wraps a native help button that both constructors size to 13x13. Its help ID can only be set,
 * and setting it passes the value to native through a delegate.
 */
using System.Runtime.InteropServices;

namespace Common.UI
{
	public class HelpButton : ButtonBase
	{
		static SetHelpIDCallbackDelegate setHelpIDCallback;
		
		public HelpButton(System.IntPtr nativeObj) : base(nativeObj)
		{
			width = 13;
			height = 13;
		}

		public HelpButton()
		{
			width = 13;
			height = 13;
		}

		public string helpID
		{
			set { setHelpIDCallback(nativeObjPtr, value); }
		}
		
		protected override string nativeTypeName { get { return "HelpButton"; } }

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetHelpIDCallbackDelegate(System.IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string id);
	}
}
