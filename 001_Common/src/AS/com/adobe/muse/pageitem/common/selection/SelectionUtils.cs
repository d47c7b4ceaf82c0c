/*
 * Static bridge that asks the ActionScript selection class to select a page item, or to navigate
 * to it and report success as a boolean.
 */
using Common.Actionscript;
using AS.com.adobe.muse.pageitem.common.model;

namespace AS.com.adobe.muse.pageitem.common.selection
{
	public class SelectionUtils : Wrapper
	{
		/// <summary>
		/// SelectPageItem sends each member as its ordinal (0, 1 or 2), so the order of these
		/// members must not change.
		/// </summary>
		public enum SelectionTypes
		{
			kAddToSelection,
			kReplaceSelection,
			kAllowHiddenSelection,
		};

		private enum Method
		{
			selectPageItem,
			goToPageItem
		};

		public static new Class<SelectionUtils> GetClass() { return Wrapper.GetClass<SelectionUtils>(); }

		public static void SelectPageItem(Obj pageItem, SelectionTypes how = SelectionTypes.kReplaceSelection)
		{
			GetClass().obj.CallMethod(Method.selectPageItem, pageItem, (int)how);
		}

		public static bool GoToPageItem(Obj pageItem)
		{
			return (bool)GetClass().obj.CallMethod(Method.goToPageItem, pageItem);
		}
	}
}
