using com.adobe.livecycle.dm.client;
using AS.com.adobe.muse.pageitem.page;
using com.adobe.muse.dom;
using com.adobe.muse.@internal.pageitem.legacy;
using com.adobe.muse.command;
using com.adobe.muse.coreExtBridge;
using com.adobe.muse.pageitem.page.command;
using com.adobe.muse.pageitem.page.model;
using AS.com.adobe.muse.viewbase;
using AS.com.adobe.spry.controls;
using com.adobe.dp.epub.links;
using com.adobe.muse.data;
using AS.com.adobe.muse.pageitem.site;
using com.adobe.spry;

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
