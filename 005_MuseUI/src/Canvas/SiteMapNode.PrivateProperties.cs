/*
 * Holds the private helpers a site map node uses for tree size caching, sibling lookup,
 * drag-gesture markers, hover tooltips and cursor, export state and button sets. siblingNodes
 * supplies the ordered peer list that priorSibling and nextSibling index into. The
 * activeDragGesture setter then uses those neighbours to mirror before/after markers. Which
 * buttons are active or inactive depends on mShowButtons, canDelete, isMaster and hasChildPages.
 */
using AS.com.adobe.muse.pageitem.page;
using Common;
using Common.Actionscript;
using Common.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : DropTargetContainerView
	{
		/// <summary>
		/// Walks up through mParentMapNode, zeroing the cached tree size on this node and each
		/// ancestor, because every ancestor's tree contains this node.
		/// </summary>
		private void InvalidateTreeSize()
		{
			for (SiteMapNode node = this; node != null; node = node.mParentMapNode)
			{
				node.mCachedTreeSize.SetZero();
			}
		}

		/// <summary>
		/// Only the given list is searched, not its children; the first match starts name editing,
		/// and no match does nothing.
		/// </summary>
		private void FindAndRenamePage(Obj pagePageItem, List<SiteMapNode> list)
		{
			foreach (SiteMapNode node in list)
			{
				if (node.mPagePageItem.Equals(pagePageItem))
				{
					node.BeginEditPageName();
					return;
				}
			}
		}

		private SiteMapNode.PageGesture activeDragGesture
		{
			get
			{
				return this.mDragGesture;
			}
			// Neighbours' mDragGesture fields are written directly rather than through this
			// setter, so the change does not recurse. Example: going from kNone to kAfter marks
			// the next sibling kBefore; returning to kNone resets that sibling to kNone.
			set
			{
				if (this.mDragGesture == value)
				{
					return;
				}
				// The old gesture is kept so that a flag being cleared still resets the neighbour
				// it had marked.
				SiteMapNode.PageGesture dragGesture = this.mDragGesture;
				SiteMapNode siblingNode = null;
				if (value.HasFlag(SiteMapNode.PageGesture.kAfter) || dragGesture.HasFlag(SiteMapNode.PageGesture.kAfter))
				{
					siblingNode = this.nextSibling;
					if (siblingNode != null)
					{
						if (value.HasFlag(SiteMapNode.PageGesture.kAfter))
						{
							siblingNode.mDragGesture = SiteMapNode.PageGesture.kBefore;
						}
						else
						{
							siblingNode.mDragGesture = SiteMapNode.PageGesture.kNone;
						}
						siblingNode.Invalidate();
					}
				}
				if (value.HasFlag(SiteMapNode.PageGesture.kBefore) || dragGesture.HasFlag(SiteMapNode.PageGesture.kBefore))
				{
					siblingNode = this.priorSibling;
					if (siblingNode != null)
					{
						if (value.HasFlag(SiteMapNode.PageGesture.kBefore))
						{
							siblingNode.mDragGesture = SiteMapNode.PageGesture.kAfter;
						}
						else
						{
							siblingNode.mDragGesture = SiteMapNode.PageGesture.kNone;
						}
						siblingNode.Invalidate();
					}
				}
				this.mDragGesture = value;
				base.Invalidate();
			}
		}

		/// <summary>
		/// Top-level nodes get the map's rootNodes list itself; child nodes get a fresh list built
		/// from the parent's sorted children.
		/// </summary>
		private List<SiteMapNode> siblingNodes
		{
			get
			{
				if (this.mParentMapNode == null)
				{
					return this.mParentMap.rootNodes;
				}
				return this.mParentMapNode.sortedChildNodes.ToList<SiteMapNode>();
			}
		}

		private SiteMapNode priorSibling
		{
			get
			{
				int index = -1;
				SiteMapNode node = null;
				List<SiteMapNode> siblings = this.siblingNodes;
				// For the first node this gives -1, and for a node not in the list it gives -2;
				// both return null.
				index = siblings.IndexOf(this) - 1;
				if (index >= 0)
				{
					node = siblings[index];
				}
				return node;
			}
		}

		private SiteMapNode nextSibling
		{
			get
			{
				int index = -1;
				SiteMapNode node = null;
				List<SiteMapNode> siblings = this.siblingNodes;
				// A node not in the list gives 0, which index > 0 excludes; the last node gives
				// Count, which the upper bound excludes.
				index = siblings.IndexOf(this) + 1;
				if (index > 0 && index < siblings.Count)
				{
					node = siblings[index];
				}
				return node;
			}
		}

		private IEnumerable<SiteMapNode> sortedChildNodes
		{
			get
			{
				// Children are ordered by the position of their atom in mChildPageNodes; an atom
				// missing from that list gets -1 and sorts first.
				return 
					from node in this.mChildMapNodes
					orderby this.mChildPageNodes.IndexOf(node.node.atom)
					select node;
			}
		}

		private bool showChildPages
		{
			get
			{
				// Child pages show only when the node is expanded, child nodes exist and a child
				// layout has been set.
				return !this.mCollapsed && this.mChildMapNodes != null && this.mCurrentChildNodeLayout != null;
			}
		}

		private bool mouseOverThumb
		{
			get
			{
				return this.mMouseOverThumb;
			}
			set
			{
				if (value != this.mMouseOverThumb)
				{
					this.mMouseOverThumb = value;
					if (value)
					{
						// An unexported page gets the do-not-export tip; otherwise masters and
						// pages get different drag tips. The return skips the clearing below.
						this.toolTipID = (this.exportPage ? (this.isMaster ? StrIDS.IDS__SitePlan__Tooltips__DragMasterTooltip : StrIDS.IDS__SitePlan__Tooltips__DragPageTooltip) : StrIDS.IDS__SitePlan__Tooltips__DoNotExportTooltip);
						base.cursorID = Widget.CursorID.kHand;
						return;
					}
					base.ClearCursor();
					this.toolTip = null;
				}
			}
		}

		private bool mouseOverLabels
		{
			set
			{
				if (value != this.mMouseOverLabels)
				{
					this.mMouseOverLabels = value;
					if (this.mMouseOverLabels)
					{
						((Widget)this.mPageNameEdit).toolTip = this.mastersTip;
						((Widget)this.mMasterLabel).toolTip = this.mastersTip;
					}
				}
			}
		}

		private bool exportPage
		{
			get
			{
				SiteMapNode.ExportPolicy policy = SiteMapNode.ExportPolicy.never;
				// An exportPolicy string that fails to parse counts as not exported, the same as
				// never.
				return Enum.TryParse(this.mPagePageItem.exportPolicy, out policy) && policy != SiteMapNode.ExportPolicy.never;
			}
		}

		private string mastersTip
		{
			get
			{
				string tip = null;
				List<string> appliedMasters = (from PagePageItem master in (PagePageItem[])PageFacade.GetAppliedMasters(this.mPagePageItem)
											   select master.title).ToList<string>();
				// After reversal, with masters A then B returned, the tip reads the heading, then
				// a based-on line for B, then " A" indented one space. It returns null when no
				// masters apply.
				appliedMasters.Reverse();
				if (appliedMasters.Any<string>())
				{
					tip = LocStrings.Get(StrIDS.IDS__SitePlan__Tooltips__AppliedMasters);
					int level = 0;
					foreach (string masterTitle in appliedMasters)
					{
						tip += "\n";
						if (level > 0)
						{
							tip += new string(' ', level);
						}
						if (level == 0 && appliedMasters.Count > 1)
						{
							tip += LocStrings.Get(StrIDS.IDS__SitePlan__Tooltips__BasedOnMaster, new LocStrings.Substitution("master", masterTitle));
						}
						else
						{
							tip += masterTitle;
						}
						level++;
					}
				}
				return tip;
			}
		}

		private IEnumerable<OwnerDrawButton> activeButtons
		{
			get
			{
				// While buttons are shown, before/after are always active, and delete is added
				// when canDelete. Non-masters also get disclose or add-child, depending on
				// existing child pages. An array is returned.
				List<OwnerDrawButton> buttons = (this.mShowButtons ? new List<OwnerDrawButton>(new OwnerDrawButton[]
				{
					this.mAddPageBeforeButton,
					this.mAddPageAfterButton
				}) : new List<OwnerDrawButton>());
				if (this.mShowButtons)
				{
					if (this.canDelete)
					{
						buttons.Add(this.mDeletePageButton);
					}
					if (!this.isMaster)
					{
						buttons.Add(this.hasChildPages ? this.mDiscloseHierarchyButton : this.mAddChildPageButton);
					}
				}
				return buttons.ToArray();
			}
		}

		private IEnumerable<OwnerDrawButton> inactiveButtons
		{
			get
			{
				// When mShowButtons is false, all five buttons are inactive; when showButtons is
				// true, the ones activeButtons omits are added.
				List<OwnerDrawButton> buttons = (!this.mShowButtons ? new List<OwnerDrawButton>(new OwnerDrawButton[]
				{
					this.mAddPageBeforeButton,
					this.mAddPageAfterButton,
					this.mAddChildPageButton,
					this.mDeletePageButton,
					this.mDiscloseHierarchyButton
				}) : new List<OwnerDrawButton>());
				if (this.showButtons)
				{
					if (!this.canDelete)
					{
						buttons.Add(this.mDeletePageButton);
					}
					if (this.isMaster)
					{
						buttons.Add(this.mAddChildPageButton);
						buttons.Add(this.mDiscloseHierarchyButton);
					}
					else
					{
						buttons.Add(this.hasChildPages ? this.mAddChildPageButton : this.mDiscloseHierarchyButton);
					}
				}
				return buttons;
			}
		}

		private bool canHaveChildPages
		{
			get
			{
				// A page node whose subPages is null cannot have children, and hasChildPages
				// additionally needs at least one sub-page.
				return this.mPageNode != null && this.mPageNode.subPages != null;
			}
		}

		private bool hasChildPages
		{
			get
			{
				return this.canHaveChildPages && this.mPageNode.subPages.length > 0;
			}
		}
	}
}
