using System;
using System.Collections.Generic;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.framework.objectModel;
using Common;

namespace MuseCore.merge
{
    /// <summary>This class provides the representation of metadata errors</summary>
    /// <remarks>since they don't have much in the way of interactivity, all the class provides is constructor logic</remarks>
    public class IBEMergeFileError : IIBEMergeFile
    {
        /// <summary>Label for the error</summary>
        public string label
        {
            get;
            private set;
        }

        /// <summary>always returns null</summary>
        public IPersist persist
        {
            get { return null; }
        }

        /// <summary>Does nothing</summary>
        public void SetProperties()
        { }

        #region these methods aren't usable

        /// <summary>Adding items to a file error is invalid</summary>
        public void AddItem(IIBEMergeItem item)
        {
            throw new InvalidOperationException("Error cannot have subitems");
        }

        /// <summary>Removing an item from a file error is invalid</summary>
        public void RemoveItem(IIBEMergeItem item)
        {
            throw new InvalidOperationException("Error cannot have subitems");
        }

        /// <summary>Doesn't do anything here (required for the interface)</summary>
        public void UpdateHasErrors()
        { }

        /// <summary>Remove items calls the interface provided</summary>
        /// <remarks>Throws an exception because you cannot remove items from a merge file error</remarks>
        public void RemoveAllItems(Func<IIBEMergeItem,bool> match)
        {
            throw new InvalidOperationException("Error cannot have subitems");
        }

        #endregion

        /// <summary>Constructor for a file error</summary>
        /// <param name="message">the error to post in the display</param>
        public IBEMergeFileError(StrIDS message)
        {
            label = LocStrings.Get(message);
        }

        /// <summary>Returns false</summary>
        public bool canMerge
        {
            get
            {
                return false;
            }
        }

        /// <summary>bp's are irrelevant errors have them by default</summary>
        public IList<ResponsiveBreakpoint> breakpoints
        {
            get
            {
                return null;
            }
        }

        public int deletedItemsCount
        {
            get
            {
               throw new InvalidOperationException();
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>Errors alway have errors!!</summary>
        public bool hasErrors
        {
            get { return true; }
        }

        /// <summary>Errors are leaf nodes so issues don't apply</summary>
        public IEnumerable<IIBEMergeItem> items
        {
            get { return null; }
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
