/*
 * Static bridge to the script character-set helpers: GetItems returns the list of character sets,
 * optionally showing an inherited value and its master page name, and CoversLanguage asks whether
 * a character set ID covers a language ID.
 */
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text;
using System;
using System.ComponentModel;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text
{
	public class WebFontCharSet : Wrapper
	{
		public static Class<WebFontCharSet> GetClass()
		{
			return Wrapper.GetClass<WebFontCharSet>();
		}
		enum Method 
        {
			getItems=0,
			coversLanguage,
			theLastItem
        } 
        /// <summary>
        /// Each member's Description holds the string ID of that character-set option.
        /// </summary>
        public enum CharSet
        {
            [Description("default")]
			DEFAULT = 0,
            [Description("all")]
			ALL = 1,
            [Description("inherited")]
			INHERITED = 2,
        }
        public static Array GetItems( String inheritedVal = null, String inheritedFromMasterPageName = null )
        {
        	// As in LanguageUtils.GetLanguages, the source property of the returned collection is
        	// pulled out and only that array is wrapped and returned.
        	return new Array(((Obj)GetClass().obj.CallMethod( Method.getItems, inheritedVal, inheritedFromMasterPageName ))["source"]);
        }
        public static Boolean CoversLanguage( String charSetID, String langID )
        {
        	return (Boolean) GetClass().obj.CallMethod( Method.coversLanguage, charSetID, langID );
        }
        public WebFontCharSet()
        {
        }
	}
}
