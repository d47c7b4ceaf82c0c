/*
 * Wraps one merge content collection for the merge dialog and builds its displayable items once,
 * on first read: error items become MergeChangeError wrappers and sync items become nested Item
 * objects, all sharing one controller. Each Item builds its visible changes from its operations,
 * lists the pages a sync item touches, and forwards accept, reject and preview to the controller.
 * Setting an Item's visible page selects its tagged elements on that page. Disposal follows the
 * usual pattern, where DoDispose runs only on an explicit Dispose call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.com.adobe.muse.site.model;
using MuseCore.merge;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.pageitem.common.selection;
using AS.com.adobe.muse.framework.objectModel;

namespace MuseUI
{
    /// <summary>
    /// Encapsulates a collection for merge. This can be a Master Site, a branch, a page or a component.
    /// </summary>
    public class CollectionMergeInfo : IContentCollectionMergeInfo
    {
        /// <summary>
        /// Ensures the dispose work runs at most once, whether reached through Dispose or through
        /// the finalizer.
        /// </summary>
        private bool mDisposed = false;
        private IBEMergeContentCollection mCollection;

        /// <summary>
        /// Null until changedItems is first read; after that the same list is returned and never
        /// rebuilt, so later changes to the collection's items do not show up.
        /// </summary>
        private List<IMergeItemInfo> mItems;
        private IIBEMergeUIController mController;

        /// <summary>
        /// Creates a new CollectionMergeInfo.
        /// </summary>
        /// <param name="collection">The collection to make changes for.</param>
        /// <param name="controller">The MergeUIController this collection belongs to.</param>
        public CollectionMergeInfo(IBEMergeContentCollection collection, IIBEMergeUIController controller)
        {
            mCollection = collection;
            mController = controller;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CollectionMergeInfo()
        {
            // Passes false so DoDispose is skipped when running on the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Dispose method for IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Disposal is already done, so the finalizer has no further work and is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Dispose method
        /// </summary>
        /// <param name="disposing">True if called from Dispose, false if called from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            if(!mDisposed)
            {
                // Only an explicit Dispose call reaches DoDispose; either path still marks the
                // object disposed.
                if(disposing)
                    DoDispose();
                mDisposed = true;
            }
        }

        /// <summary>
        /// Override this to get extra cleanup done in Dispose.
        /// </summary>
        protected virtual void DoDispose()
        {
        }

        #region Implementation of ITopLevelMergeItemInfo

        /// <summary>
        /// The caption for this collection.
        /// </summary>
        public string caption
        {
            get { return mCollection.label; }
        }

        /// <summary>
        /// Returns the changed items in this collection. These are error items or sync items.
        /// </summary>
        public IEnumerable<IMergeItemInfo> changedItems
        {
            get
            {
                // Built lazily on first access and cached for every later call.
                if(mItems == null)
                {
                    mItems = new List<IMergeItemInfo>();
                    foreach(IIBEMergeItem item in mCollection.items)
                    {
                        // Items hidden from the dialog are skipped, and items that are neither
                        // error nor sync items are dropped silently.
                        if(item.showInDialog)
                        {
                            // The error check comes first, so it decides the wrapper when an item
                            // matches both checks.
                            if (item is IBEMergeErrorItem)
                                mItems.Add(new MergeChangeError((IBEMergeErrorItem)item, mController));
                            else if (item is IBEMergeSyncItem)
                                mItems.Add(new Item(item, mController));
                        }
                    }
                }
                return mItems;
            }
        }

        #endregion
        #region Item

        /// <summary>
        /// Encapsulates a single item inside the collection.
        /// </summary>
        public sealed class Item : MergeChangeListBase, IFieldItemMergeInfo
        {
            private IIBEMergeItem mItem;
            private List<IChangeMergeInfo> mChanges;
            private string mVisiblePageUID;
            private IIBEMergeUIController mController;
            private string mCaption;

            /// <summary>
            /// Creates a Item object.
            /// </summary>
            /// <param name="item">The Merge item.</param>
            /// <param name="controller">The controller.</param>
            public Item(IIBEMergeItem item, IIBEMergeUIController controller)
            {
                mItem = item;
                mController = controller;
            }

            /// <summary>
            /// Returns the caption for this item.
            /// </summary>
            public string caption
            {
                // Caches the label on first read; a null label is read again on every access.
                get { return mCaption ?? (mCaption = mItem.label); }
            }

            /// <summary>
            /// Returns the changes for this item.
            /// </summary>
            public IEnumerable<IChangeMergeInfo> changes
            {
                get
                {
                    // Built once on first read, like the collection's item list, so later changes
                    // to the operations are not picked up.
                    if (mChanges == null)
                    {
                        mChanges = new List<IChangeMergeInfo>();
                        foreach (IIBEMergeOperation op in mItem.ops)
                        {
                            // The second argument marks the change as an error when the operation
                            // is an error operation.
                            if (op.showInDialog)
                                mChanges.Add(new MergeChange(op, op is IBEErrorOperation));
                        }
                    }
                    return mChanges;
                }
            }

            private IBEMergeSyncItem syncItem
            {
                // Returns null for non-sync items, which makes pageCaptions, pageUIDs and
                // visiblePageUID fall back to empty or null.
                get { return (mItem is IBEMergeSyncItem) ? (IBEMergeSyncItem)mItem : null; }
            }

            private MuseSite site
            {
                // The site is reached through the parent collection's persist object, and
                // DoSelectItem uses it to load the visible page.
                get { return mItem.parent.persist.museSite; }
            }

            /// <summary>
            /// Returns the captions (page name or component name) for all changed pages/components. Empty when this is not a sync item.
            /// </summary>
            public IEnumerable<string> pageCaptions
            {
                get
                {
                    if (syncItem == null)
                        return Enumerable.Empty<string>();
                    return syncItem.pages.Select(page => page.title);
                }
            }

            /// <summary>
            /// Returns the UIDs (page UIDs or componentUIDs) for all changed pages/components. Empty when this is not a sync item.
            /// </summary>
            public IEnumerable<string> pageUIDs
            {
                get
                {
                    if (syncItem == null)
                        return Enumerable.Empty<string>();
                    return syncItem.pages.Select(page => page.uid);
                }
            }

            /// <summary>
            /// Specifies/Returns the visible page (page UID of component UID). Setting it selects the item on that page.
            /// This defaults to the first page in pageUIDs for this collection.
            /// </summary>
            public string visiblePageUID
            {
                // Defaults to the first page's uid. First() throws when a sync item has no pages,
                // and a non-sync item yields null, which is not cached and is recomputed on each
                // read.
                get { return mVisiblePageUID ?? (mVisiblePageUID = (syncItem != null) ? syncItem.pages.First().uid : null); }
                // Storing the uid before selecting matters, because DoSelectItem reads
                // visiblePageUID to find the page. The selection result is discarded.
                set { mVisiblePageUID = value; DoSelectItem(); }
            }

            /// <summary>
            /// Internal accept method called by MergeChangeListBase. Don't call this directly.
            /// </summary>
            /// <returns>True to continue, false to undo pending changes.</returns>
            protected override bool DoAccept()
            {
                // Passing true commits the item as accepted; returning true tells the base class
                // to keep the pending changes.
                mController.Commit(mItem, true);
                return true;
            }

            /// <summary>
            /// Internal reject method called by MergeChangeListBase. Don't call this directly.
            /// </summary>
            /// <returns>True to continue, false to undo pending changes.</returns>
            protected override bool DoReject()
            {
                // Passing false commits the item as rejected.
                mController.Commit(mItem, false);
                return true;
            }

            /// <summary>
            /// Implementation of SelectItem.
            /// </summary>
            protected override bool DoSelectItem()
            {
                bool ret = false;
                // A non-sync item has no tagged persists, so the method returns false without
                // loading any page.
                IEnumerable<IPersist> persists = (syncItem != null) ? syncItem.taggedPersists : Enumerable.Empty<IPersist>();
                if(persists.Any())
                {
                    // Resolves the visible page's uid through the site's persist context using
                    // dynamic binding; the page is instantiated again on every call.
                    PagePageItem visiblePage = new PagePageItem(((dynamic)site).persistContext.instantiate(visiblePageUID));
                    // Despite its name, this flag becomes true once a tagged element on the page
                    // has been handled. It stays false until then.
                    bool first = false;
                    foreach (IPersist item in persists)
                    {
                        if (IsItemOnPage(item, visiblePage))
                        {
                            // With tagged elements A, B and C all on the page, A is navigated to
                            // with GoToPageItem, and then B and C are added with a normal
                            // selection.
                            if (first)
                                SelectionUtils.SelectPageItem(((AS.Wrapper)item).obj, SelectionUtils.SelectionTypes.kAddToSelection);
                            else
                                SelectionUtils.GoToPageItem(((AS.Wrapper)item).obj);
                            first = true;
                        }
                    }
                    // Reports success only when at least one tagged element was found on the
                    // visible page.
                    ret = first;
                }
                return ret;
            }

            /// <summary>
            /// Internal implementation of ViewOriginal.
            /// </summary>
            /// <param name="view">True if the user is clicking on "View Original," False if the user is clicking on "View Revision."</param>
            /// <returns>True to complete the click's event processing false to resume default processing.</returns>
            protected override bool DoViewOriginal(bool view)
            {
                // The flag is inverted: clicking View Original (view true) calls Preview with
                // false, and View Revision calls it with true.
                mController.Preview(mItem, !view);
                return true;
            }

            private bool IsItemOnPage(IPersist item, PagePageItem page)
            {
                bool ret = false;
                // A missing visible page, or an element with no page, counts as not on the page.
                if (page != null)
                {
                    PagePageItem thisPage = item.GetPageForItem();
                    if (thisPage != null)
                    {
                        // Two pages count as the same when their underlying atom values are equal.
                        ret = page.obj.atom.atom == thisPage.obj.atom.atom;
                    }
                }
                return ret;
            }
        }

        #endregion
    }
}
