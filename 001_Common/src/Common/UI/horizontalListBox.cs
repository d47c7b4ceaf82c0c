using System;

namespace Common.UI
{ // we need the namespace because we are deriving from Bindings Widget, which is in namespace Common.UI
	public class HorizontalListBox : ListBox
	{
		public HorizontalListBox(System.IntPtr nativeListBox) : base(nativeListBox)
		{
		}

		public HorizontalListBox()
		{
		}

		protected override string nativeTypeName
		{
			get
			{
				return "HorizontalListBox"; // override the native type name to indicate a horizontal ListBox
			}
		}
	}
}
