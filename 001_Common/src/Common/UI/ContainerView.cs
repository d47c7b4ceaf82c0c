/*
 * Concrete widget container whose native peer type is ContainerView; it adds no behavior of its
 * own.
 */
using System;

namespace Common.UI
{
	public class ContainerView : WidgetContainer
	{
		public ContainerView(IntPtr nativeObj)
			: base(nativeObj)
		{
		}

		public ContainerView()
		{
		}

		protected override string nativeTypeName
		{
			get { return "ContainerView"; }
		}
	}
}
