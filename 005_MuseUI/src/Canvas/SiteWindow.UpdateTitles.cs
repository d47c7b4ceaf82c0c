/*
 * Rebuilds the window's label, extended label and tooltip from the site's name and database state,
 * and takes the file path from the site's file.
 */
using MuseCore.Site;
using Common;
using Common.UI;

namespace MuseUI.Canvas
{
    public partial class SiteWindow : DocumentWindow
    {
        protected override void UpdateTitles()
        {
            // Once the window is closed or has no site, nothing changes and the old titles remain.
            if (mSite != null && !mClosed)
            {
                bool unsavedChanges = mSite.asSite.db.saveNeeded;
                bool unmigratedChanges = mSite.asSite.db.isRecovered;
                bool unconvertedChanges = mSite.asSite.db.isConverted;

                string star = unsavedChanges ? "*" : "";
                string unsavedChangesWarning = unmigratedChanges ? LocStrings.Get(StrIDS.IDS__SitePlan__RecoveredSuffix) : "";
                // Suffixes stack, recovered before converted: an unsaved, converted site named
                // Plan becomes "*Plan" plus the converted suffix.
                unsavedChangesWarning += unconvertedChanges ?  LocStrings.Get(StrIDS.IDS__SitePlan__ConvertedSuffix) : "";

                label = star + mSite.name + unsavedChangesWarning;
                extendedLabel = label;
                toolTip = label;

                // filePath keeps its earlier value when the site has no file.
                if (mSite.asSite != null && mSite.asSite.file != null)
                    filePath = mSite.asSite.file.nativePath;
            }
        }
    }
}
