/*
 * Wraps a parsed text object used by the merge code, giving its text and an equals that asks the
 * script object to compare itself with another. The two subclasses create instances from a text
 * frame or from XML.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.framework.undo;
using AS.flash.display;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class ICEMergeParsedText : Wrapper
	{
		public static Class<ICEMergeParsedText> GetClass()
		{
			return Wrapper.GetClass<ICEMergeParsedText>();
		}
		enum Method 
		{
			equals = 0,
		}
		enum Property
		{
			text = 0,
		}
		public ICEMergeParsedText(Atom toWrap) : base( toWrap )
        {
        }
        public ICEMergeParsedText( Obj obj ) : base( obj )
        {
        }
		public String text { get { return (String) obj.GetProperty( Property.text ); } }
		/// <summary>
		/// The comparison happens in the script method; other must be non-null because its obj is
		/// read before the call.
		/// </summary>
		public Boolean equals( ICEMergeParsedText other )
        {
			return (Boolean) obj.CallMethod( ICEMergeParsedText.Method.equals, other.obj );
        }
	}
}
