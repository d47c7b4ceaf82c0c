/*
 * Shows a modal summary after assets are collected, with counts of collected, not-found, skipped
 * and failed items plus free error text. createSummaryDialog copies its arguments into static
 * fields, then creates and runs the dialog. InitControls reads those statics, picks singular or
 * plural localized strings for each count and fills the text cells. For not-found, skipped and
 * errors, a zero count sets the matching has*Changes cell to false and leaves an empty message. OK
 * and Cancel both just close.
 */
using Common.UI;
using Common;

namespace MuseUI
{
    public class CopyAssetSummaryDialog : EveDialogController
    {
        const string kCollectedText = "ca_collected_text";
        const string kNotFoundText = "ca_not_found_text";
        const string kSkippedText = "ca_skipped_text";
        const string kErrorsText = "ca_errors_text";
        const string kErrorsInfo = "ca_error_info";
        const string khasNotFoundChanges = "ca_hasNotFoundChanges";
        const string khasSkippedChanges = "ca_hasSkippedChanges";
        const string khasErrorsChanges = "ca_hasErrorsChanges";

        /// <summary>
        /// Static so that InitControls, which runs during CreateEveDialog, can read the values set
        /// by createSummaryDialog; each call overwrites them.
        /// </summary>
        static int numSelected = 0;
        static int numNotFound = 0;
        static int numCollected = 0;
        static int numSkipped = 0;
        static int numErrors = 0;
        static string errorInfo = "";

        public CopyAssetSummaryDialog() : base("CopyAssetSummaryDialog", "CopyAssetSummaryDialog")
        {

        }

        public static void createSummaryDialog(int selected, int notFound, int collected, int skipped, int errors, string errorText)
        {
            numSelected = selected;
            numNotFound = notFound;
            numCollected = collected;
            numSkipped = skipped;
            numErrors = errors;
            errorInfo = errorText;
            using (CopyAssetSummaryDialog dialogController = new CopyAssetSummaryDialog())
            {
                dialogController.CreateEveDialog();
                dialogController.UpdatePropertyModel();
                dialogController.RunModal();
            }
        }

        public override void InitControls()
        {
            AddAdamCell(kCollectedText, this, this);

            string addString;

            // The string depends on both counts. Collected 1 of 1 selected takes the single/single
            // text. Collected 1 of 4 takes single/multiple. Collected 0 of 1 takes the third
            // branch. Collected 3 of 5 falls through to multiple/multiple.
            if (numCollected == 1 && numSelected == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__collectedSingleSelectedSingle);
            }
            else if (numCollected == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__collectedSingleSelectedMultiple);
            }
            else if (numSelected == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__collectedNoneSelectedSingle);
            }
            else
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__collectedMultipleSelectedMultiple);
            }

            // Both counts are passed as strings, collected first and selected second, whichever
            // template was chosen.
            string summaryText = string.Format(addString, numCollected.ToString(), numSelected.ToString());
            cells[kCollectedText].stringValue = summaryText;


            AddAdamCell(khasNotFoundChanges, this, this);
            AddAdamCell(kNotFoundText, this, this);
            // At zero, the flag cell is set false and an empty template is formatted, so the text
            // cell gets an empty string. For one or more, the flag cell is not written here.
            if (numNotFound == 0)
            {
                addString = "";
                cells[khasNotFoundChanges].boolValue = false;
            }
            else if (numNotFound == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__notFoundSingle);
            }
            else
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__notFoundMultiple);
            }
            summaryText = string.Format(addString, numNotFound.ToString());
            cells[kNotFoundText].stringValue = summaryText;

            AddAdamCell(khasSkippedChanges, this, this);
            AddAdamCell(kSkippedText, this, this);
            // Same pattern as the not-found block: empty text and a false flag at zero, singular
            // text at one, plural text above one.
            if (numSkipped == 0)
            {
                addString = "";
                cells[khasSkippedChanges].boolValue = false;
            }
            else if (numSkipped == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__skippedSingle);
            }
            else
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__skippedMultiple);
            }
            summaryText = string.Format(addString, numSkipped.ToString());
            cells[kSkippedText].stringValue = summaryText;

            AddAdamCell(khasErrorsChanges, this, this);
            AddAdamCell(kErrorsText, this, this);
            if (numErrors == 0)
            {
                addString = "";
                cells[khasErrorsChanges].boolValue = false;
            }
            else if (numErrors == 1)
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__errorsSingle); 
            } else
            {
                addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetSummaryDialog__errorsMultiple);
            }
                 
            summaryText = string.Format(addString, numErrors.ToString());
            cells[kErrorsText].stringValue = summaryText;
            // The free error text is shown exactly as given, whatever numErrors is.
            AddAdamCell(kErrorsInfo, this, this);
            cells[kErrorsInfo].stringValue = errorInfo;
        }

        public override void ConnectControls()
        {

        }

        /// <summary>
        /// Both close paths return true, so either button dismisses the dialog; no result is
        /// reported back.
        /// </summary>
        public override bool CloseOnOk()
        {
            return true;
        }

        public override bool CloseOnCancel()
        {
            return true;
        }


    }
}
