using System;
using AS.com.adobe.common.utils;
using Common.Actionscript;
using AS.com.adobe.muse.framework;
using Common.UI;
using AS.com.adobe.muse.site.links;

using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.utils;

namespace MuseUI
{
	public class ExportUtils
	{
		private static ExportUtils sInstance;

		private ExportUtils()
		{
		}

		public static ExportUtils instance
		{
			get
			{
				if (sInstance == null)
					sInstance = new ExportUtils();
				return sInstance;
			}
		}
		
		/// <summary>
		/// This is called *before* we do the actual publish/export. It's for uimanip-specific things that we need to verify/check
		/// before we publish, and which we can't/don't want to do from MuseCore.
		/// </summary>
		/// <returns></returns>
		public bool PrePublishCheck()
		{
			// if any of the preflights fail, return false
			// Preflight links: unlinked/broken.
			if (PreflightLinksInActiveDoc() == false) return false;

			// Preflight notifications remaining: confirm type of publish is okay given notification count.
			if (PreflightNotificationsRemaining() == false) return false;

			// Typekit/monotype preflight: inform users that typekit/monotype fonts need to be published somehow.
			if (ShowTypekitHoneymoonIfNeeded() == false) return false;
	
			return true;
		}
		/// <summary>
		/// The docs use an obscure API to return a lot of data on the state of the sitegraph.  From this we can tell if there are any unlinked
		/// or broken links in the doc, and if so, we can prepare some text to show the user, and ask them if they want to continue or cancel.
		/// </summary>
		/// <returns></returns>
		bool PreflightLinksInActiveDoc()
		{
            bool proceedWithBrokenLinks = true;
            Obj allLinks = LinkUtils.GetUnexpectedLinkStatuses(ActiveContext.frontDoc);
            if (allLinks != null)
            {
                int missingCount = (int)allLinks.GetProperty("missingCount");
                String linkMessage =
                    LinkUtils.GetUnexpectedLinkStatusesString(allLinks, false);
                LocalizableString combinedWarningBtnLabel = new LocalizableString("Import::cancel_to_fix_assets_ok_to_continue", true);
                LocalizableString combinedMessage = LocalizeUtils.Substitute("Import::combine_2_link_warnings", linkMessage, combinedWarningBtnLabel.text);
                Alert.ResultButtons result = Alert.Message(new LocalizableString("SitePublish::link_problems", true).text,
                                                            combinedMessage.text,
                                                            Alert.ResultButtons.kOk | Alert.ResultButtons.kCancel,
                                                            Alert.ResultButtons.kOk,
                                                            missingCount > 0 ? Alert.Icon.kStop : Alert.Icon.kWarn);
                if (result == Alert.ResultButtons.kCancel) proceedWithBrokenLinks = false;
            }

			return proceedWithBrokenLinks;
		}
		bool PreflightNotificationsRemaining()
		{
			bool ok2Continue = true;
            // If preflight has notifications, figure out what to do with the message.
            int numNotifications = ActiveContext.frontDoc.preflightNoticeListLength;
            if (numNotifications > 0)
            {
                String title = new LocalizableString("Preflight::export_with_notifications_title", true).text;
                LocalizableString message = LocalizeUtils.Substitute(numNotifications == 1 ? "Preflight::export_with_one_message" :
                    "Preflight::export_with_notifications_message", numNotifications);
                Alert.ResultButtons result = Alert.Message(title, message.text,
                    Alert.ResultButtons.kOk | Alert.ResultButtons.kCancel, Alert.ResultButtons.kOk, Alert.Icon.kNote);

                if (result == Alert.ResultButtons.kCancel)
                {
                    ok2Continue = false;
                }
            }
			return ok2Continue;
		}
        private bool ShowTypekitHoneymoonIfNeeded()
        {
            var ok2Continue = true;
            MuseSite doc = ActiveContext.frontDoc as MuseSite;
            FontUtils.RemoveUnusedFontUIDs(doc);
            doc.prepublishCheckFoundTypekitFont = FontUtils.HasTypekitFonts(doc);

            if (doc.prepublishCheckFoundTypekitFont &&
                 DialogManager.instance.ShowWarningDialog(TypekitPrePublishDialog.SHOW_TYPEKIT_PUBLISH_HONEYMOON))
            {
                if (doc.inStarterFileFirstPublishHoneymoon)
                {
                    return ok2Continue;
                }

                using (var sTypekitDialog = new TypekitPrePublishDialog())
                {
                    sTypekitDialog.OpenDialog(out ok2Continue);
                }
            }
            return ok2Continue;
        }

    }
}
