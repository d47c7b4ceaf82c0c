/*
 * Wraps one merge-file error as a top-level error entry for the merge dialog. The caption is a
 * fixed localized string and the message is the error's label; each is looked up on first read and
 * then cached. Dismissing the entry hands the error back to the controller.
 */
using System.Collections.Generic;
using Common;
using MuseCore.merge;

namespace MuseUI
{
	public class ErrorMergeInfo : MergeChangeErrorBase, ITopLevelErrorInfo
	{
		private IBEMergeFileError mErrorItem;
		private string mCaption;
		private string mMessage;
		private IIBEMergeUIController mController;

		public ErrorMergeInfo(IBEMergeFileError errorItem, IIBEMergeUIController controller)
		{
			mErrorItem = errorItem;
			mController = controller;
		}

		public string caption
		{
			get
			{
				return mCaption ?? (mCaption = LocStrings.Get(StrIDS._UIStrings_8028));
			}
		}

		public IEnumerable<IMergeItemInfo> changedItems
		{
			get
			{
				return null; // We don't have item info available for errors currently
			}
		}

		public string message
		{
			get
			{
				return mMessage ?? (mMessage = mErrorItem.label);
			}
		}

		public string iconID
		{
			get
			{
				return "SP_Alert_Sm_N";
			}
		}

		public float iconSize
		{
			get
			{
				return 16;
			}
		}

		/// <summary>
		/// The controller forwards this only for objects that cannot merge.
		/// </summary>
		protected override void DoDismiss ()
		{
			mController.Dismiss(mErrorItem);
		}
	}
}
