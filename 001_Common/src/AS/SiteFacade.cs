/*
 * Static C# entry points into ActionScript site operations: creating, opening, closing, saving and
 * reverting sites, and creating or deleting renditions. Most calls forward their arguments to a
 * like-named method on the class object, unwrapping MuseSite or SiteRendition to its obj. Creating
 * a new document is asynchronous: NewDocumentWithUI and NewDocumentNoUI both use
 * NewDocumentParameterized. It hands ActionScript a callback that wraps the resulting site in a
 * MuseSite and passes it to the caller's delegate.
 */
using Common.Actionscript;
using System;

namespace AS
{
    namespace com.adobe.muse.site
    {
        using model;
        using pageitem.page;

        public class SiteFacade : Wrapper
        {
            new public static Class<SiteFacade> GetClass() { return Wrapper.GetClass<SiteFacade>(); }

            private enum Method
            {
                newDocumentWithUI, 
                newDocumentNoUI,
                newDocumentFromTemplate,
                openDocumentWithUI,
                openDocumentWithURL,
                openUIForSite,
                canCloseFromNative,
                closeFromNative,
                saveWithUI,
                revertWithUI,
                createNewSiteRendition,
                deleteSiteRendition,
                theLastItem,
            }

            /// <summary>
            /// Receives the wrapper for the newly created site.
            /// </summary>
            public delegate void NewMuseSiteCompleteDelegate(MuseSite s);

            /// <summary>
            /// name defaults to null and is passed through as is.
            /// </summary>
            static public void NewDocumentWithUI(NewMuseSiteCompleteDelegate onComplete, string name = null)
            {
                NewDocumentParameterized(Method.newDocumentWithUI, onComplete, name);
            }

            static public void NewDocumentNoUI(NewMuseSiteCompleteDelegate onComplete, string name)
            {
                NewDocumentParameterized(Method.newDocumentNoUI, onComplete, name);
            }

            static private void NewDocumentParameterized(Method uiOrNoUIMethod, NewMuseSiteCompleteDelegate onComplete, string name)
            {
                // Locals captured by the lambda. The lambda is assigned before the Callback is
                // built from it, and it reads the callback variable only when invoked.
                NewMuseSiteCompleteDelegate onNewMuseSiteCompleteDelegate = null;
                Callback onNewMuseSiteCompleteCallback = null;
                Action<Common.Actionscript.Obj> ActOnComplete = null;
                ActOnComplete = siteObj =>
                {
                    // siteObj is disposed when the lambda exits, which is after the delegate has
                    // returned.
                    using (siteObj)
                    {
                        // The callback and delegate variables are cleared on the first invocation.
                        // A second invocation would throw NullReferenceException on the null
                        // callback.
                        onNewMuseSiteCompleteCallback.Dispose();
                        onNewMuseSiteCompleteCallback = null;
                        onNewMuseSiteCompleteDelegate(new MuseSite(siteObj));
                        onNewMuseSiteCompleteDelegate = null;
                    }
                };
                onNewMuseSiteCompleteDelegate = onComplete;
                onNewMuseSiteCompleteCallback = new Callback(ActOnComplete);
                // Arguments go to ActionScript as the callback followed by the name.
                GetClass().obj.CallMethod(uiOrNoUIMethod, onNewMuseSiteCompleteCallback, name);
            }

            static public void NewDocumentFromTemplate(string url)
            {
                GetClass().obj.CallMethod(Method.newDocumentFromTemplate, url);
            }

            static public void OpenDocumentWithUI()
            {
                GetClass().obj.CallMethod(Method.openDocumentWithUI);
            }

            static public void OpenDocumentWithURL(string url)
            {
                GetClass().obj.CallMethod(Method.openDocumentWithURL, url);
            }

            static public void OpenUIForSite(MuseSite site)
            {
                GetClass().obj.CallMethod(Method.openUIForSite, site.obj);
            }

            static public int CanCloseFromNative(MuseSite site)
            {
                return (int)GetClass().obj.CallMethod(Method.canCloseFromNative, site.obj);
            }

            static public void CloseFromNative(MuseSite site)
            {
                GetClass().obj.CallMethod(Method.closeFromNative, site.obj);
            }

            /// <summary>
            /// The caller supplies and owns both callbacks; this method neither creates nor
            /// disposes them.
            /// </summary>
            static public void SaveWithUI(MuseSite site, Callback onComplete, Callback onCancel)
            {
                GetClass().obj.CallMethod(Method.saveWithUI, site.obj, onComplete, onCancel);
            }

            static public void RevertWithUI(MuseSite site)
            {
                GetClass().obj.CallMethod(Method.revertWithUI, site.obj);
            }

            static public SiteRendition CreateNewSiteRendition(MuseSite site, string device)
            {
                // The returned object is cast to Obj and wrapped in a new SiteRendition.
                return new SiteRendition((Common.Actionscript.Obj)GetClass().obj.CallMethod(Method.createNewSiteRendition, site.obj, device));
            }

            /// <summary>
            /// confirmUI defaults to false and onComplete to null, and both are passed through
            /// unchanged.
            /// </summary>
            static public void DeleteSiteRendition(SiteRendition siteRendition, bool confirmUI = false, Callback onComplete = null)
            {
                GetClass().obj.CallMethod(Method.deleteSiteRendition, siteRendition.obj, confirmUI, onComplete);
            }
        }
    }
}
