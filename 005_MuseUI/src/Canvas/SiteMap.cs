/*
 * Presents a site's pages as a scrollable map or list of SiteMapNode widgets hosted inside a
 * ScrollView. SetPages replaces all nodes for a page array and then listens to that array, so that
 * later add, move and remove events patch the node set through SyncPages. Every change that
 * affects size passes through a LayoutSuspender, which holds back per-node reflows and then
 * recomputes the scroll content rectangle and lays out the children once. The map also pans with a
 * right-button drag, draws a themed background and optional grid, and forwards drag and drop over
 * empty space to its last node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MuseCore.Site;
using Common.Drawbot;
using Common.Utils;
using Common.UI;
using Common.Actionscript;
using Common.Geometry;

namespace MuseUI.Canvas
{
	public class SiteMap : DropTargetContainerView
	{
		/// <summary>
		/// Background painter for the map; it reaches the owning widget through drawingWidget to
		/// read its aperture and grid flag.
		/// </summary>
		private class Visual : Drawbot
		{
			public Visual()
			{
			}
			
			/// <summary>
			/// Fills the visible aperture with a colour chosen by theme brightness and, when the
			/// grid is on, adds one-pixel horizontal and vertical lines every 14 units as a child
			/// graphic of that fill.
			/// </summary>
			public override bool Draw(Common.Geometry.RectF32 bounds,UIMatrixF32 localToGlobalMatrix)
			{
				using (Common.Drawbot.Rectangle rectangle = new Common.Drawbot.Rectangle(drawingWidget.aperture, 0f))
				{
					// Brightness times three, rounded, indexes the four-entry tables: for example
					// 0.5 gives 1.5, which Math.Round takes to 2.
					ColorRGBA fillColor = new ColorRGBA(drawGrid ? kGridBackgrounds[(int)Math.Round(ColorRGBA.GetThemeBrightness() * 3d)] : kSolidBackgrounds[(int)Math.Round(ColorRGBA.GetThemeBrightness() * 3d)], 1f);
					rectangle.fill = new Common.Drawbot.Fill(fillColor);

					if (drawGrid)
					{
						Common.Geometry.RectF32 aperture = drawingWidget.aperture;
						Graphic graphic = new Graphic();
						rectangle.AddChild(graphic);
						// The first line sits on a multiple of 14 measured from bounds.top, so the
						// grid moves with the content as it scrolls: with bounds.top 0 and
						// aperture.top 30, 30 % 14 is 2, so y starts at 30.5 + 12 = 42.5. The 0.5
						// centres the one-pixel stroke on a pixel row.
						for (float y = aperture.top + 0.5f + (14f - (aperture.top - bounds.top) % 14f); y < aperture.bottom; y += 14f)
						{
							graphic.MoveTo(new Common.Geometry.PointF32(aperture.left, y));
							graphic.LineTo(new Common.Geometry.PointF32(aperture.right, y));
						}
						// Same alignment as the rows, measured from bounds.left.
						for (float x = aperture.left + 0.5f + (14f - (aperture.left - bounds.left) % 14f); x < aperture.right; x += 14f)
						{
							graphic.MoveTo(new Common.Geometry.PointF32(x, aperture.top));
							graphic.LineTo(new Common.Geometry.PointF32(x, aperture.bottom));
						}
						graphic.stroke = new Stroke(new ColorRGBA(kGridLines[(int)Math.Round(ColorRGBA.GetThemeBrightness() * 3d)], 1f), 1f);
					}
					
					rectangle.Draw(drawbot);
				}
				return false;
			}
			
			/// <summary>
			/// False when the drawing widget is not a SiteMap, so the painter then uses the solid
			/// background.
			/// </summary>
			private bool drawGrid
			{
				get
				{
					return drawingWidget is SiteMap && (drawingWidget as SiteMap).drawGrid;
				}
			}
			
			/// <summary>
			/// Each of the three tables holds one entry per rounded brightness step, indexed as in
			/// Draw.
			/// </summary>
			private static readonly float[] kSolidBackgrounds = new float[] {
				0.0900000036f, 
				0.129999995f, 
				0.730000019f, 
				0.839999974f
			};
			
			private static readonly float[] kGridBackgrounds = new float[] {
				0.119999997f, 
				0.140000001f, 
				1f, 
				1f
			};
			
			private static readonly float[] kGridLines = new float[] {
				0.0900000036f, 
				0.100000001f, 
				0.959999979f, 
				0.959999979f
			};
		}
	
		/// <summary>
		/// Batches layout work: while it is alive, node size events do not reflow the map, and
		/// disposing it runs one full relayout. Suspenders do not nest, because the inner Dispose
		/// clears the flag.
		/// </summary>
		private class LayoutSuspender : System.IDisposable
		{		
			public LayoutSuspender(SiteMap map)
			{
				mMap = map;
				mMap.mLayoutSuspended = true;
			}
		
			/// <summary>
			/// The steps run in this order: drop the cached node size, reopen layout, tell
			/// listeners the new desired size (the constructor's handler resizes the scroll
			/// content), then set the content to layout size plus both margins and place the
			/// children.
			/// </summary>
			public void Dispose()
			{
				mMap.cachedNodeSizeValid = false;
				mMap.mLayoutSuspended = false;
				mMap.desiredSizeChanged(mMap, mMap.desiredWidth, mMap.desiredHeight);
				
				mMap.mScrollView.contentRect = new Common.Geometry.RectF32(new PointF32(), mMap.layout.CalculateSize(mMap.layoutOrder) + (mMap.margins * 2));
				mMap.LayoutChildren();
			}
			
			private SiteMap mMap;
		}

		public enum EdgeBinding : int {
			kTop=0,kBottom,kLeft,kRight
		}

		/// <summary>
		/// Raised with the new desired width and height; the constructor subscribes a handler that
		/// copies them into the scroll view's content rectangle.
		/// </summary>
		public event System.Action<SiteMap,float,float> desiredSizeChanged = (sender,w,h) => {};
		
		/* ========================================================= THUMB SIZE ========================================================= */
		public const int kMinThumbSize = 2;
		public const int kMaxThumbSize = 25;
		public const int kDefaultThumbSize = 10;
		
		private int mThumbSize = kDefaultThumbSize;
		
		public event System.Action<int> thumbSizeChanged = (int newSize) => {};
		
		/// <summary>
		/// The setter clamps to 2 through 25, so 30 becomes 25 and 0 becomes 2. It raises
		/// thumbSizeChanged inside a suspension, so the relayout happens once, after the
		/// subscribers have run.
		/// </summary>
		public int thumbSize
		{
			get
			{
				return mThumbSize;
			}

			set
			{
				using(LayoutSuspender suspend = new LayoutSuspender(this))
				{
					mThumbSize = Math.Min(kMaxThumbSize, Math.Max(2, value));
					thumbSizeChanged(mThumbSize);
				}
			}
		}
		
		private bool mShowThumbnails = true;

		public event System.Action<bool> showThumbnailsChanged = (bool show) => {};

		/// <summary>
		/// Unlike the other display toggles, this one raises its event without a suspension or
		/// relayout, and it raises it even when the value is unchanged.
		/// </summary>
		public bool showThumbnails
		{
			get { return mShowThumbnails; }
			set
			{
				mShowThumbnails = value;
				showThumbnailsChanged(mShowThumbnails);
			}
		}

		private bool mShowMasterBadges = true;
		public event System.Action<bool> showMasterBadgesChanged = (bool show) => {};
		/// <summary>
		/// Badges change node size, so the change is wrapped in a suspension that relays out on
		/// exit.
		/// </summary>
		public bool showMasterBadges
		{
			get
			{
				return mShowMasterBadges;
			}
			set
			{
				using (LayoutSuspender suspend = new LayoutSuspender(this))
				{
					mShowMasterBadges = value;
					showMasterBadgesChanged(mShowMasterBadges);
				}
			}
		}

		private bool mForceThumbnailGeneration;

		/// <summary>
		/// Every LayoutSuspender disposal clears this flag, so a size cached through CacheNodeSize
		/// lasts only until the next batched layout change.
		/// </summary>
		public bool cachedNodeSizeValid { get; private set; }
		public PointF32 cachedNodeSize { get; private set; }

		/// <summary>
		/// Stores the size, marks it valid and returns it unchanged, so a caller can cache and use
		/// the value in one expression.
		/// </summary>
		public PointF32 CacheNodeSize(PointF32 nodeSize)
		{
			cachedNodeSize = nodeSize;
			cachedNodeSizeValid = true;
			return nodeSize;
		}
		
		/* ========================================================= THUMB SIZE ========================================================= */
		
		/* ========================================================== VIEW MODE ========================================================= */
		public enum ViewMode
		{
			kMap,
			kList
		}

		private ViewMode mViewMode;
		/// <summary>
		/// Assigning the current mode does nothing. A new mode swaps the layout (map uses rows,
		/// list uses columns) and pushes the mode to every node inside one suspension.
		/// </summary>
		public ViewMode viewMode
		{
			get
			{
				return mViewMode;
			}

			set
			{
				if (mViewMode != value)
				{
					using (LayoutSuspender suspend = new LayoutSuspender(this))
					{
						// The query is lazy and runs in the foreach below, after mViewMode and the
						// layout have been set.
						var nodes = mChildWidgets.Where(node => node is SiteMapNode).Select(node => (SiteMapNode)node);
						mViewMode = value;
						layout = mViewMode == ViewMode.kMap ? (WidgetContainer.ILayout) mRowLayout : (WidgetContainer.ILayout) mColumnLayout;
						foreach (var node in nodes)
						{
							node.viewMode = value;
						}
					}
				}
			}
		}
		/* ========================================================== VIEW MODE ========================================================= */
		
		/* ========================================================== PROPERTIES ========================================================= */
		/* ==================== PUBLIC ==================== */
		public EdgeBinding binding
		{
			// Left and bottom always stay near and far; only top follows a bottom binding and only
			// right follows a left binding, as in Create.
			set
			{
				mScrollView.leftBinding = Common.UI.Widget.LayoutBindingEdge.kNear;
				mScrollView.topBinding = value == EdgeBinding.kBottom ?
					Common.UI.Widget.LayoutBindingEdge.kFar :
					Common.UI.Widget.LayoutBindingEdge.kNear;
				mScrollView.rightBinding = value == EdgeBinding.kLeft ?
					Common.UI.Widget.LayoutBindingEdge.kNear :
					Common.UI.Widget.LayoutBindingEdge.kFar;
				mScrollView.bottomBinding = Common.UI.Widget.LayoutBindingEdge.kFar;
			}
		}

		public RectF32 scrollerBounds
		{
			get
			{
				return mScrollView.bounds;
			}
			set
			{
				mScrollView.bounds = value;
			}
		}

		public bool drawGrid { get; private set; }

		public Common.StrIDS label
		{
			set
			{
				labelString = Common.LocStrings.Get(value);
			}
		}

		/// <summary>
		/// Reads as empty when no label widget exists. The private setter goes through SyncLabel,
		/// which creates, updates or removes that widget.
		/// </summary>
		public string labelString
		{
			get
			{
				if (mLabelText == null)
				{
					return "";
				}
				return mLabelText.text;
			}
			private set
			{
				SyncLabel(value);
			}
		}

		public Common.StrIDS labelTip
		{
			set
			{
				labelTipString = Common.LocStrings.Get(value);
			}
		}

		public string labelTipString
		{
			get
			{
				if (mLabelText == null)
				{
					return "";
				}
				return mLabelText.toolTip;
			}
			private set
			{
				if (mLabelText != null)
				{
					mLabelText.toolTip = value;
				}
			}
		}

		/// <summary>
		/// Without a layout the current width is returned; otherwise it is the laid-out content
		/// plus a margin on each side, for example 400 + 2 × 20 = 440.
		/// </summary>
		public override float desiredWidth
		{
			get
			{
				if (layout == null)
				{
					return width;
				}
				return layout.CalculateSize(layoutOrder).x + 2f * margins.x;
			}
		}

		public override float desiredHeight
		{
			get
			{
				if (layout == null)
				{
					return height;
				}
				return layout.CalculateSize(layoutOrder).y + 2f * margins.y;
			}
		}

		public float scrollBarSize
		{
			get
			{
				return mScrollView.scrollBarSize;
			}
		}

		public bool isMastersMap { get; private set; }
		
		public readonly PointF32 margins = new PointF32(20, 20);
		
		/// <summary>
		/// Rebuilds the map for a new page array. Old nodes are detached and disposed, the listener
		/// moves from the old array to the new one, and one node is created for each page, all
		/// inside one suspension.
		/// </summary>
		public void SetPages(AS.Array pages, bool masters, Device renditionDevice)
		{
			using (LayoutSuspender suspend = new LayoutSuspender(this))
			{
				// First, wipe out existing nodes.
				var oldNodes = mChildWidgets.Where(node => node is SiteMapNode).Select(node => node as SiteMapNode).ToList();
				// The nodes are copied to a list first because RemoveChild changes mChildWidgets
				// while they are being removed.
				foreach (var node in oldNodes)
				{
					node.visible = false;
					RemoveChild(node);
					node.Dispose();
				}
				
				siteRenditionDevice = renditionDevice;
				isMastersMap = masters;

				// The list layout starts lower for normal pages than for masters.
				if (isMastersMap)
				{
					// Only the column (list) origin depends on the masters flag; the row origin
					// stays as the constructor set it.
					mColumnLayout.origin = new Common.Geometry.PointF32(20, 12);
				}
				else
				{
					mColumnLayout.origin = new Common.Geometry.PointF32(20, 30);
				}

				// The listener is taken off the old array before that array is disposed, so no
				// collection events arrive at this map from it afterwards.
				if (mCollectionChangedCallback != null)
				{
					((dynamic)mCollection).removeEventListener(EventListener.collectionChange, mCollectionChangedCallback);
					mCollectionChangedCallback.Dispose();
				}
				
				// A new callback object is made on every call, so the one removed above is never
				// reused.
				mCollectionChangedCallback = new Callback(new CollectionChangedCallbackDelegate(CollectionChanged));
				if (mCollection != null)
				{
					mCollection.Dispose();
					mCollection = null;
				}
				// The map takes over the array: it is disposed on the next SetPages call or in
				// DoDispose.
				mCollection = pages;
				((dynamic)mCollection).addEventListener(EventListener.collectionChange, mCollectionChangedCallback);


				// Add new nodes.
				foreach (var page in pages)
				{
					dynamic pageObj = Obj.Wrap(page);
					// The same filter appears in CreatePageNode, so pages later added through
					// SyncPages are filtered as well.
					if (isMastersMap && pageObj.title == kNoneMasterName) // The "None" master is not shown.
					{
						continue;
					}
					
					CreatePageNode(pageObj);
				}
			}
		}

		public void ScrollIntoView(RectF32 viewRect)
		{
			mScrollView.ScrollIntoView(viewRect);
		}
		
		public bool forceThumbnailGeneration
		{
			get
			{
				return mForceThumbnailGeneration;
			}
		
			set
			{
				mForceThumbnailGeneration = value;
				foreach (var node in mChildWidgets.Where(node => node is SiteMapNode).Select(node => (SiteMapNode) node))
				{
					node.UpdateThumbnailGeneration();
				}
			}
		}

		/// <summary>
		/// Runs as one named user action whose label depends on the masters flag. It creates a page
		/// for the rendition that matches this map's device, then starts name editing on the first
		/// node that holds that page, if one exists by then.
		/// </summary>
		public void CreatePage()
		{
			Common.StrIDS txid = isMastersMap ? Common.StrIDS.IDS__SitePlan__Commands__NewMasterPage : Common.StrIDS.IDS__SitePlan__Commands__NewPage;
			using(site.BeginUserAction(txid, false))
			{
				string deviceStr = siteRenditionDevice.ToString();
				AS.com.adobe.muse.site.model.SiteRendition rendition = AS.com.adobe.muse.site.model.SiteRendition.
					FindByDeviceAndScreenWidth(site.asSite, deviceStr);
				var newPage = site.asSite.createNewPage(rendition.obj, "", isMastersMap);
				foreach (var node in mChildWidgets.Where(node => node is SiteMapNode).Select(node => (SiteMapNode) node))
				{
					if (node.IsPage(newPage))
					{
						node.BeginEditPageName();
						break;
					}
				}
			}
		}

		/* ==================== PRIVATE ==================== */

		private MuseCore.Site.Site site
		{
			// Null when the hosting window is not a SiteWindow, which the CreatePage and
			// deactivation paths pass on as it is.
			get
			{
				return siteWindow is SiteWindow ? (siteWindow as SiteWindow).GetSite() as MuseCore.Site.Site : null;
			}
		}

		private ScrollView mScrollView = null;
		private StaticText mLabelText = null;

		/// <summary>
		/// Ratio of full map size to visible size, used to scale the mouse motion: a 2000-wide map
		/// in a 500-wide view gives 4, so a 10-pixel drag scrolls 40.
		/// </summary>
		private PointF32 panMultiplier
		{
			get
			{
				return new PointF32((float)bounds.width / mScrollView.viewableRect.width, (float)bounds.height / mScrollView.viewableRect.height);
			}
		}
		/* ========================================================== PROPERTIES ========================================================= */
		
		/* ========================================================== CONSTRUCTOR ========================================================== */
		public static SiteMap Create(Window parent, EdgeBinding binding, Common.Geometry.RectF32 bounds, bool withGrid)
		{
			// The constructor is private; this factory builds the scroll view, installs the map as
			// its contents, adds the scroll view to the parent window and sets the window, which
			// hooks its activation events.
			SiteMap map = new SiteMap();
	
			map.mScrollView = new ScrollView();
			map.mScrollView.SetCustomContents(map, (ScrollView.Flags)0);
			map.mScrollView.bounds = bounds;
			map.mScrollView.leftBinding = Common.UI.Widget.LayoutBindingEdge.kNear;
			map.mScrollView.topBinding = binding == EdgeBinding.kBottom ?
				Common.UI.Widget.LayoutBindingEdge.kFar :
				Common.UI.Widget.LayoutBindingEdge.kNear;
			map.mScrollView.rightBinding = binding == EdgeBinding.kLeft ?
				Common.UI.Widget.LayoutBindingEdge.kNear :
				Common.UI.Widget.LayoutBindingEdge.kFar;
			map.mScrollView.bottomBinding = Common.UI.Widget.LayoutBindingEdge.kFar;
			map.mScrollView.visible = true;
			parent.AddChild(map.mScrollView);

			map.drawGrid = withGrid;
			map.drawbotType = typeof(Visual);
			map.wantsFocus = true;
			// Assigning through the property subscribes to the parent's activated and deactivated
			// events.
			map.siteWindow = parent;

			return map;
		}
		
		private Common.UI.WidgetContainer.RowLayout mRowLayout = new Common.UI.WidgetContainer.RowLayout();
		private Common.UI.WidgetContainer.ColumnLayout mColumnLayout = new Common.UI.WidgetContainer.ColumnLayout();
		/// <summary>
		/// Connects the size chain: a thumb size change raises desiredSizeChanged, which resizes
		/// the scroll content. It also starts in row (map) layout, matching the default kMap mode.
		/// </summary>
		private SiteMap():
			base()
		{
			thumbSizeChanged += (int newSize) => {desiredSizeChanged(this, desiredWidth, desiredHeight);};
			desiredSizeChanged += (SiteMap sender, float width, float height) => {mScrollView.contentRect = new Common.Geometry.RectF32(new PointF32(), new PointF32(width, height));};
			mRowLayout.origin = new Common.Geometry.PointF32(20, 20);
			mColumnLayout.origin = new Common.Geometry.PointF32(20, 20);
			layout = mRowLayout;
			mouseDown += HandleMouseDown;
			mouseUp += HandleMouseUp;
			mouseMoved += HandleMouseMove;
			wantsCapture = true;
		}
		
		/// <summary>
		/// Only a single right-button click starts panning; any other click returns false and is
		/// not consumed here.
		/// </summary>
		private bool HandleMouseDown(Widget sender, int x, int y, Widget.MouseButton button, int clickCount)
		{
			bool didHit = button == Widget.MouseButton.kRight && clickCount == 1;
			if (didHit)
			{
				mPanning = true;
				UpdateCursor(Widget.CursorID.kFist);
				// The start is stored in global coordinates because scrolling moves the map under
				// the mouse, so local coordinates of a fixed screen point would shift during the
				// drag.
				mPanStart = LocalToGlobal(new PointF32(x, y));
			}
			return didHit;
		}
		
		/// <summary>
		/// Ends a pan on release of any button and reports the event as handled only if a pan was
		/// in progress.
		/// </summary>
		private bool HandleMouseUp(Widget sender, int x, int y, Widget.MouseButton button, int clickCount)
		{
			bool didHit = mPanning;
			if (mPanning)
			{
				mPanning = false;
				UpdateCursor(Widget.CursorID.kDefault);
				mPanStart.SetZero();
			}
			return didHit;
		}
		
		/// <summary>
		/// Returns true only while panning. Outside a pan every move resets the cursor to the
		/// default.
		/// </summary>
		private bool HandleMouseMove(Widget sender, int x, int y)
		{
			bool didHit = mPanning;
			if (mPanning)
			{
				PointF32 beginGlobal = mPanStart;
				PointF32 endGlobal = LocalToGlobal(new PointF32(x, y));
				// Screen movement is scaled by panMultiplier before scrolling, as in the worked
				// example on that property.
				PointF32 delta = (endGlobal - beginGlobal) * panMultiplier;
				mScrollView.ScrollBy(delta);
				// Moving the anchor to the current point makes each move scroll by its own
				// increment, not by the total since the press.
				mPanStart = endGlobal;
				return didHit;
			}
			UpdateCursor(Widget.CursorID.kDefault);
			return didHit;
		}
		
		private PointF32 mPanStart;
		private bool mPanning = false;
		private bool mLayoutSuspended = false;

		
		/// <summary>
		/// Applies the requested cursor only when the map is larger than its aperture in either
		/// dimension; otherwise the map cannot move, and the default cursor is kept.
		/// </summary>
		private void UpdateCursor(Widget.CursorID cursor)
		{
			// Avoids popping the FIST cursor before the map can be moved.
			RectF32 viewable = aperture;
			RectF32 content = bounds;
			if (viewable.width < content.width || viewable.height < content.height)
			{
				cursorID = cursor;
			}
			else
			{
				cursorID = Widget.CursorID.kDefault;
			}
		}
		
		/// <summary>
		/// Runs the base disposal, then detaches and disposes the collection listener and the page
		/// array, and clears siteWindow so the window's activation handlers are removed.
		/// </summary>
		protected override void DoDispose()
		{
			base.DoDispose();
			if (mCollectionChangedCallback != null)
			{
				((dynamic)mCollection).removeEventListener(EventListener.collectionChange, mCollectionChangedCallback);
				mCollectionChangedCallback.Dispose();
				mCollectionChangedCallback = null;
			}
			if (mCollection != null)
			{
				mCollection.Dispose();
				mCollection = null;
			}
			siteWindow = null;
		}
		
		public Common.UI.Window siteWindow
		{
			get
			{
				return mSiteWindow;
			}
			// Unhooks the previous window before hooking the new one, so assigning twice never
			// leaves double subscriptions; assigning null only unhooks.
			private set
			{
				if (mSiteWindow != null)
				{
					mSiteWindow.activated -= SiteWindowActivated;
					mSiteWindow.deactivated -= SiteWindowDeactivated;
				}
				
				mSiteWindow = value;
				
				if (mSiteWindow != null)
				{
					mSiteWindow.activated += SiteWindowActivated;
					mSiteWindow.deactivated += SiteWindowDeactivated;
				}
			}
		}
		
		private Common.UI.Window mSiteWindow;

		private const string kNoneMasterName = "None";

		/// <summary>
		/// A null or empty text removes and disposes the label widget. The first non-empty text
		/// creates a 15-point label; later texts reuse it. Each time the bounds are set to the
		/// measured text width by 18 high.
		/// </summary>
		private void SyncLabel(string labelText)
		{
			if (string.IsNullOrEmpty(labelText))
			{
				if (mLabelText != null)
				{
					mLabelText.visible = false;
					RemoveChild(mLabelText);
					mLabelText.Dispose();
					mLabelText = null;
				}
			}
			else if (mLabelText == null)
			{
				mLabelText = new StaticText();
				AddChild(mLabelText);
				mLabelText.text = labelText;
				mLabelText.fontSize = 15;
				// Bounds are set after the text so that textWidth measures the new string.
				mLabelText.bounds = new RectF32(0, 0, mLabelText.textWidth, 18);
				mLabelText.visible = true;
			}
			else
			{
				mLabelText.text = labelText;
				mLabelText.bounds = new RectF32(0, 0, mLabelText.textWidth, 18);
			}
		}

		/// <summary>
		/// Member names must match the kind strings sent by the collection, because
		/// CollectionChanged parses those strings by name.
		/// </summary>
		protected enum CollectionOp : int
		{
			add,
			move,
			refresh,
			remove,
			replace,
			reset,
			update
		}

		protected enum EventListener : int
		{
			collectionChange,
		}
		
		private delegate void CollectionChangedCallbackDelegate(object collectionChangedEvent);
		
		private AS.Array mCollection;
		
		private Callback mCollectionChangedCallback;
		
		/// <summary>
		/// Skips the "None" master on a masters map. Each created node gets a size handler that
		/// resizes the scroll content and relays out immediately, unless a suspension is active, in
		/// which case the suspension's Dispose does it.
		/// </summary>
		private void CreatePageNode(Obj pageObj)
		{
			if (!isMastersMap || ((dynamic)pageObj).title != kNoneMasterName) // The "None" master is not shown.
			{
				SiteMapNode pageNode = SiteMapNode.Create(pageObj, this);
				pageNode.visible = true;
				pageNode.desiredSizeChanged += (SiteMapNode node, float desiredWidth, float desiredHeight) =>
				{
					if (!mLayoutSuspended)
					{
						mScrollView.contentRect = new RectF32(new PointF32(), layout.CalculateSize(layoutOrder) + (margins * 2));
						LayoutChildren();
					}
				};
			}
		}

		/// <summary>
		/// Brings the nodes in line with the page array by comparing atom references: nodes {A,B,C}
		/// against pages {A,C,D} dispose B and create D. Both result lists are built before any
		/// child is removed, and the desired size is raised only when something changed.
		/// </summary>
		private void SyncPages()
		{
			//~ Setup.
			List<nint> currentNodePageAtomRefs = mChildWidgets.Where(node => node is SiteMapNode).Select(node => (node as SiteMapNode).node.atom.atom).ToList();
			HashSet<nint> pageAtomRefs = new HashSet<nint>(mCollection.Select((page) => page.atom));
			// Pages present in both sets are left alone; their order is applied later through
			// layoutOrder.
			HashSet<nint> newPageAtomRefs = new HashSet<nint>(pageAtomRefs.Where(atom => !currentNodePageAtomRefs.Contains(atom)));
			HashSet<nint> removedPageAtomRefs = new HashSet<nint>(currentNodePageAtomRefs.Where(atom => !pageAtomRefs.Contains(atom)));

			//~ First, wipe out existing nodes that don't have corresponding pages.
			List<SiteMapNode> removedNodes = mChildWidgets.Where(node => node is SiteMapNode &&
				removedPageAtomRefs.Contains((node as SiteMapNode).node.atom.atom)).Select(node => (SiteMapNode)node).ToList();

			//~ Then, add new nodes.
			List<Atom> newPageNodes = mCollection.Where(atom => newPageAtomRefs.Contains(atom.atom)).ToList();

			//~ Destroy nodes with no corresponding page.
			foreach (var node in removedNodes)
			{
				node.visible = false;
				RemoveChild(node);
				node.Dispose();
			}

			// New nodes are created in collection order, after the removals.
			foreach (var page in newPageNodes)
			{
				CreatePageNode(Obj.Wrap(page));
			}
			
			// desiredSizeChanged's constructor handler resizes the scroll content; the children
			// are laid out afterwards by CollectionChanged.
			if (removedNodes.Any() || newPageNodes.Any()) // dispatch this if ANY change is detected.
			{
			 	desiredSizeChanged(this, desiredWidth, desiredHeight);
			}
		}

		/// <summary>
		/// Disposes the event object when done. add, move and remove resync the nodes and relay
		/// out; any other parsed kind is ignored, and Enum.Parse throws on a kind string that
		/// matches no CollectionOp name.
		/// </summary>
		private void CollectionChanged(dynamic collectionChangedEvent)
		{
			using (collectionChangedEvent)
			{
				string e = collectionChangedEvent.kind;
				switch ((CollectionOp)System.Enum.Parse(typeof(CollectionOp), e))
				{
					case CollectionOp.add:
					case CollectionOp.move:
					case CollectionOp.remove:
						SyncPages();
						LayoutChildren();
						break;
				}
			}
		}
		/* ========================================================== CONSTRUCTOR ========================================================== */

		/* ========================================================= MISC ========================================================= */
		public bool isActive
		{
			get
			{
				return siteWindow.isActive;
			}
		}

		public Device siteRenditionDevice { get; private set; }

		public enum Device
		{
			NONE,
			DESKTOP,
			TABLET,
			PHONE
		}

		/// <summary>
		/// Page nodes sorted by their page's index in the current array, so the last entry belongs
		/// to the last page.
		/// </summary>
		internal List<SiteMapNode> rootNodes
		{
			get
			{
				return mChildWidgets.Where(node => node is SiteMapNode).OrderBy(node => mCollection.IndexOf((node as SiteMapNode).node.atom)).Select(node => (SiteMapNode)node).ToList();
			}
		}

		protected override Common.UI.IBoundedObject[] layoutOrder
		{
			get
			{
				// Widgets other than page nodes, such as the label, get key -1 and come before
				// every node, since page indexes start at 0; OrderBy keeps their relative order.
				return mChildWidgets.OrderBy(widget => widget is SiteMapNode ? mCollection.IndexOf((widget as SiteMapNode).node.atom) : -1).ToArray<Widget>();
			}
		}
		
		protected override bool WantsDragDropEvents()
		{
			return true;
		}
		
		//~ Drag and drop over the map is forwarded to the last root node.
		protected override bool HandleDragEnter(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect)
		{
			// With no nodes the drop is refused. Otherwise the point goes from map coordinates
			// through global coordinates into the node's own coordinates.
			var masterNode = rootNodes.LastOrDefault();
			if (masterNode == null)
			{
				outDropEffect = DropAction.kNone;
				return false;
			}
			return (masterNode.ForwardDragEnter(masterNode.GlobalToLocal(LocalToGlobal(inPt)), inRecData, out outDropEffect));
		}

		protected override bool HandleDragOver(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect)
		{
			var masterNode = rootNodes.LastOrDefault();
			if (masterNode == null)
			{
				outDropEffect = DropAction.kNone;
				return false;
			}
			return (masterNode.ForwardDragOver(masterNode.GlobalToLocal(LocalToGlobal(inPt)), inRecData, out outDropEffect));
		}
		
		protected override void HandleDragLeave(ReceiveData inRecData)
		{
			// Leave has no point to convert and is passed on only when a node exists.
			var masterNode = rootNodes.LastOrDefault();
			if (masterNode != null)
			{
				masterNode.ForwardDragLeave(inRecData);
			}
		}
		
		protected override bool HandleDrop(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect)
		{
			var masterNode = rootNodes.LastOrDefault();
			if (masterNode == null)
			{
				outDropEffect = DropAction.kNone;
				return false;
			}
			return (masterNode.ForwardDrop(masterNode.GlobalToLocal(LocalToGlobal(inPt)), inRecData, out outDropEffect));
		}
		/* ========================================================= MISC END ========================================================= */

		/* ========================================================= OPERATIONS ========================================================= */
		private void SiteWindowActivated(Common.UI.Window window)
		{
			// When forced generation is on, activation does not trigger a refresh here; otherwise
			// every node refreshes its thumbnail.
			if (!mForceThumbnailGeneration)
			{
				foreach (var node in mChildWidgets.Where(node => node is SiteMapNode).Select(node => (SiteMapNode) node))
				{
					node.RefreshThumbnail();
				}
			}
		}
		
		private void SiteWindowDeactivated(Common.UI.Window window)
		{
			// Pending thumbnail work for the site is cancelled only when forced generation is off.
			if (!mForceThumbnailGeneration)
			{
				SiteMapNode.CancelThumbnailGeneration(site);
			}
		}
		/* ========================================================= OPERATIONS END ========================================================= */
	}
}
