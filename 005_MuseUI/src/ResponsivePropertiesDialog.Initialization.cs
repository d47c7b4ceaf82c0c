/*
 * Sets up the dialog: the constructor picks a layout from the configuration and binds a target
 * page, and RunDialog drives one modal session in a fixed order. InitCells registers the property
 * cells the configuration needs, and InitControls then reads one of those cells to prepare the
 * padding popup. Defining TRACE keeps the Trace.WriteLine calls compiled in.
 */
#define TRACE
using System;
using AS;
using AS.com.adobe.muse.pageitem.responsive;
using Common;
using Common.Actionscript;
using Common.UI;
using MuseCore;
using MuseCore.Site;

using System.Diagnostics;
using MuseUI;

namespace MuseUI {
    public abstract partial class ResponsivePropertiesDialog : EveDialogController {

        protected SiteRendition activeRendition { get; set; }

        protected UserAction userAction { get; set; }

        protected ResponsivePropertiesDialog( Site theSite, Obj thePage, ResponsiveContext responsiveContext, CONFIGURATION configType)
            : base(ResponsivePropertiesDialog.LayoutNameForConfig(configType)) {

            this.configuration = configType;
            this.SetTargetPage(thePage, theSite, responsiveContext);
        }

        /// <summary>
        /// Clears the breakpoint and rendition chosen for any earlier page so no stale state
        /// carries over, and records how many regular breakpoints the new page has. beginUserAction
        /// runs last, once every target field is set.
        /// </summary>
        public void SetTargetPage(Obj pageToTarget, Site activeSite, ResponsiveContext responsiveContext) {
            this.targetPage = pageToTarget;
            this.targetSite = activeSite;
            this.rc = responsiveContext;
            this.targetBreakpoint = null;
            this.activeRendition = null;

            AS.Array bpArray = new AS.Array(targetPage.getRegularBreakpoints());
            regularBreakpointCount = bpArray.length;

            beginUserAction();
        }

        /// <summary>
        /// Set-up runs in order: site, attach, dialog creation, then model fill before the blocking
        /// RunModal. Teardown then undoes the attach steps in reverse.
        /// </summary>
        public static void RunDialog(ResponsivePropertiesDialog dialog, Site site) {
            dialog.AttachSite(site);
            dialog.Attach();
            dialog.CreateEveDialog();
            dialog.UpdatePropertyModel();
            dialog.RunModal();
            dialog.Detach();
            dialog.DetachSite(site);
        }
        /// <summary>
        /// The Obj overloads wrap the object as a Site and forward, so subclasses only need to
        /// override the Site versions.
        /// </summary>
        public override void AttachSite(Obj siteObj) {
            AttachSite(Site.Wrap(siteObj));
        }
        public override void DetachSite(Obj siteObj) {
            DetachSite(Site.Wrap(siteObj));
        }

		/// <summary>
		/// These are empty by default, for subclasses to override.
		/// </summary>
		public virtual void AttachSite(Site site) {
		}
		public virtual void DetachSite(Site site) {
		}

		public override void Attach() {}
        public override void Detach() {}

        public override void InitCells() {
			Trace.WriteLine("ResponsivePropertiesDialog.InitCells");

			AddAdamCell(kFluidLayout, this, this);
            AddAdamCell(kPageWidth, this, this);
            AddAdamCell(kMinWidth, this, this);
            AddAdamCell(kMinPageWidthLabel, this, this);
            AddAdamCell(kMaxPageWidthLabel, this, this);
            AddAdamCell(kMinHeight, this, this);
            AddAdamCell(kNumColumns, this, this);
            AddAdamCell(kColumnGap, this, this);
            AddAdamCell(kStickyFooter, this, this);
            AddAdamCell(kConstrainMargin, this, this);
            AddAdamCell(kTopMargin, this, this);
            AddAdamCell(kBottomMargin, this, this);
            AddAdamCell(kLeftMargin, this, this);
            AddAdamCell(kRightMargin, this, this);
			AddAdamCell(kCenterPaddingHorizontally, this, this);
			AddAdamCell(kTopPadding, this, this);
			AddAdamCell(kBottomPadding, this, this);
			AddAdamCell(kLeftPadding, this, this);
			AddAdamCell(kRightPadding, this, this);
			// The site resolution and language cells are left out only for the
			// breakpoint-properties configuration.
			if (configuration != CONFIGURATION.BreakpointProperties) {
				AddAdamCell(kSiteResolution, this, this);
				AddAdamCell(kSiteLanguage, this, this);	
				AddAdamCell(kSiteResolutionItems, this, null);
				AddAdamCell(kSiteLanguageItems, this, null);
			}

			// This check uses the enum's numeric order, so it holds for every configuration at or
			// above BreakpointProperties.
			if (configuration >= CONFIGURATION.BreakpointProperties)	{
				AddAdamCell(kAltLayoutType, this, this);
				AddAdamCell(kHasAltLayouts, this, null);
				// Site properties gets the list of alternate layouts, while the other
				// configurations get a single layout name.
				if (configuration == CONFIGURATION.SiteProperties) {
					AddAdamCell(kAltLayoutItems, this, null);
				} else {
					AddAdamCell(kAltLayoutName, this, this);
				}
				if (configuration != CONFIGURATION.BreakpointProperties) {
					AddAdamCell(kWebFontCharSet, this, null);
					AddAdamCell(kWebFontCharSetItems, this, null);
					AddAdamCell(kWebFontCharSetWarning, this, null);
					AddAdamCell(kShowWebFontCharSetWarning, this, null);
				}
			}
        }
        public override void InitControls() {
			Trace.WriteLine("ResponsivePropertiesDialog.InitControls");

			// The lookup depends on InitCells having registered this key first. The null check
			// skips setup when no PicturePopup is bound to the cell.
			horzPaddingPopup = cells[kCenterPaddingHorizontally].AsWidget<PicturePopup>();
			if (horzPaddingPopup != null)
			{
				horzPaddingPopup.WillProvideImageResourceNames();
			}
			this.UpdateCells();
		}
	}
}
