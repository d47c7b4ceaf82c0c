/*
 * Drives the user-facing side of a site merge. The static entry points called from script build a
 * merge session for an FTP or BC host, create this controller and start an IBEMergeController,
 * which calls back here to ask questions and show dialogs. Several modal dialogs report their
 * choice through a callback that writes a local, which the method then returns; RunningModal is
 * set while the changes, progress and completion dialogs run. Silent mode suppresses alerts and
 * skips the login dialog. Preview, commit and dismiss requests from dialog entries are filtered by
 * canMerge and raised as events for subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.framework.pash;
using AS.com.adobe.muse.importExport.html.classes;
using AS.com.adobe.muse.pageitem.text.ICE;
using BCAPI;
using Common;
using Common.Actionscript;
using Common.UI;
using MuseCore;
using MuseCore.Site;
using MuseCore.merge;
using MuseUI.dialog;
using Icon = Common.UI.Alert.Icon;
using ResultButtons = Common.UI.Alert.ResultButtons;
using OWLPaletteState = Common.UI.OWL.OWLPaletteState;
using OWLAdjustUIVisibilityOptions = Common.UI.OWL.OWLAdjustUIVisibilityOptions;
using IBEMergeUIResponse = MuseCore.merge.IBEMergeController.IBEMergeUIResponse;

namespace MuseUI
{
	internal class IBEMergeUIController : IIBEMergeUIController
	{
		private bool mSilent;
		private bool mUsePublishLayouts;
		
		// Preview change events
		public event Action<IIBEBaseMergeObj> previewChanges = delegate {};
		/// <summary>
		/// Each event starts with an empty delegate, so raising it with no subscribers does not
		/// throw.
		/// </summary>
		public event Action cancelPreview = delegate {};
		public event Action<IIBEBaseMergeObj> acceptChanges = delegate {};
		public event Action<IIBEBaseMergeObj> rejectChanges = delegate {};
		public event Action<IIBEBaseMergeObj> dismissChanges = delegate {};

		private string kLogCategory = "IBEMergeUI";

		public IBEMergeUIController(bool silent, bool usePublishLayouts)
		{
			mSilent = silent;
			mUsePublishLayouts = usePublishLayouts;
		}
		
		public bool RunningModal { get; private set; }

		/// <summary>
		/// Returns the default response if the dialog closes without invoking onComplete. The
		/// finally block clears RunningModal even when RunModal throws.
		/// </summary>
		public IBEMergeUIResponse ChangesDetected(int pagesChanged)
		{
			IBEMergeUIResponse response = default(IBEMergeUIResponse);

			Trace.WriteLine("Opening FoundIBEChangesDialog", kLogCategory);
			// The lambda captures the local, so whatever the dialog passes in becomes the return
			// value once RunModal returns.
			Action<IBEMergeUIResponse> onComplete = dialogResponse => response = dialogResponse;
			using (FoundIBEChangesDialog dialog = new FoundIBEChangesDialog(pagesChanged, mUsePublishLayouts, onComplete))
			{
				dialog.CreateEveDialog();
				try
				{
					RunningModal = true;
					dialog.RunModal();
				}
				finally
				{
					RunningModal = false;
				}
			}
			Trace.WriteLine("FoundIBEChangesDialog closed with result " + response, kLogCategory);
			return response;
		}

		public void ShowError(StrIDS errorMsg, bool suppressWhenSilent = false)
		{
			// The call is skipped only when both silent and suppressWhenSilent are set; ShowAlert
			// itself also shows nothing in silent mode.
			if (!mSilent || !suppressWhenSilent)
			{
				ShowAlert(StrIDS.IDS__Dialogs__Merge__error_alert_title, errorMsg, Icon.kStop);
			}
		}

		public void ShowAlert(StrIDS title, StrIDS msg, Icon alertIconType)
		{
			// Only the four listed icons produce an alert; any other icon value shows nothing.
			if (!mSilent)
			{
				if (alertIconType == Icon.kCreativeCloudSync)
				{
					Alert.Message(LocStrings.Get(title), LocStrings.Get(msg), ResultButtons.kOk, ResultButtons.kOk, Icon.kCreativeCloudSync);
				}
				else if (alertIconType == Icon.kStop)
				{
					Alert.Error(title, msg);
				}
				else if (alertIconType == Icon.kWarn)
				{
					Alert.Warn(title, msg);
				}
				else if (alertIconType == Icon.kNote)
				{
					Alert.Note(title, msg);
				}
			}
		}
			
		/// <summary>
		/// Returns the button the user picked, with Retry as the default button; in silent mode it
		/// answers Cancel without asking.
		/// </summary>
		public ResultButtons ShowConnectionErrorAlert()
		{
			if (!mSilent)
			{
				return Alert.Message(LocStrings.Get(StrIDS.IDS__Dialogs__IBEConnectionError__title), LocStrings.Get(StrIDS.IDS__Dialogs__IBEConnectionError__message), ResultButtons.kRetryCancel, ResultButtons.kRetry, Icon.kWarn);
			}
			
			return ResultButtons.kCancel;
		}
		
		/// <summary>
		/// In silent mode the login is skipped and the caller is told to retry in full mode.
		/// Otherwise a successful login reports RetryInHeadlessMode and a cancelled one reports
		/// RetryInFullMode.
		/// </summary>
		public void ShowLoginDialog(Site site, Action<IBEMergeUIResponse> onComplete)
		{
			if (mSilent)
			{
				onComplete(IBEMergeUIResponse.RetryInFullMode);
				return;
			}

			// Declared as null first so the two lambdas can refer to both callbacks and dispose
			// them before reporting the outcome.
			Callback success = null;
			Callback cancel = null;
			
			Action FTPLoginSuccess = () =>
			{
				if (success != null)
				{
					success.Dispose();
				}
				if (cancel != null)
				{
					cancel.Dispose();
				}
				onComplete(IBEMergeUIResponse.RetryInHeadlessMode);
			};

			Action FTPLoginFail = () =>
			{
				if (success != null)
				{
					success.Dispose();
				}
				if (cancel != null)
				{
					cancel.Dispose();
				}
				onComplete(IBEMergeUIResponse.RetryInFullMode);
			};

			success = new Callback(FTPLoginSuccess);
			cancel = new Callback(FTPLoginFail);
			ICEUtils.loginFTP(site.asSite, success, cancel);
		}
		
		public void ShowMergeProgressDialog(MergeSessionInfo info, Action onCancel)
		{
			using (IBEMergeProgressDialog progressDialog = new IBEMergeProgressDialog(info, onCancel))
			{
				progressDialog.CreateEveDialog();
				try
				{
					RunningModal = true;
					progressDialog.RunModal();
				}
				finally
				{
					RunningModal = false;
				}
			}
		}

		/// <summary>
		/// Maps the dialog result to a response: no result or kCancel gives CancelMerge, kOK after
		/// the merge-all callback fired gives MergeAll, and anything else (such as kOK without
		/// merge-all) gives Continue.
		/// </summary>
		public IBEMergeUIResponse RunMergeDialog(IEnumerable<IIBEMergeFile> changes, Action cleanup)
		{
			// -1 is a sentinel meaning RunModal never produced a result.
			Dialog.Response result = (Dialog.Response)(-1);
			bool mergeAll = false;

			using (IBEMergeDialog mergeDialog = new IBEMergeDialog(
				       () => { mergeAll = true; },
				       () => { DialogManager.HideBackgroundModals(); },
				       () =>
				       {
					       DialogManager.RestoreBackgroundModals();
					       cleanup();
				       }
				       ))
			{
				PopulateMergeDialog(mergeDialog, changes);
				mergeDialog.showErrors = false;
				HidePalettes();
				result = mergeDialog.RunModal();
				RestorePalettes();
			}
				

			if (result == (Dialog.Response)(-1) || result == Dialog.Response.kCancel)
			{
				return IBEMergeUIResponse.CancelMerge;
			}
			else if (result == Dialog.Response.kOK && mergeAll)
			{
				return IBEMergeUIResponse.MergeAll;
			}
				
			return IBEMergeUIResponse.Continue;
		}
		 
		/// <summary>
		/// Uses the error-list form of the dialog, which takes the cleanup action and error count.
		/// The method is passed to the completion dialog so that dialog can open it.
		/// </summary>
		public void RunErrorDialog(IEnumerable<IIBEMergeFile> changes, int numErrors, Action cleanup)
		{
			using (IBEMergeDialog errorsDialog = new IBEMergeDialog(cleanup, numErrors))
			{
				PopulateMergeDialog(errorsDialog, changes);
				
				errorsDialog.showErrors = true;
				errorsDialog.RunModal();
			}

		}

		/// <summary>
		/// Makes three passes so errors come first, then pages, then content collections, whatever
		/// order changes has. Entries with showInDialog false, or of none of the three types, are
		/// left out. Because changes is enumerated three times, it must be re-enumerable.
		/// </summary>
		private void PopulateMergeDialog(IBEMergeDialog dialog, IEnumerable<IIBEMergeFile> changes)
		{
			// Handle error items first
			foreach (IIBEMergeFile mergeFile in changes)
			{
				if (mergeFile.showInDialog)
				{
					IBEMergeFileError errorMergeFile = mergeFile as IBEMergeFileError;
					if (errorMergeFile != null)
					{
						dialog.AddError(new ErrorMergeInfo(errorMergeFile, this));
					}
				}
			}

			// Handle pages next
			foreach (IIBEMergeFile mergeFile in changes)
			{
				if (mergeFile.showInDialog)
				{
					IBEMergePage pageMergeFile = mergeFile as IBEMergePage;
					if (pageMergeFile != null)
					{
						dialog.AddPage(new PageMergeInfo(pageMergeFile, this));
					}
				}
			}

			// Handle content collections next
			foreach (IIBEMergeFile mergeFile in changes)
			{
				if (mergeFile.showInDialog)
				{
					IBEMergeContentCollection collectionMergeFile = mergeFile as IBEMergeContentCollection;
					if (collectionMergeFile != null)
					{
						dialog.AddContentCollection(new CollectionMergeInfo(collectionMergeFile, this));
					}
				}
			}

		}

		/// <summary>
		/// Records that this controller hid the palettes, so RestorePalettes undoes only its own
		/// hiding.
		/// </summary>
		private bool palettesWereHidden { get; set; }

		public void HidePalettes()
		{
			// Acts only in design mode and only when palettes are currently shown; a second call
			// before RestorePalettes does nothing.
			if (!palettesWereHidden && ActiveContext.currentMode == ActiveContext.ModeType.design)
			{
				OWLPaletteState paletteState = OWL.GetPaletteState();
				if (paletteState == OWLPaletteState.kAllShownState || paletteState == OWLPaletteState.kPalettesShownState)
				{
					OWL.AdjustUIVisibility(OWLAdjustUIVisibilityOptions.kPalettesOnly);
					palettesWereHidden = true;
				}
			}
		}

		public void RestorePalettes()
		{
			if (palettesWereHidden)
			{
				// Issues the same palettes-only adjustment again, and only when the flag shows
				// this controller hid them, so palettes the user had hidden stay hidden.
				OWL.AdjustUIVisibility(OWLAdjustUIVisibilityOptions.kPalettesOnly);
				palettesWereHidden = false;
			}
		}

		public bool IsMergeProgressModal()
		{
			return true;
		}

		public bool IsMergeProgressCompleteModal()
		{
			return true;
		}

		public IBEMergeController.IBEMergeResultStatus ShowMergeProgressCompleteDialog(MergeSessionInfo info,
			Action onShowErrorsCancel)
		{
			// Unset is returned if the dialog closes without reporting a status.
			IBEMergeController.IBEMergeResultStatus result = IBEMergeController.IBEMergeResultStatus.Unset;
			Trace.WriteLine("Opening MergeComplete dialog", kLogCategory);
			Action<IBEMergeController.IBEMergeResultStatus> onComplete =
				dialogResult => result = dialogResult;
			using (
				IBEMergeCompleteDialog completeDialog = new IBEMergeCompleteDialog(mUsePublishLayouts, info, onComplete,
					RunErrorDialog, onShowErrorsCancel))
			{
				completeDialog.CreateEveDialog();
				try
				{
					RunningModal = true;
					completeDialog.RunModal();
				}
				finally
				{
					RunningModal = false;
				}
			}
			Trace.WriteLine("IBEMergeCompleteDialog closed with result " + result, kLogCategory);
			return result;
		}

		/// <summary>
		/// A null object is ignored. Previewing a mergeable object raises previewChanges; turning
		/// preview off, or asking to preview an object that cannot merge, raises cancelPreview.
		/// </summary>
		public void Preview(IIBEBaseMergeObj mergeObj, bool preview)
		{
			if (mergeObj != null)
			{
				if (preview && mergeObj.canMerge)
				{
					previewChanges(mergeObj);
				}
				else
				{
					cancelPreview();
				}
			}
		}

		/// <summary>
		/// Only mergeable objects are accepted or rejected; null or non-mergeable objects are
		/// ignored.
		/// </summary>
		public void Commit(IIBEBaseMergeObj mergeObj, bool accept)
		{
			if (mergeObj != null && mergeObj.canMerge)
			{
				if (accept)
				{
					acceptChanges(mergeObj);
				}
				else
				{
					rejectChanges(mergeObj);
				}
			}
		}

		/// <summary>
		/// The complement of Commit: only objects that cannot merge, such as error entries, are
		/// dismissed.
		/// </summary>
		public void Dismiss(IIBEBaseMergeObj mergeObj)
		{
			if (mergeObj != null && !mergeObj.canMerge)
			{
				dismissChanges(mergeObj);
			}
		}

		/// <summary>
		/// Starts an FTP-hosted merge and returns at once with a cancel callback. The completion
		/// status is passed to the script callback as a string from ToAS, with a null this
		/// argument.
		/// </summary>
		public static Callback StartFTPMergeFromAS(Obj site, string domain, string folder, string server, string username, string password, Obj ASOnComplete, bool silent, string asReason)
		{
			Site muse3site = Site.Wrap(site);
 
			Action<IBEMergeController.IBEMergeResultStatus> onComplete = status =>
			{
				if(ASOnComplete != null)
				{
					ASOnComplete.CallMethod("call", null, status.ToAS());
				}
			};
			IBEMergeController.IBEMergeReason reason = IBEMergeReasonExtension.fromAS(asReason);
			MuseSiteExportPreferences preferences = MuseSiteExportPreferences.FromDoc(muse3site.asSite);

			IMergeHost host = new FTPMergeHost(muse3site, new FTP(1));
			MergeSessionInfo info = new MergeSessionInfo(muse3site, reason, host, preferences, domain, folder, server, username, password, onComplete);
			// Publish layouts are used only when the reason is FTP; the BC entry point uses them
			// only for Publish.
			bool usePublishLayouts = (reason == IBEMergeController.IBEMergeReason.FTP);

			IIBEMergeUIController controller = new IBEMergeUIController(silent, usePublishLayouts);
			IBEMergeController mergeController = new IBEMergeController(controller, info);
			// Invoking the returned callback only sets info.canceled on the shared session object.
			Callback cancelCallback = new Callback(() => { info.canceled = true; });
			mergeController.Begin();
			return cancelCallback;
		}

		/// <summary>
		/// Same flow as the FTP entry point, but the session gets the BC site ID, the remembered
		/// alternate-credentials setting and the signed-in account ID, and the host is built from
		/// the BC API, account, site-manager and keychain singletons.
		/// </summary>
		public static Callback StartBCMergeFromAS(Obj site, string folder, string bcSiteID, Obj ASOnComplete, bool silent, string asReason)
		{
			Site muse3site = Site.Wrap(site);

			string adobeID = string.Empty;
			// IMSManager fills the account ID through the ref parameter before it goes into the
			// session info.
			IMSManager.GetAdobeID(ref adobeID);

			Action<IBEMergeController.IBEMergeResultStatus> onComplete = status =>
			{
				if(ASOnComplete != null)
				{
					ASOnComplete.CallMethod("call", null, status.ToAS());
				}
			};
			IBEMergeController.IBEMergeReason reason = IBEMergeReasonExtension.fromAS(asReason);
			MuseSiteExportPreferences preferences = MuseSiteExportPreferences.FromDoc(muse3site.asSite);

			IMergeHost host = new BCMergeHost(muse3site, BCAPI.BCAPI.instance, IMSManager.instance, BCAPISiteManager.instance, MuseApp.instance.host.keychain);
			MergeSessionInfo info = new MergeSessionInfo(muse3site, reason, host, preferences, folder, bcSiteID, MuseCore.ApplicationProperties.rememberAlternateBCCreds, adobeID, onComplete);
			bool usePublishLayouts = (reason == IBEMergeController.IBEMergeReason.Publish);

			IIBEMergeUIController controller = new IBEMergeUIController(silent, usePublishLayouts);
			IBEMergeController mergeController = new IBEMergeController(controller, info);
			Callback cancelCallback = new Callback(() => { info.canceled = true; });
			mergeController.Begin();
			return cancelCallback;
		}
	}

	public static class IBEMergeReasonExtension
	{
		/// <summary>
		/// Matching is exact and case-sensitive, so "FTP", null or any unknown string falls through
		/// to Explicit.
		/// </summary>
		public static MuseCore.merge.IBEMergeController.IBEMergeReason fromAS(string reason)
		{
			switch (reason)
			{
				case "explicit":
					return MuseCore.merge.IBEMergeController.IBEMergeReason.Explicit;
					
				case "open":
					return MuseCore.merge.IBEMergeController.IBEMergeReason.Open;
					
				case "ftp":
					return MuseCore.merge.IBEMergeController.IBEMergeReason.FTP;
					
				case "publish":
					return MuseCore.merge.IBEMergeController.IBEMergeReason.Publish;
					
				default:
					return MuseCore.merge.IBEMergeController.IBEMergeReason.Explicit; // 'explicit' is safest default
			}
		}

		public static string toAS(this IBEMergeController.IBEMergeReason reason)
		{
			switch (reason)
			{
				case MuseCore.merge.IBEMergeController.IBEMergeReason.Explicit:
					return "explicit";
					
				case MuseCore.merge.IBEMergeController.IBEMergeReason.Open:
					return "open";
					
				case MuseCore.merge.IBEMergeController.IBEMergeReason.FTP:
					return "ftp";
					
				case MuseCore.merge.IBEMergeController.IBEMergeReason.Publish:
					return "publish";
					
				default:
					// Any reason beyond the four listed is sent as its enum name in lower case.
					return reason.ToString().ToLower();
			}
		}
	}
	
	public static class IBEMergeResultExtension
	{
		/// <summary>
		/// Statuses not listed, including Unset, are reported to script as "fail".
		/// </summary>
		public static string ToAS(this MuseCore.merge.IBEMergeController.IBEMergeResultStatus status)
		{
			switch (status)
			{
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.Canceled:
					return "canceled";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.Done:
					return "done";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.DoneStop:
					return "doneStop";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.FatalError:
					return "fatalError";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.Ignored:
					return "ignored";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.NoChanges:
					return "noChanges";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.NoChangesStop:
					return "noChangesStop";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.NoSyncHistory:
					return "noSyncHistory";
					
				case MuseCore.merge.IBEMergeController.IBEMergeResultStatus.ResumableError:
					return "resumableError";
					
				default:
					return "fail";
			}
		}
	}
}
