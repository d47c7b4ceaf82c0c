using AS.com.adobe.muse.pageitem.page;
using com.adobe.muse.@internal.pageitem.legacy;

namespace MuseUI
{
	public partial class PagePropertiesDialog : ResponsivePropertiesDialog
	{

		private bool isMasterPage;
		private string pageName;
		private string pageTitle;
		private string pageFilename;


		public virtual bool  validatePageData()
		{
			if (targetPage == null)
			{
				return true;
			}

			if (isMasterPage)
			{
				return true;
			}

			var valid = PageFacade.Validation.Ok;


			valid = PageFacade.ValidatePageName(pageName, targetPage);
			if (valid == PageFacade.Validation.Ok &&
				targetPage.metaData.autoPageTitle == false)
			{
				valid = PageFacade.ValidatePageTitle(pageTitle);
			}

			if (valid == PageFacade.Validation.Ok
				&& targetPage.metaData.autoPageFilename == false)
				valid = PageFacade.ValidatePageFilename(pageFilename, targetPage);

			if (valid != PageFacade.Validation.Ok)
			{
				PageFacade.InvalidatePageNameAlert(targetPage, valid);
				return false;
			}

			return true;
		}
	}
}
