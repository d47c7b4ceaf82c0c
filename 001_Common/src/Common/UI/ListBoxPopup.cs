/*
 * Wraps a popup whose drop-down part is a list box. The first GetPopupList call resolves the
 * native list through ProxyManager, sizes the drop-down and configures the list; later calls
 * return the cached wrapper. The popup disposes that wrapper along with itself.
 */
using System;
using System.Runtime.InteropServices;

using Common.Utils;
using Common.Drawbot;

namespace Common.UI
{
	/// <summary>
	/// Summary description for ListBoxPopup.
	/// </summary>
	public class ListBoxPopup : Popup
	{
		#region Public

		public ListBoxPopup(IntPtr nativeObj) : base(nativeObj)
		{
			base.sizeChanged += PopupSizeChangedHandler;
		}

		public ListBoxPopup()
		{
		}

		public ListBox GetPopupList()
		{
			// Sizing and setup happen only on first access. For example, bounds 150 wide give a
			// drop-down 148 wide and 92 high; later changes go through popupWidth and popupHeight.
			if (mPopupList == null)
			{
				mPopupList = (ListBox)ProxyManager.GetProxiedObject(getPopupListCallback(nativeObjPtr));
				setPopupWidthCallback(nativeObjPtr, (int)(bounds.width - 2));
				setPopupHeightCallback(nativeObjPtr, 92);
				mPopupList.showSelection = true;
				mPopupList.showFocusRectangle = false;
			}
			return mPopupList;
		}

		public int popupWidth {
			set {
				setPopupWidthCallback(nativeObjPtr, value);
			}
		}

		public int popupHeight {
			set {
				setPopupHeightCallback(nativeObjPtr, value);
			}
		}

		#endregion
		#region Protected

		protected override string nativeTypeName { get { return "ListBoxPopup"; } }

		/// <summary>
		/// Disposes the list wrapper before the base and nulls the field, so a second call skips
		/// it.
		/// </summary>
		protected override void DoDispose()
		{
			if (mPopupList != null)
			{
				mPopupList.Dispose();
				mPopupList = null;
			}
			base.DoDispose();
		}
		#endregion
		#region Private
		private void PopupSizeChangedHandler(Widget sender)
		{
			Common.Geometry.RectF32 bounds = sender.bounds;	
		}
		private ListBox mPopupList = null;
		#endregion
		#region P/Invokes

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long GetPopupListCallbackDelegate(IntPtr nativeObj);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetPopupWidthCallbackDelegate(IntPtr nativeObj, int width);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetPopupHeightCallbackDelegate(IntPtr nativeObj, int h);

		static GetPopupListCallbackDelegate getPopupListCallback;
		static SetPopupWidthCallbackDelegate setPopupWidthCallback;
		static SetPopupHeightCallbackDelegate setPopupHeightCallback;
		#endregion
	}
}
