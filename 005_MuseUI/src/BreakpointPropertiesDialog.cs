/*
 * Opens a properties dialog for one responsive breakpoint of a page, extending the page properties
 * dialog with a breakpoint colour picker. The static entry point resolves the page (passed in or
 * active), picks the breakpoint, activates it on the design canvas when one is in front, builds a
 * responsive context for that page and breakpoint, and runs the dialog. The dialog's cell
 * lifecycle registers two extra cells, wires a change handler on the colour index cell, and builds
 * the colour list lazily before pushing it and the selected index into the cells. Picking a colour
 * writes the index straight to the target breakpoint.
 */
using System;
using System.Diagnostics;


using Common.UI;
using Common.Drawbot;
using Common.Actionscript;
using MuseCore.Site;

using AS.com.adobe.muse.pageitem.responsive;
using AS;
using AS.com.adobe.muse.framework;
using Common;
using MuseCore.Framework.Queue;

namespace MuseUI
{
	public class BreakpointPropertiesDialog : PagePropertiesDialog
	{
		// -------------------------------------------------------------
		public static void DoBreakpointPropertiesDialog( Obj page = null, Obj context = null, Obj bkpt = null, bool doAsync = false )
		{
			dynamic pageToTarget = page;
			if (pageToTarget == null)
			{
				// The active page is consulted only when a site is open; otherwise the page stays
				// null and the method traces and returns.
				if (DocumentManager.GetActiveSite() != null)
				{
					pageToTarget = ActiveContext.activePage;
				}
			}
			if (pageToTarget == null)
			{
				Trace.WriteLine( "BreakpointPropertiesDialog.DoBreakpointPropertiesDialog: page was not passed in, and there is no active page." );
				return;
			}
			
			Site site = Site.Wrap(pageToTarget.museSite);
			AS.Array regularBreakpoints = new AS.Array(pageToTarget.getRegularBreakpoints());
		
			// set up context
			dynamic fpcanvas = ActiveContext.frontPageCanvas;
			dynamic canvas = null;
			
			// The layout widget is used only when the front document is a design view; otherwise
			// the breakpoint lookup below uses the page's most recent breakpoint width and no
			// breakpoint is activated.
			if (fpcanvas != null && DocumentManager.IsFrontDocumentADesignView())
			{
				canvas = fpcanvas.layoutWidget;
			}
			
			ResponsiveBreakpoint bpToTarget = null;
			if (bkpt == null)
			{
				int width = canvas != null ? canvas.browserWidth : pageToTarget.mostRecentBreakpointWidth;
				// Returns null when no existing breakpoint matches the width, which triggers the
				// fallback below.
				bpToTarget = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(pageToTarget, width, pageToTarget, true);
				if (bpToTarget == null)
				{
					// Falls back to the first regular breakpoint, so this path expects the page to
					// have at least one.
					bpToTarget = new ResponsiveBreakpoint(regularBreakpoints[0]);
				}
			}
			else
			{
				bpToTarget = new ResponsiveBreakpoint( bkpt );
			}
			
			if (bpToTarget != null && canvas != null)
			{
				// Activating before the dialog opens makes the canvas show the breakpoint being
				// edited.
				ResponsiveBreakpointFacade.ActivateBreakpoint(bpToTarget, canvas);
			}				
			
			ResponsiveContext contextToTarget = ResponsiveContext.CreateContextForPageAtBreakpoint(bpToTarget, pageToTarget);
			ResponsivePropertiesDialog.CONFIGURATION config = ResponsivePropertiesDialog.CONFIGURATION.BreakpointProperties;
			
			// The delegate captures site, page, context and breakpoint so it can run either
			// immediately or later from the site's idle task queue; the using block disposes the
			// dialog once RunDialog returns.
			Action showDialog = delegate()
			{
				using (BreakpointPropertiesDialog dialog = new BreakpointPropertiesDialog(site, pageToTarget, contextToTarget, bpToTarget, config))
				{
					RunDialog(dialog, site);
				}
			};
			doAsync = false; // async mode is on hold ATM.
			if (doAsync)
				IdleTaskQueue.QueueForSite(site).Add(new IdleTaskQueue.ActionTask(showDialog));
			else
				showDialog();
		}

		public BreakpointPropertiesDialog( Site site, 
									Obj page, 
									ResponsiveContext responsiveContext,
									ResponsiveBreakpoint breakpointToTarget, 
									ResponsivePropertiesDialog.CONFIGURATION configType ) 
				: base( site, page, responsiveContext, breakpointToTarget, configType )
		{
		}

		/// <summary>
		/// Zero-based position of the selected entry in the colour list, mirrored into the index
		/// cell.
		/// </summary>
		protected int breakpointColorIndex { get; set; }

		/// <summary>
		/// Cell names registered in InitCells and then read by ConnectControls and UpdateCells.
		/// </summary>
		protected static string kBreakpointColorIndex = "bkptprop_breakpointColorIndex";
		protected static string kBreakpointColorItems = "bkptprop_breakpointColorItems";
		
