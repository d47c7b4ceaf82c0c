using System;
using System.Collections.Generic;
using System.Linq;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.pageitem.data;
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.site.model;
using Common;
using Common.Actionscript;
using Common.Utils;

namespace MuseCore.merge
{
    /// <summary>This class provides general functionality to merge tree items</summary>
    public abstract class IBEMergeItemBase : IIBEMergeItem
    {
        /// <summary>List of changes for the item</summary>
        protected List<IIBEMergeOperation> mOps;


        /// <summary>Constructor for merge item</summary>
        /// <param name="label">text to display in dialog</param>
        /// <param name="bps">responsive bps associated with this page</param>
        /// <remarks>This version is generally used when creating page file items</remarks>
        protected IBEMergeItemBase(string label, IList<ResponsiveBreakpoint> bps)
        {
            this.label = label;
            this.breakpoints = bps;
            this.mOps = new List<IIBEMergeOperation>();
            this.hasErrors = false;
        }

        /// <summary>Constructor for merge item</summary>
        /// <param name="label">text to display in dialog</param>
        protected IBEMergeItemBase(string label)
            : this(label, null)
        {}

        /// <summary>Constructor for merge item</summary>
        /// <remarks>Used as a default constructor</remarks>
        protected IBEMergeItemBase()
            : this(string.Empty, null)
        { }

        #region IIBEMergeItemBase Members

        /// <summary>responsive breakpoints visible to this item</summary>
        /// <remarks>deprecated: no longer used</remarks>
        public IList<ResponsiveBreakpoint> breakpoints
        {
            get;
            set;
        }

        /// <summary>Errors picked off of children nodes</summary>
        public bool hasErrors
        {
            get;
            protected set;
        }

        /// <summary>display label E.G. Page1</summary>
        public string label
        {
            get;
            protected set;
        }

        /// <summary>Backwards reference to our parent</summary>
        public IIBEMergeFile parent
        {
            get;
            set;
        }

        /// <summary>Does this file display in the operation dialog out of the box</summary>
        public bool showInDialog
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region IIBEMergeFile Members

        /// <summary>Children of this node (mostly ops)</summary>
        public IEnumerable<IIBEMergeOperation> ops
        {
            get
            {
                if(mOps == null)
                {
                    return null;
                }
                return mOps.AsEnumerable();
            }
        }

        /// <summary>adds an child operation to this item</summary>
        /// <param name="op">the op to add as a child to the item</param>
        public void AddOp(IIBEMergeOperation op)
        {
            if (this.mOps == null)
            {
                throw new InvalidOperationException("Cannot add operation to null list");
            }
            if (op == null)
            {
                throw new ArgumentNullException("op");
            }

            bool hadError = this.hasErrors;

            lock (this.mOps)
            {
                this.hasErrors |= op.hasErrors;
                this.mOps.Add(op);
            }
            if(hadError != this.hasErrors)
            {
                this.OnHasErrorChanged();
            }
        }

        /// <summary>Removes all ops that match the provided function</summary>
        /// <param name="match">determines what ops to remove</param>
        /// <remarks>AS wrapper for RemoveAll</remarks>
        public void RemoveAllOps(Predicate<IIBEMergeOperation> match)
        {
            if (this.mOps == null)
            {
                throw new InvalidOperationException("Cannot remove operations from null list");
            }
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }


            lock(this.mOps)
            {
                this.mOps.RemoveAll(match);
                this.UpdateHasErrors();
            }
        }

        /// <summary>Updates whether the op has errors as a fcn of its children</summary>
        /// <remarks>always call internally to avoid off state</remarks>
        private void UpdateHasErrors()
        {
            bool hadError = this.hasErrors;

            if (this.mOps == null)
            {
                this.hasErrors = false;
            }
            else
            {
                bool errors = false;

                foreach (IIBEMergeOperation op in this.mOps)
                {
                    if (op.hasErrors)
                    {
                        errors = true;
                        break;
                    }
                }

                this.hasErrors = errors;
            }

            if (hadError != this.hasErrors)
            {
                OnHasErrorChanged();
            }
        }

        #endregion

        #region IIBEMergeItem Members
        
        /// <summary>Can this item be merged </summary>
        /// <remarks>could be false if the item only contains unmergable results such as html or errors</remarks>
        public abstract bool canMerge
        {
            get;
        }


