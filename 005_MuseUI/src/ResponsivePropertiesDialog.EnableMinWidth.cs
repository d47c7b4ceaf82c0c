/*
 * Shows or hides the minimum-width cell on the page-properties dialog, and handles a
 * resolution-update callback for the target page's site. When the callback's status is true it
 * traces and logs the site's resolution name and id; otherwise it copies the site's resolution id
 * into siteResolution.
 */
using System.Diagnostics;
using System.Linq;
using Common.UI;
using MuseUI;
using AS.com.adobe.muse.framework.headlights;

namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        /// <summary>
        /// Manages the visibility of the minWidth cell.
        /// </summary>
        protected virtual void enableMinWidth()
        {
            // The nested if has no braces, so the else belongs to the inner if; any other
            // configuration leaves the cell and label as they are.
            if (configuration == CONFIGURATION.PageProperties)//from boundary, not source dialog
                if (fluidLayout == 1)
                {
                    // Only a fluidLayout of exactly 1 shows the cell and its label; 0, 2 or any
                    // other value hides both.
                    hide_cell(kMinWidth, false);
                    hide_cell_label(kMinWidth, false);
                }
                else
                {
                    hide_cell(kMinWidth, true);
                    hide_cell_label(kMinWidth, true);
                }
        }

        /// <summary>
        /// resolution changed callback
        /// </summary>
        /// <param name="status"></param>
        private void onResolutionUpdateCallback(bool status)
        {
            // When status is false the success branch is skipped and siteResolution is set from
            // the site's current resolution id.
            if (status)
            {
                // targetPage is cast to dynamic, so museSite, resolution and siteGuid are looked
                // up at runtime and a missing member throws there.
                Trace.WriteLine("onResolutionUpdateCallback: " + (string)((dynamic)targetPage).museSite.resolution.logName + ":" + (string)((dynamic)targetPage).museSite.siteGuid);
                MuseHeadlightsManager.instance.LogEvent("New Site", "Site Resolution", (string)((dynamic)targetPage).museSite.resolution.logName + ":" + (string)((dynamic)targetPage).museSite.siteGuid, "");
            }
            else
                siteResolution = ((dynamic)targetPage).museSite.resolution.id;
        }

    }
}
