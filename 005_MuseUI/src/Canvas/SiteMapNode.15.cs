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

			mPageNameEdit.changed += ( HotTextEdit sender, string text ) =>
				{
					if( !mPagePageItem.deleted && text != mPagePageItem.title )
					{
						PageFacade.Validation validation = PageFacade.ValidatePageName( text, mPagePageItem );
						if( PageFacade.Validation.OK == validation )
						{
							using( MuseCore.Site.Site.Wrap( (Obj)mPagePageItem.museSite ).BeginUserAction( StrIDS.CMD_RENAME_PAGE, false ) )
							{
								mPagePageItem.title = text;
							}
						}
						else
						{
							mPageNameEdit.text = mPagePageItem.title;
							PageFacade.InvalidatePageNameAlert( mPagePageItem, validation );
						}
					}
				};

			mPageNameEdit.visible = true;
			mPageNameEdit.bold = true;
			mPageNameEdit.maxChars = 100;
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
			mDiscloseHierarchyButton.marked = !collapsed;

			mAddPageBeforeButton.toolTipID = StrIDS.TOOLTIP_ADDPAGEAFTER;
			mAddPageAfterButton.toolTipID = StrIDS.TOOLTIP_ADDPAGEAFTER;
			mAddChildPageButton.toolTipID = StrIDS.TOOLTIP_ADDCHILDPAGEAFTER;
			mDeletePageButton.toolTipID = StrIDS.TOOLTIP_DELETEPAGE;
			mDiscloseHierarchyButton.toolTipID = ( collapsed ) ? ( StrIDS.TOOLTIP_SHOWCHILDREN ) : ( StrIDS.TOOLTIP_HIDECHILDREN );

			mPageThumbnailChangedCallback = new Callback( new PageThumbnailChangedCallbackDelegate( PageThumbnailChanged ) );
			mPagePageItem.addEventListener( EventListener.pageItemPageThumbnailStale, mPageThumbnailChangedCallback );
			mPagePropertyChangedCallback = new Callback( new PagePropertyChangedCallbackDelegate( PagePropertyChanged ) );
			mPagePageItem.addEventListener( EventListener.propertyChange, mPagePropertyChangedCallback );

			// Observe the sub page nodes and the fixed collection while you do that...
			if( canHaveChildPages )
			{
				mChildPageNodes = new AS.Array( mPageNode.subPages );
				mChildPageNodesCollectionChangedCallback = new Callback( new ChildPageNodesCollectionChangedCallbackDelegate( ChildPageNodesCollectionChanged ) );
				mChildPageNodes.addEventListener( EventListener.collectionChange, mChildPageNodesCollectionChangedCallback );

				mChildMapNodes = new List<SiteMapNode>();
				foreach( Atom so in mChildPageNodes )
				{
					CreateChildNode( so );
				}

				this.InvalidateTreeSize();
			}

			mAddPageBeforeButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					CreateSiblingPage( modKeys.HasFlag( ButtonBase.ModKey.SHIFT ), true );
				};
			mAddPageAfterButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					CreateSiblingPage( modKeys.HasFlag( ButtonBase.ModKey.SHIFT ), false );
				};
			mAddChildPageButton.clickedWithModifiers += ( sender, modKeys ) =>
				{ 
					CreateChildPage( modKeys.HasFlag( ButtonBase.ModKey.SHIFT ) ); 
				};
			mDeletePageButton.clickedWithModifiers += ( sender, modKeys ) =>
				{
					DeletePage( modKeys.HasFlag( ButtonBase.ModKey.SHIFT ) );
				};
			mDiscloseHierarchyButton.clicked += ( sender ) => { collapsed = !sender.marked; };

			mAddPageBeforeButton.cursorID = Widget.CursorID.StandardMouse;
			mAddPageAfterButton.cursorID = Widget.CursorID.StandardMouse;
			mAddChildPageButton.cursorID = Widget.CursorID.StandardMouse;
			mDeletePageButton.cursorID = Widget.CursorID.StandardMouse;
			mDiscloseHierarchyButton.cursorID = Widget.CursorID.StandardMouse;
			mPageNameEdit.cursorID = Widget.CursorID.TextIBeam;

			if( forceThumbnailGeneration )
				GetThumbnailBitmap();
		}
	}
}
