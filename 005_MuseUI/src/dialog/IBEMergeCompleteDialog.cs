/*
 * Shows merge progress and the final result, tracked from a MergeSessionInfo. ConnectControls
 * looks up the widgets, subscribes MergeEventHandler to the session's progress event and takes an
 * initial snapshot, so a dialog opened mid-merge or after the merge ends starts in the right
 * state. The snapshot and each event update the progress percent and counts. UpdateUI then redraws
 * the bar, the accepted text, and either an error summary with a details link or the rejected
 * count. The OK and later buttons stay disabled until progress is complete, and each close path
 * reports a status through mOnComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.UI;
using Common.Drawbot;
using System.Diagnostics;
using MuseCore.merge;


namespace MuseUI.dialog
{
    class IBEMergeCompleteDialog : EveDialogController
    {
        /// <summary>
        /// Each of the three phase weights is 0.33, so together they sum to 0.99. With every phase
        /// at 100 the weighted sum is 99, which is why completion is forced to 100 separately.
        /// </summary>
        private const double kParsePercentage = 33.0 / 100.0;
        private const double kMergePercentage = 33.0 / 100.0;
        private const double kDownloadPercentage = 33.0 / 100.0;
        private string kLogCategory = "IBEMerge";

        /// <summary>
        /// Filled from the snapshot and from non-complete events; a Complete event leaves them
        /// unchanged.
        /// </summary>
        private int mAcceptedCount;
        private int mRejectedCount;
        /// <summary>
        /// Recomputed from zero on each UpdateUI and passed to mShowErrors when the link is
        /// clicked.
        /// </summary>
        private int mErrorCount;
        private bool mUsePublishLayout;

        /// <summary>
        /// Receives Done, Canceled or DoneStop, depending on how the dialog is closed.
        /// </summary>
        private Action<IBEMergeController.IBEMergeResultStatus> mOnComplete;
        /// <summary>
        /// Called with the session's file list, the error count and mCleanupOnClose.
        /// </summary>
        private Action<IEnumerable<IIBEMergeFile>, int, Action> mShowErrors;
        private Action mCleanupOnClose;

        private int mCurrentProgress; // final status from CurrentlyProgress is between 0 - 100 
        private MergeSessionInfo mInfo;

        private ProgressBar mProgressBar;
        private TextButton mOKButton;
        private TextButton mLaterButton;
        private StaticText mAcceptedMsg;
        private LinkText mRejectedMsg;
        private StaticImage mRejectedIcon;

        public IBEMergeCompleteDialog(
                bool usePublishLayout,
                MergeSessionInfo info,
                Action<IBEMergeController.IBEMergeResultStatus> onComplete,
                Action<IEnumerable<IIBEMergeFile>, int, Action> showErrors,
                Action cleanupOnClose
            )
            : base("IBEMergeCompleteDialog", "IBEMergeCompleteDialog")
        {
            mAcceptedCount = 0;
            mRejectedCount = 0;

            mUsePublishLayout = usePublishLayout;
            mOnComplete = onComplete;
            mShowErrors = showErrors;
            mCleanupOnClose = cleanupOnClose;

            mInfo = info;
        }

        public override void InitCells()
        {
            AddAdamCell("accepted_message", this, null);
            AddAdamCell("rejected_message", this, null);
            AddAdamCell("show_middle_button", this, null);
            AddAdamCell("ok_button_label", this, null);

            base.InitCells();
        }

        public override void InitControls()
        {
            if (mUsePublishLayout)
            {
                cells["show_middle_button"].boolValue = true;
                cells["ok_button_label"].stringValue = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__publish_now);
            }
            else
            {
                cells["show_middle_button"].boolValue = false;
                cells["ok_button_label"].stringValue = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__done);
            }

            // Some weirdness with UI - clicking on the link causes the dialog to close, which implies that this request
            // is coming from somewhere outside the dialog's layout logic. So we cannot rely on the layout logic to
            // automatically resize the rejectLink text to its proper content size. We need a control that has all of its
            // dimensions set a priori, which is why we are creating it here, instead of in the adam file.
            ContainerView rejectedMsgView = GetCellAsWidget<ContainerView>("rejectedMessageView");
            mRejectedMsg = new LinkText();
            mRejectedMsg.visible = true;
            mRejectedMsg.text = "This gets programmatically replaced"; // Actual text gets set with diaply update call below
            mRejectedMsg.textColor = (ColorRGBA)ColorRGBA.ThemeColor.kDialogTextGray;
            mRejectedMsg.linkColor = (ColorRGBA)ColorRGBA.ThemeColor.linkBlue;
            mRejectedMsg.bounds = new Common.Geometry.RectF32(0, 0, 356, 22);
            mRejectedMsg.fontSize = 11.0f;

            rejectedMsgView.AddChild(mRejectedMsg);
        }

        public override void ConnectControls()
        {
            mProgressBar = GetCellAsWidget<ProgressBar>("progressBar");
            // The total is 100, so mCurrentProgress is used directly as a percent.
            mProgressBar.total = 100;
            mProgressBar.value = 0;

            mOKButton = GetCellAsWidget<TextButton>("okButton");
            mOKButton.enabled = false;

            mLaterButton = GetCellAsWidget<TextButton>("laterButton");
            mLaterButton.enabled = false;

            mAcceptedMsg = GetCellAsWidget<StaticText>("acceptedMessage");
            mRejectedIcon = GetCellAsWidget<StaticImage>("rejected_icon");

            double debugParsePct = 0;
            double debugMergePct = 0;
            double debugDownloadPct = 0;
            // Subscribing first and then reading the snapshot means any later progress still
            // reaches the handler.
            mInfo.RaiseMergeProgressEvent += MergeEventHandler;
            mInfo.GetCurrentProgress(out mAcceptedCount, out mRejectedCount, out debugParsePct, out debugMergePct, out debugDownloadPct);

            // For example, parse 100, merge 50 and download 0 give 33 + 16.5 + 0 = 49.5, which
            // Math.Round rounds to the even neighbour, 50.
            mCurrentProgress = (int) Math.Round(
                debugParsePct * kParsePercentage +
                debugMergePct * kMergePercentage +
                debugDownloadPct * kDownloadPercentage
            );
            // The dialog counts as finished only when all three phases report at least 100, since
            // the weighted sum alone stops at 99.
            if (debugParsePct >= 100 && debugMergePct >= 100 && debugDownloadPct >= 100)
            {
                mCurrentProgress = 100;
                mOKButton.enabled = true;
                mLaterButton.enabled = true;
            }

            UpdateUI();
        }

        public override bool CloseOnOk()
        {
            Trace.WriteLine("Closing Merge Complete Dialog on OK", kLogCategory);
            // Handlers are detached before the completion callback runs.
            OnClose();

            mOnComplete.Invoke(IBEMergeController.IBEMergeResultStatus.Done);
            return true;
        }

        public override bool CloseOnCancel()
        {
            Trace.WriteLine("Closing Merge Complete Dialog on Cancel", kLogCategory);
            OnClose();

            mOnComplete.Invoke(IBEMergeController.IBEMergeResultStatus.Canceled);
            return true;
        }

        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            // DoneStop reports its status before detaching handlers, then closes without going
            // through OK or Cancel.
            if (actionName == "DoneStop")
            {
                mOnComplete.Invoke(IBEMergeController.IBEMergeResultStatus.DoneStop);
                OnClose();
                DoClose();

                return;
            }

            base.HandleAction(actionName, actionValue);
        }

        private void OnClose()
        {
            mInfo.RaiseMergeProgressEvent -= MergeEventHandler;
            mRejectedMsg.linkClicked -= OnLinkClicked;
        }

        private void OnLinkClicked(LinkText link)
        {
            // Only clicks on the rejected-message link open the error list.
            if (link == mRejectedMsg)
            {
                mShowErrors(mInfo.dataProvider, mErrorCount, mCleanupOnClose);
            }
        }

        public void MergeEventHandler(object o, MergeSessionInfo.MergeProgressEventArgs args)
        {
            // Complete only sets progress to 100 and enables the buttons; the counts and
            // percentages in that event are not read.
            if (args.Status == MergeSessionInfo.MergeProgressStatus.Complete)
            {
                mCurrentProgress = 100;
                mOKButton.enabled = true;
                mLaterButton.enabled = true;
            }
            else
            {
                mCurrentProgress = (int) Math.Round( 
                    args.PctParsingComplete * kParsePercentage + 
                    args.PctMergingComplete * kMergePercentage +
                    args.PctDownloadingComplete * kDownloadPercentage
                );

                mAcceptedCount = args.AcceptedCount;
                mRejectedCount = args.RejectedCount;
            }

            UpdateUI();
        }

        public void UpdateUI()
        {
            mProgressBar.value = (uint) mCurrentProgress;
            mProgressBar.Invalidate();

            mAcceptedMsg.text = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__changes_accepted, new LocStrings.Substitution("count", mAcceptedCount.ToString()));

            // Reset on each call so the count never accumulates across updates. Errors are counted
            // only when progress is 100 and the session used merge-all; before that, the rejected
            // count is shown.
            mErrorCount = 0;
            if (mCurrentProgress == 100 && mInfo.UsedMergeAll)
            {
                foreach (IIBEMergeFile fileErrorContainer in mInfo.dataProvider)
                {
                    // A file-level error entry counts as one error, and any other file adds one
                    // per item. Two error entries and a file with 3 items give 5.
                    if (fileErrorContainer is IBEMergeFileError)
                    {
                        mErrorCount++;
                    }
                    else
                    {
                        mErrorCount += fileErrorContainer.items.Count();
                    }
                }
            }

            // When there are errors, the icon switches to the alert image and the message embeds
            // the link text. A single error uses the singular string, which has no count.
            if (mErrorCount > 0)
            {
                mRejectedIcon.resourceName = "SP_Alert_S_N";
                string seeDetails = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__errors_found_link_text);
                if (mErrorCount == 1)
                {
                    mRejectedMsg.text = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__error_found, new LocStrings.Substitution("seeDetails", seeDetails));
                }
                else
                {
                    mRejectedMsg.text = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__errors_found, new LocStrings.Substitution("count", mErrorCount.ToString()), new LocStrings.Substitution("seeDetails", seeDetails));
                }
                mRejectedMsg.linkText = seeDetails;
                mRejectedMsg.linkClicked += OnLinkClicked;
            }
            else
            {
                // With no errors, the plain rejected count is shown, and the icon and link are not
                // touched here.
                mRejectedMsg.text = LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeComplete__changes_rejected, new LocStrings.Substitution("count", mRejectedCount.ToString()));
            }
            mRejectedMsg.Invalidate();
        }
    }
}
