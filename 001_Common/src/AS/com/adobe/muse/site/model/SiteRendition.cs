using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;

using AS.com.adobe.muse.pageitem.page;

namespace AS.com.adobe.muse.site.model {	
	public class SiteRendition : Wrapper {
		public static new Class<SiteRendition> GetClass() {
			return Wrapper.GetClass<SiteRendition>();
		}
		public SiteRendition(Avm::Atom toWrap) : base(toWrap) {}
		public SiteRendition(Avm::Obj obj) : base(obj) {}
		
		/**
		* The Home Page object. <p>
		*/
		public Avm::Obj homePage
		{
			get { return Avm::Obj.Wrap(obj.GetProperty(Property.homePage)); }
		}
		
		/**
                * Returns the SiteDefaults page or Page Properties page.
                */
		public Avm::Obj GetSiteDefaultsPage()
		{
			return (Avm::Obj)obj.CallMethod(Method.getSiteDefaultsPage);
		}
		public Array masterPages
		{
			get { return new Array(obj.GetProperty(Property.masterPages)); }
		}
		public Array pages
		{
			get { return new Array(obj.GetProperty(Property.pages)); }
		}
		
		/**
		* Convenience property. Returns all "UI" pages. These are pages as defined by
		* the sitemap, which is the layout editing view of the site. This
		* may not always be the exclusive set of pages that should be exported for a given site.<p>
		*/
		public IEnumerable<PagePageItem> uiPages
		{
			get 
			{
				System.Func<dynamic, List<Avm::Obj>> getPages = null; // need to declare the func variable first so we can use it recursively.
				getPages = (parentNode) =>
				{
					List<Avm::Obj> pages = new List<Avm::Obj>();
					foreach(Avm::Atom childObj in new Array(parentNode.subPages))
					{
						dynamic child = Avm::Obj.Wrap(childObj);
						pages.Add(child.page);
						// if the child has subpages, recursively add all of the pages below the current page.
						pages.AddRange(getPages(child));
					}
					return pages;
				};
				
				return getPages(sitemap).Select(pageObj => new PagePageItem(pageObj));
			}
		}

		public static SiteRendition FindByDeviceAndScreenWidth(MuseSite site, string device, int screenWidth = -1)
		{
			return new SiteRendition((Avm::Obj)GetClass().obj.CallMethod(Method.findByDeviceAndScreenWidth, site.obj, device, screenWidth));
		}
		
		public string device
		{
			get { return (string)obj.GetProperty(Property.device); }
		}
		
		public int screenWidth
		{
			get { return (int)obj.GetProperty(Property.screenWidth); }
		}
		
		public bool redirect
		{
			get { return (bool)obj.GetProperty(Property.redirect); }
			set { obj.SetProperty(Property.redirect, value); }
		}
		
		/**
		* The Site Map. A tree structure of the pages in the site representing the site hierarchy.<p>
		*/
		public Avm::Obj sitemap
		{
			get { return (Avm::Obj)obj.GetProperty(Property.siteMap); }
		}
		
		enum Method
		{
			getSiteDefaultsPage,
			findByDeviceAndScreenWidth,
			theLastItem
		}
		enum Property
		{
			homePage,
			theLastItem,
			masterPages,
			pages,
			device,
			screenWidth,
			redirect,
			siteMap,
		}
	}
}
