/*
 * Keeps the dialog's page title and filename in step with either the page name or the page's
 * stored metadata, and writes each result into its cell. Toggling the same-as-name option stores
 * the flag on the page metadata and then recomputes the filename, while typed filenames are only
 * accepted when that option is off.
 */
using AS.com.adobe.muse.importExport.html;
using Common;
using Common.UI;

namespace MuseUI
{
    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
    {

        protected void onPageFilenameChanged(string cellValue, string cellName)
        {
            // A typed filename is ignored while the filename follows the page name.
            if (this.pageFilenameSameAsName)
            {
                return;
            }
            using (new EveController.MultiCellChange((EveController)this))
            {
                this.pageFilename = HTMLUtils.CleanupFileName(cellValue);
                // The cleaned name is written back, so the cell shows what was kept.
                this.cells[kPageFilename].stringValue = this.pageFilename;
            }
        }

        protected void onPageFilenameSameAsNameChanged(bool cellValue, string cellName)
        {
            this.pageFilenameSameAsName = cellValue;
            // The flag goes onto the metadata first because calculatePageFilename reads it from
            // there.
            this.targetPage.metaData.autoPageFilename = this.pageFilenameSameAsName;
            using (new EveController.MultiCellChange((EveController)this))
            {
                this.calculatePageFilename();
            }
        }

        private void calculatePageTitle()
        {
            // Master pages get no computed title, and their cell stays untouched.
            if (this.isMasterPage)
            {
                return;
            }
            string str = this.pageTitleSameAsName ? this.pageName : (string)this.targetPage.metaData.pageTitle;
            // A null or empty stored title falls back to the page name.
            if (str == null || str.Length == 0)
            {
                str = this.pageName;
            }
            this.pageTitle = str;
            this.cells[kPageTitle].stringValue = this.pageTitle;
        }

        private void calculatePageFilename()
        {
            if (this.isMasterPage)
            {
                return;
            }
            string str = this.targetPage.metaData.autoPageFilename ? this.pageName : (string)this.targetPage.metaData.pageFilename;
            if (str == null || str.Length == 0)
            {
                str = this.pageName;
            }
            // The page name may itself be null, which gives an empty filename.
            this.pageFilename = str != null ? HTMLUtils.CleanupFileName(str) : string.Empty;
            this.cells[kPageFilename].stringValue = this.pageFilename;
        }
    }
}
