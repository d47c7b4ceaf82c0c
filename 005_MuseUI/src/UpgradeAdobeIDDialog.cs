/*
 * Collects a password to merge a hosting account into the given account ID, runs the merge on a
 * background task, and shows progress and outcome inside the modal dialog. The constructor stores
 * the ID, token and GUID. InitControls adds a hidden spinner, binds the widgets and registers the
 * status cells, which UpdateControls then resets. Pressing OK before a merge has succeeded starts
 * DoMergeIDs and keeps the dialog open. The continuation runs on Player.scheduler, updates cells
 * and text, and on success sets mMergeResult, so the next OK closes the dialog and OpenDialog
 * returns true.
 */
using System;

using Common;
using Common.UI;
using Common.Actionscript;
using Common.Drawbot;
using Common.Geometry;
using AS.com.adobe.common.utils;

using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MuseUI
{
    public class UpgradeAdobeIDDialog : EveDialogController
    {
        private const string kAdobeIDValue = "uaid_emailAddr";
        private const string kMergeOK = "uaid_mergeOK";
        private const string kStatusMsg = "uaid_statusMsg";
        private const string kStatusIcon = "uaid_statusIcon";
        private const string kStatusProgress = "uaid_statusProgress";
        private const string kProgressSpinnerContainer = "progressSpinnerContainer";
        private const string kPasswordEdit = "uaid_PasswordEdit";
        private const string kStatusMessage = "uaid_statusMessage";
        private const string kLabelText = "uaid_LabelText";
        private const string kOKButton = "okButton";

        private String mAdobeID = string.Empty;
        private String mIMSToken = string.Empty;
        private String mGUID = string.Empty;

        /// <summary>
        /// All three values go unchanged to the merge call, and the ID is also shown through its
        /// cell.
        /// </summary>
        public UpgradeAdobeIDDialog(String id, String token, String guid) : base("UpgradeAdobeID", "UpgradeAdobeID")
        {
            mAdobeID = id;
            mIMSToken = token;
            mGUID = guid;
        }

        /// <summary>
        /// Returns false after Cancel or after any close before a merge succeeded, because
        /// mMergeResult becomes true only in the success branch.
        /// </summary>
        public bool OpenDialog()
        {        
            CreateEveDialog();
            UpdatePropertyModel();
            RunModal();
            
            return mMergeResult;
        }

        public override void InitControls()
        { 
            Trace.WriteLine("UpgradeAdobeIDDialog::InitControls");

            // The spinner is built in code and placed in this layout container. It stays hidden
            // until DoMergeIDs shows it.
            var container = root.GetChild<ContainerView>(kProgressSpinnerContainer);

            mProgressSpinner = new Spinner();
            mProgressSpinner.bounds = new Common.Geometry.RectF32(0, 0, 20, 20);
            mProgressSpinner.visible = false;
            container.AddChild(mProgressSpinner);

            mOKButton = GetCellAsWidget<TextButton>(kOKButton);
            mPasswordEdit = GetCellAsWidget<TextEdit>(kPasswordEdit);
            mStatusMessage = GetCellAsWidget<StaticText>(kStatusMessage);
            mLabel = GetCellAsWidget<StaticText>(kLabelText);
            
            // The cells are registered here before UpdateControls, which writes to them by key.
            AddAdamCell(kMergeOK, this, this);
            AddAdamCell(kStatusMsg, this, this);
            AddAdamCell(kAdobeIDValue, this, this);
            AddAdamCell(kStatusIcon, this, this);
            AddAdamCell(kStatusProgress, this, this);
            UpdateControls();
        }

        public override void UpdateControls()
        {       
            Trace.WriteLine("UpgradeAdobeIDDialog: UpdateControls");
            // Every flag starts false, so the status, icon, progress and success parts stay off
            // until a merge is tried.
            cells[kAdobeIDValue].stringValue = mAdobeID;
            cells[kMergeOK].boolValue = false;
            cells[kStatusMsg].boolValue = false;
            cells[kStatusIcon].boolValue = false;
            cells[kStatusProgress].boolValue = false;
            UpdatePropertyModel();
        }

        public override void ConnectControls()
        {
            Trace.WriteLine("UpgradeAdobeIDDialog::ConnectControls");  
        }

        public override void HandleAction(String actionName, any_regular_t actionValue)
        {
            Trace.WriteLine("PublishDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);

            // The password reset link returns early, so it never reaches the continue handling
            // below.
            if (actionName == "forgotPasswordLink")
            {
                BCUtils.OpenURL(BCUtils.GetLocalizedURL("http://www.businesscatalyst.com/admin/Index.aspx?A=ResetPassword", false));
                return;
            }

            if (actionName == "continue_button")
            {
                // The continue action is passed to the base OK handling with false, rather than
                // closing the dialog here.
                base.SimulateCloseOnOk(false);
            }
        }

        /// <summary>
        /// Moves focus to the password box once the dialog is built, so typing goes there without a
        /// click.
        /// </summary>
        public override void CreationComplete()
        {
            Trace.WriteLine("UpgradeAdobeIDDialog: CreationComplete");

            // Force focus 
            mPasswordEdit.GainFocus(Widget.FocusChangeReason.CLICK);
            
        }

        public override bool CloseOnOk()
        {
            Trace.WriteLine("UpgradeAdobeIDDialog::CloseOnOk : OK clicked");
         
            // After a successful merge, OK closes the dialog; pressing OK again is how the user
            // leaves the completed state.
            if (mMergeResult == true)
            {
                return true;
            }

            // OK p2c1, we shouldn't be able to OK unless we're in "final state", but if the dialog is still
            // running, just come back into DoMerge to get the new token/guid so we fall through

            DoMergeIDs();
          
            // Returning false keeps the dialog open while the task runs and after a failure, so
            // the user can correct the password and press OK again.
            return false; // don't close - this is the case for bad password etc
        }

        public override bool CloseOnCancel()
        {
            Trace.WriteLine("UpgradeAdobeIDDialog::CloseOnCancel : Cancel clicked");
            return true;
        }

        #region Private methods 

        private void DoMergeIDs()
        {
            // try the call to the backend

            mStatusMessage.text = new LocalizableString("SiteSetup::upgradeAdobeIDDialogProgressString", true).text;
            // OK is disabled while the call runs, so no second merge can start until the
            // continuation enables it again.
            mOKButton.enabled = false;
            mProgressSpinner.visible = true;
            cells[kStatusMsg].boolValue = true;
            cells[kStatusProgress].boolValue = true;
            cells[kStatusIcon].boolValue = false;
            
            // Pushes the cell changes to the view before the network call starts on another
            // thread.
            UpdatePropertyModel();

            // The password is read and trimmed on the UI thread, and the lambda captures this
            // string, not the widget.
            String password = mPasswordEdit.text.Trim();

            // The merge call runs on the default thread-pool scheduler with no cancellation token,
            // and the continuation is queued on Player.scheduler so that widget and cell updates
            // run there.
            Task.Factory.StartNew<BCAPI.BCAPI.BCAPIStatus>(() =>
                {
                    return BCAPI.BCAPI.instance.MergePartnerUsingIMS(mIMSToken, mAdobeID, password, mGUID);
                },
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.Default).ContinueWith
                   (asyncResult =>
                   {
                       // Task.Result rethrows, wrapped in an AggregateException, if the merge call
                       // itself threw.
                       BCAPI.BCAPI.Status status = asyncResult.Result.status;
                       BCAPI.BCAPI.Status sub = asyncResult.Result.subStatus;

                       // OK is enabled again and the progress flag is cleared for every outcome
                       // before the status is examined.
                       mOKButton.enabled = true;
                      
                       cells[kStatusProgress].boolValue = false;                      
                       UpdatePropertyModel();

                       // Only kSuccess sets mMergeResult, which makes the next CloseOnOk return
                       // true.
                       if (status == BCAPI.BCAPI.Status.STATUS_OK)
                       {
                           // success
                           mMergeResult = true;

                           // kMergeOK switches on the success state, the status message is
                           // cleared, and the label is replaced with the completion text.
                           cells[kMergeOK].boolValue = true;
                           mStatusMessage.text = "";
                           mLabel.text = new LocalizableString("SiteSetup::upgradeAdobeIDDialogCompleteString", true).text;

                       }
                       else
                       {
                           // failed for some reason                          
                           cells[kStatusIcon].boolValue = true;

                           // Unauthorised responses are split by sub-status. A missing user or too
                           // many attempts also moves focus back to the password box for a retry.
                           // A taken email address or any other sub-status only sets a message.
                           if (status == BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED)
                           {
                               if (sub == BCAPI.BCAPI.Status.SUBSTATUS_INVALID_CREDENTIALS)
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::switch_user_invalid_password", true).text;
                                   mPasswordEdit.GainFocus(Widget.FocusChangeReason.CLICK);
                               }
                               else if (sub == BCAPI.BCAPI.Status.SUBSTATUS_TOO_MANY_LOGIN_ATTEMPTS)
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::invalidTooManyLoginAttemptsStatus", true).text;
                                   mPasswordEdit.GainFocus(Widget.FocusChangeReason.CLICK);
                               }
                               else if (sub == BCAPI.BCAPI.Status.SUBSTATUS_EMAIL_ALREADY_EXISTS)
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::invalidEMailAlreadyExistsStatus", true).text;
                               }
                               else
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::invalidLoginStatus", true).text;
                               }
                           }
                           else if (status == BCAPI.BCAPI.Status.STATUS_FORBIDDEN)
                           {
                               if (sub == BCAPI.BCAPI.Status.SUBSTATUS_TOU_NOT_SIGNED)
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::touNotSignedStatus", true).text;
                               }
                               else
                               {
                                   mStatusMessage.text = new LocalizableString("SiteSetup::unknownErrorStatus", true).text;                                                                           
                               }
                           }
                           else
                           {
                               mStatusMessage.text = new LocalizableString("SiteSetup::unknownErrorStatus", true).text;
                           }

                       }

                       // A second refresh is needed because the first one ran before the success
                       // or failure cells were set.
                       UpdatePropertyModel();

                   }, Player.scheduler);
        }

        #endregion

        private TextButton mOKButton;
        private Spinner mProgressSpinner;
        private Common.UI.StaticText mStatusMessage;
        private TextEdit mPasswordEdit;
        private StaticText mLabel;
        /// <summary>
        /// Set only on a successful merge, from the continuation. It decides both whether OK closes
        /// the dialog and what OpenDialog returns.
        /// </summary>
        private bool mMergeResult = false;
   
    }
}