		protected override void beginUserAction()
		{
			userAction = targetSite.BeginUserAction( StrIDS.IDS__SitePlan__Commands__SetBreakpointProperties );
		}
		
		public override void InitCells()
		{
			Trace.WriteLine( GetType().Name + ".InitCells" );
			
			// Registered before base.InitCells so these cells exist alongside the base dialog's
			// cells.
			AddAdamCell( kBreakpointColorIndex, this );
			AddAdamCell( kBreakpointColorItems, this );
			
			base.InitCells();

			// The title is replaced only for the breakpoint configuration.
			if( configuration == ResponsivePropertiesDialog.CONFIGURATION.BreakpointProperties)
			{
				String description = LocStrings.Get( StrIDS.IDS__Dialogs__Site__breakpoint_properties_dialog );
				cells[EveDialogController.kDialogTitleCell].stringValue = description;
			}			
		}
		
		public override void InitControls()
		{
			Trace.WriteLine( GetType().Name + ".InitControls" );
			
			base.InitControls();
		}

		public override void ConnectControls() 
		{
			Trace.WriteLine( GetType().Name + ".InitControls" );
			
		    AdamCell cell = cells[kBreakpointColorIndex];
		    // The handler traces the change, then forwards the cell's integer value as the new
		    // colour index.
		    cell.changed += delegate( string cellName, any_regular_t cellValue ) 
			{ 
				traceChangedCallback( cellName );
				onBreakpointColorChanged( cellValue.intValue, cellName ); 
			};
			
			base.ConnectControls();
		}

		public override void UpdateCells()
		{
			Trace.WriteLine( GetType().Name + ".UpdateCells" );

			// The list is built only on the first call; later UpdateCells calls reuse it.
			setupBreakpointColorChoices();
			
			cells[kBreakpointColorItems].any_value = breakpointColorItems;
			cells[kBreakpointColorIndex].intValue = breakpointColorIndex;
			
			base.UpdateCells();
		}
		
		// -------------------------------------------------------------

		// BreakpointColors

        protected Common.UI.any_regular_t breakpointColorItems;
        bool breakpointColorChoicesInited = false;
		protected void setupBreakpointColorChoices()
		{
			if (!breakpointColorChoicesInited)
			{
				breakpointColorChoicesInited = true;
				
				breakpointColorItems = new Common.UI.any_regular_t();
				
				Trace.WriteLine( "setupBreakpointColorChoices: " );
				
				// Stays 0 when the breakpoint's colorIndex is outside 0 to BREAKPOINT_COLOR_COUNT
				// minus 1.
				breakpointColorIndex = 0;

				for( int i = 0; i < ResponsiveBreakpoint.BREAKPOINT_COLOR_COUNT ; i++ )
				{
					any_regular_t choice = new any_regular_t();
					
					if( targetBreakpoint.colorIndex == i )
					{
						breakpointColorIndex = i;
					}

					ColorRGBA color = GetBreakpointColorChoice( i );
					
					// Text used in Drop Dialog
					String breakpoint_color_name = "Color Name";
					// The string ID is an offset from the first colour's ID, so colour name IDs
					// must be consecutive and ordered like BREAKPOINT_COLORS.
					breakpoint_color_name = LocStrings.Get( (StrIDS)((int)StrIDS.IDS__Dialogs__Breakpoint__breakpoint_colors_purple + i) );
					
					// Order of Addition is important
					choice.AddDictionaryValueForKey( "name",  new any_regular_t( breakpoint_color_name ) );
					// The stored index i is what the index cell reports back to
					// onBreakpointColorChanged.
					choice.AddDictionaryValueForKey( "value", new any_regular_t( i ) );
					choice.AddDictionaryValueForKey( "color", new any_regular_t( color ) );				
				
					breakpointColorItems.AddArrayItem( choice );				
				} // end for
			}	
		}
		
		protected ColorRGBA GetBreakpointColorChoice( int index )
		{
			ColorRGBA breakpointColorRGBA = new ColorRGBA( ResponsiveBreakpoint.BREAKPOINT_COLORS[index] );
			
			// An alpha below 0.01 is treated as opaque, so an entry with alpha 0 is shown at 1.0
			// and the swatch stays visible.
			if( Math.Abs( breakpointColorRGBA.alpha ) < 0.01f )
			{
				breakpointColorRGBA.alpha = 1.0f;
			}
			
			return breakpointColorRGBA; 
		}
		
		protected int GetBreakpointColorIndex(ResponsiveBreakpoint bp)
		{
			return bp.colorIndex;
		}
		
		protected void onBreakpointColorChanged( int cellValue, string cellName )
		{
			Trace.WriteLine( "onBreakpointColorChanged: " + cellValue );
			
			using (new MultiCellChange(this))
			{
				// Inside the MultiCellChange scope, the chained assignment sets both the dialog
				// field and the breakpoint to the same index.
				targetBreakpoint.colorIndex = breakpointColorIndex = cellValue;
			}
		}
	}
}
