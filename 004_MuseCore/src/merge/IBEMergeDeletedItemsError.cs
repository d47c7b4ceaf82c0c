using MuseCore.Site;
using AS.com.adobe.muse.pageitem.text.ICE;
using Common;
using AS.com.adobe.muse.framework.objectModel;
using System;
using AS;


namespace MuseCore.merge
{
	/// <summary>
	///Represents an error on deleted items
	/// </summary>
	public class IBEMergeDeletedItemsError : IBEMergeErrorItem
	{
		/// <summary>
		/// Returns the number of deleted elements
		/// </summary>
		public int count { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBEMergeDeletedItemsError(int count, IIBEMergeFile parentPage) : base("", CalculateMessage(count, parentPage), (IPersist)null, parentPage)
		{
			this.count = count;
		}

		private static string CalculateMessage(int count, IIBEMergeFile parentPage)
		{
			string msg = string.Empty;
			if (parentPage is IBEMergePage)
			{
				if (count == 1)
				{
					msg = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__missing_item);
				}
				else if (count > 1)
				{
					msg = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__missing_items, new LocStrings.Substitution("count", count.ToString()));
				}
			}
			else if (parentPage is IBEMergeContentCollection)
			{
				if (count == 1)
				{
					msg = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__missing_content_collection_field);
				}
				else if (count > 1)
				{
					msg = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__missing_content_collection_fields, new LocStrings.Substitution("count", count.ToString()));
				}
			}
			return msg;
		}
	}
	/// <summary>
	///Represents an operation that couldn't be applied because of an error
	/// </summary>
	public class IBEErrorOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that error can be merged only when this operation is included in the list
		/// </summary>
		public bool canMerge { get { return false; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// The link text
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get { return null; } }

		/// <summary>
		/// Error operations have errors
		/// </summary>
		public bool hasErrors { get { return true; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		public IBEErrorOperation(string error)
		{
			label = error;
		}

		public IBEErrorOperation(StrIDS error)
			: this(LocStrings.Get(error)) { }
	}

	/// <summary>
	/// Warning operation
	/// </summary>
	public class IBEWarningOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that warning can be merged only when this operation is included in the list
		/// </summary>
		public bool canMerge { get { return false; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// The link text
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get { return null; } }

		/// <summary>
		/// Warning operations have errors
		/// </summary>
		public bool hasErrors { get { return true; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="warning"></param>
		public IBEWarningOperation(string warning)
		{
			label = warning;
		}

		public IBEWarningOperation(StrIDS warning)
			: this(LocStrings.Get(warning)) { }
	}

	/// <summary>
	/// Text operation
	/// </summary>
	public class IBETextOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that text can be merged
		/// </summary>
		public bool canMerge { get { return true; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get { return kLabel; } }

		/// <summary>
		/// This value is displayed in the dialog as a link (See Muse desktop code for ImageMergeOperation)
		/// </summary>
		public string linkText { get { return kLink; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get { return null; } }

		/// <summary>
		/// The ops that allow us to know exactly what kind of text change
		/// </summary>
		public AS.Array ops { get; private set; }

		/// <summary>
		/// The original merge parsed text
		/// </summary>
		public ICEMergeParsedText originalContent { get; private set; }

		/// <summary>
		/// The current content of the site
		/// </summary>
		public ICEMergeParsedText currentContent { get; private set; }

		/// <summary>
		/// Text operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }

		private static readonly string kLink = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__text_changed_link);
		private static readonly string kLabel = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__text_changed, new LocStrings.Substitution("link", kLink));

		/// <summary>
		/// Returns if operation should show in UI
		/// </summary>
		public bool showInDialog { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBETextOperation(ICEMergeParsedText originalText, ICEMergeParsedText currentText, AS.Array parsedOps)
		{
			ops = parsedOps;
			originalContent = originalText;
			currentContent = currentText;

			showInDialog = (originalText.text != currentText.text);
		}
	}

	/// <summary>
	/// Sync text operation
	/// </summary>
	public class IBESyncTextOperation : IBETextOperation
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public IBESyncTextOperation(ICEMergeParsedText originalText, ICEMergeParsedText currentText, AS.Array parsedOps)
			: base(originalText, currentText, parsedOps)
		{
		}
	}

	/// <summary>
	/// Hyperlink operation
	/// </summary>
	public class IBELinkOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		// Site is required to see a URL that is not resolved with the proper site-relative URL syntax. Anything displayed to
		// the user needs to be resolved, but internally Muse compares resolved hash info to the unresolved stored in the site and
		// in the merge file. So need to be able to resolve URLs back to their proper site-relative form to display them to the user.
		private Site.Site mSite;

		/// <summary>
		/// Adobe indicated that hyperlink can be merged
		/// </summary>
		public bool canMerge { get { return true; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// This value is displayed on the UI as a link
		/// </summary>
		public string linkText { get { return label; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info
		{
			get
			{
				System.Text.StringBuilder s = new System.Text.StringBuilder();
				if (urlChanged)
				{
					if (!string.IsNullOrEmpty(oldUrl))
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original, new LocStrings.Substitution("originalValue", oldDisplayUrl)));
					}
					if (!String.IsNullOrEmpty(url))
					{

						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new, new LocStrings.Substitution("newValue", displayUrl)));
					}
				}
				if (targetChanged)
				{
					if (String.IsNullOrEmpty(target))
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_current_tab));
					}
					else
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new_tab));
					}
				}
				if (toolTipChanged)
				{
					s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_tooltip, new LocStrings.Substitution("value", tooltip)));
				}
				return s.ToString().TrimEnd();
			}
		}

		/// <summary>
		/// Whether or not the url changed
		/// </summary>
		public bool urlChanged { get; private set; }

		/// <summary>
		/// The old url (if changed)
		/// </summary>
		public string oldUrl { get; private set; }
		public string oldDisplayUrl
		{
			get
			{
				return Site.Styles.HyperlinkUtils.GetDisplayTextForHyperlink(mSite, oldUrl);
			}
		}

		/// <summary>
		/// The new url (if changed)
		/// </summary>
		public string url { get; private set; }

		/// <summary>
		/// The url to show to the user, either normalized or resolved to the proper Muse format
		/// </summary>
		public string displayUrl
		{
			get
			{
				return Site.Styles.HyperlinkUtils.GetDisplayTextForHyperlink(mSite, url);
			}
		}

		/// <summary>
		/// The url to open
		/// </summary>
		public string linkUrl { get; private set; }

		/// <summary>
		/// Whether or not the tooltip changed
		/// </summary>
		public bool toolTipChanged { get; private set; }

		/// <summary>
		/// The tooltip (if changed)
		/// </summary>
		public string tooltip { get; private set; }

		/// <summary>
		/// Whether or not the target changed
		/// </summary>
		public bool targetChanged { get; private set; }

		/// <summary>
		/// The target (if changed)
		/// </summary>
		public string target { get; private set; }

		/// <summary>
		/// Link operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBELinkOperation(
			Site.Site site,
			bool didUrlChange, string oldUrl, string aUrl, string linkUrl,
			bool didToolTipChange, string aTooltip,
			bool didTargetChange, string aTarget)
		{
			label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__block_link_changed);
			mSite = site;
			urlChanged = didUrlChange;
			this.oldUrl = oldUrl;
			url = aUrl;
			this.linkUrl = linkUrl;
			toolTipChanged = didToolTipChange;
			tooltip = aTooltip;
			targetChanged = didTargetChange;
			target = aTarget;
		}
	}

	/// <summary>
	/// Image operation
	/// </summary>
	public class IBEImageOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that image can be merged
		/// </summary>
		public bool canMerge { get { return true; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get { return kLabel; } }

		/// <summary>
		/// This value is displayed on the UI as a link (See Muse desktop code for ImageMergeOperation)
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get { return null; } }

		/// <summary>
		/// The new bmd
		/// </summary>
		public AS.flash.display.BitmapData bitmap { get; private set; }

		/// <summary>
		/// The new relative image URL
		/// </summary>
		public string imageURL { get; private set; }

		/// <summary>
		/// The new resolutionID 
		/// </summary>
		public int resolutionID { get; private set; }

		/// <summary>
		/// Image operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return true; } }

		private static readonly string kLabel = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__image_changed);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="newImageURL"></param>
		/// <param name="newResolutionID"></param>
		/// <param name="bmd"></param>
		public IBEImageOperation(string newImageURL, int newResolutionID, AS.flash.display.BitmapData bmd)
		{
			imageURL = newImageURL;
			resolutionID = newResolutionID;
			bitmap = bmd;
		}
	}

	/// <summary>
	/// Image placeholder operation. This operation is added to the list of merge operations if the image
	/// can't be merged (For example, if the image is invalid)
	/// </summary>
	public class IBEImagePlaceholderOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe said that image operations can be merged if and only if it 
		/// is included in the list of the merging operations
		/// </summary>
		public bool canMerge { get { return false; } }

		/// <summary>
		/// This value is displayed in the dialog as a link
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get { return null; } }

		/// <summary>
		/// The label of the operation
		/// </summary>
		public string label { get { return null; } }

		/// <summary>
		/// Placeholder operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return false; } }
	}

	/// <summary>
	///Represents an alt text changed in image
	/// </summary>
	public class IBEAltTextOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that alt text can be merged
		/// </summary>
		public bool canMerge { get { return true; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// This value is displayed in the dialog as a link
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info
		{
			get
			{
				System.Text.StringBuilder s = new System.Text.StringBuilder();
				s.AppendLine(LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__change_details_original, new LocStrings.Substitution("originalValue", oldAltText)));
				s.Append(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__change_details_new, new LocStrings.Substitution("newValue", altText)));
				return s.ToString();
			}
		}

		/// <summary>
		/// The alt text
		/// </summary>
		public string altText { get; private set; }

		/// <summary>
		/// The original alt text
		/// </summary>
		public string oldAltText { get; private set; }
		
		/// <summary>
		/// Alt text operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBEAltTextOperation(string oldAltText, string newAltText)
		{
			altText = newAltText;
			this.oldAltText = oldAltText;
			label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__alt_text_changed);
		}
	}

	/// <summary>
	///Represents a tooltip changed
	/// </summary>
	public class IBETooltipOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// Adobe indicated that tooltip can be merged
		/// </summary>
		public bool canMerge { get { return true; } }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// This value is displayed in the dialog as a link
		/// </summary>
		public string linkText { get { return null; } }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info
		{
			get
			{
				System.Text.StringBuilder s = new System.Text.StringBuilder();
				s.AppendLine(LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__change_details_original, new LocStrings.Substitution("originalValue", oldTooltip)));
				s.Append(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__change_details_new, new LocStrings.Substitution("newValue", tooltip)));
				return s.ToString();
			}
		}

		/// <summary>
		/// The tool tip
		/// </summary>
		public string tooltip { get; private set; }

		/// <summary>
		/// The original tool tip
		/// </summary>
		public string oldTooltip { get; private set; }

		/// <summary>
		/// Tooltip operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBETooltipOperation(string oldTooltip, string newTooltip)
		{
			tooltip = newTooltip;
			this.oldTooltip = oldTooltip;
			label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__link_details_tooltip, new LocStrings.Substitution("value", tooltip));
		}
	}

	/// <summary>
	///Represents a text link operation
	/// </summary>
	public class IBETextLinkOperation : IIBEMergeOperation, IIBEBaseMergeObj
	{
		/// <summary>
		/// The link url
		/// </summary>
		public string linkURL { get; private set; }

		/// <summary>
		/// The link text
		/// </summary>
		public string linkText { get; private set; }

		/// <summary>
		/// Information about the operation
		/// </summary>
		public string info { get; private set; }

		/// <summary>
		/// Text link operations can't be merged
		/// </summary>
		public bool canMerge { get { return false; } }

		/// <summary>
		/// Returns if is a delete operation
		/// </summary>
		public bool isDeleteLinkOp { get; private set; }

		/// <summary>
		/// Description of the operation
		/// </summary>
		public string label { get; private set; }

		/// <summary>
		/// Text link operations don't have error
		/// </summary>
		public bool hasErrors { get { return false; } }
		public bool showInDialog { get { return true; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public IBETextLinkOperation(bool removed, string root, string oldURL, string url, string oldTip, string tip, string oldTarget, string target, string urlToFollow)
		{
			isDeleteLinkOp = removed;
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			if (removed)
			{
				linkURL = string.Empty;
				label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__link_removed, new LocStrings.Substitution("rootText", root));
				s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original, new LocStrings.Substitution("originalValue", oldURL)));
				if (!String.IsNullOrEmpty(oldTip))
				{
					s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original_tip, new LocStrings.Substitution("originalValue", oldTip)));
				}
				s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original_target, new LocStrings.Substitution("originalValue", (string.IsNullOrEmpty(oldTarget) ? StrIDS.IDS__Dialogs__Merge__link_details_current_tab : StrIDS.IDS__Dialogs__Merge__link_details_new_tab))));
			}
			else
			{
				linkText = root;
				linkURL = urlToFollow;
				if (string.IsNullOrEmpty(oldURL))
				{
					label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__link_added, new LocStrings.Substitution("rootText", root));
					s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new, new LocStrings.Substitution("newValue", url)));
					if (!String.IsNullOrEmpty(tip))
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new_tip, new LocStrings.Substitution("newValue", tip)));
					}
					s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new_target, new LocStrings.Substitution("newValue", (string.IsNullOrEmpty(target) ? StrIDS.IDS__Dialogs__Merge__link_details_current_tab : StrIDS.IDS__Dialogs__Merge__link_details_new_tab))));
				}
				else
				{
					label = Common.LocStrings.Get(Common.StrIDS.IDS__Dialogs__Merge__link_changed, new LocStrings.Substitution("rootText", root));
					if (oldURL != url)
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original, new LocStrings.Substitution("originalValue", oldURL)));
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new, new LocStrings.Substitution("newValue", url)));
					}
					if (oldTip != tip)
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original_tip, new LocStrings.Substitution("originalValue", oldTip)));
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new_tip, new LocStrings.Substitution("newValue", tip)));
					}
					if (oldTarget != target)
					{
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_original_target, new LocStrings.Substitution("originalValue", (string.IsNullOrEmpty(oldTarget) ? StrIDS.IDS__Dialogs__Merge__link_details_current_tab : StrIDS.IDS__Dialogs__Merge__link_details_new_tab))));
						s.AppendLine(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__link_details_new_target, new LocStrings.Substitution("newValue", (string.IsNullOrEmpty(target) ? StrIDS.IDS__Dialogs__Merge__link_details_current_tab : StrIDS.IDS__Dialogs__Merge__link_details_new_tab))));
					}
				}
			}
			info = s.ToString();
		}
	}

	/// <summary>
	/// Progress monitor implementation for image data load
	/// Callbacks are deferred to the Native.idleScheduler so they are delivered after the monitor call returns.
	/// </summary>
	class IBEImageProgressMonitor : ProgressMonitor
	{
		private System.Action<string, byte[]> mComplete;
		private System.Action<string, int> mFailed;

		public IBEImageProgressMonitor(Action<string, byte[]> onDownloadComplete, Action<string, int> onDownloadFail)
		{
			mComplete = onDownloadComplete;
			mFailed = onDownloadFail;
		}

		#region implementation of abstract members
		public override void FileDownloadStarted(string remotePath, string LocalPath)
		{
		}

		public override bool FileDownloadProgress(string remotePath, string localPath, ulong total, ulong current)
		{
			return true;
		}

		public override void FileDownloadError(string remotePath, string localPath, int code)
		{
		}

		public override void FileDownloadComplete(string remotePath, string localPath)
		{
		}

		public override void DownloadQueueEmpty()
		{
			// Nothing to do in this class..
		}

		public override void DataDownloadStarted(string remotePath)
		{
			// Nothing to do..
		}

		public override bool DataDownloadProgress(string remotePath, ulong total, ulong current)
		{
			// Just continue the download wit no progress UI
			return true;
		}

		public override void DataDownloadError(string remotePath, int code)
		{
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				mFailed(remotePath, code);
			}, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, Common.Native.idleScheduler);

		}

		public override void DataDownloadComplete(string remotePath, byte[] data)
		{
			// Finally queue up the call to our caller to be delivered after this IMonitor interface call.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				mComplete(remotePath, data);
			}, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, Common.Native.idleScheduler);
		}
		#endregion
	}

	/// <summary>
	///Exception that can be thrown when we try to access an already deleted item
	/// </summary>
	public class DeletedMergeItemException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DeletedMergeItemException() : base() { }
	}

	struct ImageDownloadInfo
	{
		public IIBEMergeItem item;
		public int resolutionID;
		public string fileName;

		public ImageDownloadInfo(IIBEMergeItem item, int resolutionID, string fileName)
		{
			this.item = item;
			this.resolutionID = resolutionID;
			this.fileName = fileName;
		}
	}
}
