/*
 * Keeps a site-map node in step with property changes on its page, its master page and its
 * page-tree node, and wires child nodes to two shared listeners. Each change handler disposes the
 * event on exit and parses the event's property name into WatchedProperty. Names that don't parse
 * are ignored. A child's size change makes this node lay out its children again and raise its own
 * desiredSizeChanged, so size changes travel up the tree. The context-menu actions write page
 * properties inside a user action on the page's site.
 */
using System;
using System.Collections.Generic;
using Common.UI;
using Common;
using Common.Actionscript;
using MuseCore.Site;
using MuseCore;

namespace MuseUI.Canvas {
	partial class SiteMapNode : DropTargetContainerView {

		#region Event handling

		private void PagePropertyChanged(dynamic propertyChangedEvent) {
            using (propertyChangedEvent) {

                WatchedProperty prop;
                if (Enum.TryParse<WatchedProperty>((string)propertyChangedEvent.property, out prop)) {
                    switch (prop) {

                        // Clearing mThumbnailGenerated lets the next paint rebuild the thumbnail;
                        // it is rebuilt at once only when forceThumbnailGeneration is set.
                        case WatchedProperty.thumbnailBytes:
                            mThumbnailGenerated = false;
                            Invalidate();
                            if (forceThumbnailGeneration) {
                                GetThumbnailBitmap();
                            }
                            break;

                        case WatchedProperty.masterPage:
                            UpdateMasterPage(propertyChangedEvent);
                            UpdateMasterBadge();
                            break;

                        case WatchedProperty.title:
                            UpdateLabels(false);
                            break;

                    }
                }

            }
		}
		
		
		private void MasterPagePropertyChanged(dynamic propertyChangedEvent) {
            using (propertyChangedEvent) {

                WatchedProperty prop;
                if (Enum.TryParse<WatchedProperty>((string)propertyChangedEvent.property, out prop)) {
                    switch (prop) {

                        case WatchedProperty.title:
                            UpdateMasterBadge();
                            break;

                        // On deletion the callback is removed from the event's target, disposed
                        // and set to null, so a later event cannot detach or dispose it again; the
                        // badge is still refreshed.
                        case WatchedProperty.deleted:
                            if (mMasterPagePropertyChangedCallback != null) {
                                propertyChangedEvent.target.removeEventListener(EventListener.propertyChange, mMasterPagePropertyChangedCallback);
                                ((Obj)mMasterPagePropertyChangedCallback).Dispose();
                                mMasterPagePropertyChangedCallback = null;
                            }
                            UpdateMasterBadge();
                            break;

                    }
                }

            }
		}
		
		
		private void PageNodePropertyChanged(dynamic propertyChangedEvent) {
            using (propertyChangedEvent) {

                WatchedProperty prop;
                if (Enum.TryParse<WatchedProperty>((string)propertyChangedEvent.property, out prop)) {
                    // Only collapsed is handled, and the value is read from mPageNode, not from
                    // the event.
                    if (prop == WatchedProperty.collapsed) {
                        collapsed = mPageNode.collapsed;
                    }
                }

            }
		}
		#endregion

		#region Children handling

		private void AddChildNode(SiteMapNode node) {
			// Both listeners are created once and shared by every child, so RemoveChildNode can
			// detach a child by passing the same delegate instances.
			if (mChildNodeSizeChangedListener == null) {
				mChildNodeSizeChangedListener = (n, w, h) => {
					LayoutChildren();
					desiredSizeChanged(this, base.desiredWidth, base.desiredHeight);
				};
			}
			if (mChildNodeMouseMovedListener == null) {
				// Moving the mouse over a child hides this node's buttons; the handler returns
				// false.
				mChildNodeMouseMovedListener = (sender, x, y) => {
					showButtons = false;
					return false;
				};
			}

			node.desiredSizeChanged += mChildNodeSizeChangedListener;
			node.mouseMoved += mChildNodeMouseMovedListener;
			mChildMapNodes.Add(node);
			InvalidateTreeSize();
        }

        private void RemoveChildNode(SiteMapNode node) {
            // Detaching a handler that was never attached leaves the event unchanged, and
            // List.Remove returns false for a node that is not in the list.
            node.desiredSizeChanged -= mChildNodeSizeChangedListener;
            node.mouseMoved -= mChildNodeMouseMovedListener;
            mChildMapNodes.Remove(node);
            InvalidateTreeSize();
		}


		private void CreateChildNode(Atom pageAtom) {
            // The new node is created with this node as its parent, then made visible before it is
            // added.
            SiteMapNode pn = Create(Obj.Wrap(pageAtom), this);
            pn.visible = true;
            AddChildNode(pn);
        }

		#endregion
		#region Context Menu(s)

		private void ToggleExport() {
			using (((MuseCore.Site.Site)MuseCore.Site.Site.Wrap(mPagePageItem.museSite)).BeginUserAction(StrIDS.IDS__SitePlan__Commands__SetPageProperties)) {
				ExportPolicy exportPolicy = ExportPolicy.never;
				// Only always and never are swapped. Any other parsed value, or a string that
				// doesn't parse, leaves exportPolicy unchanged.
				if (Enum.TryParse<ExportPolicy>(mPagePageItem.exportPolicy, out exportPolicy)) {
					if (exportPolicy == ExportPolicy.always) {
						mPagePageItem.exportPolicy = ExportPolicy.never.ToString();
					} else if (exportPolicy == ExportPolicy.never) {
						mPagePageItem.exportPolicy = ExportPolicy.always.ToString();
					}
				}
			}
		}
		
		private void ChangeNavigationType(PageNavigationType newType) {
			using (((MuseCore.Site.Site)MuseCore.Site.Site.Wrap(mPagePageItem.museSite)).BeginUserAction(StrIDS.IDS__SitePlan__Commands__SetPageProperties)) {
				// The navigation type is stored by its enum name, for example newType.ToString().
				mPagePageItem.navigationOption = newType.ToString();
			}
		}
		#endregion
	}
}
