/*
 * Builds a site-map node view from either a site node or a bare page item, and wires it to its
 * parent map and to its own mouse events. The parent map's thumbnail-size, master-badge and
 * thumbnail-visibility settings reach the node through listeners stored in fields. After the
 * children are created, the node's view mode is copied from the map and its master page, labels
 * and UI are refreshed.
 */
using MuseUI;
using System;
using Common.Actionscript;
using Common.UI;
using Common.Drawbot;

namespace MuseUI.Canvas
{
	partial class SiteMapNode :
		DropTargetContainerView
	{
		private SiteMapNode(Obj pageItemOrNode, SiteMap parentMap) :
			base()
		{
			// Starts as an empty delegate, so the field is never null.
			desiredSizeChanged = delegate(SiteMapNode sender, float w, float h) { };
			mThumbnailImage = null;

			mParentMap = parentMap;

			// A thumbnail-size change only refreshes the UI, a master-badge toggle also re-lays
			// out the children, and a thumbnail toggle only invalidates.
			mThumbSizeChangedListener = delegate(int newSize) { UpdateUI(); };
			mShowMasterBadgeChangedListener = delegate(bool show) { UpdateUI();  LayoutChildren(); };
			mShowThumbnailsChangedListener = delegate(bool show) { Invalidate();  };
			mParentMap.thumbSizeChanged += mThumbSizeChangedListener;
			mParentMap.showMasterBadgesChanged += mShowMasterBadgeChangedListener;
			mParentMap.showThumbnailsChanged += mShowThumbnailsChangedListener;

			// Only a site node supplies a collapsed state and property-change notifications. For a
			// bare page item, mPageNode stays null.
			if (pageItemOrNode.IsASType(PageASTypes.SiteNode))
			{
				mPageNode = pageItemOrNode;
				mPagePageItem = mPageNode.page;
				mCollapsed = mPageNode.collapsed;

				mPageNodePropertyChangedCallback = new Callback(new PageNodePropertyChangedCallbackDelegate(PageNodePropertyChanged));
				mPageNode.addEventListener(EventListener.propertyChange, mPageNodePropertyChangedCallback);
			}
			else
			{
				mPageNode = null;
				mPagePageItem = pageItemOrNode;
			}

			CreateChildren();

			viewMode = parentMap.viewMode;

			mouseUp += new Func<Widget, int, int, Widget.MouseButton, int, bool>(NodeClicked);
			mouseDown += new Func<Widget, int, int, Widget.MouseButton, int, bool>(NodeMouseDown);
			mouseMoved += new Func<Widget, int, int, bool>(NodeMouseMove);
			sizeChanged += new Action<Widget>(NodeSizeChanged);
			mouseExit += delegate(Widget sender) { showButtons = false; return false; };
			UpdateMasterPage(null);
			UpdateLabels(true);
			UpdateUI();
		}

		/// <summary>
		/// Reads the parent map's setting each time instead of keeping a copy per node.
		/// </summary>
		bool forceThumbnailGeneration { get { return mParentMap.forceThumbnailGeneration; } }
	}
}
