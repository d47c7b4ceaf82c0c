using System.Linq;
using AS.com.adobe.muse.pageitem.data;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.site.styles;
using AS.com.adobe.muse.framework.objectModel;
using Common;
using Common.Actionscript;
namespace MuseCore.merge
{
    /// <summary>This class provides the content collection functionality of the merge tree</summary>
    /// <remarks>This class represents a content collection file being merged into a site file</remarks>
    public class IBEMergeContentCollection : IBEMergeFileBase
    {

        /// <summary>Constructor for the content collection</summary>
        public IBEMergeContentCollection()
            : base(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__unknown_collection))
        { }


        /// <summary>Content Collection this item represents</summary>
        public ContentCollection collection
        {
            get;
            private set;
        }

        /// <summary>Persist object for this item</summary>
        public override IPersist persist
        {
            get
            {
                return collection;
            }
        }

        /// <summary>updates the properties of the file</summary>
        /// <remarks>select the breakpoints and label of the page</remarks>
        public override void SetProperties()
        {
            var firstItem = mItems.FirstOrDefault(anItem => !(anItem is IBEMergeErrorItem));
            if (firstItem != null)
            {
                ContentCollectionRecord ccr = ((IBEMergeSyncItem)firstItem).ccr;
                this.collection = ccr.contentCollection;
                this.label = collection.label;
            }
        }
    }
}
