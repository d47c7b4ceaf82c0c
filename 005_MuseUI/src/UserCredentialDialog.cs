/*
 * Runs a modal dialog that collects a user name and password, signs in with them on a background
 * task and returns the outcome through OpenDialog's out parameters. InitControls wires the widgets
 * and status cells. CreationComplete disables OK until NameEditChangingHandler sees a non-blank
 * name. CloseOnOk starts the sign-in but keeps the dialog open. When the task finishes, its
 * continuation either closes the dialog through SimulateCloseOnOk or turns the status pair into a
 * plain or rich-text message. Rich-text messages carry link ids that HandleRichTextLinkClicked
 * maps to help pages, and Cancel records a canceled status.
 */
using System;

using AS.com.adobe.common.utils;
using Common;
using BCAPI;
using Common.UI;


namespace MuseUI
{
    public class UserCredentialDialog : EveDialogController
    {
        /// <summary>
        /// Names of the property-model cells the layout reads. InitControls registers each one with
        /// AddAdamCell, and the other methods set them to show or hide the status area, icon,
        /// progress and text.
        /// </summary>
        const string kStatusMsg				= "uc_statusMsg";        
		const string kShowStatusIcon		= "uc_statucIcon";        
		const string kShowBCProgress		= "uc_showBCProgress";        
        const string kShowTextStatusString  = "uc_showTextStatusMsg";
        const string kRTFStatusString       = "uc_rtfStatusString";
        const string kProgressSpinnerContainer = "bcProgressSpinnerContainer";
        const string kTextStatusMessage = "uc_textStatusMessage";

        const string kUserNameEdit = "uc_UserNameEdit";
        const string kPasswordEdit = "uc_PasswordEdit";
        const string kOKButton = "okButton";
        const string kCancelButton = "cancelButton";


        Spinner mBCProgressSpinner = null;
        StaticText mTextStatusMessage = null;
        TextEdit mUserNameEdit = null;
        TextEdit mPasswordEdit = null;

        TextButton mOKButton = null;
        TextButton mCancelButton = null;

        /// <summary>
        /// The result pair handed back by OpenDialog. It starts at the canceled status, so a dialog
        /// closed before any sign-in finishes reports a cancel; sub-status 0 carries no detail.
        /// </summary>
        BCAPI.BCAPI.Status mStatus = BCAPI.BCAPI.Status.STATUS_REQUEST_CANCELLED;
        BCAPI.BCAPI.Status mSubStatus = 0;

        /// <summary>
        /// Set only after a successful sign-in. The CloseOnOk call that SimulateCloseOnOk triggers
        /// then returns true and closes the dialog instead of starting another sign-in.
        /// </summary>
        bool mSimulateOKClose = false;

        /// <summary>
        /// Link ids put into the rich-text messages; HandleRichTextLinkClicked compares the clicked
        /// URL against these exact strings.
        /// </summary>
        const string kBCSignUpLink = "bcSignUpLink";
        const string kBCAdminLink = "bcAdminLink";
        const string kBCAdminLinkBase = "http://www.businesscatalyst.com/admin";

		public UserCredentialDialog() : base("UserCredential",  "UserCredential") { } 

        /// <summary>
        /// The result is read only after RunModal returns, so it holds whatever the last sign-in
        /// continuation or CloseOnCancel stored.
        /// </summary>
        public void OpenDialog(out BCAPI.BCAPI.Status status, out BCAPI.BCAPI.Status subStatus)
        {
            CreateEveDialog();
            UpdatePropertyModel();

            RunModal();

            status = mStatus;
            subStatus = mSubStatus;
        }

        

        public override void InitControls()
        {
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog::InitControls");

            // The spinner is built in code and added to the layout's container; it starts hidden
            // and CreationComplete shows it.
            ContainerView spinnerContainer = ((WidgetContainer)root).GetChild<ContainerView>(kProgressSpinnerContainer);
            mBCProgressSpinner = new Spinner();
            mBCProgressSpinner.bounds = new Common.Geometry.RectF32(0, 0, 20, 20);
            mBCProgressSpinner.visible = false;
            spinnerContainer.AddChild(mBCProgressSpinner);

            mOKButton = GetCellAsWidget<TextButton>(kOKButton);
            mCancelButton = GetCellAsWidget<TextButton>(kCancelButton);

            mTextStatusMessage = GetCellAsWidget<StaticText>(kTextStatusMessage);

            mUserNameEdit = GetCellAsWidget<TextEdit>(kUserNameEdit);
            mPasswordEdit = GetCellAsWidget<TextEdit>(kPasswordEdit);

            // Registers the status cells with this controller, so UpdateControls and CloseOnOk can
            // set them through cells[...] before calling UpdatePropertyModel.
            AddAdamCell(kStatusMsg, this, this);
			AddAdamCell(kShowStatusIcon, this, this);
			AddAdamCell(kShowBCProgress, this, this);
            AddAdamCell(kShowTextStatusString, this, this);
            AddAdamCell(kRTFStatusString, this, this);


            UpdateControls();
        }

