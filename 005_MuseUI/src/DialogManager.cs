/*
 * Provides a singleton that remembers "don't show again" choices for warning dialogs, and a "Go to
 * page" dialog for the front document. GoToPage walks the sitemap of each site rendition into a
 * flat list of pages, lengthening duplicate names with ancestor titles until they differ. It also
 * collects each rendition's master pages, keyed by device name. It then fills the dialog's combo
 * box with both lists, runs it modally and disposes it. On OK, the selected page uid is
 * instantiated as the active page and the editor switches to design mode.
 */
namespace MuseUI {
    using MuseCore;
using System.Runtime.InteropServices;
using System;
using Common;
using Common.Actionscript;
using Common.UI;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using AS.com.adobe.muse.site.model;

    public class DialogManager {
        
        /// <summary>
        /// Name of the preference store that holds one boolean per warning-dialog id.
        /// </summary>
        private const string dontShowAgain_STORE = "donotShowAgain";
        
        /// <summary>
        /// Created lazily on first access to instance.
        /// </summary>
        private static DialogManager sInstance;
        
		/// <summary>
		/// Native exports from the host executable, used to hide and then restore modal windows
		/// behind a dialog.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
		public extern static void HideBackgroundModals();

  		[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
		public extern static void RestoreBackgroundModals();        

        public void SuppressWarningDialog(string id)
        {
            // Null or empty ids are ignored, so nothing is stored for them.
            if (!string.IsNullOrEmpty(id))
            {
                PrefStore suppressWarningsPref = new PrefStore(dontShowAgain_STORE);
                // Storing false means "do not show"; ShowWarningDialog reads the same key.
                suppressWarningsPref.SetBool(id, false);
            }
        }

        public bool ShowWarningDialog(string id)
        {            
            PrefStore suppressWarningsPref = new PrefStore(dontShowAgain_STORE);
            // Defaults to true, so an id never passed to SuppressWarningDialog is shown.
            return suppressWarningsPref.GetBool(id, true);
        }

        public static DialogManager instance {
            get {
                if ((DialogManager.sInstance == null)) {
                    DialogManager.sInstance = new DialogManager();
                }
                return DialogManager.sInstance;
            }
        }
    }





    public class GoToPageDialog : EveDialogController
    {

        protected const string kComboWidget = "goToPageCombo";
        Common.UI.ComboBox mPageCombo;

        /// <summary>
        /// A node in a flattened sitemap tree: it keeps its parent so names can be made unique by
        /// prefixing ancestors.
        /// </summary>
        private class PageData
        {
            public PageData(PageData parent, string pageName, string uid)
            {
                this.parent = parent;
                this.pageName = pageName;
                this.uid = uid;
            }

            public string pageName
            {                
                get; 
                private set;
            }
            public PageData parent
            {                
                get; 
                private set;
            }
            public string uid
            {                
                get; 
                private set;
            }            
            /// <summary>
            /// How many ancestor titles uniqueName prefixes; starts at 0 and is raised by the
            /// deconflict pass in GoToPage.
            /// </summary>
            public int uniqueNameDepth
            {
                get;
                set;
            }            
            
            /// <summary>
            /// For example, take page "Contact" under "About" under "Home". Depth 0 gives
            /// "Contact", depth 1 gives "About:Contact", and depth 2 or more gives
            /// "Home:About:Contact", because the walk stops at the root.
            /// </summary>
            public string uniqueName
            {
                get
                {
                    string result = pageName;
                    int depth = uniqueNameDepth;
                    PageData p = parent;
                    while (depth-- > 0 && p != null)
                    {
                        result = p.pageName + ":" + result;
                        p = p.parent;
                    }
                    return result;
                }
            }            

            /// <summary>
            /// Counts ancestors, so a top-level page has depth 0; this caps how far uniqueNameDepth
            /// can usefully grow.
            /// </summary>
            public int depth
            {
                get
                {
                    int d = 0;
                    for (PageData p = parent; p != null; p = p.parent)
                    {
                        ++d;
                    }
                    return d;
                }
            }

            public override string ToString()
            {
                return uniqueName;
            }
        }

