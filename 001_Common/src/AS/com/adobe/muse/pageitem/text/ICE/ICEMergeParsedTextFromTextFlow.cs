/*
 * Creates parsed text from a text frame by calling the script class's static create with the
 * frame's wrapped object and includeLinks, then wraps the result as this subclass, so it can go
 * anywhere an ICEMergeParsedText is accepted, such as StringMappingUtil.getEditSequence.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.framework.undo;

using AS.flash.display;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class ICEMergeParsedTextFromTextFlow : ICEMergeParsedText
	{
		public static Class<ICEMergeParsedTextFromTextFlow> GetClass()
		{
			return Wrapper.GetClass<ICEMergeParsedTextFromTextFlow>();
		}
		enum Method 
		{
			create = 0,
		}
		public static String GetASClass() { return Wrapper.GetASClass<ICEMergeParsedTextFromTextFlow>(); }
		public ICEMergeParsedTextFromTextFlow(Atom toWrap) : base( toWrap )
        {
        }
        public ICEMergeParsedTextFromTextFlow( Obj obj ) : base( obj )
        {
        }
		/// <summary>
		/// tf must be non-null, since its obj is read before the call.
		/// </summary>
		public static ICEMergeParsedTextFromTextFlow create( TextFrame tf, Boolean includeLinks )
        {
			return new ICEMergeParsedTextFromTextFlow( GetClass().obj.CallMethod( Method.create, tf.obj, includeLinks ) );
        }
	}
}
