/*
 * Creates a new site without UI, then opens a responsive-properties dialog on that site's defaults
 * page at its first regular breakpoint. A static flag blocks a second creation while one is
 * running, and a static setting keeps the show-options choice across dialog instances. OK opens
 * the site's UI; Cancel closes the site.
 */
using System;
using System.Diagnostics;
using AS;
using Common;
using Common.Actionscript;
using Common.UI;
using AS.com.adobe.muse.pageitem.responsive;

using MuseCore.Site;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.utils;

namespace MuseUI
{
	public class NewSiteDialog : ResponsivePropertiesDialog
	{
		#region Cells
		protected static String kNewSite_ShowOptions = "prop_showOptions";
		#endregion

		#region Ctor
		public static void DoNewSiteDialog()
		{
			// A second request made while a site is still being created or edited is ignored; the
			// flag is cleared only in the completion callback.
			if( creatingNewSite )
				return;

			creatingNewSite = true;

			Site.CreateNoUI(onCreateSiteNoUIComplete, "");
		}

		private static void onCreateSiteNoUIComplete(Site newSite)
		{
			dynamic defaultsPage = newSite.defaultSiteRendition.GetSiteDefaultsPage();
			
			AS.Array breakpoints = new AS.Array( defaultsPage.getRegularBreakpoints() );
			// The first regular breakpoint of the defaults page becomes the context the dialog
			// starts with, so the page needs at least one.
			ResponsiveBreakpoint defaultBreakpoint = new ResponsiveBreakpoint( breakpoints[0] );
			ResponsiveContext rc = ResponsiveContext.CreateContextForPageAtBreakpoint( defaultBreakpoint, defaultsPage );
			NewSiteDialog dlg = new NewSiteDialog( newSite, defaultsPage, rc, CONFIGURATION.NewSite );
			using( dlg )
				RunDialog( dlg, newSite );

			// This runs after the using block has disposed the dialog, so another new-site request
			// is accepted only once this one has finished.
			creatingNewSite = false;			
		}
		#endregion

		public NewSiteDialog( Site newSite, Obj defaultsPage, ResponsiveContext responsiveContext, CONFIGURATION configType )
			: base( newSite, defaultsPage, responsiveContext, configType )
		{
			configuration = configType;
			SetTargetPage( defaultsPage, newSite, responsiveContext );

			targetBreakpoint = responsiveContext.GetBreakpointForPage( defaultsPage );
		}

		protected override void beginUserAction()
		{
		}

		#region IDialog controllerImplementation

		public override void Attach()
		{
			Trace.WriteLine("NewSiteDialog.Attach");
		}

		public override void Detach()
		{
			Trace.WriteLine("NewSiteDialog.Detach");
		}

		public override void InitCells()
		{
			Trace.WriteLine("NewSiteDialog.InitCellValues");

			AddAdamCell(kNewSite_ShowOptions, this);

			base.InitCells(); //do this after the init of all the customDialog stuff
		}

		public override void InitControls()
		{
			Trace.WriteLine("NewSiteDialog.InitControls");

			base.InitControls();
		}

		public override void UpdateCells()
		{
			Trace.WriteLine("NewSiteDialog.SetInitialCellValues: targetPage class: " + (string)targetPage.asClassName);

			// The cell is seeded from the static value, so the last user choice is shown again the
			// next time the dialog opens.
			cells[kNewSite_ShowOptions].boolValue = gShowAdvanced;

			base.UpdateCells();
		}

		public override void ConnectControls()
		{
			Trace.WriteLine("NewSiteDialog.ConnectControls");

			cells[kNewSite_ShowOptions].changed += delegate(string cellName, any_regular_t cellValue)
				{
					traceChangedCallback(cellName);
					// The choice is written back to the static field, which outlives this dialog.
					gShowAdvanced = cellValue.boolValue;
				};

			base.ConnectControls();
		}

		public override void UpdateControls()
		{
			Trace.WriteLine("NewSiteDialog.UpdateControls");

			base.UpdateControls();
		}

		protected override bool validatePageDimensions()
		{
			// For example, a minimum of 960 and a maximum of 320 fails here unless the site is a
			// single fixed breakpoint.
			if (maxWidth < minWidth && !singleFixedBP)
			{
				// This is not a fixed breakpoint, error
				return false;
			}

			return base.validatePageDimensions();
		}

		protected override void applyProperties()
		{
			Trace.WriteLine("NewSiteDialog.applyProperties");

			base.applyProperties();
		}

		public override bool CloseOnOk()
		{
			Trace.WriteLine("NewSiteDialog.CloseOnOk:");
			// On OK, the site that was created without UI is opened in the editor.
			SiteFacade.OpenUIForSite(targetSite);
			return true;
		}
		
		public override bool CloseOnCancel()
		{
			Trace.WriteLine("NewSiteDialog.CloseOnCancel");

			// On Cancel, the site that was just created is closed.
			targetSite.Close();
			return true;
		}

		#endregion Interface implementation

		private static bool gShowAdvanced = false;

		public static bool creatingNewSite {get; private set;}
	}
}
