/*
 * Wraps objects that live in the scripted host runtime so C# code can read their properties and
 * call their methods. Each wrapper holds an obj handle. It forwards a call by passing a private
 * enum member and an argument array to CallMethod or GetProperty, then casts or rewraps what comes
 * back. Static helpers reach class-level members through GetClass().obj.
 */
namespace AS.com.adobe.muse.pageitem.common.model
{
	/// <summary>
	/// Instance members forward to the wrapped obj and pass other wrappers as their .obj handles.
	/// getSupportedIBEMergeOperations is static and calls through the class object instead.
	/// </summary>
	public class PageItem : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		/// <summary>
		/// GetClass and GetASClass both use the generic Wrapper lookups keyed on this C# type, so
		/// the class handle and the host class name always refer to PageItem.
		/// </summary>
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.model.PageItem> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.model.PageItem>(); }
		public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.common.model.PageItem>(); }
		public PageItem(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public PageItem(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Takes no arguments, so it passes an empty array rather than null.
		/// </summary>
		public bool SupportsHyperlink() { return (bool)obj.CallMethod(Method.supportsHyperlink, new object[0]); }
		/// <summary>
		/// rc is unwrapped to rc.obj, while attr and state go across unchanged. state defaults to
		/// null, so callers that want the default state can leave it out. A null rc throws
		/// NullReferenceException before any host call is made.
		/// </summary>
		public global::Common.Actionscript.Atom GetGraphicAttr(global::AS.com.adobe.muse.site.styles.GeneratedGraphicAttributes.Attr attr, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc, string state = null) { return obj.CallMethod(Method.getGraphicAttr, new object[] { attr, rc.obj, state }); }
		/// <summary>
		/// Mirrors GetGraphicAttr with the argument order attr, value, rc.obj, state. value is
		/// handed over without conversion.
		/// </summary>
		public void SetGraphicAttr(global::AS.com.adobe.muse.site.styles.GeneratedGraphicAttributes.Attr attr, object value, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc, string state = null) { obj.CallMethod(Method.setGraphicAttr, new object[] { attr, value, rc.obj, state }); }
		/// <summary>
		/// Wraps the host result in a new LocalizableString on every call. plural and usePartName
		/// are sent in that order.
		/// </summary>
		public global::AS.com.adobe.common.utils.LocalizableString GetItemLabel(bool plural, bool usePartName) { return new global::AS.com.adobe.common.utils.LocalizableString(obj.CallMethod(Method.getItemLabel, new object[] { plural, usePartName })); }
		/// <summary>
		/// Each read builds a new PagePageItem around the property value, so two reads give two
		/// distinct wrapper objects.
		/// </summary>
		public global::AS.com.adobe.muse.pageitem.page.PagePageItem parentPage {
			get { return new global::AS.com.adobe.muse.pageitem.page.PagePageItem(obj.GetProperty(Property.parentPage)); }
		}
		public global::AS.com.adobe.muse.site.model.SiteRendition parentSiteRendition {
			get { return new global::AS.com.adobe.muse.site.model.SiteRendition(obj.GetProperty(Property.parentSiteRendition)); }
		}
		/// <summary>
		/// The host is asked for the position per ResponsiveContext, so the same item can report
		/// different values for different rc arguments. The result is unboxed as double.
		/// </summary>
		public double GetX(global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) { return (double)obj.CallMethod(Method.getX, new object[] { rc.obj }); }
		public double GetY(global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) { return (double)obj.CallMethod(Method.getY, new object[] { rc.obj }); }
		/// <summary>
		/// Static, so it is invoked on the class object rather than an instance. The host array
		/// that comes back is converted to string[] by Array.ToArray&lt;string&gt;.
		/// </summary>
		public static string[] getSupportedIBEMergeOperations() { return new global::AS.Array(GetClass().obj.CallMethod(Method.getSupportedIBEMergeOperations, new object[0])).ToArray<string>(); }
		public string name {
			get { return (string)obj.GetProperty(Property.name); }
		}
		/// <summary>
		/// Each member is passed as the first argument of CallMethod to identify the host method
		/// that runs, so it must stay in step with the calls above.
		/// </summary>
		private enum Method
		{
			supportsHyperlink,
			getGraphicAttr,
			setGraphicAttr,
			getItemLabel,
			getSupportedIBEMergeOperations,
			getX,
			getY,
		}
		/// <summary>
		/// Keys handed to GetProperty for the read-only properties above. No property here has a
		/// setter.
		/// </summary>
		private enum Property
		{
			parentPage,
			parentSiteRendition,
			name,
		}
	}
	/// <summary>
	/// A stateless facade with no instances. Every method calls a class-level host function through
	/// GetClass().obj and passes the wrapped handles pi.obj and rc.obj, not the C# wrappers.
	/// </summary>
	public class PageItemUtils : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.model.PageItemUtils> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.model.PageItemUtils>();
		}
		public static void setAltText(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, string altText) 
		{
			GetClass().obj.CallMethod(Method.setAltText, new object[] { pi.obj, altText });
		}
		/// <summary>
		/// The C# name setTitle sends the setCodeGenTitle member, so searching the host side for
		/// setTitle will not find this call.
		/// </summary>
		public static void setTitle(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, string title) 
		{
			GetClass().obj.CallMethod(Method.setCodeGenTitle, new object[] { pi.obj, title });
		}
		/// <summary>
		/// GetXOffset and GetYOffset differ only in the enum member they pass. Both unbox the
		/// result as double.
		/// </summary>
		public static double GetXOffset(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) 
		{
			return (double)GetClass().obj.CallMethod(Method.getXOffset, new object[] { pi.obj, rc.obj });
		}
		public static double GetYOffset(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) 
		{
			return (double)GetClass().obj.CallMethod(Method.getYOffset, new object[] { pi.obj, rc.obj });
		}
		private enum Method
		{
			setAltText,
			setCodeGenTitle,
			getXOffset,
			getYOffset,
		}
	}
}