        unsafe public static bool CanGoToPage()
        {
            // True only when a front document exists and its wrapper does not hold a null object.
            Common.Actionscript.Obj frontDoc = (Common.Actionscript.Obj)(AS.Wrapper)AS.com.adobe.muse.framework.ActiveContext.frontDoc;
            return frontDoc != null && !frontDoc.IsNull();
        }

        unsafe public static void GoToPage()
        {
            // Retrieve the sitemap data from the current document.
            Func<Obj, PageData, List<PageData>> getPages = null;

            getPages = new Func<Obj, PageData, List<PageData>>(
                (Obj parentObj, PageData parentData) =>
                {
                    List<PageData> resultSubPages = new List<PageData>();
                    dynamic parentDynamic = parentObj;
                    // Pages are added in pre-order, each page followed by its whole subtree, which
                    // is the order they appear in the combo box.
                    foreach (Atom subPage in new AS.Array(parentDynamic.subPages))
                    {
                        dynamic subPageObj = Obj.Wrap(subPage);
                        dynamic page = subPageObj.page;
                        PageData thisPageData = new PageData(parentData, page.title, page.uid);
                        resultSubPages.Add(thisPageData);

                        resultSubPages.AddRange(getPages((Obj)subPageObj, thisPageData));
                    }

                    return resultSubPages;
                });

            Func<List<PageData>,bool> deconflictPageNames = 
                (List<PageData> pages) =>
                {
                    bool foundConflict = false;
                    foreach (PageData page in pages)
                    {
                        // Only pages that still have an unused ancestor (uniqueNameDepth < depth)
                        // count, so two top-level pages with the same title are left as they are.
                        var conflicts = pages.Where(otherPage => otherPage != page && otherPage.uniqueName == page.uniqueName && otherPage.uniqueNameDepth < otherPage.depth); 
                        if (conflicts != null && conflicts.Any())
                        {
                            foreach (PageData conflict in conflicts)
                            {
                                // Each conflicting page gains one more ancestor prefix; the page
                                // being checked is not raised here, but it is raised when the loop
                                // reaches one of those conflicting pages.
                                ++conflict.uniqueNameDepth;
                            }
                            foundConflict = true;
                        }
                    }
                    // True means names changed and may have created new clashes, so the caller
                    // repeats the pass. It always ends, because uniqueNameDepth only rises while
                    // it is below depth.
                    return foundConflict;
                };


            var rendererPages = new Dictionary<string, List<PageData>>();
            var rendererSubpages = new Dictionary<string, List<PageData>>();
            SiteRendition[] renditions = AS.com.adobe.muse.framework.ActiveContext.frontDoc.siteRenditions;
            foreach (var renderition in renditions)
            {
                string device = renderition.device;

                // Null parent marks the sitemap's top-level pages as roots.
                List<PageData> sitemapPageData = getPages(renderition.sitemap, null);
                while (deconflictPageNames(sitemapPageData));
                // Keyed by device name; a later rendition with the same device replaces an earlier
                // one.
                rendererPages[device] = sitemapPageData;

                // Master Pages.
                AS.Array masterPages = new AS.Array((Common.Actionscript.Obj)(AS.Wrapper)renderition.masterPages);
                List<PageData> masterPageData = new List<PageData>();
                foreach(Atom masterPage in masterPages)
                {
                    dynamic masterPageObj = Obj.Wrap(masterPage);
                    string masterPageTitle = masterPageObj.title;
                    // Master pages titled "None" are not listed.
                    if (masterPageTitle != "None")
                    {
                        // Master pages get no parent, so the combo box shows them by plain title.
                        masterPageData.Add(new PageData(null, masterPageTitle, masterPageObj.uid));
                    }                    
                }
                rendererSubpages[device] = masterPageData;
            }

            // Create the widget to host the dialog.
            using (GoToPageDialog dialog = new GoToPageDialog())
            {
                dialog.CreateEveDialog();
                // Both dictionaries were filled with the same device keys above, which SetPageData
                // relies on when it looks up master pages by page keys.
                dialog.SetPageData(rendererSubpages, rendererPages);
                dialog.UpdatePropertyModel();

                // Display the dialog.
                dialog.RunModal();
            }
        }

