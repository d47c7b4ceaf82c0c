/*
 * Shows a modal dialog that asks how to resolve a name conflict for a copied asset, then passes
 * the answer back to a caller object. createConflictDialog stores the file names in static fields,
 * then builds and runs the dialog. After the dialog closes, it writes the static choice and
 * remember values onto the helper through SetProperty. The close and action overrides set choice
 * to 0 for Cancel, 1 for the rename button and 2 for OK. The statics are the only channel between
 * the dialog instance and the static entry point.
 */
using Common.UI;
using Common;
using Common.Actionscript;

namespace MuseUI
{
    public class CopyAssetConflictDialog : EveDialogController
    {
        const string kCheckBox = "ca_remember";
        const string kInfoText = "ca_infotext";
        const string kTooltip = "ca_tooltip";

        /// <summary>
        /// Shared with createConflictDialog and read after RunModal returns, so it holds whatever
        /// the last close path set.
        /// </summary>
        static int choice = 0;
        static bool remember = false;
        static string filename = "";
        static string tooltip = "";

        enum Property
        {
            choice,
            remember
        }

        public CopyAssetConflictDialog() : base("CopyAssetConflictDialog", "CopyAssetConflictDialog")
        {

        }

        public static void createConflictDialog(Obj collectAssetsHelper, string shortFile, string file)
        {
            // These must be set before CreateEveDialog, because InitControls reads them while it
            // builds the cells.
            filename = shortFile;
            tooltip = file;
            using (CopyAssetConflictDialog dialogController = new CopyAssetConflictDialog())
            {

                dialogController.CreateEveDialog();
                dialogController.UpdatePropertyModel();
                dialogController.RunModal();
                
            }
            collectAssetsHelper.SetProperty(CopyAssetConflictDialog.Property.choice, choice);
            collectAssetsHelper.SetProperty(CopyAssetConflictDialog.Property.remember, remember);
        }

        public override void InitControls()
        {
            AddAdamCell(kCheckBox, this, this);
            cells[kCheckBox].boolValue = false;
            AddAdamCell(kInfoText, this, this);
            string addString = Common.LocStrings.Get(StrIDS.IDS__CollectAssetConflictDialog__info);
            string infoText = string.Format(addString, filename);
            cells[kInfoText].stringValue = infoText;
            AddAdamCell(kTooltip, this, this);
            set_cell_tip(kTooltip, tooltip);
        }

        public override void ConnectControls()
        {
            
        }

        public override bool CloseOnOk()
        {
            choice = 2;
            return true;
        }

        public override bool CloseOnCancel()
        {
            choice = 0;
            return true;
        }

        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            // The checkbox is sampled on every action, before the rename check, so any action
            // records the current remember state.
            remember = cells[kCheckBox].boolValue;
            if (actionName == "rename_button")
            {
                choice = 1;
                DoClose();
            }
        }

    }
}
