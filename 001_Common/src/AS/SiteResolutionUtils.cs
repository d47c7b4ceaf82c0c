/*
 * Static bridge that asks ActionScript to set a site's resolution with confirmation. It passes the
 * site's object, a raw resolution object and a completion callback that the caller creates and
 * owns.
 */
using Common.Actionscript;

namespace AS
{
    using com.adobe.muse.site.model;

    namespace com.adobe.muse.site
    {
        public class SiteResolutionUtils : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.muse.site.SiteResolutionUtils> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.site.SiteResolutionUtils>(); }

            private enum Method
            {
                setResolutionForSiteWithConfirmation,
                theLastItem
            }

            static public void SetResolutionForSiteWithConfirmation(MuseSite site, Obj resolution, Callback onComplete)
            {
                GetClass().obj.CallMethod(Method.setResolutionForSiteWithConfirmation, site.obj, resolution, onComplete);
            }
        }
    }
}
