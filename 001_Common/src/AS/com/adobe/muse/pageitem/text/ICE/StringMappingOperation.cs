/*
 * Wraps a single string mapping operation and tells insert from delete by the suffix of its script
 * class name. index is always read from the object, while count is read only for deletes, other
 * kinds reporting -1, and str only for inserts, other kinds reporting an empty string.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.pageitem.page;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class StringMappingOperation : Wrapper
	{
		public static Class<StringMappingOperation> GetClass()
		{
			return Wrapper.GetClass<StringMappingOperation>();
		}
		public enum Property 
		{
			index = 0,
			count,
			str
		}
		public StringMappingOperation(Atom toWrap) : base( toWrap )
        {
        }
        public StringMappingOperation( Obj obj ) : base( obj )
        {
        }
        public int index { get { return (int) obj.GetProperty( Property.index ); } }
        public int count { get { if (!isDelete) return -1; return (int) obj.GetProperty( Property.count ); } }
        public String str { get { if (!isInsert) return ""; return (String) obj.GetProperty( Property.str ); } }
        /// <summary>
        /// EndsWith matches only the tail of the class name, so any package prefix is ignored; an
        /// operation of neither kind reports false for both checks.
        /// </summary>
        public Boolean isDelete { get { return obj.asClassName.EndsWith("StringMappingDeleteOperation"); } }
        public Boolean isInsert { get { return obj.asClassName.EndsWith("StringMappingInsertOperation"); } }
	}
}
