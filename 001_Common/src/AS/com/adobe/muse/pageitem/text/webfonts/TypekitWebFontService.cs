/*
 * Exposes the script service's supported-language list as a static property; each read makes a new
 * getSupportedLanguages call on the class object and wraps the returned array.
 */
using AS.com.adobe.muse.pageitem.text.webfonts;

using AS.com.adobe.muse.pageitem.text.webfonts;
using AS.com.adobe.muse.pageitem.text;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.webfonts
{
	public class TypekitWebFontService : Wrapper
	{
		public static Class<TypekitWebFontService> GetClass()
		{
			return Wrapper.GetClass<TypekitWebFontService>();
		}
		enum Method { getSupportedLanguages = 0, theLastItem }
		
		public static Array supportedLanguages{
			get {
				return new Array(GetClass().obj.CallMethod(Method.getSupportedLanguages));
			}
		}
	}
}
