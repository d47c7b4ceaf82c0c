/*
 * Shows parsing progress for a merge session and closes itself when parsing finishes.
 * ConnectControls reads the current message and progress from MergeSessionInfo, draws them, then
 * subscribes to the progress event. Each event updates the percent and file name until a
 * ParsingComplete status detaches the handler and closes the dialog. Cancel also detaches the
 * handler and runs the caller's cancel callback, while OK never closes the dialog.
 */
using System;

using Common;
using Common.UI;
using System.Diagnostics;
using MuseCore.merge;

namespace MuseUI.dialog
{
    class IBEMergeProgressDialog : EveDialogController
    {
        private string kLogCategory = "IBEMerge";
        private int mCurrentProgress;
        private string mCurrentFileName;
        private MergeSessionInfo mInfo;
        private Action mOnCancel;

        private ProgressBar mProgressBar;
        private StaticText mStatusMsg;

        public IBEMergeProgressDialog(MergeSessionInfo info, Action onCancel)
            : base("IBEMergeProgressDialog", "IBEMergeProgressDialog")
        {
            mInfo = info;
            mOnCancel = onCancel;
        }

        public override void InitControls()
        {

        }

        public override void ConnectControls()
        {
            mProgressBar = GetCellAsWidget<ProgressBar>("progressBar");
            mProgressBar.total = 100;
            mProgressBar.value = 0;

            mStatusMsg = GetCellAsWidget<StaticText>("statusMsg");

            int debugCurrentFile = 0;
            int debugTotalFiles = 0;
            double debugFilePct = 0;
            double debugParsePct = 0;
            double debugMergePct = 0;

            mInfo.GetCurrentMessage(out mCurrentFileName);
            // Only the third output feeds the bar here; the other values are read and then
            // dropped.
            mInfo.GetCurrentProgress(out debugCurrentFile, out debugTotalFiles, out debugFilePct, out debugParsePct, out debugMergePct);
            mCurrentProgress = (int)Math.Round(debugFilePct);

            UpdateUI();

            mInfo.RaiseMergeProgressEvent += MergeEventHandler;
        }

        public override bool CloseOnOk()
        {
            // Returning false keeps the dialog open if an OK action arrives.
            Trace.WriteLine("No OK button in Merge Progress Dialog", kLogCategory);
            return false;
        }

        public override bool CloseOnCancel()
        {
            Trace.WriteLine("Closing Merge Progress Dialog on Cancel", kLogCategory);
            OnClose();
            mOnCancel.Invoke();
            return true;
        }

        private void OnClose()
        {
            mInfo.RaiseMergeProgressEvent -= MergeEventHandler;
        }

        public void MergeEventHandler(object o, MergeSessionInfo.MergeProgressEventArgs args)
        {
            // When parsing is done, the handler is detached before the dialog closes, and no final
            // redraw happens.
            if (args.Status == MergeSessionInfo.MergeProgressStatus.ParsingComplete)
            {
                OnClose();
                DoClose();
                return;
            }

            // Events use the parsing percentage, rounded to a whole number for the bar.
            mCurrentProgress = (int) Math.Round(args.PctParsingComplete);
            mCurrentFileName = args.Message;

            UpdateUI();
        }

        public void UpdateUI()
        {
            mProgressBar.value = (uint)mCurrentProgress;

            // A null, empty or whitespace name shows the generic parsing text; otherwise the name
            // is substituted into the single-file text.
            mStatusMsg.text =
                string.IsNullOrWhiteSpace(mCurrentFileName) ?
                    LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeProgress__parsing_files) :
                        LocStrings.Get(StrIDS.IDS__Dialogs__IBEMergeProgress__parsing_file, new LocStrings.Substitution("fileName", mCurrentFileName));
        }
    }
}
