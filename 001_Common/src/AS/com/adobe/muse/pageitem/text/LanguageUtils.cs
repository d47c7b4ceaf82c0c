/*
 * Static bridge to the script language helpers: GetLanguages fetches a language list shaped by its
 * flags and context strings, and GetName resolves a language ID to a name, optionally using a
 * resolved language and a master name.
 */
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text;
using System;
using System.ComponentModel;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text
{
	public class LanguageUtils : Wrapper
	{
		public static Class<LanguageUtils> GetClass()
		{
			return Wrapper.GetClass<LanguageUtils>();
		}
		enum Method 
		{
			getLanguages=0,
			getName,
			theLastItem
		}
		/// <summary>
		/// Each member's Description holds the string ID of a special language entry.
		/// </summary>
		public enum LANG
		{
			[Description("Special_Document")]
			LANG_DOC = 0,
			[Description("Special_Inherited")]
			LANG_INHERITED = 1,
			[Description("Special_None")]
			LANG_NONE = 2,
			[Description("lang_neutral")]
			LANG_GLOBAL = 3,
		}
        public static Array GetLanguages( Boolean includeNone = false, Boolean includeGlobal = false, Boolean includeLanguagesWithoutDictionaries = true, String documentLanguage = null, String effectiveLanguage = null, String masterPageWithLanguage = null )
        {
        	// The script call returns a collection object whose source property holds the
        	// underlying array; only that array is wrapped and returned, and every optional
        	// argument is passed even when left at its default.
        	return new Array(((Obj)GetClass().obj.CallMethod( Method.getLanguages, includeNone, includeGlobal, includeLanguagesWithoutDictionaries, documentLanguage, effectiveLanguage, masterPageWithLanguage ))["source"]);
        }
        public static String GetName( String id, String resolvedLanguage = null, String masterName = null )
        {
        	return (String) GetClass().obj.CallMethod( Method.getName, id, resolvedLanguage, masterName );
        }
        public LanguageUtils()
        {
        }
	}
}