        private void SetPageData(Dictionary<string, List<PageData>> masterPageData, Dictionary<string, List<PageData>> pageData)
        {            
            // Device icons are shown only when the site has more than one rendition.
            bool showRendererIcon = pageData.Keys.Count > 1;

            foreach (var rendererKey in pageData.Keys)
            {
                var pages = pageData[rendererKey];
                // "PHONE" and "TABLET" get their own icons; any other device name falls back to
                // the desktop icon.
                string rendererWorkspaceIconString = 
                    rendererKey == "PHONE" ? "SP_Mobile_Sm_N" : 
                    rendererKey == "TABLET" ? "SP_Tablet_Sm_N" : 
                    "SP_Desktop_Sm_N";

                foreach (PageData pageDatum in pages)
                {
                    Common.UI.Popup.Item newItem = mPageCombo.AppendString(pageDatum.uniqueName);
                    // The item's data holds the page uid, which CloseOnOk reads back through
                    // selectedData.
                    newItem.data = pageDatum.uid;
                    if (showRendererIcon)
                    {
                        newItem.iconID = rendererWorkspaceIconString;
                    }
                }
            }

            // The empty entry separates regular pages, listed first for every rendition, from the
            // master pages that follow.
            mPageCombo.AppendString(""); // Separator

            foreach (var rendererKey in pageData.Keys)
            {
                var masterPages = masterPageData[rendererKey];
                string rendererWorkspaceIconString =
                    rendererKey == "PHONE" ? "SP_Mobile_Sm_N" :
                    rendererKey == "TABLET" ? "SP_Tablet_Sm_N" :
                    "SP_Desktop_Sm_N";

                foreach (PageData masterPageData_ in masterPages)
                {
                    Common.UI.Popup.Item newItem = mPageCombo.AppendString(masterPageData_.pageName);
                    newItem.data = masterPageData_.uid;
                    if (showRendererIcon)
                    {
                        newItem.iconID = rendererWorkspaceIconString;
                    }
                }
            }

            if (mPageCombo.numItems > 0)
            {
                // Preselects the first page so OK works without a choice; iconColumnWidth sets the
                // width of the icon column.
                mPageCombo.selectedIndex = 0;
                mPageCombo.iconColumnWidth = 25;
            }
        }

        public GoToPageDialog() 
            : base("GoToPageDialog", "GoToPageDialog")
        {
        }

        unsafe public override void InitControls()
        {
            Trace.WriteLine("GoToPageDialog::InitControls");
            // SetPageData and the other overrides use mPageCombo, so it must be found here, by the
            // cell name kComboWidget.
            mPageCombo = GetCellAsWidget<Common.UI.ComboBox>(kComboWidget);
        }

        unsafe public override void ConnectControls()
        {            
                UpdatePropertyModel();            
        }        

        unsafe public override void CreationComplete()
        {
            Trace.WriteLine(("GoToPageDialog::CreationComplete:%s"));
            mPageCombo.GainFocus(Common.UI.Widget.FocusChangeReason.ACTIVATION);
        }

        unsafe public override bool CloseOnOk()
        {
            Trace.WriteLine("GoToPageDialog::CloseOnOk:%s");
            
            // Returning false keeps the dialog open when nothing is selected.
            if (mPageCombo.selectedIndex < 0)
            {
                return false;
            }            

            string selectedPageUID = (string) mPageCombo.selectedData;
            dynamic frontDoc = AS.com.adobe.muse.framework.ActiveContext.frontDoc;
            // Instantiates the page with the selected uid through the document's persist context
            // and makes it the active page.
            AS.com.adobe.muse.framework.ActiveContext.activePage = frontDoc.persistContext.instantiate(selectedPageUID);

            // Switch to Layout Mode
            AS.com.adobe.muse.framework.ActiveContext.currentMode = AS.com.adobe.muse.framework.ActiveContext.ModeType.design;
            return true;
        }

        unsafe public override bool CloseOnCancel()
        {
            Trace.WriteLine("GoToPageDialog::CloseOnCancel");
            // Closes the dialog with no change to the active page or mode.
            return true;
        }
    }
}
