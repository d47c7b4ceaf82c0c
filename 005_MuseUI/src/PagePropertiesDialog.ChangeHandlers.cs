#define TRACE
// PagePropertiesDialog.cs: This dialog configures various properties
// for a page item.
//-------------------------------------------------------------

using System;
using System.Diagnostics;

using Common;
using Common.UI;

using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.pageitem.page;

using AS.com.adobe.muse.site;

namespace MuseUI
{
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;
	
	
	
	using Native = Common.Native;

	#region PagePropertiesDialog

	public partial class PagePropertiesDialog : ResponsivePropertiesDialog		// PAGE PROPERTIES
	{
		#region PAGE PROERTIES / MASTER PAGE PROPERTIES / DEFAULT PAGE PROPERTIES


		
		//--------------------------------------------------------------


		protected void onPanelSwitch( PANEL newPanel )
		{
			string cellToFocus = null;

			gLastPanel = newPanel;

			// ensure that a control on the new panel has focus
			switch( gLastPanel )
			{
				case PANEL.Layout:
					cellToFocus = kPageWidth;
					break;

				case PANEL.Metadata:
					if( configuration == CONFIGURATION.PageProperties )
					{
						cellToFocus = kMetadataDescription;
					}
					else if( configuration == CONFIGURATION.MasterPageProperties )
					{
						if( this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown )
						{
							cellToFocus = kMetadataHTMLForHead;
						}
						else
						{
							cellToFocus = kMasterTitlePrefix;
						}
					}
					break;

				case PANEL.Options:
					if( configuration == CONFIGURATION.PageProperties )
					{
						cellToFocus = kPageName;
					}
					else if( configuration == CONFIGURATION.MasterPageProperties )
					{
						cellToFocus = kSiteLanguage;
					}
					break;
			}

			if ( cellToFocus != null )
			{
				// if the controls are not yet instantiated, calls to focus_cell fail.
				// to avoid this issue, put the call on the event queue so that the cells
				// are instantiated by the time we set focus.
				Action deferredFocus = delegate() 
				{ 
					focus_cell( cellToFocus, Widget.FocusChangeReason.ADVANCE );
				};
				Task.Factory.StartNew(deferredFocus, System.Threading.Tasks.Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
		}

		protected override void onPageWidthChanged( double cellValue, string cellName)
		{
			base.onPageWidthChanged(cellValue, cellName);

			if (configuration == CONFIGURATION.PageProperties || configuration == CONFIGURATION.MasterPageProperties)
			{
				this.UpdateBreakpointLabel(this.regularBreakpointIndex);
			}
		}
		
		protected virtual void updateValidBreakpointWidthRange()
		{
			int rangeMin = this.breakpointWidthRangeMin;
			int rangeMax = this.breakpointWidthRangeMax;
			ResponsiveBreakpointFacade.CalculateMoveBreakpointRange(this.targetBreakpoint, this.targetPage, ref rangeMin, ref rangeMax);
			this.breakpointWidthRangeMin = rangeMin;
			this.breakpointWidthRangeMax = rangeMax;
		}
		
		protected override bool validatePageDimensions()
		{
			// Validate page width within the current breakpoint range
			// When page is responsive, we require the width to be within the breakpoint range
			// page 'max width' means
			//    page width for fixed page
			//    max width for responsive page
			if (!this.singleFixedBP)
			{
				// Validate page width must be bigger than this breakpoint
				if (this.maxWidth < this.breakpointWidthRangeMin)
					return false;

				// Validate page width within the current breakpoint range
				if (!this.isLargestBreakpoint && this.breakpointWidthRangeMax > 0 && this.maxWidth > this.breakpointWidthRangeMax)
					return false;

				// Validate page width is at least big enough for this breakpoint
				// 24 is the minimum gutter size we allow in multi breakpoint
				// for the smallest breakpoint, there is no left gutter
				if (this.maxWidth < this.minWidth + (this.isSmallestBreakpoint ? 0 : 24))
					return false;
			}
			return base.validatePageDimensions();
		}

		protected override void updatePageWidthTips()
		{
			string maxWidthToolTip = this.fluidLayout == 1 ? LocStrings.Get(StrIDS.IDS__Dialogs__Site__fluid_page_width_tip) : LocStrings.Get(StrIDS.IDS__Dialogs__Site__fixed_page_width_tip);
			string minWidthToolTip = LocStrings.Get(StrIDS.IDS__Dialogs__Site__min_width_tip);
			
			this.set_cell_tip(kPageWidth, maxWidthToolTip);
			this.set_cell_tip(kMinWidth, minWidthToolTip);		
		}

		protected void setupActiveLayout()
		{
			if ( ! activeLayoutInited )
			{
				activeLayoutInited = true;

				int rendCount			= this.targetSite.siteRenditions.Length;

				Trace.WriteLine( "SiteProperties::setupAltLayoutChoices: altLayoutCount: " + rendCount  );

				// must set popup up before we get values, since values are range-checked by native control
				this.hasAltLayouts		= rendCount > 1;
			
				this.altLayoutType		= (int) activeRendition.device;
				this.altLayoutName		= getAltLayoutLocalizedName( activeRendition );
			}
		}

		// convert empty strings to null
		string EmptyAsNull( string str )
		{
			if ( str != null && str.Length == 0 )
				return null;
			return str;
		}

		protected void onMetaDataFieldChanged( string cellValue, string cellName )
		{
			if ( this.configuration == CONFIGURATION.PageProperties )
			{
				if ( cellName == kMetadataDescription )
				{
					this.targetPage.metaData.description		= EmptyAsNull( cellValue );
				}
				else
				if ( cellName == kMetadataKeywords )
				{
					this.targetPage.metaData.keywords			= EmptyAsNull( cellValue );
				}
				else
				if ( cellName == kMetadataHTMLForHead )
				{
					// don't allow writing back of a multi-value
					if ( this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown )
						this.targetPage.metaData.headHTML		= EmptyAsNull( cellValue );
				}
			}
			else
			if ( this.configuration == CONFIGURATION.MasterPageProperties )
			{
				if ( cellName == kMetadataHTMLForHead )
				{
					// don't allow writing back of a multi-value
					if ( this.cells[kMetadataHTMLForHead].AsWidget<TextArea>().valueKnown )
						this.metaDataObject.headHTML				= EmptyAsNull( cellValue );
				}
				else
				using ( MultiCellChange mcc = new MultiCellChange( this ) )
				{
					if ( cellName == kMasterTitlePrefix )
					{
						this.targetPage.titlePrefix					= EmptyAsNull( cellValue );
						this.titlePrefix							= this.targetPage.titlePrefix				?? "";
						this.titlePrefix							= this.targetPage.titlePrefix				?? "";
					}
					else
					if ( cellName == kMasterTitleSuffix )
					{
						this.targetPage.titleSuffix					= EmptyAsNull( cellValue );
						this.titleSuffix							= this.targetPage.titleSuffix				?? "";
					}
				}
			}
		}

		protected void onResetPage()
		{
			Trace.WriteLine("onResetPage");

			PageFacade.ResetPageProperties(this.targetPage, this.affectedLayoutWidget);
			PageFacade.ResetPageBreakpointProperties(this.targetBreakpoint, this.affectedLayoutWidget);

			using( MultiCellChange mcc = new MultiCellChange( this ) )
			{
				this.UpdateCells();
			}
		}

		protected void onPageNameChanged( string cellValue, string cellName )
		{
			if ( cellValue.IndexOfAny(new char[]{'\r','\n'}) == -1 )
			{
				pageName = cellValue;
			}
			else			
			{
				string s = Regex.Replace(cellValue,@"\r\n?|\n","");

				using ( MultiCellChange mcc = new MultiCellChange( this ) )
				{
					pageName = s;
					cells[kPageName].stringValue = s;
				}
			}
			if ( pageTitleSameAsName || pageFilenameSameAsName )
			{
				using ( MultiCellChange mcc = new MultiCellChange( this ) )
				{
					if ( pageTitleSameAsName )
					{
						calculatePageTitle();
					}
					if ( pageFilenameSameAsName )
					{
						calculatePageFilename();
					}
				}
			}
		}
		
		protected void onPageTitleChanged( string cellValue, string cellName )
		{
			if ( pageTitleSameAsName )			
			{
				// Title -> Name -> Title leads to a guarenteed loop.
				return;
			}
			
			if ( cellValue.IndexOfAny(new char[]{'\r','\n'}) == -1 )
			{
				pageTitle = cellValue;
			}
			else			
			{
				string s = Regex.Replace(cellValue,@"\r\n?|\n","");

				using ( MultiCellChange mcc = new MultiCellChange( this ) )
				{
					pageTitle = s;
					cells[kPageTitle].stringValue = s;
				}
			}
		}

		protected void onPageTitleSameAsNameChanged( bool cellValue, string cellName )
		{
			pageTitleSameAsName = cellValue;
			
			this.targetPage.metaData.autoPageTitle			= pageTitleSameAsName;

			using ( MultiCellChange mcc = new MultiCellChange( this ) )
			{
				// will update cell if necessary.
				calculatePageTitle();
			}
		}

		#endregion PAGE PROERTIES / MASTER PAGE PROPERTIES / DEFAULT PAGE PROPERTIES
	}
	#endregion
}
