/*
 * Page item subclass that forwards one extra call, handlePropertyChangesNow, to the wrapped script
 * object, and whose GetASClass returns the script class name tied to this wrapper type.
 */
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.site.model;
using AS.flash.display;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text
{
	public class InlineWrapperPageItem : PageItem
	{
		public static Class<InlineWrapperPageItem> GetClass()
		{
			return Wrapper.GetClass<InlineWrapperPageItem>();
		}
		enum Methods
		{
			handlePropertyChangesNow = 0,
			
		}
		public static String GetASClass() { return Wrapper.GetASClass<InlineWrapperPageItem>(); }
		public InlineWrapperPageItem(Atom toWrap) : base( toWrap )
        {
        }
        public InlineWrapperPageItem( Obj obj ) : base( obj )
        {
        }
		public void handlePropertyChangesNow()
        {
			obj.CallMethod( Methods.handlePropertyChangesNow );
        }
	}
}
