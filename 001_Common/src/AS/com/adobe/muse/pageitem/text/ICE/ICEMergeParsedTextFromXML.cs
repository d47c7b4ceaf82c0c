/*
 * Creates parsed text from an XML element and a site through the script class's static create,
 * returning it as an ICEMergeParsedText subclass for comparison and edit-sequence work.
 */
using System.Xml.Linq;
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
	public class ICEMergeParsedTextFromXML : ICEMergeParsedText
	{
		public static Class<ICEMergeParsedTextFromXML> GetClass()
		{
			return Wrapper.GetClass<ICEMergeParsedTextFromXML>();
		}
		enum Method 
		{
			create = 0,
		}
		public ICEMergeParsedTextFromXML(Atom toWrap) : base( toWrap )
        {
        }
        public ICEMergeParsedTextFromXML( Obj obj ) : base( obj )
        {
        }
		public static ICEMergeParsedTextFromXML create( XElement xmlElement, MuseSite site, Boolean includeLinks )
        {
			// The element crosses over as the string from XElement.ToString, which is indented by
			// default, not as an XML object; the site goes as its wrapped object, so both
			// xmlElement and site must be non-null.
			return new ICEMergeParsedTextFromXML( GetClass().obj.CallMethod( Method.create, xmlElement.ToString(), site.obj, includeLinks ) );
        }
	}
}