        /// <summary>Same as RemoveAllOps Except it adds an op before removing old ops</summary>
        /// <param name="opToAdd">op to add to the node</param>
        /// <param name="matchToRemove">Function to determine which nodes to remove</param>
        /// <remarks>By adding before removing we can avoid temporal artifacts where a hasErrors flag is false</remarks>
        public void AddAndRemoveAllOps( IIBEMergeOperation opToAdd, Predicate<IIBEMergeOperation> matchToRemove)
        {
            if (this.mOps == null)
            {
                throw new InvalidOperationException("Cannot remove operations from null list");
            }
            if (opToAdd == null)
            {
                throw new ArgumentNullException("opToAdd");
            }
            if (matchToRemove == null)
            {
                throw new ArgumentNullException("matchToRemove");
            }

            lock(this.mOps)
            {
                this.mOps.Add(opToAdd);
                this.mOps.RemoveAll(matchToRemove);
                this.UpdateHasErrors();
            }
        }

        /// <summary>persist of the item</summary>
        /// <remarks>does not need to be unique since it is only used for displaying item in file menu</remarks>
        public abstract IPersist persist 
        { 
            get; 
        }

        #endregion

        #region HasErrorCHanged

        /// <summary>Event fires when hat errors changes</summary>
        public event EventHandler HasErrorsChanged;

        /// <summary>fires the has errors changed event</summary>
        protected void OnHasErrorChanged()
        {
            EventHandler handler = HasErrorsChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }

    /// <summary>This class provides page item specific functionality</summary>
    public class IBEMergePageItem : IBEMergeItemBase
    {
        public IBEMergePageItem(string label, PageItem pi)
            : base(label)
        {
            this.pi = pi;
        }

        /// <summary>persist associated with this iibe merge item</summary>
        public PageItem pi
        {
            get;
            private set;
        }

        /// <summary>Persist object associated with item</summary>
        public override IPersist persist
        {
            get
            {
                return pi;
            }
        }

        /// <summary>sync items only produce ops those are either mergable or not</summary>
        public override bool canMerge
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>This class provides the code view item specific functionality</summary>
    public class IBEMergeSyncItem : IBEMergeItemBase
    {
        //caches the results
        private List<string> mTaggedItemUIDs;
        private List<PageItem> mTaggedPageItems;
        private List<PagePageItem> mPages;

        /// <summary>Standard constructor</summary>
        public IBEMergeSyncItem(string label, ContentCollectionRecord ccr, ContentCollectionField ccf)
            : base(label)
        {
            this.ccr = ccr;
            this.ccf = ccf;
        }

        /// <summary>Persist object associated with item</summary>
        public override IPersist persist
        {
            get
            {
                return ccf;
            }
        }

        /// <summary> CCR assoicated with this item</summary>
        public ContentCollectionRecord ccr
        {
            get;
            private set;
        }

        /// <summary> CCF assoicated with this item</summary>
        public ContentCollectionField ccf
        {
            get;
            private set;
        }

        /// <summary>sync items only produce ops those are either mergable or not</summary>
        public override bool canMerge
        {
            get
            {
                return true;
            }
        }

        #region tagged items
        
        /// <summary>UIDs of tagged items</summary>
        private IEnumerable<string> taggedItemUIDs
        {
            get
            {
                return mTaggedItemUIDs ?? (mTaggedItemUIDs = FindTaggedItems().ToList());
            }
        }

        /// <summary>persists of tagged, valid pageitems</summary>
        public IEnumerable<IPersist> taggedPersists
        {
            get
            {
                return taggedItemUIDs.Select(uid => (IPersist)new IPersist(
                    ((dynamic)((IPersist)this.ccf).museSite).persistContext.instantiate(uid)))
                    .Where(persist => persist.isPageItem);
            }
        }
 
        /// <summary>PageItems associated with the tagged items</summary>
        private IEnumerable<PageItem> taggedPageItems
        {
            get
            {
                return mTaggedPageItems ?? (mTaggedPageItems = taggedPersists.Select(persist => new AS.com.adobe.muse.pageitem.common.model.PageItem(((AS.Wrapper)persist).obj)).ToList());
            }
        }

        /// <summary>pages of relevance</summary>
        public IEnumerable<PagePageItem> pages
        {
            get { return mPages ?? (mPages = FindPages()); }
        }

        /// <summary>Gets the UIDs of all the page items tagged by the field</summary>
        private IEnumerable<String> FindTaggedItems()
        {
            //Find all tagged items
            return (from Atom atom in ContentCollectionFacade.calculatePageItemsTaggedByField(ccf) 
                   select (string)atom.GetObject());
        }

