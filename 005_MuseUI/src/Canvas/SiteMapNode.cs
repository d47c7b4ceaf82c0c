/*
 * Shows one page in the site map canvas as a view that wraps a page item or page node and holds
 * child node views for its child pages. The two Create factories build a node, attach it to a
 * SiteMap or to a parent node, and link it to the map. Most display settings are read from that
 * map, with fixed defaults when there is none. The viewMode setter swaps between list and map
 * layouts and passes the change down the child tree. treeSize caches the subtree's leaf count and
 * depth, and collapsing is put on a per-site idle queue instead of being done at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Actionscript;
using Common.Drawbot;
using UIStaticText = Common.UI.StaticText;
using UIHotTextEdit = Common.UI.HotTextEdit;
using UIDisclosureButton = Common.UI.DisclosureButton;
using Common.UI;
using Common.Geometry;
using MuseCore.Framework.Queue;
using MuseCore.Site;

namespace MuseUI.Canvas
{
    // Maybe we should think of a better name for this class :-)
    partial class SiteMapNode : Common.UI.DropTargetContainerView
    {
        /// <summary>
        /// Both are dynamic, so members such as pageIsMasterPage, masterPage and museSite are
        /// resolved at run time; node prefers mPageNode and falls back to mPagePageItem.
        /// </summary>
        private dynamic mPageNode;
        private dynamic mPagePageItem;
        private bool mShowButtons;
        private bool mCollapsed;
        private PointF32 mMouseDownPt;
        private bool mMouseDown;
        private PageGesture mDragGesture;
        private bool mDragging;
        private bool mThumbnailGenerated;
        private Common.Drawbot.Image mThumbnailImage;
        private Widget.SuspendToolTips mSuspendToolTips;
        /// <summary>
        /// Returned by masterTitle when there is no page item or it has no master page.
        /// </summary>
        private const string kNoneMasterName = "None";
        private WidgetLayout mCurrentNodeLayout;
        private WidgetContainer.BoundedLayout mCurrentChildNodeLayout;
        private UIStaticText mMasterLabel;
        private UIHotTextEdit mPageNameEdit;
        private OwnerDrawButton mAddPageBeforeButton;
        private OwnerDrawButton mAddPageAfterButton;
        private OwnerDrawButton mAddChildPageButton;
        private OwnerDrawButton mDeletePageButton;
        private UIDisclosureButton mDiscloseHierarchyButton;
        private SiteMap mParentMap;
        private SiteMapNode mParentMapNode;
        private List<SiteMapNode> mChildMapNodes;
        private AS.Array mChildPageNodes;
        private Action<int> mThumbSizeChangedListener;
        private Action<bool> mShowMasterBadgeChangedListener;
        private Action<bool> mShowThumbnailsChangedListener;
        private Action<SiteMapNode, float, float> mChildNodeSizeChangedListener;
        private Func<Widget, int, int, bool> mChildNodeMouseMovedListener;
        private Callback mChildPageNodesCollectionChangedCallback;
        private Callback mPageThumbnailChangedCallback;
        private Callback mPagePropertyChangedCallback;
        private Callback mMasterPagePropertyChangedCallback;
        private Callback mPageNodePropertyChangedCallback;
        /// <summary>
        /// A zero value means not yet computed; treeSize fills it on first read and returns it
        /// unchanged after that.
        /// </summary>
        private PointF32 mCachedTreeSize;
        private bool mMouseOverThumb;
        private bool mMouseOverLabels;
        private bool mDeletePending;

        //==================================================
        // Creation
        //==================================================

        public static SiteMapNode Create(Obj pageItemOrNode, SiteMap parent)
        {
            // A node created here has no parent node, so mParentMapNode keeps its default null and
            // the node is a root of the map's tree.
            SiteMapNode pageItemView = new SiteMapNode(pageItemOrNode, parent);
            parent.AddChild(pageItemView);
            pageItemView.drawbotType = typeof(Visual);
            
            return pageItemView;
        }

        public static SiteMapNode Create(Obj pageNode, SiteMapNode parent)
        {
            // A child node takes the map from its parent node and records the parent, so the
            // map-backed accessors give the same results across the whole tree.
            SiteMapNode pageView = new SiteMapNode(pageNode, parent.mParentMap);
            parent.AddChild(pageView);
            pageView.mParentMapNode = parent;
            pageView.drawbotType = typeof(Visual);
            
            return pageView;
        }

        //==================================================
        // View model accessors
        //==================================================

        public Obj pagePageItem
        {
            get { return mPagePageItem; }
        }

        public bool isMaster  // not to be confused with the inspector "Master" checkbox, now "Pin to All Artboards"
        {
            get { return mPagePageItem.pageIsMasterPage; }
        }

        public bool showMasterBadge
        {
            // With no map, the defaults are badge shown, device NONE, thumbSize 10 and thumbnails
            // hidden.
            get { return mParentMap == null ? true : mParentMap.showMasterBadges; }
        }

        // master page name
        public string masterTitle
        {
            // Falls back to kNoneMasterName unless both the page item and its master page are
            // non-null.
            get { return mPagePageItem != null && mPagePageItem.masterPage != null ? mPagePageItem.masterPage.title : kNoneMasterName; }
        }

        public bool showButtons
        {
            get { return mShowButtons; }
            set
            {
                // UpdateUI runs on every set, even when the value does not change.
                mShowButtons = value;
                UpdateUI();
            }
        }

        public SiteMap.Device device
        {
            get { return mParentMap == null ? SiteMap.Device.NONE : mParentMap.siteRenditionDevice; }
        }

        public int thumbSize
        {
            get { return mParentMap == null ? 10 : mParentMap.thumbSize; }
        }

        public bool showThumbnail
        {
            get { return mParentMap == null ? false : mParentMap.showThumbnails; }
        }

        public float fontSize
        {
            get { return currentNodeLayout.fontSize; }
        }

        public event Action<SiteMapNode, float, float> desiredSizeChanged;

        //==================================================
        // Properties
        //==================================================

        public Obj pageItem { get { return mPagePageItem; } }
        public Obj node { get { return (mPageNode ?? mPagePageItem); } }

        /**
         * returns the height of the tree in this node (including this node)
         */
        public int treeDepth { get { return (int)treeSize.y; } }
        /**
         * returns the number of leaves descending from and including this node (so if this node has no children, it returns 1)
         */
        public int numLeaves { get { return (int)treeSize.x; } }
        /**
         * returns the dimensions of the tree in this node (including this node)
         */
        public PointF32 treeSize {
            get
            {
                if (!mCachedTreeSize.isZero) return mCachedTreeSize;
                // x is the sum of the children's leaf counts and y is one plus the deepest child's
                // depth; each child reads its own cache. For example, children with (leaves 2,
                // depth 1) and (leaves 1, depth 2) give (3, 3). If child pages are hidden or there
                // are no children, the result is (1, 1).
                mCachedTreeSize = new PointF32((showChildPages && mChildMapNodes.Any()) ? mChildMapNodes.Select(node => node.numLeaves).Sum() : 1, 1 + ((showChildPages && mChildMapNodes.Any()) ? mChildMapNodes.Select(node => node.treeDepth).Max() : 0));
                return mCachedTreeSize;
            }
        }

        public SiteMap.ViewMode viewMode
        {
            // Only ListNodeLayout counts as kList; any other layout type is reported as kMap.
            get { return mCurrentNodeLayout.GetType() == typeof(ListNodeLayout) ? SiteMap.ViewMode.kList : SiteMap.ViewMode.kMap; }
            set
            {
                bool currentUpdated = false;
                // The layout is rebuilt only when its type differs from the requested mode. It is
                // assigned through the currentNodeLayout property rather than the field, and label
                // alignment, child layout direction and disclosure style are switched to match.
                if (value == SiteMap.ViewMode.kList)
                {
                    if (mCurrentNodeLayout == null || mCurrentNodeLayout.GetType() != typeof(ListNodeLayout))
                    {
                        currentNodeLayout = new ListNodeLayout(this, isMaster);
                        mMasterLabel.alignment = UIStaticText.Alignment.kLeft;
                        mPageNameEdit.alignment = UIHotTextEdit.Alignment.kLeft;
                        mCurrentChildNodeLayout = new WidgetContainer.BoundedColumnLayout();
                        mDiscloseHierarchyButton.visualStyle = UIDisclosureButton.VisualStyle.kTriangle;
                        currentUpdated = true;
                    }
                }
                else
                {
                    if (mCurrentNodeLayout == null || mCurrentNodeLayout.GetType() != typeof(MapNodeLayout))
                    {
                        currentNodeLayout = new MapNodeLayout(this, isMaster);
                        mMasterLabel.alignment = UIStaticText.Alignment.kCenter;
                        mPageNameEdit.alignment = UIHotTextEdit.Alignment.kCenter;
                        mCurrentChildNodeLayout = new WidgetContainer.BoundedRowLayout();
                        mDiscloseHierarchyButton.visualStyle = UIDisclosureButton.VisualStyle.kChevron;
                        currentUpdated = true;
                    }
                }

                // Children are updated only if this node's layout actually changed; each child
                // then repeats the same check.
                if (currentUpdated && mChildMapNodes != null)
                {
                    foreach (SiteMapNode childNode in mChildMapNodes)
                    {
                        childNode.viewMode = value;
                    }
                }
            }
        }

        public void BeginEditPageName()
        {
            RectF32 labelBounds = currentNodeLayout.bounds;
            // The label bounds are converted from this node's local space to the map's local space
            // through global coordinates, so that ScrollIntoView gets a rectangle in map terms.
            // The scroll happens before editing starts.
            RectF32 editBounds = new RectF32(mParentMap.GlobalToLocal(this.LocalToGlobal(labelBounds.topLeft)), mParentMap.GlobalToLocal(this.LocalToGlobal(labelBounds.bottomRight)));
            mParentMap.ScrollIntoView(editBounds);
            mPageNameEdit.BeginEdit();
        }

        //==================================================
        // App hooks
        //==================================================

        public bool collapsed
        {
            get { return mCollapsed; }
            set
            {
                // mCollapsed is not changed here. The queued task calls CollapsePage(value) later
                // on the idle queue of the page's site, so reading collapsed right after setting
                // it still returns the old value.
                if (mCollapsed != value)
                {
                    // The lambda ignores the page argument the task passes in and closes over
                    // value.
                    IdleTaskQueue.QueueForSite(Site.Wrap(mPagePageItem.museSite)).Add(new PageActionTask(mPagePageItem, (Action<object>)(page => {
                        CollapsePage(value);
                    })));
                }
            }
        }
    }
}
