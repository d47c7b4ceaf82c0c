/*
 * Declares the interfaces for merging changes into a site: merge files hold items, and items carry
 * operations, all sharing IIBEBaseMergeObj. A UI controller shows dialogs and alerts and raises
 * events when the user acts on a merge object. A host handles login, the manifest, the log and
 * page content. A tree generator builds the change tree and applies or rejects changes on files
 * and items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.pageitem;
using AS.com.adobe.muse.pageitem.responsive;
using Common;
using MuseCore.merge;
using MuseCore.Site;

namespace MuseCore.merge
{
	/// <summary>
	/// Each item points back to its owning file through a settable parent and carries responsive
	/// breakpoints together with its list of operations.
	/// </summary>
	public interface IIBEMergeItem : IIBEBaseMergeObj
	{
		IIBEMergeFile parent { get; set; }
		IPersist persist { get; }
		IList<ResponsiveBreakpoint> breakpoints { get; }

		IEnumerable<IIBEMergeOperation> ops { get; }
		void AddOp(IIBEMergeOperation op);
		void RemoveAllOps(Predicate<IIBEMergeOperation> match);

		/// <summary>
		/// Adding one operation and removing the ones that match the predicate is a single member
		/// here, so callers need not make two separate calls.
		/// </summary>
		void AddAndRemoveAllOps(IIBEMergeOperation opToAdd, Predicate<IIBEMergeOperation> matchToRemove);

	}
	/// <summary>
	/// Some members return the user's answer directly, such as ChangesDetected and RunMergeDialog.
	/// ShowLoginDialog instead reports its answer through a callback. The events carry the merge
	/// object the user previewed, accepted, rejected or dismissed.
	/// </summary>
	public interface IIBEMergeUIController
	{
		bool RunningModal { get; }

		IBEMergeController.IBEMergeUIResponse ChangesDetected(int pagesChanged);

		void ShowError(StrIDS errorMsg, bool suppressWhenSilent = false);

		void ShowAlert(StrIDS title, StrIDS msg, Common.UI.Alert.Icon alertIconType);

		Common.UI.Alert.ResultButtons ShowConnectionErrorAlert();

		void ShowLoginDialog(global::MuseCore.Site.Site site, Action<IBEMergeController.IBEMergeUIResponse> onComplete);

		void ShowMergeProgressDialog(MergeSessionInfo info, Action onCancel);

		IBEMergeController.IBEMergeUIResponse RunMergeDialog(IEnumerable<IIBEMergeFile> changes, Action cleanup);

		bool IsMergeProgressModal();

		bool IsMergeProgressCompleteModal();

		IBEMergeController.IBEMergeResultStatus ShowMergeProgressCompleteDialog(MergeSessionInfo info, Action cleanup);

		void Preview(IIBEBaseMergeObj mergeObj, bool preview);

		void Commit(IIBEBaseMergeObj mergeObj, bool accept);
		void Dismiss(IIBEBaseMergeObj mergeObj);

		void HidePalettes();

		void RestorePalettes();

		event Action<IIBEBaseMergeObj> previewChanges;
		event Action cancelPreview;
		event Action<IIBEBaseMergeObj> acceptChanges;
		event Action<IIBEBaseMergeObj> rejectChanges;
		event Action<IIBEBaseMergeObj> dismissChanges;
	}

	public interface IIBEMergeOperation : IIBEBaseMergeObj
	{
		string linkText { get; }
		string info { get; }
	}

	public interface IMergeHost
	{
		void Setup(MergeSessionInfo info);
		/// <summary>
		/// Each host request passes its result to onComplete rather than returning it, and takes an
		/// optional scheduler that defaults to null.
		/// </summary>
		void LoginGeneric(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null);
		void LoginSite(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null);
		void GetManifest(Action<IBEMergeResult, System.Xml.Linq.XDocument> onComplete, TaskScheduler scheduler = null);
		void GetIBELog(Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null);
		void LoadPageContent(string pageID, Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null);
		bool IsErrorResumable(int code);
		void Cleanup();

		string GetBaseURL();
		string GetURLForBrowsing(string pageID = null);
		double GetMergeSyncTimestamp();
		/// <summary>
		/// The sync timestamp is exchanged as a double by both the getter and the setter.
		/// </summary>
		void SetMergeSyncTimestamp(double timestamp);
		bool targetChanged { get; }
		bool includeFileNotInManifest(string fileName);
		void addLoggingInfo(AwsS3Logger logger);
	}

	public interface IIBEMergeTreeGenerator
	{
		void Generate(Action OnComplete);
		void RejectChangesOnFile(IIBEMergeFile file);
		void RejectChangesOnItem(IIBEMergeItem item);
		/// <summary>
		/// The Apply methods return a bool and default both acceptChange and force to true. The
		/// Accept and Remove methods below require force to be passed explicitly.
		/// </summary>
		bool ApplyChangesOnFile(IIBEMergeFile file, UserAction userAction, bool acceptChange = true, bool force = true);
		bool ApplyChangesOnItem(IIBEMergeItem item, UserAction userAction, bool acceptChange = true, bool force = true);
		void AcceptChangesToFile(IIBEMergeFile file, bool force);
		void AcceptChangesToItem(IIBEMergeItem item, bool force);
		void RemoveItemFromDataProvider(IIBEMergeItem item, bool force);
		void RemoveFileFromDataProvider(IIBEMergeFile item, bool force);
	}
}
