/*
 * Exposes site document operations (creating, opening, reverting and closing sites, and adding or
 * removing site renditions) as static calls that forward to the same-named methods of the
 * ActionScript-side SiteFacade. Site arguments are unwrapped through their asSite member before
 * forwarding. Results come back wrapped: sites handed to completion callbacks pass through
 * Site.Wrap, and new renditions are boxed in a SiteRendition. No state is kept here, so ordering
 * and UI behaviour rest with the forwarded calls.
 */
namespace MuseCore.Site
{
    using JSON = System.Dynamic.ExpandoObject;
    
    public static class SiteFacade
    {
        public static void NewDocumentWithUI(SiteFacade.NewSiteCompleteDelegate onComplete, string name = null)
		{
			// The lambda adapts the caller's delegate to the underlying
			// NewMuseSiteCompleteDelegate, so the callback receives a wrapped Site rather than the
			// raw MuseSite. The name argument may stay null.
			AS.com.adobe.muse.site.SiteFacade.NewDocumentWithUI((AS.com.adobe.muse.site.SiteFacade.NewMuseSiteCompleteDelegate)((AS.com.adobe.muse.site.model.MuseSite site) => {
                    onComplete(Site.Wrap(site));
                }), name);
        }
        
        public static void NewDocumentNoUI(SiteFacade.NewSiteCompleteDelegate onComplete, string name)
		{
			// This uses the same adaptation as NewDocumentWithUI, but name has no default here.
			AS.com.adobe.muse.site.SiteFacade.NewDocumentNoUI((AS.com.adobe.muse.site.SiteFacade.NewMuseSiteCompleteDelegate)((AS.com.adobe.muse.site.model.MuseSite site) => {
                    onComplete(Site.Wrap(site));
                }), name);
        }

        public static void NewDocumentFromTemplate(string url)
		{
			AS.com.adobe.muse.site.SiteFacade.NewDocumentFromTemplate(url);
        }

        public static void OpenDocumentWithUI()
		{
			AS.com.adobe.muse.site.SiteFacade.OpenDocumentWithUI();
        }

        public static void OpenDocumentWithURL(string url)
		{
			AS.com.adobe.muse.site.SiteFacade.OpenDocumentWithURL(url);
        }

        public static void OpenUIForSite(Site site)
		{
			AS.com.adobe.muse.site.SiteFacade.OpenUIForSite(site.asSite);
        }

        public static int CanCloseFromNative(Site site)
		{
			return AS.com.adobe.muse.site.SiteFacade.CanCloseFromNative(site.asSite);
        }

        public static void CloseFromNative(Site site)
		{
			AS.com.adobe.muse.site.SiteFacade.CloseFromNative(site.asSite);
        }

        public static void RevertWithUI(Site site)
		{
			AS.com.adobe.muse.site.SiteFacade.RevertWithUI(site.asSite);
        }

        public static SiteRendition CreateNewSiteRendition(Site site, string device)
		{
			return new SiteRendition(AS.com.adobe.muse.site.SiteFacade.CreateNewSiteRendition(site.asSite, device));
        }

        public static void DeleteSiteRendition(SiteRendition siteRendition, bool confirmUI = false, Common.Actionscript.Callback onComplete = null)
		{
			AS.com.adobe.muse.site.SiteFacade.DeleteSiteRendition(siteRendition.asSiteRendition, confirmUI, onComplete);
        }
        
        public delegate void NewSiteCompleteDelegate(Site s);
    }

}
