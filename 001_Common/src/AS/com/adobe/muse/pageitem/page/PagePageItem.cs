/*
 * Typed wrapper over an ActionScript page object. Its properties read or write the wrapped object
 * by Property name, and getRegularBreakpoints converts the returned ActionScript array into
 * ResponsiveBreakpoint wrappers.
 */
using System;
using Common.Actionscript;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.responsive;

namespace AS.com.adobe.muse.pageitem.page
{
	public class PagePageItem : PageItem
	{
		public static new Class<PagePageItem> GetClass() { return Wrapper.GetClass<PagePageItem>(); }

		private enum Method
		{
			getRegularBreakpoints
		};

		private enum Property
		{
			title,
			forcePublish,
			pageIsMasterPage,
		};

		public PagePageItem( Atom toWrap ) : base( toWrap ) { }
		public PagePageItem( Obj obj )     : base( obj     ) { }

		public static new string GetASClass() { return Wrapper.GetASClass<PagePageItem>(); }

		public string title { get { return (string) obj.GetProperty(Property.title); } }

		/// <summary>
		/// This is the only writable property here; title and pageIsMasterPage are read-only on the
		/// C# side.
		/// </summary>
		public bool forcePublish {
			get { return (bool) obj.GetProperty(Property.forcePublish); }
			set { obj.SetProperty(Property.forcePublish, value); }
		}

		public bool pageIsMasterPage { get { return (bool) obj.GetProperty(Property.pageIsMasterPage); } }

		public ResponsiveBreakpoint[] getRegularBreakpoints()
		{
			// A new Array wrapper and new element wrappers are built on every call.
			return new Array(obj.CallMethod(Method.getRegularBreakpoints)).ToArray<ResponsiveBreakpoint>();
		}
	}
}
