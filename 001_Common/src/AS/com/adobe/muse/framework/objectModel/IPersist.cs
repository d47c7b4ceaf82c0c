/*
 * Wraps a persistable script object, exposing its UID, owner, site and supported merge operations,
 * plus type checks by script class name. The IsInstanceOf overload taking a PersistType sends
 * EnumUtils.StringValue of the member, whose Description holds a fully qualified script class
 * name. GetPageForItem builds on these checks and on persistOwner to find the page an object
 * belongs to.
 */
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.page;
using System;
using System.ComponentModel;
using System.Linq;
using Common.Actionscript;
using Common.Utils;
namespace AS.com.adobe.muse.framework.objectModel
{
	public class IPersist : Wrapper
	{
		public static Class<IPersist> GetClass()
		{
			return Wrapper.GetClass<IPersist>();
		}
		enum Method 
		{
			isInstanceOf = 0,
		}
		enum Property
		{
			persistOwner = 0,
			uid,
			supportedIBEMergeOperations,
			museSite,
		}
		public enum PersistType
		{
			[Description("com.adobe.muse.pageitem.common.model.PageItem")]
			kPageItem = 0,
			[Description("com.adobe.muse.pageitem.page.PagePageItem")]
			kPagePageItem = 1,
		}
		public IPersist( Atom toWrap )
            : base( toWrap )
        {
        }
        public IPersist( Obj obj )
            : base( obj )
        {
        }
		public Boolean IsInstanceOf( String className )
        {
			return (Boolean) obj.CallMethod( IPersist.Method.isInstanceOf, className );
        }
		public Boolean IsInstanceOf( IPersist.PersistType type )
        {
			return (Boolean) obj.CallMethod( IPersist.Method.isInstanceOf, EnumUtils.StringValue( type ) );
        }
		/// <summary>
		/// Page items answer directly through PageItem.parentPage. Any other object walks up
		/// persistOwner links until it reaches one that is a PagePageItem, and null is returned if
		/// the chain ends first; for example, an object whose owner's owner is a page stops after
		/// two steps.
		/// </summary>
		public PagePageItem GetPageForItem() {
			PagePageItem page = null;
			if (isPageItem) {
				page = new PageItem(this.obj).parentPage;
			} else {
				IPersist persist = this;
				while (persist != null && !persist.isPagePageItem) {
					IPersist owner = persist.persistOwner;
					// persistOwner always builds a wrapper, even around a null owner, so the
					// wrapped object itself is tested; a null one ends the walk instead of being
					// called into.
					persist = owner.obj.IsNull() ? null : owner;
				}
				if (persist != null) {
					page = new PagePageItem(persist.obj);
				}
			}
			return page;
		}
		public Boolean isPageItem { get { return IsInstanceOf( IPersist.PersistType.kPageItem ); } }
		public Boolean isPagePageItem { get { return IsInstanceOf( IPersist.PersistType.kPagePageItem ); } }
		public IPersist persistOwner { get { return new IPersist( obj.GetProperty( IPersist.Property.persistOwner ) ); } }
		public String uid { get { return (String) obj.GetProperty( IPersist.Property.uid ); } }
		public String[] supportedIBEMergeOperations { get { return new Array( obj.GetProperty( IPersist.Property.supportedIBEMergeOperations ) ).ToArray<String>(); } }
		public AS.com.adobe.muse.site.model.MuseSite museSite { get { return new AS.com.adobe.muse.site.model.MuseSite( obj.GetProperty( IPersist.Property.museSite ) ); } }
	}
}