        public override void UpdateControls()
        {
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog: UpdateControls");

			// Resets the icon, progress and status-area flags so the dialog opens with no status
			// shown.
			cells[kShowStatusIcon].boolValue = false;
			cells[kShowBCProgress].boolValue = false;
			cells[kStatusMsg].boolValue = false;
            
            UpdatePropertyModel();
        }

        public override void ConnectControls()
        {
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog::ConnectControls");

            // Only the user-name field is watched; the password field never affects whether OK is
            // enabled.
            mUserNameEdit.changing += NameEditChangingHandler;
        }


        public override void CreationComplete()
        {			
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog: CreationComplete");

            mBCProgressSpinner.visible = true;
            // OK stays disabled until the user types a non-blank name.
            mOKButton.enabled = false;
        }

        public override bool CloseOnOk()
        {
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog::CloseOnOk : OK clicked");

            // Second pass after a successful sign-in: let the dialog close.
            if (mSimulateOKClose)
            {
                return true;
            }


            // Locks both buttons and shows the signing-in text and progress while the request
            // runs; the continuation enables the buttons again.
            mOKButton.enabled = false;
            mCancelButton.enabled = false;
            cells[kStatusMsg].boolValue = true;
            mTextStatusMessage.text = LocStrings.Get(StrIDS.IDS__Dialogs__Publish__signingInProgressText);
            cells[kShowTextStatusString].boolValue = true;
            cells[kShowBCProgress].boolValue = true;

            UpdatePropertyModel();

            // Both fields are trimmed before sending, so leading and trailing spaces in the
            // password are dropped as well.
            string userName = mUserNameEdit.text.Trim();
            string password = mPasswordEdit.text.Trim();

            // SignIn runs on a worker task. The continuation is scheduled on Player.scheduler
            // because it updates controls and cells.
            System.Threading.Tasks.Task.Factory.StartNew<BCAPI.BCAPI.BCAPIStatus>(
                () => {
                    return BCAPI.BCAPI.instance.SignIn(userName, password);
                }
            ).ContinueWith(delegate(System.Threading.Tasks.Task<BCAPI.BCAPI.BCAPIStatus> asyncResult)
            {
                mOKButton.enabled = true;
                mCancelButton.enabled = true;

                cells[kShowBCProgress].boolValue = false;
                mStatus = asyncResult.Result.status;
                mSubStatus = asyncResult.Result.subStatus;

                // On success mStatus is already BC_OK when the simulated OK closes the dialog, so
                // OpenDialog returns BC_OK.
                if (mStatus == BCAPI.BCAPI.Status.STATUS_OK)
                {
                    mSimulateOKClose = true;
                    SimulateCloseOnOk(true);
                    return;
                }                

                bool useRTF = false;
                // Fallback for any pair not matched below. Example: BC_SERVER_RESPONSE_BAD_REQUEST
                // with any sub-status other than BC_USERLOGIN_AUTH_FIELDS_MISSING_OR_INVALID ends
                // with this text.
                string statusMessage = new LocalizableString("SiteSetup::switch_user_error").text;

                // Status 0 means no server response was recorded.
                if (mStatus == 0)
                {
                    statusMessage = new LocalizableString("SiteSetup::noResponseStatus").text;
                }
                else if (mStatus == BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED)
                {
                    // A wrong user name or password gets a rich-text message carrying the sign-up
                    // link.
                    if (mSubStatus == BCAPI.BCAPI.Status.SUBSTATUS_INVALID_CREDENTIALS)
                    {
                        statusMessage = BuildStatusMessageInvalidCredentials();
                        useRTF = true;
                    }
                    else if (mSubStatus == BCAPI.BCAPI.Status.SUBSTATUS_TOO_MANY_LOGIN_ATTEMPTS)
                    {
                        statusMessage = new LocalizableString("SiteSetup::invalidTooManyLoginAttemptsStatus").text;
                    }
                    else
                    {
                        statusMessage = new LocalizableString("SiteSetup::invalidLoginStatus").text;
                    }
                }
                else if (mStatus == BCAPI.BCAPI.Status.STATUS_BAD_REQUEST
                    && mSubStatus == BCAPI.BCAPI.Status.SUBSTATUS_INVALID_LOGIN)
                {
                    statusMessage = BuildStatusMessageInvalidCredentials();
                    useRTF = true;
                }
                else if (mStatus == BCAPI.BCAPI.Status.STATUS_FORBIDDEN)
                {
                    // A user with no site gets a rich-text message linking to the admin page
                    // through kBCAdminLink.
                    if (mSubStatus == BCAPI.BCAPI.Status.SUBSTATUS_TOU_NOT_SIGNED)
                    {
                        statusMessage = BuildStatusMessageWithHyperlink();
                        useRTF = true;
                    }
                    else
                    {
                        statusMessage = new LocalizableString("SiteSetup::unknownErrorStatus").text;
                    }
                }

                // Rich text goes to the RTF cell and the plain-text string is hidden; otherwise
                // the plain StaticText is shown.
                if (useRTF)
                {
                    cells[kShowTextStatusString].boolValue = false;
                    cells[kRTFStatusString].stringValue = statusMessage;
                }
                else
                {
                    cells[kShowTextStatusString].boolValue = true;
                    mTextStatusMessage.text = statusMessage;
                }
                // Every failure path ends here, with the status icon shown and the model
                // refreshed.
                cells[kShowStatusIcon].boolValue = true;
                UpdatePropertyModel();
            }
            , Common.Actionscript.Player.scheduler);

            // False keeps the dialog open while the sign-in task runs.
            return false;
        }

