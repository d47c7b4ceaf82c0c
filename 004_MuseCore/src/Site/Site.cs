/*
 * Exposes a dynamic ActionScript site object through a typed C# surface. Static factories either
 * build a new site through SiteFacade or wrap an existing Atom, Obj or MuseSite. Nearly every
 * property and method then reads or writes through the single asSite handle. Renditions and
 * resolutions are rebuilt as new wrapper arrays on each read. Equality compares the underlying
 * obj, not the wrapper instances.
 */
using System.Linq;
using Common.Actionscript;
using MuseCore.Site;
using AS;
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.site.model;
using System;
using Common;
using System.Collections.Generic;

namespace MuseCore.Site {
    public class Site {

        #region "Factory Methods"

        /// <summary>
        /// Create a new site with or without UI.
        /// </summary>
        /// <param name="docComplete">Document creation complete delegate</param>
        /// <param name="withUI">true = Create a new site with UI, false = Create a new site without UI</param>
        /// <param name="name">The sitename</param>
        public static void Create(global::MuseCore.MuseCore.DocumentCreationCompleteDelegate docComplete, bool withUI, string name)
        {
            // Both branches adapt the facade callback the same way: the created site is unwrapped
            // down to its raw atom before docComplete sees it.
            if (withUI)
                SiteFacade.NewDocumentWithUI(s => docComplete(s.asSite.obj.atom.atom), name);
            else
                SiteFacade.NewDocumentNoUI(s => docComplete(s.asSite.obj.atom.atom), name);
        }

        #endregion

        #region "Properties"

        public string name { get { return asSite.name; } 
                             set { asSite.name = value; } }

        public string language { get { return asSite.language; }
                                 set { asSite.language = value; } }

        public string FTPServer { get { return asSite.ftpServer;  } }
        public string FTPUsername { get { return asSite.ftpUsername; } }
        public string FTPPassword { get { return asSite.ftpPassword; } }

        public Obj file { get { return asSite.file; } }

        public SiteRendition defaultSiteRendition { get { return SiteRendition.Wrap(asSite.defaultSiteRendition); } }
        /// <summary>
        /// Each read casts the ActionScript array and builds new SiteRendition wrappers, so two
        /// reads give distinct arrays over the same renditions.
        /// </summary>
        public virtual SiteRendition[] siteRenditions { get {  return ((AS.com.adobe.muse.site.model.SiteRendition[])asSite.siteRenditions).Select(asRendition => new SiteRendition(asRendition)).ToArray(); } }

        public bool isClosed { get { return asSite.isClosed; } }
        public bool isClosing { get { return asSite.db.isClosing; } }

        public void Close()
        {
            // Skips the call when the site is already closed or its database reports a close in
            // progress, so repeated Close calls do nothing.
            if ( (!isClosed) && (!isClosing) )
                asSite.Close();
        }

        public string siteGuid { get { return asSite.siteGuid; } }

        public AS.Array supportedResolutions { get { return asSite.supportedResolutions; } }

        /// <summary>
        /// Like siteRenditions, this wraps every element of the ActionScript array in a new
        /// ISiteResolution on each read.
        /// </summary>
        public ISiteResolution[] resolutions { get { return ((AS.Array)asSite.resolutions).Select(a => new ISiteResolution(a)).ToArray(); } }

        public string effectiveLanguage { get { return asSite.effectiveLanguage; } }

        public string effectiveLocale { get { return asSite.effectiveLocale; } }

        public AS.Array paragraphStyleList { get { return asSite.paragraphStyleList; } }
        public AS.Array characterStyleList { get { return asSite.characterStyleList; } }
        public AS.Array textLinkStyleList { get { return asSite.textLinkStyleList; } }
        public AS.Array graphicStyleList { get { return asSite.graphicStyleList; } }

        public bool hasPendingProcesses
        {
            get { return asSite.db.hasPendingProcesses(); }
        }

        public bool inUndoRedo
        {
            get { return asSite.IsInUndoRedo(); }
        }

        public bool inUserAction
        {
            get { return asSite.IsInUserAction(); }
        }

        /// <summary>
        /// Returns a UserAction around the handle from asSite.BeginUserAction; isAbortable defaults
        /// to false and actionID to null.
        /// </summary>
        public UserAction BeginUserAction(string localizeableName, bool isAbortable = false, string actionID = null)
        {
            return new UserAction(asSite.BeginUserAction(localizeableName, isAbortable, actionID));
        }

        public UserAction BeginUserAction(StrIDS actionID, bool isAbortable = false)
        {
            return new UserAction(asSite.BeginUserAction(actionID, isAbortable));
        }


        /// <summary>
        /// Members are bound at runtime, so a mistyped member fails only when reached. The
        /// protected parameterless constructor leaves this null.
        /// </summary>
        public dynamic asSite
        {
            get;
            private set;
        }

        public DataBase DB
        {
            get { return asSite.db; }
        }

        #endregion


        #region "Equals"

        public bool Equals(Site otherSite)
        {
            // Compares the underlying ActionScript objects, so two separate wrappers over one site
            // are equal; otherSite is dereferenced first and must not be null.
            return otherSite.asSite.obj.Equals(asSite.obj);
        }

        public bool Equals(MuseSite otherSite)
        {
            // MuseSite is reached through its AS.Wrapper base to get the obj being compared.
            return ((AS.Wrapper)otherSite).obj.Equals(asSite.obj);
        }

        public bool Equals(Obj otherSiteObj)
        {
            return otherSiteObj.Equals(asSite.obj);
        }

        #endregion


        #region "Functions"

        public void ApplyFunctionToAllDefaultPages(Action<Obj> func, params SiteRendition[] renditions)
        {
            IEnumerable<SiteRendition> renditionList = renditions;
            // A call with no rendition arguments passes an empty params array, so this falls back
            // to every site rendition.
            if ( (renditions == null) || (renditions.Length == 0) )
                renditionList = siteRenditions;

            // func runs once per page of each rendition, in rendition order. Two renditions with
            // three pages each give six calls.
            foreach(var rendition in renditionList)
            foreach(Atom pageAtom in rendition.pages)
                func(Obj.Wrap(pageAtom));
        }

        #endregion

        #region "Constructors"

        /// <summary>
        /// Create a muse.Site from an actionscript site, without any files nor UI
        /// </summary>
        /// <param name="onSiteCreationComplete"></param>
        /// <param name="name"></param>
        public static void CreateNoUI(SiteFacade.NewSiteCompleteDelegate onSiteCreationComplete, string name)
        {
            SiteFacade.NewDocumentNoUI(onSiteCreationComplete, name);
        }

        /// <summary>
        /// Each Wrap overload builds a new wrapper with no caching, so compare wrappers with Equals
        /// rather than by reference.
        /// </summary>
        public static Site Wrap(Atom siteAtom)
        {
            return new Site(new MuseSite(siteAtom));
        }

        public static Site Wrap(Obj siteObj)
        {
            return new Site(new MuseSite(siteObj));
        }

        public static Site Wrap(MuseSite museSite)
        {
            return new Site(museSite);
        }

        protected internal Site(MuseSite asSite)
        {
            this.asSite = asSite;
        }

        /// <summary>
        /// Leaves asSite unset; any property read before a subclass assigns it has nothing to bind
        /// to.
        /// </summary>
        protected Site() { }

        #endregion
    }
}
