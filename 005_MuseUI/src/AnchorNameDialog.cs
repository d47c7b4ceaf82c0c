using System;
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

		private const string KAnchorName = "anchorName";

		private TextEdit mAnNameEdit;

		private TextButton mOKButton;

		private TextButton mCancelButton;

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
			mOKButton = GetCellAsWidget<TextButton>("okButton");
			mCancelButton = GetCellAsWidget<TextButton>("cancelButton");
			mAnNameEdit = GetCellAsWidget<TextEdit>("an_NameEdit");
			AddAdamCell("anchorName", this, null);
			AdamCell adamCell = cells["anchorName"];
			if (targetAnchor != null)
			{
				adamCell.stringValue = (string)targetAnchor.name;
			}
			UpdatePropertyModel();
		}

		public override void ConnectControls()
		{
			UpdatePropertyModel();
			AdamCell adamCell = cells["anchorName"];
			AdamCell adamCell2 = adamCell;
			adamCell2.changed = (AdamCell.CellValueChangedHandler)Delegate.Combine(adamCell2.changed, new AdamCell.CellValueChangedHandler(delegate(string cellName, any_regular_t cellValue)
			{
				onAnchorNameChanged(cellValue.stringValue, cellName);
			}));
		}

		private void onAnchorNameChanged(string cellValue, string cellName)
		{
			((Widget)mOKButton).enabled = (cellValue.Trim().Length > 0);
		}

		public override bool CloseOnOk()
		{
			dynamic val = Obj.WrapClass("com.adobe.muse.pageitem.anchor::AnchorUtils");
			string text = ((TextEditBase)mAnNameEdit).text;
			if (val.isValidAnchorName(text))
			{
				if (targetAnchor != null)
				{
					Trace.WriteLine("AnchorNameDialog::\u200BCloseOnOk. Anchor name " + text);
					val.renameAnchor(targetAnchor, text);
					targetAnchor = null;
				}
			}
			else
			{
				Alert.Message(LocStrings.Get((StrIDS)1219), LocStrings.Get((StrIDS)1220), (Alert.ResultButtons)1, (Alert.ResultButtons)1, (Alert.Icon)0);
				text = Regex.Replace(text, "\\s+", "-");
				dynamic val2 = Obj.WrapClass("com.adobe.muse.importExport.html::HTMLUtils");
				string text2 = (string)val2.cleanupHtmlId(text);
				((TextEditBase)mAnNameEdit).text = text2;
				((Widget)mAnNameEdit).GainFocus((Widget.FocusChangeReason)3);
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
