/*
 * Declares only fields for a partial dialog class derived from ResponsivePropertiesDialog:
 * strings, boolean flags, a callback and two dynamically typed objects.
 */
namespace MuseUI {
    using Common.Actionscript;
    using Common.UI;
    
    public partial class PagePropertiesDialog : ResponsivePropertiesDialog {
        
        private Common.Actionscript.Callback mPagePropertyChangedCallback;
        
        /// <summary>
        /// Protected, so derived classes can read and replace it too.
        /// </summary>
        protected Common.UI.any_regular_t breakpointItems;
        
        /// <summary>
        /// Like every bool field here, starts false until assigned.
        /// </summary>
        private bool breakpointChoicesInited;
        
        private bool activeLayoutInited;

        /// <summary>
        /// Typed dynamic, so member access on it is resolved at runtime, not checked at compile
        /// time.
        /// </summary>
        private dynamic metaDataObject;

        private string titlePrefix;

        private string titleSuffix;

        private string pageName;

        private string pageTitle;

        private string pageFilename;

        private bool pageTitleSameAsName;

        private bool pageFilenameSameAsName;

        private bool isHomePage;

        private bool isMasterPage;

        private bool pageIncludedInExport;

        private dynamic seoSettings;
    }
}
