/*
 * Wraps a site rendition object from the ActionScript site model and exposes its pages, device,
 * screen width and redirect flag by forwarding each access to that object. Instances come from the
 * Wrap factories or FindByDeviceAndScreenWidth, which build or fetch the model object and hand it
 * to the protected constructor. Nothing is cached, so every read goes to the wrapped object.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Common.Actionscript;


using EnumUtils = Common.Utils.EnumUtils;

using AS.com.adobe.muse.site.model;
using List = System.Collections.Generic.List<object>;
namespace MuseCore.Site
{


    using System;


    public class SiteRendition
    {

        public static SiteRendition Wrap(Atom siteAtom)
        {
            return new SiteRendition(new AS.com.adobe.muse.site.model.SiteRendition(siteAtom));
        }

        public static SiteRendition Wrap(Obj siteObj)
        {
            return new SiteRendition(new AS.com.adobe.muse.site.model.SiteRendition(siteObj));

        }

        // Wrapping constructor
        protected internal SiteRendition(AS.com.adobe.muse.site.model.SiteRendition asSiteRendition)
        {
            this.asSiteRendition = asSiteRendition;
        }

        protected SiteRendition() // no construct w/o wrapping
        {
        }

        /// <summary>
        /// Because this is typed dynamic, member lookups on it are resolved at run time, so a
        /// missing member fails only when it is accessed.
        /// </summary>
        public dynamic asSiteRendition { get; private set; }

        public Obj homePage
        {
            get { return asSiteRendition.homePage; }
        }
        
        public Obj GetSiteDefaultsPage() {
            
            return asSiteRendition.GetSiteDefaultsPage();
        }

        public AS.Array masterPages
        {
            get { return asSiteRendition.masterPages; }
        }

        public AS.Array pages
        {
            get { return asSiteRendition.pages; }
        }

    /// <summary>
    /// When the caller gives no width, -1 is passed unchanged to the model's lookup.
    /// </summary>
    public static SiteRendition FindByDeviceAndScreenWidth(Site site, string device, int screenWidth = -1)
    {
      var asResult = AS.com.adobe.muse.site.model.SiteRendition.FindByDeviceAndScreenWidth(site.asSite, device, screenWidth);
      return new SiteRendition(asResult);
    }


    public enum Device
    {
      NONE,
      DESKTOP,
      TABLET,
      PHONE,
    }

    public virtual Device device
    {
      get
      {
        string deviceString = asSiteRendition.device;

        var retVal = Device.NONE;
        // retVal is an out argument, so TryGetEnumValue sets its value. The trace line is written
        // only when the string matches a Device name.
        if (EnumUtils.TryGetEnumValue(deviceString, out retVal))
        {
          Trace.WriteLine("   Found " + deviceString + " in our Device enum");
        }

        return retVal;
      }
    }

    public virtual int screenWidth
    {
      get
      {
        return asSiteRendition.screenWidth;
      }
    }

    public bool redirect
    {
      get
      {
        return asSiteRendition.redirect;
      }
      set
      {
        // The value is written straight through to the wrapped model object.
        asSiteRendition.redirect = value;
      }
    }

  }

}
