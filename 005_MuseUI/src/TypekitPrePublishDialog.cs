/*
 * Shows a modal warning before publishing, builds its body as RTF text with an embedded link, and
 * reports through OpenDialog whether the user went on. OpenDialog creates the dialog, refreshes
 * the property model and blocks in RunModal. During creation the framework calls InitControls to
 * bind the text and checkbox widgets, then ConnectControls to fill in the text. OK can suppress
 * later showings through the dialog manager, Cancel clears the result, and a click on the embedded
 * link reaches HandleAction with the link name as its value.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Common;
using Common.UI;
using Common.Actionscript;
using Common.Drawbot;
using Common.Geometry;
using AS.com.adobe.common.utils;

namespace MuseUI
{
	public class TypekitPrePublishDialog : EveDialogController
	{
        private const string kLearnMoreText = "learnMore";
        private const string kDontShowCheckbox = "dontShowCheckbox";

		public TypekitPrePublishDialog() : base("TypekitPrePublish", "TypekitPrePublish")
		{
		}

        /// <summary>
        /// result is true unless Cancel was used, because only CloseOnCancel clears mResult and OK
        /// leaves the default in place.
        /// </summary>
        public void OpenDialog(out bool result)
        {
            CreateEveDialog();
            UpdatePropertyModel();
            RunModal();

            result = mResult;
        }

		public override void InitControls()
		{
			Trace.WriteLine("TypekitPrePublishDialog::InitControls");
            mLearnMoreText = GetCellAsWidget<RTFStaticText>(kLearnMoreText);
            mDontShow = GetCellAsWidget<Checkbox>(kDontShowCheckbox);
		}

        public override void ConnectControls()
        {
            Trace.WriteLine("TypekitPrePublishDialog::ConnectControls");

            // Text styling, string formatting
            string infoText = LocStrings.Get(Common.StrIDS.IDS__Dialogs__TypekitPrePublish__message);
            string learnMoreText = LocStrings.Get(Common.StrIDS.IDS__Dialogs__TypekitPrePublish__learnMoreText);
            float regularTextSize = 0;

            // On other platforms the stored size is scaled to 75%, so a 16 point size becomes 12,
            // to offset the larger size the RTF conversion produces.
            if (Native.platform == Native.Platform.kWindows)
            {
                regularTextSize = mLearnMoreText.fontSize;
            }
            else
            {
                // Size increased due to WM->HTML RTF conversion
                regularTextSize = mLearnMoreText.fontSize * 0.75f;
            }

            ColorRGBA formattedTextColor;
            formattedTextColor = ColorRGBA.Compose(ColorRGBA.ThemeColor.kDialogTextLightGray, ColorRGBA.ThemeColor.kDialogTextGray);

            RTFStringBuilder sb = new RTFStringBuilder("", regularTextSize, formattedTextColor);
            // Splitting on {0} gives the text before and after the placeholder, and the link goes
            // between the two pieces; parts[1] requires the placeholder to be present in the
            // localized string.
            string[] parts = infoText.Split(new string[] { "{0}" }, StringSplitOptions.None);
            // The link is named kLearnMoreText, the same value HandleAction compares against.
            // ResetStyles drops the link color before the trailing text is added.
            sb.Append(parts[0])
                 .AppendColor(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.linkBlue))
                 .AppendLink(kLearnMoreText)
                 .Append(learnMoreText)
                 .ResetStyles();
            sb.Append(parts[1]);
            string temp = sb.ToString();
            mLearnMoreText.rtf = temp;

        }


		public override bool CloseOnOk()
		{
			Trace.WriteLine("TypekitPrePublishDialog::CloseOnOk : OK clicked");

            // Only OK records the don't-show choice. Cancel ignores the checkbox.
            if (mDontShow.isChecked ==  true)
            {
                DialogManager.instance.SuppressWarningDialog(SHOW_TYPEKIT_PUBLISH_HONEYMOON);
            }

            return true;
		}

        public override bool CloseOnCancel()
        {
            Trace.WriteLine("TypekitPrePublishDialog::CloseOnCancel : Cancel clicked");
            mResult = false;
            return true;
        }

        public override void HandleAction(String actionName, any_regular_t actionValue)
        {
            Trace.WriteLine("TypekitPrePublishDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);
            // The match is on the action value, not the action name, because a link click carries
            // the link name set in ConnectControls.
            if (actionValue.stringValue == kLearnMoreText)
            {
                BCUtils.OpenURL(BCUtils.GetLocalizedURL("https://typekit.com/d/3b5ed88083?locale=", false));
            }
        }

        /// <summary>
        /// Key under which the dialog manager records the suppression. It is public static, so the
        /// same key can be reached outside this class.
        /// </summary>
        public static string SHOW_TYPEKIT_PUBLISH_HONEYMOON = "showTypekitPublishHoneymoon";

        private Checkbox mDontShow;
        private RTFStaticText mLearnMoreText;
        /// <summary>
        /// Starts true, so a plain OK reports that the user went on.
        /// </summary>
        private bool mResult = true;
    }
}
