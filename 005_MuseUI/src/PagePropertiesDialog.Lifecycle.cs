using System.Linq;
using System.Diagnostics;
using Common.UI;
using Common.Actionscript;
using MuseCore.Site;

namespace MuseUI
{
	public partial class PagePropertiesDialog : ResponsivePropertiesDialog
	{
		
		protected override void DoDispose()
		{
			if( faviconEditor != null)
			{
				faviconEditor.Dispose();
				faviconEditor = null;
			}
			
			// remove all the listeners that were added in AttachSite()
			if (targetPage != null && mPagePropertyChangedCallback != null)
			{
				targetPage.removeEventListener(EventListener.propertyChange, mPagePropertyChangedCallback);
				mPagePropertyChangedCallback.Dispose();
				mPagePropertyChangedCallback = null;
			}
			
			base.DoDispose();
		}
		
		public override void AttachSite( MuseCore.Site.Site site)
		{
			Trace.WriteLine( "PagePropertiesDialog.AttachSite");
			
			// add the listener to the target page
			
			// add these listeners BEFORE we do anything else so we definitely catch any changes
			// initiated by any cascading changes
			mPagePropertyChangedCallback = new Callback( new PagePropertyChangedCallbackDelegate( PagePropertyChanged));
			targetPage.addEventListener( EventListener.propertyChange, mPagePropertyChangedCallback);
		}
		
		public override void DetachSite( MuseCore.Site.Site site)
		{
			Trace.WriteLine( "PagePropertiesDialog.DetachSite");
			
			// remove all the listeners that were added in AttachSite()
			if (targetPage != null && mPagePropertyChangedCallback != null)
			{
				targetPage.removeEventListener(EventListener.propertyChange, mPagePropertyChangedCallback);
				mPagePropertyChangedCallback.Dispose();
				mPagePropertyChangedCallback = null;
			}
		}
		
		#region control value changes from the server
			
			protected string altLayoutName { get; set; }
			
			protected int regularBreakpointIndex { get; set; }
			
			protected int breakpointWidthRangeMin { get; set; }
			protected int breakpointWidthRangeMax { get; set; }
			protected bool hasMultipleBreakpoints { get; set; }
			protected bool isSmallestBreakpoint { get; set; }
			protected bool isLargestBreakpoint { get; set; }
			
		#endregion control value changes from the server
		
		public override void InitCells()
		{
			Trace.WriteLine( "PagePropertiesDialog.InitControls");
			
			// common things for Page Prop or Master Page Prop dialog
			AddAdamCell( kDialogTitleCell, this);
			AddAdamCell( kBreakpointIndex, this, this);
			AddAdamCell( kBreakpointItems, this, this);
			AddAdamCell( kHasMultipleBreakpoints, this, this);
			
			if( configuration == CONFIGURATION.PageProperties
			|| configuration == CONFIGURATION.MasterPageProperties)
			{
				AddAdamCell( kPagePropPanelSwitcher, this);
				AddAdamCell( kIsMasterPage, this);
				AddAdamCell( kScrollingVertOption, this);
				AddAdamCell( kScrollingHorzOption, this);
				AddAdamCell( kFavIconImage, this);
				AddAdamCell( kChooseFavIcon, this);
				AddAdamCell( kResetFavIcon, this);
			}
			
			if( configuration == CONFIGURATION.MasterPageProperties)
			{
				AddAdamCell( kMetadataHTMLForHead, this);
				AddAdamCell( kMasterTitlePrefix, this);
				AddAdamCell( kMasterTitleSuffix, this);
			}
			else if( configuration == CONFIGURATION.PageProperties)
			{
				AddAdamCell( kMetadataDescription, this);
				AddAdamCell( kMetadataKeywords, this);
				AddAdamCell( kMetadataHTMLForHead, this);
				AddAdamCell( kPageName, this, this);
				AddAdamCell( kPageTitle, this, this);
				AddAdamCell( kPageTitleSameAsName, this, this);
				AddAdamCell( kPageFilename, this, this);
				AddAdamCell( kPageFilenameSameAsName, this, this);
				AddAdamCell( kExportPage, this, this);
				AddAdamCell( kIncludePageInSitemap, this);
				AddAdamCell( kNavMenuOptions, this);
			}
			
			// set dialog title
			if( configuration == CONFIGURATION.PageProperties
			|| configuration == CONFIGURATION.MasterPageProperties)
			{
				string page = (string)targetPage.title;
				string title = Common.LocStrings.Get( Common.StrIDS.IDS__Dialogs__Site__page_properties_for_dialog,
						new Common.LocStrings.Substitution( "page", page));
				cells[kDialogTitleCell].stringValue = title;
				
				cells[kPagePropPanelSwitcher].intValue = (int)gLastPanel;
			}
			
			// do AFTER adding them, so they're initialized from the layout file during addition
			// (can't do this in the other order because some cells are only for editing and don't
			// actually map to a property of the Page or Layout class)
			base.InitCells();
		}
		
		public override void InitControls()
		{
			Trace.WriteLine( "PagePropertiesDialog.InitControls");
			
			// create controls
			if( configuration == CONFIGURATION.PageProperties ||
				configuration == CONFIGURATION.MasterPageProperties)
			{
				faviconEditor = new FaviconEditor( targetPage, 
					cells[kFavIconImage].AsWidget<StaticImage>(),
					cells[kChooseFavIcon].AsWidget<IconButton>(),
					cells[kResetFavIcon].AsWidget<IconButton>());
			}
			
			EveController.LiveResizeConstraints ipRSC = GetLiveResizeConstraints();
			Trace.WriteLine( "PagePropertiesDialog: initial resize constraint is: " + ipRSC);
			SetLiveResizeConstraints( EveController.LiveResizeConstraints.kLockBottom);
			
			// set up remaining controls (in general, anything with splitter-controlled sizing)
			base.InitControls();
			
			// show appropriate panel
			onPanelSwitch( gLastPanel);
		}
	}
}
