/*
 * Validates the dialog's page name, then its title and filename unless those are generated
 * automatically, stopping at the first failing check and raising an alert for it.
 */
using AS.com.adobe.muse.pageitem.page;

namespace MuseUI
{
	public partial class PagePropertiesDialog : ResponsivePropertiesDialog
	{



		public virtual bool  validatePageData()
		{
			if (targetPage == null)
			{
				return true;
			}

			// Master pages skip every check and count as valid.
			if (isMasterPage)
			{
				return true;
			}

			var valid = PageFacade.Validation.kSuccess;


			valid = PageFacade.ValidatePageName(pageName, targetPage);
			if (valid == PageFacade.Validation.kSuccess &&
				targetPage.metaData.autoPageTitle == false)
			{
				valid = PageFacade.ValidatePageTitle(pageTitle);
			}

			if (valid == PageFacade.Validation.kSuccess
				&& targetPage.metaData.autoPageFilename == false)
				valid = PageFacade.ValidatePageFilename(pageFilename, targetPage);

			// Only the first failing result reaches the alert, because later checks are skipped
			// once valid is no longer kSuccess.
			if (valid != PageFacade.Validation.kSuccess)
			{
				PageFacade.InvalidatePageNameAlert(targetPage, valid);
				return false;
			}

			return true;
		}
	}
}
