/*
 * Backs the site properties dialog's link-style duplication, alternate layout (site rendition)
 * selection and redirect option. setupAltLayoutChoices builds the layout dropdown items once from
 * the site's renditions. onAltLayoutTypeChanged maps the chosen device value to a rendition, then
 * resets activeRendition, targetPage and rc before refreshing the cells. updateRedirect copies the
 * active rendition's redirect flag into the redirect cells, and onRedirectChanged writes the
 * checkbox back to the rendition. The first entry of siteRenditions is treated as the main layout
 * throughout.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.UI;
using MuseCore;
using MuseCore.Site;
using AS.com.adobe.muse.pageitem;
using AS.com.adobe.muse.pageitem.responsive;
using System.Diagnostics;

namespace MuseUI
{
    public partial class SitePropertiesDialog : ResponsivePropertiesDialog
    {
        #region Private Functions

        #region Cell Modification
        /// <summary>
        /// Copies the selected link style, or the site's first link style when none is selected. If
        /// neither exists, nothing is added. The copy is renamed with CalcNewStyleName, added to
        /// the site's list and appended to the dialog's list.
        /// </summary>
        private void OnNewLinkStyle() {
            var potentialThing = selectedLinkStyle;

            if (potentialThing == null)
            {
                AS.Array linkStyles = targetSite.textLinkStyleList;
                if ((AS.Wrapper)linkStyles != null 
                    && linkStyles.length > 0)
                {
                    potentialThing = Common.Actionscript.Obj.Wrap(linkStyles[0]);
                }
            }

            if (potentialThing != null)
            {
				string newName = CalcNewStyleName(potentialThing.name);
				
				// The copy is renamed after cloning, so the source style keeps its name.
				dynamic newStyle = potentialThing.clone();
				newStyle.name = newName;
				((dynamic)((AS.Wrapper)targetSite.textLinkStyleList).obj).addItem(newStyle);
				
				AppendStyleItem(newStyle, true);
			}
        }

		#endregion

		#region AltLayout
		// Alt Layout
		// ===============================================

		protected Common.UI.any_regular_t altLayoutItems { get; set; }

        protected void setupAltLayoutChoices()
        {
            // The flag makes the item list get built only once, so later calls keep the first list
            // and cell value.
            if (!altLayoutsInited)
            {
                altLayoutsInited = true;
                SiteRendition[] altLayouts = targetSite.siteRenditions;
                Trace.WriteLine("setupAltLayoutChoices: altLayoutCount: " + altLayouts.Length);
                // A single rendition is just the main layout, so alternate layouts need at least
                // two.
                hasAltLayouts = altLayouts.Length > 1;
                cells[kHasAltLayouts].boolValue = hasAltLayouts;

				// Note: Datastructure used for the cell value is an array of dictionaries.
              
                altLayoutItems = new Common.UI.any_regular_t();
                if (altLayouts.Length > 0)
                {
                    foreach (SiteRendition rendition in altLayouts)
                    {
                        string stringName = getAltLayoutLocalizedName(rendition);
                        // Dictionary of items in the rendition dropdown...
                        Common.UI.any_regular_t dict = new Common.UI.any_regular_t();
                        dict.AddDictionaryValueForKey("name", new Common.UI.any_regular_t(stringName));
                        // The item value is the rendition's device as a number;
                        // onAltLayoutTypeChanged compares the selected value with the same device
                        // cast to int.
                        dict.AddDictionaryValueForKey("value", new Common.UI.any_regular_t((System.Double)rendition.device));
                        altLayoutItems.AddArrayItem(dict);
                    }
                }
            }
        }

        protected void onAltLayoutTypeChanged(int cellValue)
        {
            Trace.WriteLine("onAltLayoutTypeChanged: " + cellValue);
            // If no rendition's device matches, activeRendition keeps its earlier value and the
            // page below is taken from it.
            foreach (SiteRendition rendition in targetSite.siteRenditions)
            {
                if (cellValue == (int)rendition.device)
                {
                    string renditionDeviceTypeAsString = rendition.device.ToString();
                    Trace.WriteLine("onAltLayoutTypeChanged: chosen layout:" + renditionDeviceTypeAsString);
                    activeRendition = rendition;
                    break;
                }
            }
            targetPage = activeRendition.GetSiteDefaultsPage();

            // The responsive context is built at the first regular breakpoint of the chosen
            // rendition's site defaults page.
            AS.com.adobe.muse.pageitem.responsive.ResponsiveBreakpoint bp = new ResponsiveBreakpoint(new AS.Array(targetPage.getRegularBreakpoints())[0]);
            rc = AS.com.adobe.muse.pageitem.responsive.ResponsiveContext.CreateContextForPageAtBreakpoint(bp, targetPage);

            // Both the cell refresh and applyProperties run inside one MultiCellChange scope,
            // which ends after both.
            using (new MultiCellChange(this))
            {
                UpdateCells();
                applyProperties();
            }
        }

        #endregion

        #region Redirects
        private void onRedirectChanged(bool cellValue)
        {
            // Index 0 is the main rendition, whose defaults page has its export time invalidated
            // after a redirect change.
            SiteRendition mainRendition = targetSite.siteRenditions[0];
            SiteRendition subRendition = SiteRendition.Wrap(targetPage.parentSiteRendition);
            // When the target page has no parent rendition, the checkbox change is not stored.
            if (subRendition != null)
            {
                subRendition.redirect = cellValue;
                ((dynamic)mainRendition.GetSiteDefaultsPage()).invalidatePageExportTime();
            }
        }

        private void updateRedirect()
        {
            SiteRendition mainRendition = targetSite.siteRenditions[0];
            // The main layout is recognised by comparing device values, not rendition objects.
            isMainRendition = activeRendition.device == mainRendition.device;
            showRedirect = !isMainRendition;
            if (showRedirect)
            {
                SiteRendition subRendition = SiteRendition.Wrap(targetPage.parentSiteRendition);
                if (subRendition == null)
                {
                    // A page with no parent rendition hides the redirect option even for a
                    // non-main layout.
                    showRedirect = false;
                }
                else
                {
                    redirectFrom = subRendition.redirect;
                    redirectFromAltLayoutLabel = Common.LocStrings.Get(
                        StrIDS.IDS__Dialogs__Site__redirect_checkbox_label,
                        new LocStrings.Substitution("mainLayout", getAltLayoutLocalizedName(mainRendition)));
                }
            }

            cells[kSiteProps_RedirectFrom_Show].boolValue = showRedirect;
            if (showRedirect)
            {
                cells[kSiteProps_RedirectFrom].boolValue = redirectFrom;
                cells[kSiteProps_RedirectFrom_Label].stringValue = redirectFromAltLayoutLabel;
            }
            else
            {
                // When hidden, the cells are reset to false and a fixed label, so no stale value
                // from an earlier layout remains.
                cells[kSiteProps_RedirectFrom].boolValue = false;
                cells[kSiteProps_RedirectFrom_Label].stringValue = "No Redirect";
            }
        }

		#endregion

		#endregion // Private Function
	}
}
