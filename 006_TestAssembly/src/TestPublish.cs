using BCAPI;
using Common.Utils;
using System.Diagnostics;

namespace TestAssembly {
    class EveTestDialog : Common.UI.EveDialogController {
        //@@Let's add some strings that are used to identify EveCells that have values that we're interested in.
        //NOTE: These strings *MUST* match the values in the .tmpl XML for the dialog.
        protected const string kLayoutType = "ns_layout_Type";
        protected const string kPageWidth  = "ns_pageWidth";
        protected const string kColumnCount  = "ns_numColumns";
        protected const string kMarginConstrain  = "ns_margin_Constrain";
        protected const string kSiteLanguage = "ns_language";
        protected const string kSiteLanguageItems = "ns_languageItems";
        protected const string kStickyFooter = "ns_sticky_footer";
        protected const string kRegexEdit = "ns_regexEdit";

        public EveTestDialog(): base("EveTestDialog", "EveTestDialog") {
        }

        public override void InitControls() {
            //@@Do anything else that needs to be done before the controls are setup.
            string s             = "EveTestDialog::InitControls";
            Trace.WriteLine(s);

            if (this.root != null) {
                s = "Dialog bounds: " + this.root.bounds;
                Trace.WriteLine("EveTestDialog::InitControls", s);
            }

            Common.UI.Checkbox stickyFooterWidget = GetCellAsWidget<Common.UI.Checkbox>(kStickyFooter);
            if (stickyFooterWidget != null) {
                bool value = stickyFooterWidget.enabled;

                stickyFooterWidget.enabled = false;
                //Verify that this works
                s = "stickyFooterWidget enabled before:" + (value ? "true" : "false") + " after: " + (stickyFooterWidget.enabled ? "true" : "false");
                Trace.WriteLine("EveTestDialog::InitControls", s);

                s = "stickyFooterWidget nodeID: " + stickyFooterWidget.id;
                Trace.WriteLine("EveTestDialog::InitControls", s);
            }

            Common.UI.Checkbox stickyFooterControl = (this.root != null) ? this.root.GetChild<Common.UI.Checkbox>(kStickyFooter) : null;
            if (stickyFooterControl != null) {
                s = "stickyFooterControl bounds:" + stickyFooterControl.bounds;
                Trace.WriteLine("EveTestDialog::InitControls", s);
            }

            //Let's create EveCell objects for the values from the dialog we care about.
            AddCell(new Common.UI.AdamCell(this, kLayoutType));
            AddCell(new Common.UI.AdamCell(this, kColumnCount));
            AddCell(new Common.UI.AdamCell(this, kPageWidth));
            AddCell(new Common.UI.AdamCell(this, kRegexEdit));
        }

        //Perform calls on the controls from the html dialog (cells) that we're interested
        //in, connecting onchange/onaction hooks to EveDialogController action handlers.
        public override void ConnectControls() {
            string s                           = "EveTestDialog::ConnectControls";
            Trace.WriteLine(s);
            Common.UI.AdamCell layoutTypeCell = this.cells[kLayoutType];
            layoutTypeCell.changed += (cellName, cellValue) => {
                Trace.WriteLine("EveTestDialog: EveCell.changed callback for kLayoutType called");
            };
            Common.UI.AdamCell pageWidthCell = this.cells[kPageWidth];
            pageWidthCell.changed += (cellName, cellValue) => {
                Trace.WriteLine("EveTestDialog: EveCell.changed callback for kPageWidth called");
            };
            Common.UI.AdamCell columnCountCell = this.cells[kColumnCount];
            columnCountCell.changed += (cellName, cellValue) => {
                Trace.WriteLine("EveTestDialog: EveCell.changed callback for kColumnCount called");
            };
            Common.UI.AdamCell regexEdit = this.cells[kRegexEdit];
            regexEdit.changed += (cellName, cellValue) => {
                Trace.WriteLine("EveTestDialog: EveCell.changed callback for kRegexEdit called: " + cellValue.stringValue);
            };

            IsLiveUpdateEnabled();

            //Setup the initial values of the cells from the property model.
            UpdatePropertyModel();
            
            return;
        }

