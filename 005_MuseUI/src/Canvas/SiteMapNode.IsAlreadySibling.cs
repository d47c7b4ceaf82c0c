/*
 * Reports whether the given page item sits directly after or before this node's own page among its
 * siblings, using the site's master pages for a master node and the parent node's sub-pages
 * otherwise.
 */
using System;

using Obj = Common.Actionscript.Obj;

namespace MuseUI.Canvas
{
	partial class SiteMapNode : Common.UI.DropTargetContainerView
	{






		//--(pagePageItem)-----------------------------------
		private bool IsAlreadySibling(dynamic pagePageItem, PageGesture relationship)
		{













            dynamic parent;
            if (!isMaster)
			{
                parent = mPageNode.parentNode;
			}
			else
			{
                parent = null;
			}

            dynamic parentSiet = mPagePageItem.parentSiteRendition;

            // Starts from this node's own position, e.g. index 2 with kAfter becomes 3.
            int index = !isMaster ? parent.subPages.getItemIndex(mPageNode) : parentSiet.masterPages.getItemIndex(mPagePageItem);

            // kAfter is tested first, so it wins if both flags are set; with neither, the own slot
            // is compared.
            if (relationship.HasFlag(PageGesture.kAfter))
            index += 1;

            else
            if (relationship.HasFlag(PageGesture.kBefore))
            index -= 1;


            bool check = false;

            // kBefore at position 0 yields -1, which returns false.
            if (index >= 0)
            {
                if(isMaster)
				{
                    check = index < parentSiet.masterPages.length &&
						  ((Obj)pagePageItem).Equals(parentSiet.masterPages.getItemAt(index));




				}
				else
				{
                // Sub-page entries are compared through their page property, while master entries
                // are compared directly.
                if (index < parent.subPages.length)
                {
                    dynamic item = parent.subPages.getItemAt(index);
                    if (item != null)
                        check = ((Obj)pagePageItem).Equals(item.page);
                }
				}

            }
			else
                check = false;
   
            return check;
        }

	}
}
