using System;
using System.Linq;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.framework.objectModel;
using Common;
using AS.com.adobe.muse.site.styles;

namespace MuseCore.merge
{
    /// <summary>This class provides the page level functionality of the merge tree</summary>
    /// <remarks>This class represents a page file being merged into a site file</remarks>
    public class IBEMergePage : IBEMergeFileBase
    {
        /// <summary>Constructor for the page item</summary>
        public IBEMergePage()
            :base(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__unknown_page))
        {}

        /// <summary>Page this item represents</summary>
        public PagePageItem page
        {
            get;
            private set;
        }

        /// <summary>Persist for this item</summary>
        public override IPersist persist
        {
            get { return page; }
        }
        
        /// <summary>updates the properties of the file</summary>
        /// <remarks>select the breakpoints and label of the page</remarks>
        public override void SetProperties()
        {
            try
            {
                IIBEMergeItem item = mItems.First(anItem => !(anItem is IBEMergeErrorItem));
                if (item!=null)
                {
                    this.page = ((IBEMergePageItem)item).pi.parentPage;
                    this.label = StyleUtils.GetPageNameForMenu(this.page, false);

                    this.breakpoints = page.getRegularBreakpoints().ToList();
                }
            }
            catch (System.InvalidOperationException)
            {
                //this catch exists to prevent merge from crashing
            }
        }
    }
}
