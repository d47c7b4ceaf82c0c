/*
 * Asks the user what to do after edits to one or more pages are found, and reports the answer
 * through a callback rather than a return value. The constructor keeps the page count, the layout
 * flag and the callback. InitCells registers the message and button-label cells, and InitControls
 * fills them. OK reports MergeAll, Cancel reports CancelMerge, and the middle button reports
 * Continue and closes the dialog.
 */
using System;
using Common.UI;
using Common;
using System.Diagnostics;
using MuseCore.merge;


namespace MuseUI.dialog
{
    class FoundIBEChangesDialog : EveDialogController
    {
        /// <summary>
        /// Invoked on each close path; callers learn the outcome only through it.
        /// </summary>
        private Action<IBEMergeController.IBEMergeUIResponse> mSetResponse;
        private int mFileCount;
        private string kLogCategory = "IBEMerge";
        private bool mUsePublishLayout;

        public FoundIBEChangesDialog(
                int count,
                bool usePublishLayout,
                Action<IBEMergeController.IBEMergeUIResponse> setResponse
            )
            : base("FoundIBEChangesDialog", "FoundIBEChangesDialog")
        {
            mFileCount = count;
            mSetResponse = setResponse;
            mUsePublishLayout = usePublishLayout;
        }

        public override void InitCells()
        {
            // Both cells are created here so that InitControls can write to them by name.
            AddAdamCell("message", this, null);
            AddAdamCell("middleButtonLabel", this, null);

            base.InitCells();
        }

        public override void InitControls()
        {
            // A count of 1 uses the single-page text. Any other count, including 0, uses the
            // plural text with the count substituted.
            string message = (
                mFileCount == 1 ? 
                    LocStrings.Get(StrIDS.IDS__Dialogs__FoundIBEChanges__PageEdited) : 
                    LocStrings.Get(StrIDS.IDS__Dialogs__FoundIBEChanges__PagesEdited, new LocStrings.Substitution("count", mFileCount.ToString()))
            );

            cells["message"].stringValue = message;

            // Only the label changes with the layout flag: it shows either the publish text or the
            // discard-and-continue text.
            string middleButtonText = LocStrings.Get(
                mUsePublishLayout ?
                    StrIDS.IDS__Dialogs__FoundIBEChanges__PublishButton :
                    StrIDS.MergeChangesDiscardAndContinue
            );

            cells["middleButtonLabel"].stringValue = middleButtonText;
        }

        public override void ConnectControls()
        {
            
        }

        public override bool CloseOnOk()
        {
            mSetResponse.Invoke(IBEMergeController.IBEMergeUIResponse.MergeAll);
            Trace.WriteLine("Closing Found Changes Dialog on OK", kLogCategory);
            return true;
        }

        public override bool CloseOnCancel()
        {
            mSetResponse.Invoke(IBEMergeController.IBEMergeUIResponse.CancelMerge);
            Trace.WriteLine("Closing Found Changes Dialog on Cancel", kLogCategory);
            return true;
        }

        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            // This action is handled here and returns early; any other action goes to the base
            // handler.
            if (actionName == "MiddleButtonClick")
            {
                mSetResponse.Invoke(
                    mUsePublishLayout ?
                        IBEMergeController.IBEMergeUIResponse.Continue :
                        IBEMergeController.IBEMergeUIResponse.Continue
                );

                DoClose();

                return;
            }

            base.HandleAction(actionName, actionValue);
        }

    }
}
