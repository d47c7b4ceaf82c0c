/*
 * Decides whether a dragged page may move relative to this node's page, rejecting the node's own
 * item, its own subtree, and positions IsAlreadySibling reports.
 */
using System;
using Common.UI;

using BCAPI;
using Common.Actionscript;

namespace MuseUI.Canvas
{
    partial class SiteMapNode : DropTargetContainerView
	{
		private bool CanMoveToRelationship(dynamic pagePageItem, SiteMapNode.PageGesture relationship)
        {
			bool can = false;
			if (!((Obj)mPagePageItem).Equals(pagePageItem))
			{
				can = true;
				if (!isMaster)
				{
					// With kChild the new parent is this node; otherwise it is this node's parent.
					dynamic subNode = relationship.HasFlag(PageGesture.kChild) ? mPageNode : mPageNode.parentNode;

					// The page may not go under itself: walk up from where it would go.
					dynamic pageToAddTo = subNode;
					// Ends at the root or on finding the dragged page's node.
					while (can && pageToAddTo != null)
					{
						if (pageToAddTo.uid == pagePageItem.siteNode.uid)
							can = false;
						else
							pageToAddTo = pageToAddTo.parentNode;

					}
				}
				if (can)
					can = !IsAlreadySibling(pagePageItem, relationship);
			}
			return can;
        }

    }
}