        //Tell the controller how to handle actions invoked from the cells in the dialog.
        public override void HandleAction(string actionName, Common.UI.any_regular_t actionValue) {
            Trace.WriteLine("EveTestDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);
            if (this.isOpen && (!this.IsClosed())) {
                switch (actionName) {
                    case "maybe_action":
                    DoClose();
                    break;
                    case "do_simulate_close":
                    if (actionValue.stringValue == "simulate_ok") {
                        SimulateCloseOnOk(true);
                    } else {
                        SimulateCloseOnCancel(false);
                    }
                    break;
                }
            }
        }

        //Tell the controller how to close the dialog and collect the
        //output from the dialog by returning true.
        public override bool CloseOnOk() {
            Trace.WriteLine("EveTestDialog::CloseOnOk:");
            if ((this.IsLiveUpdateEnabled() == false) && this.has_output_cell("result")) {
                Common.UI.any_regular_t result = this.get_cell_value("result");
                if (result.IsDictionary() && result.GetDictionaryLength() > 0) {
                    string details = "Result dictionary has " + result.GetDictionaryLength() + " items";
                    Trace.WriteLine("EveTestDialog::HandleAction: ", details);
                    Common.UI.any_regular_t layoutType = result.GetDictionaryValueForKey(kLayoutType);
                    int layout_type = layoutType.intValue;
                    details =  "layoutType = " + layout_type;
                    Trace.WriteLine("EveTestDialog::HandleAction: ", details);
                    double pageWidth = result.GetDictionaryValueForKey(kPageWidth).doubleValue;
                    details =  "pageWidth = " + pageWidth;
                    Trace.WriteLine("EveTestDialog::HandleAction: ", details);
                    bool marginConstrain = result.GetDictionaryValueForKey(kMarginConstrain).boolValue;
                    details = "marginConstrain = " + (marginConstrain ? "true" : "false");
                    Trace.WriteLine("EveTestDialog::HandleAction: ", details);
                    //Let's find out what the user selected in the list
                    int siteLanguageIndex = result.GetDictionaryValueForKey(kSiteLanguage).intValue;
                    //Let's get the array of language items, each array element is a dictionary, we're interested in "name"
                    Common.UI.any_regular_t siteLanguageItems = this.get_cell_value(kSiteLanguageItems);
                    //Get the item corresponding to the selected item's index
                    Common.UI.any_regular_t itemForIndex = siteLanguageItems.GetArrayItem(siteLanguageIndex);
                    Common.UI.any_regular_t itemName = itemForIndex.GetDictionaryValueForKey("name");
                    details =  "siteLanguage = " + siteLanguageIndex + " name = " + itemName.stringValue;
                    Trace.WriteLine("EveTestDialog::HandleAction: ", details);
                }
            }

            return true;
        }

        //Tell the controller how to close the dialog by returning true.
        public override bool CloseOnCancel() {
            Trace.WriteLine("EveTestDialog::CloseOnCancel");
            return true;
        }
    }
    //Simple account sign in and sign out helpers, falling back to the stored
    //account prefs when no name or password is given.
    public class TestPublish {
        public static bool IsBCSignIn() {
            return BCAPI.BCAPI.instance.isSignedIn;
        }
        public static void BCSignIn() {
            BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn bcCallback = (BCAPI.BCAPI.Status bcCode, BCAPI.BCAPI.Status subStatus) => {
                if (bcCode == BCAPI.BCAPI.Status.STATUS_OK) {
                    System.Diagnostics.Trace.WriteLine("Login OK!");
                } else {
                    System.Diagnostics.Trace.WriteLine("Login Fail!");
                }
            };
            BCAPI.BCAPI.instance.SignIn(bcCallback, MuseInternalPrefs.GetString("BCUSERNAME"), MuseInternalPrefs.GetString("BCPASSWORD"));
        }

        public static void BCSignInNamePass(string name, string pass) {
            BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn bcCallback = (BCAPI.BCAPI.Status bcCode, BCAPI.BCAPI.Status subStatus) => {
                if (bcCode == BCAPI.BCAPI.Status.STATUS_OK) {
                    System.Diagnostics.Trace.WriteLine("Login OK!");
                } else {
                    System.Diagnostics.Trace.WriteLine("Login Fail!");
                }
            };

            if (name.Length == 0 || pass.Length == 0) {
                name = MuseInternalPrefs.GetString("BCUSERNAME");
                pass = MuseInternalPrefs.GetString("BCPASSWORD");
            }
            BCAPI.BCAPI.instance.SignIn(bcCallback, name, pass);
        }

        public static void BCSignOut() {
            BCAPI.BCAPI.BCAPIStatusCallbackFn bcCallback = (BCAPI.BCAPI.Status bcCode) => {
                if (bcCode == BCAPI.BCAPI.Status.STATUS_OK) {
                    System.Diagnostics.Trace.WriteLine("Logout OK!");
                } else {
                    System.Diagnostics.Trace.WriteLine("Logout Fail!");
                }
            };
            BCAPI.BCAPI.instance.SignOut(bcCallback);
        }
    }
}
