/*
 * Recenters a layout widget on a tracked breakpoint when disposed, first switching that breakpoint
 * to the widget's current page if the page has changed.
 */
using System;
using Common;

using AS;
using AS.com.adobe.muse;
using AS.flash.display;
using AS.flash.geom;
using Common.UI;
using System.Runtime.CompilerServices;

using Common.Actionscript;

namespace MuseUI
{
	public abstract partial class ResponsivePropertiesDialog : EveDialogController
	{
		protected partial class LayoutWidgetRecenterer : IDisposable
		{
			/// <summary>
			/// When mWhichBP's page differs from the widget's layoutPage, it is replaced with that
			/// page's opening breakpoint; without a widget nothing changes.
			/// </summary>
			private void UpdateTargetBreakpoint() { if (mLayoutWidget != null) { Obj page = mWhichBP.GetPage(); if (page != mLayoutWidget.layoutPage) { mWhichBP = new AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint((Obj)mLayoutWidget.layoutPage.breakpointToUseWhenOpeningPageInLayoutWidget); } } }
			#region IDisposable Members 
			/// <summary>
			/// Recentering happens only when a widget exists.
			/// </summary>
			public void Dispose() { if (mLayoutWidget != null) { mLayoutWidget.recenter(mWhichBP.obj.atom); } GC.SuppressFinalize(this); }  
			#endregion
		}
	}
}
