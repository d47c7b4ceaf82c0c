/*
 * Builds and wires the child widgets of a site map node: a master-page label, an editable
 * page-name field, add-before, add-after, add-child and delete buttons, and a disclosure button.
 * The name field's change handler validates a new name, then either renames the page inside a user
 * action or reverts the field and shows an alert. Both labels share the mouseOverLabels flag
 * through their mouse handlers. The node listens to its page item for stale thumbnails and
 * property changes. When child pages are allowed, it also observes the sub-page collection and
 * builds one child node per sub page before recomputing the tree size.
 */
using AS.com.adobe.muse.pageitem.page;
using Common;
using Common.Actionscript;
using Common.Drawbot;
using Common.UI;
using System;
using System.Collections.Generic;
using OThread = System.Threading.Thread;
using System.Threading;

namespace MuseUI.Canvas
{
	//Supporting Muse 2015.1
	internal partial class SiteMapNode : DropTargetContainerView
	{
		private void CreateChildren()
		{
			mMasterLabel = new StaticText();
			this.AddChild(mMasterLabel);

			// The editable page name label
			mPageNameEdit = new HotTextEdit();
			this.AddChild( mPageNameEdit );

			// Edits to a deleted page, or text equal to the current title, are ignored, so
			// re-applying the same name runs no validation and records no user action.
			mPageNameEdit.changed += ( HotTextEdit sender, string text ) =>
				{
					if( !mPagePageItem.deleted && text != mPagePageItem.title )
					{
						PageFacade.Validation validation = PageFacade.ValidatePageName( text, mPagePageItem );
						if( PageFacade.Validation.kSuccess == validation )
						{
							// The title assignment sits inside the using block, so it is enclosed
							// by a rename-page user action that is closed when the block exits.
							using( MuseCore.Site.Site.Wrap( (Obj)mPagePageItem.museSite ).BeginUserAction( StrIDS.IDS__SitePlan__Commands__RenamePage, false ) )
							{
								mPagePageItem.title = text;
							}
						}
						else
						{
							// The field is reset to the stored title before the alert, so a
							// rejected name never stays on screen.
							mPageNameEdit.text = mPagePageItem.title;
							PageFacade.InvalidatePageNameAlert( mPagePageItem, validation );
						}
					}
				};

			mPageNameEdit.visible = true;
			mPageNameEdit.bold = true;
			mPageNameEdit.maxChars = 100;
			// Moving over either label sets mouseOverLabels to true and leaving it sets the flag
			// to false.
			mPageNameEdit.mouseMoved += ( Widget target, int x, int y ) =>
				{
					mouseOverLabels = true;
					return false;
				};
			mPageNameEdit.mouseExit += ( Widget target ) =>
				{
					mouseOverLabels = false;
					return false;
				};

			// The label that shows up to indicate a master page
			mMasterLabel.textColor = new ColorRGBA( ColorRGBA.GetThemeBrightness() > 0.5 ? ( 0.0f ) : ( 1.0f ), 0.5f );
			// Recomputes the colour with the same rule as the initial one: for a theme brightness
			// of 0.8 the first argument is 0.0, and for 0.3 it is 1.0. The second argument stays
			// 0.5.
			mMasterLabel.themeChanged += ( Widget target ) =>
				{
					( target as StaticText ).textColor = new ColorRGBA( ColorRGBA.GetThemeBrightness() > 0.5 ? ( 0.0f ) : ( 1.0f ), 0.5f );
				};
			mMasterLabel.mouseMoved += ( Widget target, int x, int y ) =>
				{
					mouseOverLabels = true;
					return false;
				};
			mMasterLabel.mouseExit += ( Widget target ) =>
				{
					mouseOverLabels = false;
					return false;
				};

			this.AddChild( mAddPageBeforeButton = new OwnerDrawButton() );
			this.AddChild( mAddPageAfterButton = new OwnerDrawButton() );
			this.AddChild( mAddChildPageButton = new OwnerDrawButton() );
			this.AddChild( mDeletePageButton = new OwnerDrawButton() );
			this.AddChild( mDiscloseHierarchyButton = new DisclosureButton() );

			mAddPageBeforeButton.drawbotType = typeof( AddButtonVisual );
			mAddPageAfterButton.drawbotType = typeof( AddButtonVisual );
			mAddChildPageButton.drawbotType = typeof( AddButtonVisual );
			mDeletePageButton.drawbotType = typeof( DeleteButtonVisual );
			// A marked disclosure button means expanded. The click handler below sets collapsed to
			// the opposite of marked.
			mDiscloseHierarchyButton.marked = !collapsed;

			mAddPageBeforeButton.toolTipID = StrIDS.IDS__SitePlan__Tooltips__AddPageTooltip;
			mAddPageAfterButton.toolTipID = StrIDS.IDS__SitePlan__Tooltips__AddPageTooltip;
			mAddChildPageButton.toolTipID = StrIDS.IDS__SitePlan__Tooltips__AddChildPageTooltip;
			mDeletePageButton.toolTipID = StrIDS.IDS__SitePlan__Tooltips__DeletePageTooltip;
			// The tooltip is picked from the collapsed state at creation. This method does not
			// update it when a click changes that state.
			mDiscloseHierarchyButton.toolTipID = ( collapsed ) ? ( StrIDS.IDS__SitePlan__Tooltips__ExpandPageTooltip ) : ( StrIDS.IDS__SitePlan__Tooltips__CollapsePageTooltip );

			mPageThumbnailChangedCallback = new Callback( new PageThumbnailChangedCallbackDelegate( PageThumbnailChanged ) );
			mPagePageItem.addEventListener( EventListener.pageItemPageThumbnailStale, mPageThumbnailChangedCallback );
			mPagePropertyChangedCallback = new Callback( new PagePropertyChangedCallbackDelegate( PagePropertyChanged ) );
			mPagePageItem.addEventListener( EventListener.propertyChange, mPagePropertyChangedCallback );

			// Observe the sub page nodes and the fixed collection while you do that...
			if( canHaveChildPages )
			{
				// The sub pages are copied into an array, and a collection-change listener is
				// attached to that array.
				mChildPageNodes = new AS.Array( mPageNode.subPages );
				mChildPageNodesCollectionChangedCallback = new Callback( new ChildPageNodesCollectionChangedCallbackDelegate( ChildPageNodesCollectionChanged ) );
				((dynamic)mChildPageNodes).addEventListener( EventListener.collectionChange, mChildPageNodesCollectionChangedCallback );

				// The list is created before the loop, which calls CreateChildNode once per sub
				// page in collection order.
				mChildMapNodes = new List<SiteMapNode>();
				foreach( Atom so in mChildPageNodes )
				{
					CreateChildNode( so );
				}

				// The tree size is invalidated once, after all child nodes exist.
				this.InvalidateTreeSize();
			}

			mAddPageBeforeButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					// Shift passes true as the first argument. The second argument selects before
					// (true) or after (false).
					CreateSiblingPage( modKeys.HasFlag( ModKey.Keys.SHIFT ), true );
				};
			mAddPageAfterButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					CreateSiblingPage( modKeys.HasFlag( ModKey.Keys.SHIFT ), false );
				};
			mAddChildPageButton.clickedWithModifiers += ( sender, modKeys ) =>
				{ 
					CreateChildPage( modKeys.HasFlag( ModKey.Keys.SHIFT ) ); 
				};
			mDeletePageButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					DeletePage( modKeys.HasFlag( ModKey.Keys.SHIFT ) );
				};
			mDiscloseHierarchyButton.clicked += ( sender ) => { collapsed = !sender.marked; };

			mAddPageBeforeButton.cursorID = Widget.CursorID.kDefault;
			mAddPageAfterButton.cursorID = Widget.CursorID.kDefault;
			mAddChildPageButton.cursorID = Widget.CursorID.kDefault;
			mDeletePageButton.cursorID = Widget.CursorID.kDefault;
			mDiscloseHierarchyButton.cursorID = Widget.CursorID.kDefault;
			// The name field shows an I-beam cursor, while every button keeps the default cursor.
			mPageNameEdit.cursorID = Widget.CursorID.kIBeam;

			// The thumbnail is requested last, after the stale-thumbnail listener has been
			// registered.
			if( forceThumbnailGeneration )
				GetThumbnailBitmap();
		}
	}
}
