using System;
using System.Collections.Generic;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.framework.objectModel;
using Common;
using Common.Actionscript;
using Common.Utils;
using System.Linq;

namespace MuseCore.merge
{
    /// <summary>This class provides the group level functionality of the merge tree</summary>
    /// <remarks>This class represent an xml file that we are merging into a site file</remarks>
    /// <example>The page and content collection files both extend this class</example>
    public abstract class IBEMergeFileBase : IIBEMergeFile
    {
        /// <summary>List of merge items child to this file</summary>
        protected IList<IIBEMergeItem> mItems;

        /// <summary>Constructor for the merge item</summary>
        /// <param name="label">label for the file (often file name) </param>
        protected IBEMergeFileBase(string label)
        {
            this.label = label;

            this.breakpoints = null;
            this.hasErrors = false;

            this.mItems = new List<IIBEMergeItem>();
        }

        /// <summary>Constructor for the file item </summary>
        protected IBEMergeFileBase()
            : this(string.Empty) { }

        /// <summary>label of the node</summary>
        public string label
        {
            get;
            protected set;
        }

        /// <summary>can the group be merged</summary>
        public bool canMerge
        {
            get
            {
                return true;
            }
        }

        /// <summary>does the node have any errors</summary>
        /// <remarks>does a check to see if there are any errors on child nodes</remarks>
        public bool hasErrors
        {
            get;
            protected set;
        }

        /// <summary>Child items of this file</summary>
        public IEnumerable<IIBEMergeItem> items
        {
            get
            {
                if(mItems == null)
                {
                    return null;
                }
                return mItems.AsEnumerable();
            }
        }

        /// <summary>Persist object associated with this tree</summary>
        public abstract IPersist persist { get; }

        /// <summary>Add an item to the tree</summary>
        /// <param name="item">item to be added</param>
        public void AddItem(IIBEMergeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (mItems == null)
            {
                throw new InvalidOperationException("cannot add to null items array");
            }

            lock (mItems)
            {
                hasErrors |= item.hasErrors;
                mItems.Add(item);

                if (item is IBEMergeItemBase)
                {
                    ((IBEMergeItemBase)item).HasErrorsChanged += OnChildHasErrorsChanged;
                }
            }
        }

        /// <summary>Removes an item from the tree</summary>
        /// <param name="item">the item to remove</param>
        public void RemoveItem(IIBEMergeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (mItems == null)
            {
                throw new InvalidOperationException("cannot remove from a null items array");
            }

            lock (mItems)
            {
                if (!mItems.Contains(item))
                {
                    throw new InvalidOperationException("Cannot remove an item that isn't in list");
                }

                mItems.Remove(item);

                if (item is IBEMergeItemBase)
                {
                    ((IBEMergeItemBase)item).HasErrorsChanged -= OnChildHasErrorsChanged;
                }

                if (item.hasErrors)
                {
                    UpdateHasErrors();
                }
            }
        }

        /// <summary>Update whether the node</summary>
        /// <remarks>Should only be called internally</remarks>
        public void UpdateHasErrors()
        {
            bool iHasErrors = false;

            if (mItems != null)
            {
                foreach (IIBEMergeItem item in mItems)
                {
                    if (item.hasErrors)
                    {
                        iHasErrors = true;
                        break;
                    }
                }
            }

            hasErrors = iHasErrors;
        }

        /// <summary>updates the file properties.  Should be called externally</summary>
        public abstract void SetProperties();

        /// <summary>Lets us know if any items where deleted</summary>
        public int deletedItemsCount
        {
            get;
            set;
        }

        /// <summary>Remove all items that match a predicate</summary>
        /// <param name="match"> whether to remove a given item or not</param>
        public void RemoveAllItems(Func<IIBEMergeItem, bool> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            if (mItems == null)
            {
                throw new InvalidOperationException("cannot remove from a null items array");
            }

            if (mItems != null)
            {
                lock (mItems)
                {
                    foreach (IIBEMergeItem item in this.mItems.Where(match).ToList())
                    {
                        if (item is IBEMergeItemBase)
                        {
                            ((IBEMergeItemBase)item).HasErrorsChanged -= OnChildHasErrorsChanged;
                        }

                        this.mItems.Remove(item);
                    }

                    this.UpdateHasErrors();
                }
            }
        }

        /// <summary>Updates HasErrors when children's have errors changes</summary>
        private void OnChildHasErrorsChanged(object item, EventArgs args)
        {
            UpdateHasErrors();
        }

        /// <summary>The responsive breakpoints associated with this file</summary>
        public IList<ResponsiveBreakpoint> breakpoints
        {
            get;
            protected set;
        }

        /// <summary>Does this file display in the operation dialog out of the box</summary>
        public bool showInDialog
        {
            get
            {
                return true;
            }
        }
    }
}