        /// <summary>
        /// Builds a rich-text message from a localized template. It splits the template on the {0}
        /// marker and puts the colored kBCAdminLink link text between the pieces. Example: "A {0}
        /// B" splits into "A " and " B", giving "A ", the link, then " B"; no link follows the last
        /// piece.
        /// </summary>
        string BuildStatusMessageWithHyperlink()
        {
            // uses bc theme accent color for hyperlink text
            string hyperlinkedMsg = LocStrings.Get(StrIDS.IDS__Dialogs__UserCredential__touNotSignedStatus);
            string hyperlinkText = LocStrings.Get(StrIDS.IDS__Dialogs__UserCredential__touNotSignedStatusLinkText);
            RTFStringBuilder sb = new RTFStringBuilder();
            string[] parts = hyperlinkedMsg.Split(new string[] { "{0}" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                sb.Append(part);
                if (part != parts[parts.Length - 1]) // add colored hyperlink only for {0}
                {
                    sb.AppendColor(Common.Drawbot.ColorRGBA.GetThemeColor(Common.Drawbot.ColorRGBA.ThemeColor.linkBlue))
                        .AppendLink(kBCAdminLink)
                        .Append(hyperlinkText)
                        .ResetStyles();  ;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Built the same way as BuildStatusMessageWithHyperlink, but from the invalid-credentials
        /// strings and with the kBCSignUpLink id.
        /// </summary>
        string BuildStatusMessageInvalidCredentials()
        {
            // uses bc theme accent color for hyperlink text
            string hyperlinkedMsg = LocStrings.Get(StrIDS.IDS__Dialogs__UserCredential__switch_user_invalid_credentials);
            string hyperlinkText = LocStrings.Get(StrIDS.IDS__Dialogs__UserCredential__invalidCredentialsLinkText);
            RTFStringBuilder sb = new RTFStringBuilder();
            string[] parts = hyperlinkedMsg.Split(new string[] { "{0}" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                sb.Append(part);
                if (part != parts[parts.Length - 1]) // add colored hyperlink only for {0}
                {
                    sb.AppendColor(Common.Drawbot.ColorRGBA.GetThemeColor(Common.Drawbot.ColorRGBA.ThemeColor.linkBlue))
                        .AppendLink(kBCSignUpLink)
                        .Append(hyperlinkText)
                        .ResetStyles();  ;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Overwrites any earlier failed result, so cancelling after a failed attempt reports
        /// BC_INTERNAL_LOGIN_CANCELED with sub-status 0, not the failure.
        /// </summary>
        public override bool CloseOnCancel()
        {
			System.Diagnostics.Trace.WriteLine("UserCredentialDialog::CloseOnCancel : Cancel clicked");

            mStatus = BCAPI.BCAPI.Status.STATUS_REQUEST_CANCELLED;
            mSubStatus = 0;

            return true;
        }


        /// <summary>
        /// Action names come from the dialog layout's link cells; any other action only produces
        /// the trace line.
        /// </summary>
        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            System.Diagnostics.Trace.WriteLine("UserCredentialDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);

            if (actionName == "createAdobeIDLink")
            {
                BCUtils.OpenURL(new LocalizableString("URLs::bc_signup_link").text);
            }
            else if (actionName == "forgotPasswordLink")
            {
                // GetLocalizedURL appends a LANG query parameter to the fixed reset-password
                // address.
                BCUtils.OpenURL(BCUtils.GetLocalizedURL(BCUtils.FORGOT_PASSWORD_URL));
            }

        }

        /// <summary>
        /// Maps the link ids inserted by the two message builders to pages. An unknown id opens
        /// nothing but still returns true.
        /// </summary>
        public override bool HandleRichTextLinkClicked(any_regular_t urlValue)
        {
            string url = urlValue.stringValue;
            if (url == kBCSignUpLink)
            {
                BCUtils.OpenURL(new LocalizableString("URLs::bc_signup_link").text);
            }
            else if(url == kBCAdminLink)
            {
                BCUtils.OpenURL(BCUtils.GetLocalizedURL(kBCAdminLinkBase));
            }

            return true;
        }


        void NameEditChangingHandler(TextEditBase sender, string text)
        {
            System.Diagnostics.Trace.WriteLine("PublishDialog: name edit changing. Text = " + text);
			
            // A name of only spaces counts as empty and keeps OK disabled.
            if (text.Trim().Length > 0)
            {
                mOKButton.enabled = true;                
            }
            else
            {
                mOKButton.enabled = false;
            }
        }			
    }
}