        private List<PagePageItem> FindPages()
        {
            var pages = new List<PagePageItem>();
            var pageSet = new HashSet<Obj>();

            var renditions = taggedPageItems.Select(pi => pi.parentSiteRendition)
                                   .Distinct<AS.Wrapper>(AS.Wrapper.equalityComparer)
                                   .Cast<SiteRendition>();

            foreach (var pi in taggedPageItems)
            {
                pageSet.Add((Obj)(AS.Wrapper)((IPersist)pi).GetPageForItem());
            }

            foreach (var rendition in renditions)
            {
                //Add regular pages
                pages.AddRange(rendition.uiPages.Where(page => pageSet.Contains(page.obj)));
                //add MasterPages as PagePageItems
                pages.AddRange(rendition.masterPages.Where(atom => pageSet.Contains((Obj)atom.GetObject())).Select(master => new PagePageItem(master)));
            }
            return pages;
        }
        #endregion
    }

    /// <summary>This class provides an representation of error items</summary>
    public class IBEMergeErrorItem : IIBEMergeItem
    {
        private string mLabel;

        /// <summary> label of the item (sentInvalidCommandErrorMessageLabel if provided label doesn't exist)</summary>
        public string label
        {
            get
            {
                if( !string.IsNullOrEmpty(this.mLabel))
                {
                    return this.mLabel;
                }
                else
                {
                    return LocStrings.Get(StrIDS.IDS__Dialogs__Merge__unexpected_markup);
                }
            }
            private set
            {
                this.mLabel = value;
            }
        }

        /// <summary>message of the error (detail in the UI)</summary>
        public string message
        {
            get;
            protected set;
        }

        public IPersist persist
        {
            get;
            private set;
        }

        public IIBEMergeFile parent
        {
            get;
            set;
        }

        /// <summary>Constructor for the item</summary>
        /// <param name="label">Label for the item</param>
        /// <param name="message">error message for the item</param>
        /// <param name="persist">persist object for the item</param>
        /// <param name="parentPage">the page the item belongs to</param>
        public IBEMergeErrorItem(string label, string message, IPersist persist, IIBEMergeFile parentPage)
        {
            this.label = label;
            this.message = message;
            this.persist = persist;
            this.parent = parentPage;
        }

        /// <summary>Constructor for the item</summary>
        /// <param name="label">Label for the item</param>
        /// <param name="message">error message for the item</param>
        /// <param name="persist">persist object for the item</param>
        /// <param name="parentPage">the page the item belongs to</param>
        public IBEMergeErrorItem(StrIDS label, StrIDS message, IPersist persist, IIBEMergeFile parentPage)
            : this(LocStrings.Get(label), LocStrings.Get(message), persist, parentPage)
        {}

        /// <summary>Constructor for the item</summary>
        /// <param name="message">error message for the item</param>
        /// <param name="persist">persist object for the item</param>
        /// <param name="parentPage">the page the item belongs to</param>
        public IBEMergeErrorItem(StrIDS message, IPersist persist, IIBEMergeFile parentPage)
            : this("", LocStrings.Get(message), persist, parentPage)
        {}

        /// <summary>Constructor for the item</summary>
        /// <param name="message">error message for the item</param>
        /// <param name="parentPage">the page to display the error in</param>
        public IBEMergeErrorItem(StrIDS message, IIBEMergeFile parentPage)
            : this(message, null, parentPage)
        {}

        /// <summary>Errors are by nature never mergable</summary>
        public bool canMerge
        {
            get { return false; }
        }

        /// <summary>Errors alway have errors</summary>
        public bool hasErrors
        {
            get { return true; }
        }

        /// <summary>Does this file display in the operation dialog out of the box</summary>
        public bool showInDialog
        {
            get
            {
                return true;
            }
        }

        /// <summary>bp's for the error (anything can be erred at anytime)</summary>
        public IList<ResponsiveBreakpoint> breakpoints
        {
            get
            {
                return null;
            }
        }

        /// <summary>Errors can't have child situations</summary>
        public IEnumerable<IIBEMergeOperation> ops
        {
            get { return null; }
        }

        /// <summary>Invalid call: Errors cannot have operations</summary>
        public void AddOp(IIBEMergeOperation op)
        {
            throw new InvalidOperationException("Cannot add an operation to an error");
        }

        /// <summary>Invalid call: Errors cannot have operations thus no operations can be removed</summary>
        public void RemoveAllOps( Predicate<IIBEMergeOperation> match)
        {
            throw new InvalidOperationException("Cannot remove ops from an error");
        }

        /// <summary>Invalid call: Errors cannot have operations thus no operations can be removed</summary>
        public void AddAndRemoveAllOps(IIBEMergeOperation opToAdd, Predicate<IIBEMergeOperation> matchToRemove)
        {
            throw new InvalidOperationException("Cannot remove ops from an error");
        }
    }
}
