/*
 * Computes where each part of a site-map node sits and draws the node. WidgetLayout scales the
 * node's thumbSize by a per-device multiplier and aspect ratio, and its map and list subclasses
 * carve the node bounds into a button exclusion region, a thumbnail region and a label region,
 * then place 13-pixel buttons around them. LayoutWidgets copies those rectangles onto the widgets,
 * so bounds must be assigned before any derived rectangle is read. Visual draws from the node's
 * currentNodeLayout: connector lines, the thumbnail or collapsed stack, the export marker and the
 * drop highlight. DragVisual paints the thumbnail into the drag bounds.
 */
using Common;
using Common.Actionscript;
using Common.Drawbot;
using Common.Geometry;
using Common.UI;
using System;
using System.Linq;
using MuseCore.Framework.Queue;
namespace MuseUI.Canvas
{
	internal partial class SiteMapNode : DropTargetContainerView
	{
		private abstract partial class WidgetLayout
		{
			/// <summary>
			/// Per-device scale that thumbnail sizes grow by: phone 7.2, tablet 11.2, any other
			/// device 16.
			/// </summary>
			protected float multiplier
			{
				get
				{
					SiteMap.Device device = this.device;
					if (device != SiteMap.Device.PHONE)
					{
						if (device != SiteMap.Device.TABLET)
						{
							return 16f;
						}
						return 11.2f;
					}
					return 7.2f;
				}
			}
			/// <summary>
			/// Height over width of the thumbnail: phone 1.5, tablet 1.25, any other device 0.75,
			/// so only the non-phone, non-tablet case is wider than tall.
			/// </summary>
			protected float aspectRatio
			{
				get
				{
					SiteMap.Device device = this.device;
					if (device != SiteMap.Device.PHONE)
					{
						if (device != SiteMap.Device.TABLET)
						{
							return 0.75f;
						}
						return 1.25f;
					}
					return 1.5f;
				}
			}
			/// <summary>
			/// Set to false for master pages, which removes the add-child button and the extra
			/// bottom margin that button needs.
			/// </summary>
			protected bool canAddChildren
			{
				get;
				set;
			}
			protected SiteMapNode node
			{
				get;
				private set;
			}
			public WidgetLayout(SiteMapNode nodeToLayout, bool isMaster)
			{
				this.node = nodeToLayout;
				this.canAddChildren = !isMaster;
			}
			/// <summary>
			/// Any widget passed as null is skipped, so callers can omit widgets a node does not
			/// show.
			/// </summary>
			public void LayoutWidgets(Widget name, Widget masterBadge, Widget addBefore, Widget addAfter, Widget addChild, Widget delete, Widget disclose)
			{
				SiteMapNode.WidgetLayout.SetWidgetBounds(name, this.nameBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(masterBadge, this.masterLabelBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(addBefore, this.addBeforeButtonBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(addAfter, this.addAfterButtonBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(addChild, this.addChildButtonBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(delete, this.deleteButtonBounds);
				SiteMapNode.WidgetLayout.SetWidgetBounds(disclose, this.discloseHierarchyButtonBounds);
			}
			public RectF32 bounds
			{
				get
				{
					return this.mBounds;
				}
				set
				{
					this.mBounds = value;
				}
			}
			/// <summary>
			/// Integer division makes the font grow in whole steps, one point per 48 pixels of
			/// thumbnail width beyond 34. Example: width 160 gives 126 / 48 = 2, so 12; width 22
			/// gives -12 / 48, which truncates to 0, so 10.
			/// </summary>
			public virtual float fontSize
			{
				get
				{
					return 10f + (float)((this.thumbWidth - 34) / 48);
				}
			}
			public int thumbSize
			{
				get
				{
					return this.node.thumbSize;
				}
			}
			public bool showMasterBadge
			{
				get
				{
					return this.node.showMasterBadge;
				}
			}
			public bool hasChildren
			{
				get;
				set;
			}
			public SiteMap.Device device
			{
				get
				{
					return this.node.device;
				}
			}
			public PointF32 desiredSize
			{
				get
				{
					return new PointF32(this.desiredWidth, this.desiredHeight);
				}
			}
			public virtual RectF32 thumbnailBounds
			{
				get
				{
					return this.thumbnailRegion.Inset(2f);
				}
			}
			public virtual float labelHeight
			{
				get
				{
					return this.fontSize * 1.25f + 6f;
				}
			}
			public virtual float labelWidth
			{
				get
				{
					return 150f;
				}
			}
			public virtual PointF32 thumbCenter
			{
				get
				{
					return this.thumbnailRegion.Center();
				}
			}
			/// <summary>
			/// Halving, rounding and doubling keeps the width even. Example on desktop with
			/// thumbSize 10: 10 * 16 / 2 = 80, so 160; on phone with thumbSize 3: 10.8 rounds to
			/// 11, so 22.
			/// </summary>
			public virtual int thumbWidth
			{
				get
				{
					return (int)Math.Round((double)((float)this.thumbSize * this.multiplier / 2f)) * 2;
				}
			}
			/// <summary>
			/// Example: width 160 at aspect 0.75 gives 120; width 22 at aspect 1.5 gives 33.
			/// </summary>
			public virtual int thumbHeight
			{
				get
				{
					return (int)Math.Round((double)(this.aspectRatio * (float)this.thumbWidth));
				}
			}
			/// <summary>
			/// The halving and doubling cancel, so this is 25 * multiplier by 25 * multiplier *
			/// aspectRatio, e.g. 400 by 300 on desktop, independent of thumbSize.
			/// </summary>
			public PointF32 thumbBitmapSize
			{
				get
				{
					float x = 25f * this.multiplier / 2f * 2f;
					float y = 25f * this.multiplier / 2f * 2f * this.aspectRatio;
					return new PointF32(x, y);
				}
			}
			private static void SetWidgetBounds(Widget widget, RectF32 bounds)
			{
				if (widget != null)
				{
					widget.bounds = bounds;
				}
			}
		}
		private class MapNodeLayout : SiteMapNode.WidgetLayout
		{
			/// <summary>
			/// Thumbnail plus its 2-pixel inset, the 3-pixel region inset and the 13-pixel button
			/// margin, each counted on both sides: 4 + 6 + 26.
			/// </summary>
			public override float desiredWidth
			{
				get
				{
					return (float)this.thumbWidth + 4f + 6f + 26f;
				}
			}
			/// <summary>
			/// Adds one 14-pixel row, or two when children can be added, and one label row, or two
			/// with the master badge. Example: thumbHeight 120, a child row and no badge with
			/// labelHeight 21: 120 + 4 + 28 + 22 = 174.
			/// </summary>
			public override float desiredHeight
			{
				get
				{
					return (float)this.thumbHeight + 4f + (float)((!this.canAddChildren) ? 1 : 2) * 14f + (float)((!this.showMasterBadge) ? 1 : 2) * (this.labelHeight + 1f);
				}
			}
			public MapNodeLayout(SiteMapNode node, bool isMaster) : base(node, isMaster)
			{
			}
			/// <summary>
			/// Keeps a 13-pixel margin on the left, top and right for the add and delete buttons,
			/// and at the bottom only when the add-child button is shown.
			/// </summary>
			public override RectF32 buttonExclusionRegion
			{
				get
				{
					RectF32 rectF = base.bounds;
					return rectF.Inset(13f, 13f, 13f, (float)((!this.canAddChildren) ? 0 : 13));
				}
			}
			public override RectF32 thumbnailRegion
			{
				get
				{
					RectF32 rectF = this.buttonExclusionRegion;
					// The bottom inset reserves one label row, or two when the master badge shows,
					// so the thumbnail sits above the labels.
					return rectF.Inset(3f, 0f, 3f, (float)((!this.showMasterBadge) ? 1 : 2) * (this.labelHeight + 1f));
				}
			}
			public override RectF32 labelRegion
			{
				get
				{
					RectF32 rectF = this.buttonExclusionRegion;
					// Insetting the top by the thumbnail region's height leaves just the strip
					// below the thumbnail.
					return rectF.Inset(3f, this.thumbnailRegion.height, 3f, 0f);
				}
			}
			public override float labelWidth
			{
				get
				{
					// Wide enough for the region or the wider of the two texts, whichever is
					// larger, but never wider than the node minus 2. Example: region 154, text
					// 180, node 200 gives 180.
					return Math.Min(((Widget)base.node).bounds.width - 2f, Math.Max(this.labelRegion.width, Math.Max(base.node.mMasterLabel.textWidth, base.node.mPageNameEdit.textWidth)));
				}
			}
			public override RectF32 nameBounds
			{
				get
				{
					RectF32 rectF = this.labelRegion;
					// Equal side insets centre the name on the label region; when labelWidth
					// exceeds the region width the insets turn negative and the rectangle spreads
					// outward. The bottom inset frees the badge row when it is shown.
					return rectF.Inset((this.labelRegion.width - this.labelWidth) / 2f, 1f, (this.labelRegion.width - this.labelWidth) / 2f, this.showMasterBadge ? (this.labelHeight + 1f) : 0f);
				}
			}
			public override RectF32 masterLabelBounds
			{
				get
				{
					// An empty rectangle hides the badge when it is not shown.
					if (!this.showMasterBadge)
					{
						return default(RectF32);
					}
					RectF32 rectF = this.labelRegion;
					// The top inset of labelHeight + 2 places the badge on the second label row,
					// one pixel below the name.
					return rectF.Inset((this.labelRegion.width - this.labelWidth) / 2f, this.labelHeight + 2f, (this.labelRegion.width - this.labelWidth) / 2f, 0f);
				}
			}
			public override RectF32 addBeforeButtonBounds
			{
				get
				{
					// A 13-pixel square just left of the exclusion region, vertically centred on
					// the thumbnail and floored to a whole pixel.
					return new RectF32(this.buttonExclusionRegion.left - 13f, (float)Math.Floor((double)(this.thumbCenter.y - 6.5f)), 13f, 13f);
				}
			}
			public override RectF32 addAfterButtonBounds
			{
				get
				{
					return new RectF32(this.buttonExclusionRegion.right, (float)Math.Floor((double)(this.thumbCenter.y - 6.5f)), 13f, 13f);
				}
			}
			public override RectF32 addChildButtonBounds
			{
				get
				{
					// Empty for master pages, which also empties the disclose button because it
					// reuses this rectangle.
					if (!this.canAddChildren)
					{
						return default(RectF32);
					}
					return new RectF32((float)Math.Ceiling((double)(this.thumbCenter.x - 6.5f)), this.buttonExclusionRegion.bottom, 13f, 13f);
				}
			}
			public override RectF32 deleteButtonBounds
			{
				get
				{
					// Sits above the top-right corner of the exclusion region, nudged one pixel
					// left and down.
					return new RectF32(this.buttonExclusionRegion.right, this.buttonExclusionRegion.top - 13f, 13f, 13f).Offset(-1f, 1f);
				}
			}
			public override RectF32 discloseHierarchyButtonBounds
			{
				get
				{
					// The disclose and add-child buttons share one spot.
					return this.addChildButtonBounds;
				}
			}
		}
		private class ListNodeLayout : SiteMapNode.WidgetLayout
		{
			public override float desiredWidth
			{
				get
				{
					// The 150 matches the fixed label width, and the 36 covers the 15-pixel
					// margins on both sides plus label spacing.
					return (float)this.thumbWidth + 4f + 3f + 150f + 36f;
				}
			}
			public override float desiredHeight
			{
				get
				{
					// Tall enough for the thumbnail or two label rows, whichever is taller; 32 is
					// the two 15-pixel margins plus the label region's 1-pixel top and bottom
					// insets.
					return Math.Max((float)this.thumbHeight + 4f, 2f * this.labelHeight + 1f) + 32f;
				}
			}
			public ListNodeLayout(SiteMapNode node, bool isMaster) : base(node, isMaster)
			{
			}
			public override RectF32 buttonExclusionRegion
			{
				get
				{
					return base.bounds.Inset(15f, 15f, 15f, 15f);
				}
			}
			public override RectF32 thumbnailRegion
			{
				get
				{
					RectF32 rectF = this.buttonExclusionRegion;
					// The right inset of 156 leaves room for the 150-pixel label. Equal top and
					// bottom insets of (height - thumbHeight) / 2 centre the thumbnail vertically.
					return rectF.Inset(3f, (this.buttonExclusionRegion.height - (float)this.thumbHeight) / 2f, 156f, (this.buttonExclusionRegion.height - (float)this.thumbHeight) / 2f);
				}
			}
			public override RectF32 labelRegion
			{
				get
				{
					RectF32 rectF = this.buttonExclusionRegion;
					// Starts 3 pixels past the thumbnail region's right edge, since that region
					// itself begins 3 pixels in.
					return rectF.Inset(6f + this.thumbnailRegion.width, 1f, 3f, 1f);
				}
			}
			public override RectF32 nameBounds
			{
				get
				{
					// Centred on the thumbnail's vertical centre, or raised by half a row plus 1
					// when the badge shows, so that name and badge stack around the centre.
					return new RectF32(this.labelRegion.left, this.thumbCenter.y - this.labelHeight / 2f - (this.showMasterBadge ? (this.labelHeight / 2f + 1f) : 0f), 150f, this.labelHeight);
				}
			}
			public override RectF32 masterLabelBounds
			{
				get
				{
					if (!this.showMasterBadge)
					{
						return default(RectF32);
					}
					RectF32 rectF = this.labelRegion;
					return new RectF32(rectF.left, this.thumbCenter.y + 0.5f, 150f, this.labelHeight);
				}
			}
			public override RectF32 addBeforeButtonBounds
			{
				get
				{
					// In list view the insert buttons go above and below the row, centred on the
					// thumbnail, 2 pixels outside the exclusion region.
					return new RectF32((float)Math.Floor((double)(this.thumbCenter.x - 6.5f)), this.buttonExclusionRegion.top - 13f - 2f, 13f, 13f);
				}
			}
			public override RectF32 addAfterButtonBounds
			{
				get
				{
					return new RectF32((float)Math.Floor((double)(this.thumbCenter.x - 6.5f)), this.buttonExclusionRegion.bottom + 2f, 13f, 13f);
				}
			}
			public override RectF32 addChildButtonBounds
			{
				get
				{
					if (!this.canAddChildren)
					{
						return default(RectF32);
					}
					RectF32 rectF = this.buttonExclusionRegion;
					// In list view the add-child button sits to the right of the row, vertically
					// centred on the thumbnail.
					return new RectF32(rectF.right + 2f, (float)Math.Floor((double)(this.thumbCenter.y - 6.5f)), 13f, 13f);
				}
			}
			public override RectF32 deleteButtonBounds
			{
				get
				{
					return new RectF32(this.buttonExclusionRegion.right + 2f, this.buttonExclusionRegion.top - 13f - 2f, 13f, 13f).Offset(-1f, 1f);
				}
			}
			public override RectF32 discloseHierarchyButtonBounds
			{
				get
				{
					return this.addChildButtonBounds;
				}
			}
		}
		private class Visual : Drawbot
		{
			public Visual()
			{
			}
			/// <summary>
			/// Returns false in every case. Nothing is drawn when the aperture is empty.
			/// </summary>
			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				SiteMapNode siteMapNode = (SiteMapNode)base.drawingWidget;
				RectF32 aperture = base.drawingWidget.aperture;
				if (!aperture.IsEmpty())
				{
					// Only nodes with a parent draw a line from the thumbnail centre to the node's
					// own top edge (map) or left edge (list); the half-pixel offsets put the
					// 1-pixel stroke on pixel centres.
					if (siteMapNode.mParentMapNode != null)
					{
						Graphic graphic = new Graphic();
						graphic.MoveTo(siteMapNode.currentNodeLayout.thumbCenter.Offset(0.5f, 0.5f));
						if (siteMapNode.viewMode == SiteMap.ViewMode.kMap)
						{
							graphic.LineTo(new PointF32(siteMapNode.currentNodeLayout.thumbCenter.x + 0.5f, 0f));
						}
						else
						{
							graphic.LineTo(new PointF32(0f, siteMapNode.currentNodeLayout.thumbCenter.y + 0.5f));
						}
						graphic.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kThumbnailBorder), 1f);
						graphic.Draw(base.drawbot);
					}
					// Thumbnail, highlights and export marker are drawn only when the thumbnail
					// region falls inside the visible aperture.
					if (siteMapNode.currentNodeLayout.thumbnailRegion.Intersects(aperture))
					{
						if (siteMapNode.showButtons && siteMapNode.viewMode == SiteMap.ViewMode.kMap)
						{
							// In map view, visible buttons add a site-coloured frame reaching 2
							// pixels outside the thumbnail.
							Rectangle rectangle = new Rectangle(siteMapNode.currentNodeLayout.thumbnailBounds.Inset(-2f), 2f);
							rectangle.fill = new Fill(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kColorSite));
							rectangle.Draw(base.drawbot);
						}
						if (siteMapNode.viewMode == SiteMap.ViewMode.kList)
						{
							Rectangle rectangle2 = new Rectangle(siteMapNode.currentNodeLayout.buttonExclusionRegion, 2f);
							rectangle2.fill = new Fill(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kSelection));
							if (siteMapNode.showButtons)
							{
								rectangle2.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kColorSite), 2f);
							}
							rectangle2.Draw(base.drawbot);
						}
						Rectangle rectangle3 = new Rectangle(siteMapNode.currentNodeLayout.thumbnailBounds, 0f);
						rectangle3.fill = new Fill(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kSiteMapThumbnailBackground));
						rectangle3.stroke = new Stroke(ColorRGBA.kBlack, 1f);
						// Collapsed nodes with children draw a stack of frames. The rectangle
						// shrinks by 6 and starts 6 pixels down and right, the loop draws it at
						// offsets 6 and 3 and stops at offset 0, and the line after the loop draws
						// the front frame, leaving two back frames showing at the bottom right.
						if (siteMapNode.collapsed && siteMapNode.hasChildPages)
						{
							float x = rectangle3.x;
							rectangle3.width -= 6f;
							rectangle3.height -= 6f;
							rectangle3.x += 6f;
							rectangle3.y += 6f;
							while (rectangle3.x > x)
							{
								rectangle3.Draw(base.drawbot);
								rectangle3.x -= 3f;
								rectangle3.y -= 3f;
							}
						}
						rectangle3.Draw(base.drawbot);
						if (siteMapNode.showThumbnail)
						{
							RectF32 rectF = siteMapNode.currentNodeLayout.thumbnailBounds;
							if (siteMapNode.collapsed && siteMapNode.hasChildPages)
							{
								// Matches the shrunken front frame of the collapsed stack.
								rectF = rectF.Inset(0f, 0f, 6f, 6f);
							}
							if (siteMapNode.mThumbnailImage != null)
							{
								siteMapNode.mThumbnailImage.bounds = rectF;
								siteMapNode.mThumbnailImage.Draw(base.drawbot);
							}
							// While no thumbnail has been generated, a generation request is made
							// and a translucent overlay covers the area.
							if (!siteMapNode.mThumbnailGenerated)
							{
								siteMapNode.GetThumbnailBitmap();
								Rectangle rectangle4 = new Rectangle(rectF, 0f);
								rectangle4.fill = new Fill(new ColorRGBA(1f, 0.5f));
								rectangle4.Draw(base.drawbot);
							}
							Rectangle rectangle5 = new Rectangle(rectF, 0f);
							rectangle5.stroke = new Stroke(ColorRGBA.kBlack, 1f);
							rectangle5.Draw(base.drawbot);
						}
						SiteMapNode.ExportPolicy exportPolicy = SiteMapNode.ExportPolicy.never;
						// The marker appears only when the page's policy string parses to never;
						// an unparsable string draws nothing. It is a translucent overlay plus a
						// 12-pixel corner triangle whose fill contrasts with the theme brightness.
						if (Enum.TryParse(siteMapNode.mPagePageItem.exportPolicy, out exportPolicy) && exportPolicy == SiteMapNode.ExportPolicy.never)
						{
							RectF32 rectF2 = (siteMapNode.collapsed && siteMapNode.hasChildPages) ? siteMapNode.currentNodeLayout.thumbnailBounds.Inset(0f, 0f, 6f, 6f) : siteMapNode.currentNodeLayout.thumbnailBounds;
							Rectangle rectangle6 = new Rectangle(rectF2, 0f);
							rectangle6.fill = new Fill(new ColorRGBA((float)ColorRGBA.GetThemeBrightness(), 0.5f));
							rectangle6.Draw(base.drawbot);
							Graphic graphic2 = new Graphic();
							PointF32 topRight = rectF2.topRight;
							graphic2.MoveTo(topRight);
							graphic2.LineTo(topRight + new PointF32(0f, 12f));
							graphic2.LineTo(topRight - new PointF32(12f, 0f));
							graphic2.fill = new Fill(new ColorRGBA((ColorRGBA.GetThemeBrightness() < 0.5) ? 0.84f : 0.06f, 1f));
							graphic2.Draw(base.drawbot);
						}
					}
					// Draws a trunk from this node to childNodeRect and a bar from the first to
					// the last sorted child. Child positions are offset by each child's own x or
					// y, so the bar spans from the first child's thumbnail centre to the last's.
					if (siteMapNode.showChildPages && Enumerable.Any<SiteMapNode>(siteMapNode.sortedChildNodes))
					{
						Graphic graphic3 = new Graphic();
						SiteMapNode siteMapNode2 = Enumerable.First<SiteMapNode>(siteMapNode.sortedChildNodes);
						SiteMapNode siteMapNode3 = Enumerable.Last<SiteMapNode>(siteMapNode.sortedChildNodes);
						if (siteMapNode.viewMode == SiteMap.ViewMode.kMap)
						{
							graphic3.MoveTo(new PointF32(siteMapNode.currentNodeLayout.thumbCenter.x + 0.5f, siteMapNode.currentNodeLayout.buttonExclusionRegion.bottom + 0.5f));
							graphic3.LineTo(new PointF32(siteMapNode.currentNodeLayout.thumbCenter.x + 0.5f, siteMapNode.childNodeRect.top + 0.5f));
							graphic3.MoveTo(new PointF32(((Widget)siteMapNode2).x + siteMapNode2.currentNodeLayout.thumbCenter.x + 0.5f, siteMapNode.childNodeRect.top + 0.5f));
							graphic3.LineTo(new PointF32(((Widget)siteMapNode3).x + siteMapNode3.currentNodeLayout.thumbCenter.x + 0.5f, siteMapNode.childNodeRect.top + 0.5f));
						}
						else
						{
							graphic3.MoveTo(new PointF32(siteMapNode.currentNodeLayout.buttonExclusionRegion.right + 0.5f, siteMapNode.currentNodeLayout.thumbCenter.y + 0.5f));
							graphic3.LineTo(new PointF32(siteMapNode.childNodeRect.left + 0.5f, siteMapNode.currentNodeLayout.thumbCenter.y + 0.5f));
							graphic3.MoveTo(new PointF32(siteMapNode.childNodeRect.left + 0.5f, ((Widget)siteMapNode2).y + siteMapNode2.currentNodeLayout.thumbCenter.y + 0.5f));
							graphic3.LineTo(new PointF32(siteMapNode.childNodeRect.left + 0.5f, ((Widget)siteMapNode3).y + siteMapNode3.currentNodeLayout.thumbCenter.y + 0.5f));
						}
						graphic3.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kThumbnailBorder), 1f);
						graphic3.Draw(base.drawbot);
					}
					if (siteMapNode.activeDragGesture != SiteMapNode.PageGesture.kNone)
					{
						SiteMapNode.PageGesture pageGesture = siteMapNode.activeDragGesture;
						ColorRGBA themeColor = ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kColorSite);
						themeColor.alpha = 0.5f;
						// An apply gesture tints the whole thumbnail. Any other gesture tints the
						// strip on the drop side between the drawn bounds and the thumbnail (map)
						// or the exclusion region (list).
						if (pageGesture.HasFlag(SiteMapNode.PageGesture.kApply))
						{
							RectF32 bounds2 = (siteMapNode.collapsed && siteMapNode.hasChildPages) ? siteMapNode.currentNodeLayout.thumbnailBounds.Inset(0f, 0f, 6f, 6f) : siteMapNode.currentNodeLayout.thumbnailBounds;
							Rectangle rectangle7 = new Rectangle(bounds2, 0f);
							rectangle7.fill = new Fill(themeColor);
							rectangle7.Draw(base.drawbot);
						}
						else
						{
							RectF32 bounds3 = siteMapNode.currentNodeLayout.bounds;
							RectF32 bounds4 = (siteMapNode.viewMode == SiteMap.ViewMode.kMap) ? siteMapNode.currentNodeLayout.thumbnailBounds : siteMapNode.currentNodeLayout.buttonExclusionRegion;
							RectF32 bounds5 = default(RectF32);
							// Flags are tested in the order before, after, child, so the first
							// match wins; with none, bounds5 stays empty.
							if (pageGesture.HasFlag(SiteMapNode.PageGesture.kBefore))
							{
								if (siteMapNode.viewMode == SiteMap.ViewMode.kMap)
								{
									bounds5 = new RectF32(bounds.left, bounds4.top, bounds4.left - bounds.left, bounds4.height);
								}
								else
								{
									bounds5 = new RectF32(bounds4.left, bounds.top, bounds4.width, bounds4.top - bounds.top);
								}
							}
							else if (pageGesture.HasFlag(SiteMapNode.PageGesture.kAfter))
							{
								if (siteMapNode.viewMode == SiteMap.ViewMode.kMap)
								{
									bounds5 = new RectF32(bounds4.right, bounds4.top, bounds.right - bounds4.right, bounds4.height);
								}
								else
								{
									bounds5 = new RectF32(bounds4.left, bounds4.bottom, bounds4.width, bounds.bottom - bounds4.bottom);
								}
							}
							else if (pageGesture.HasFlag(SiteMapNode.PageGesture.kChild))
							{
								if (siteMapNode.viewMode == SiteMap.ViewMode.kMap)
								{
									// For child drops the strip reaches the layout bounds rather
									// than the drawn bounds: below in map view, to the right in
									// list view.
									bounds5 = new RectF32(bounds4.left, bounds4.bottom, bounds4.width, bounds3.bottom - bounds4.bottom);
								}
								else
								{
									bounds5 = new RectF32(bounds4.right, bounds4.top, bounds3.right - bounds4.right, bounds4.height);
								}
							}
							Rectangle rectangle8 = new Rectangle(bounds5, 0f);
							rectangle8.fill = new Fill(themeColor);
							rectangle8.Draw(base.drawbot);
						}
					}
				}
				return false;
			}
		}
		private class DragVisual : Drawbot
		{
			public DragVisual()
			{
			}
			/// <summary>
			/// Fills the whole drag bounds with the thumbnail background and a border, then draws
			/// the thumbnail stretched to those bounds. Returns true.
			/// </summary>
			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				SiteMapNode siteMapNode = (SiteMapNode)base.drawingWidget;
				using (Rectangle rectangle = new Rectangle(bounds, 0f))
				{
					rectangle.fill = new Fill(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kSiteMapThumbnailBackground));
					rectangle.stroke = new Stroke(ColorRGBA.kBlack, 1f);
					rectangle.Draw(base.drawbot);
				}
				if (siteMapNode.showThumbnail && siteMapNode.mThumbnailImage != null)
				{
					// The image bounds are saved and restored so the node's own Visual still finds
					// its layout rectangle.
					RectF32 bounds2 = siteMapNode.mThumbnailImage.bounds;
					siteMapNode.mThumbnailImage.bounds = bounds;
					siteMapNode.mThumbnailImage.Draw(base.drawbot);
					siteMapNode.mThumbnailImage.bounds = bounds2;
				}
				return true;
			}
		}
		private partial class ThumbnailQueueTask : IdleTaskQueue.ITask
		{
			private SiteMapNode mNode;
			private Callback mThumbnailUpdatedCallback;
			private Action mComplete;
			private bool mCancelled;
			private string mTaskName;
		}
	}
}
