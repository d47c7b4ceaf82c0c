/*
 * A modal dialog asks for an anchor name and, on OK, renames the anchor object it was given.
 * DoAnchorNameDialog creates the dialog, refreshes its property model and runs it modally, then
 * disposes it. InitControls binds the widgets and seeds the anchorName cell from the anchor's
 * current name. ConnectControls then keeps OK enabled only while the trimmed name is non-empty.
 * CloseOnOk validates the text; on failure it alerts, rewrites the text into a suggested form and
 * keeps the dialog open.
 */
using Common;
using Common.Actionscript;
using Common.UI;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace MuseUI
{
	public class AnchorNameDialog : EveDialogController
	{
		private const string kAnNameEdit = "an_NameEdit";

		private const string kOKButton = "okButton";

		private const string kCancelButton = "cancelButton";

		private const string kAnchorName = "anchorName";

		private TextEdit mAnNameEdit;

		private TextButton mOKButton;

		private TextButton mCancelButton;

		/// <summary>
		/// Dynamic, so reading the name and renaming are late-bound calls; when null, a valid OK
		/// closes without renaming anything.
		/// </summary>
		private dynamic targetAnchor;

		public AnchorNameDialog(Obj anchor = null) : base("AnchorNameDialog", "AnchorNameDialog")
		{
			targetAnchor = anchor;
		}

		public static void DoAnchorNameDialog(Obj anchor = null)
		{
			using (AnchorNameDialog anchorNameDialog = new AnchorNameDialog(anchor))
			{
				anchorNameDialog.CreateEveDialog();
				anchorNameDialog.UpdatePropertyModel();
				anchorNameDialog.RunModal();
			}
		}

		public override void InitControls()
		{
			mOKButton = GetCellAsWidget<TextButton>(kOKButton);
			mCancelButton = GetCellAsWidget<TextButton>(kCancelButton);
			mAnNameEdit = GetCellAsWidget<TextEdit>(kAnNameEdit);
			AddAdamCell(kAnchorName, this, null);
			AdamCell adamCell = cells[kAnchorName];
			if (targetAnchor != null)
			{
				// Without an anchor the cell keeps its default value.
				adamCell.stringValue = (string)targetAnchor.name;
			}
			UpdatePropertyModel();
		}

		public override void ConnectControls()
		{
			UpdatePropertyModel();
			cells[kAnchorName].changed += delegate(string cellName, any_regular_t cellValue)
			{
				onAnchorNameChanged(cellValue.stringValue, cellName);
			};
		}

		private void onAnchorNameChanged(string cellValue, string cellName)
		{
			// A whitespace-only name such as "   " trims to length 0 and disables OK.
			mOKButton.enabled = (cellValue.Trim().Length > 0);
		}

		public override bool CloseOnOk()
		{
			dynamic anchorUtils = Obj.WrapClass("com.adobe.muse.pageitem.anchor::AnchorUtils");
			string text = mAnNameEdit.text;
			if (anchorUtils.isValidAnchorName(text))
			{
				if (targetAnchor != null)
				{
					Trace.WriteLine("AnchorNameDialog::\u200BCloseOnOk. Anchor name " + text);
					anchorUtils.renameAnchor(targetAnchor, text);
					// Cleared after renaming so the dialog no longer holds the anchor.
					targetAnchor = null;
				}
			}
			else
			{
				Alert.Message(LocStrings.Get(StrIDS.IDS__Dialogs__AnchorPageDialog__invalid_anchor_name), LocStrings.Get(StrIDS.IDS__Dialogs__AnchorPageDialog__reenter_anchor_name), Alert.ResultButtons.kOk, Alert.ResultButtons.kOk, Alert.Icon.kNone);
				// Each whitespace run becomes one hyphen, so "my  anchor" becomes "my-anchor"
				// before further cleanup.
				text = Regex.Replace(text, "\\s+", "-");
				dynamic htmlUtils = Obj.WrapClass("com.adobe.muse.importExport.html::HTMLUtils");
				mAnNameEdit.text = (string)htmlUtils.cleanupHtmlId(text);
				mAnNameEdit.GainFocus(Widget.FocusChangeReason.ACTIVATION);
				// Returning false keeps the dialog open so the user can correct the suggested
				// name.
				return false;
			}
			return true;
		}

		public override bool CloseOnCancel()
		{
			Trace.WriteLine("AnchorNameDialog::\u200BCloseOnCancel.");
			targetAnchor = null;
			return true;
		}
	}
}
