/*
 * Applies the fluid-layout cell's value to responsive breakpoints as a true or false squishy
 * page-width flag. In site-properties mode it first sets the flag directly on the first regular
 * breakpoint of each other page and master page whose value differs, then on the target
 * breakpoint. In other modes it changes only the target page's breakpoint, through the facade.
 * Cells are then refreshed inside one multi-cell change, and the controls are re-enabled.
 */
using System;
using System.Diagnostics;
using Common.Actionscript;
using Common.UI;
using AS;
using AS.com.adobe.muse.pageitem.responsive;

namespace MuseUI
{
	public abstract partial class ResponsivePropertiesDialog : Common.UI.EveDialogController
	{
		protected virtual void onFluidLayoutChanged(int cellValue, string cellName)
		{
			if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties)
			{
				// In site-properties mode, a missing breakpoint is looked up from the target page
				// and the current browser width, because the flag is later written to it without a
				// null check.
				if ((AS.Wrapper)(this.targetBreakpoint) == (AS.Wrapper)(null))
				{
					this.targetBreakpoint = ResponsiveBreakpointFacade.FindExistingBreakpointForWidth(this.targetPage, this.rc.browserWidth, this.targetPage);
				}
			}
			this.fluidLayout = cellValue;
			// Only a cell value of 1 means squishy; for example, 0 or 2 both give false.
			bool squishy = this.fluidLayout == 1;
			string squishyText = squishy ? "true" : "false";
			Trace.WriteLine("onFluidLayoutChanged: called for page: " + (string)this.targetPage.title);
			if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties)
			{
				AS.Array pages = this.targetSite.defaultSiteRendition.pages;
				int pageCount = pages.length;
				Trace.WriteLine("onFluidLayoutChanged: targetSite.defaultSiteRendition.pages Array length:" + pageCount);
				for (int i = 0; i < pageCount; i++)
				{
					dynamic page = Obj.Wrap(pages[i]);
					ResponsiveBreakpoint otherBreakpoint = new ResponsiveBreakpoint(new AS.Array(page.getRegularBreakpoints())[0]);
					// The target page is skipped here because its own breakpoint is set after both
					// loops.
					if (!((Obj)page).Equals(this.targetPage) && otherBreakpoint.squishyPageWidth != squishy)
					{
						Trace.WriteLine("onFluidLayoutChanged: calling SetSquishyPageWidthForBreakpoint(" + squishyText + ") on page: " + (string)page.title);
						otherBreakpoint.squishyPageWidth = squishy;
					}
				}
				AS.Array masterPages = this.targetSite.defaultSiteRendition.masterPages;
				int masterPageCount = masterPages.length;
				Trace.WriteLine("onFluidLayoutChanged: targetSite.defaultSiteRendition.masterpages Array length:" + masterPageCount);
				for (int j = 0; j < masterPageCount; j++)
				{
					dynamic masterPage = Obj.Wrap(masterPages[j]);
					ResponsiveBreakpoint otherBreakpoint2 = new ResponsiveBreakpoint(new AS.Array(masterPage.getRegularBreakpoints())[0]);
					if (!((Obj)masterPage).Equals(this.targetPage) && otherBreakpoint2.squishyPageWidth != squishy)
					{
						Trace.WriteLine("onFluidLayoutChanged: calling SetSquishyPageWidthForBreakpoint(" + squishyText + ") on masterpage: " + (string)masterPage.title);
						otherBreakpoint2.squishyPageWidth = squishy;
					}
				}
			}
			if (this.configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties)
			{
				// Site mode writes the property directly, even when the value is unchanged.
				this.targetBreakpoint.squishyPageWidth = squishy;
			}
			else
			{
				if (this.targetBreakpoint.squishyPageWidth != squishy)
				{
					Trace.WriteLine("onFluidLayoutChanged: calling SetSquishyPageWidthForBreakpoint(" + squishyText + ") on targetPage: " + (string)this.targetPage.title);
					// Other modes go through the facade with the affected layout widget, and only
					// when the flag actually changes.
					ResponsiveBreakpointFacade.SetSquishyPageWidthForBreakpoint(this.targetPage, this.targetBreakpoint, this.affectedLayoutWidget, squishy);
				}
			}
			// The cell refresh runs inside a multi-cell change scope that is disposed before the
			// controls are re-enabled.
			using (new EveController.MultiCellChange(this))
			{
				this.UpdateCells();
			}
			this.EnableControls();
		}
	}
}
