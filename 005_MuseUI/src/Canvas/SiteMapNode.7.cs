using System;
using Common.UI;
using MuseUI.Actions;

using BCAPI;
using Common.Actionscript;
using MuseUI.Adorn;
using Common.Debug;
using NativeUtility.Utility;
using Common.Extensions;
using Common.Controls;
using Common.Menus;
using Common.Actions;
using MuseUI.Components.Genern;
using Translation;
using Events;
using Common.Drawing;
using Common.Drag;
using Common.Util;
using MuseUI.SiteMap;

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
					dynamic subNode = relationship.HasFlag(PageGesture.kChild) ? mPageNode : mPageNode.parentNode;

					dynamic pageToAddTo = pagePageItem.siteNode; 
					while (can && pageToAddTo != null)
					{
						if (pageToAddTo.uid == subNode.uid) 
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
