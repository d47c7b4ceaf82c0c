/*
 * Forwards a site resolution change to the ActionScript-side SiteResolutionUtils, unwrapping the
 * site through asSite and passing the resolution object and callback unchanged.
 */
namespace MuseCore.Site
{
    using JSON = System.Dynamic.ExpandoObject;
    
    public static class SiteResolutionUtils
    {
        //* @param resolution Obj
        public static void SetResolutionForSiteWithConfirmation(Site site, Common.Actionscript.Obj resolution, Common.Actionscript.Callback onComplete)
		{
			AS.com.adobe.muse.site.SiteResolutionUtils.SetResolutionForSiteWithConfirmation(site.asSite, resolution, onComplete);
        }
    }

}
