/*
 * Runs one merge of remotely edited site content into the open site as a callback-driven state
 * machine. Each step stores the next state in mStatus, and often an outcome in mResult, then calls
 * PerformNextTask, which dispatches on mStatus. Asynchronous host calls such as the two logins,
 * the manifest and the edit log re-enter through callbacks that do the same. The flow is: log in,
 * read the manifest and its feature flags, filter the edit log into changed files, ask the user,
 * build the merge tree, then review item by item or apply everything, download assets and commit.
 * Edits are grouped in user actions, ended to keep them or rolled back to undo them, while
 * finishing paths pass through Log and End, which hands mResult to mInfo.onComplete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.framework.headlights;
using AS.com.adobe.muse.pageitem.text.ICE;
using Common;
using Common.UI;

namespace MuseCore.merge
{
    public class IBEMergeController
    {
        /// <summary>
        /// Called after every site-login response, whatever its code and even when the session was
        /// already canceled, before the next task runs.
        /// </summary>
        [DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
        private static extern void UpdateShareButton();

        /// <summary>
        /// Decides some early exits: a missing stored sync time stops the session only for Open,
        /// and only Explicit shows an alert when nothing changed.
        /// </summary>
        public enum IBEMergeReason
        {
            Open,
            Publish,
            FTP,
            Explicit,
        }

        /// <summary>
        /// Outcome passed to mInfo.onComplete and logged. Done, DoneStop, Canceled and Ignored are
        /// uploaded by LogToAWS. Only Done and DoneStop make ShowProgressComplete store the sync
        /// time and end the merge user action.
        /// </summary>
        public enum IBEMergeResultStatus
        {
            Unset,
            Done,
            NoChanges,
            NoSyncHistory,
            Canceled,
            Ignored,
            DoneStop,
            NoChangesStop,
            ResumableError,
            FatalError,
        }

        /// <summary>
        /// Each value names the step PerformNextTask runs next. ShowMergeProgress and
        /// ShowProgressComplete are chosen only when the UI controller reports the matching dialog
        /// as modal. Finishing paths set Log, and DoLog then moves to End.
        /// </summary>
        public enum IBEMergeStatus
        {
            Begin,
            LoggedInGeneric,
            LoggedInSite,
            CannotLogin,
            GotManifest,
            GotModifiedFiles,
            GotMergeResponse,
            ShowMergeProgress,
            ShowProgressComplete,
            DoReview,
            DoMergeAll,
            MergeRemainingItems,
            DownloadingAssets,
            CommitChanges,
            Log,
            End,
        }

        /// <summary>
        /// Dialog answers. The changed-files and review dialogs return the first four. In
        /// OnLoginUIComplete, any answer other than CancelMerge or RetryInFullMode reloads
        /// credentials and restarts at Begin.
        /// </summary>
        public enum IBEMergeUIResponse
        {
            Unset,
            CancelMerge,
            MergeAll,
            ReviewChanges,
            Continue,
            RetryInFullMode,
            RetryInHeadlessMode,
        }

        /// <summary>
        /// Source of every dialog; its preview, cancel, accept, reject and dismiss events are wired
        /// to this instance in the constructor.
        /// </summary>
        protected IIBEMergeUIController mUIController;
        /// <summary>
        /// Created only in BuildDataStructure. Until then the preview, accept, reject and dismiss
        /// handlers apply, reject or remove nothing.
        /// </summary>
        protected IIBEMergeTreeGenerator mGenerator;
        /// <summary>
        /// Shared session state: site, host, sync time, modified files, data provider, cancel flag
        /// and the counters read by logging. Dialog callbacks can set canceled at any time;
        /// PerformNextTask checks it before dispatching.
        /// </summary>
        protected MergeSessionInfo mInfo;
        protected IBEMergeStatus mStatus;
        /// <summary>
        /// Starts at its default, Unset, and is overwritten by whichever step ends the session.
        /// </summary>
        protected IBEMergeResultStatus mResult;
        /// <summary>
        /// Set only by PopChangedFilesDialog to MergeAll or ReviewChanges. It steers
        /// BuildDataStructure and the UsedMergeAll flag in MergeAll.
        /// </summary>
        protected IBEMergeUIResponse mMergeType;

        // For undo stack
        private UserAction mUA;
        /// <summary>
        /// Holds the applied changes of at most one previewed object. It is rolled back to drop the
        /// preview and ended to keep it when that same object is accepted.
        /// </summary>
        private UserAction mPreviewUA;
        /// <summary>
        /// Compared by reference with incoming objects to tell whether an accept or a new preview
        /// concerns what is already applied.
        /// </summary>
        private IIBEBaseMergeObj mPreviewObj;
        /// <summary>
        /// Makes cancel handling, logging and then End, run once, even though several callbacks may
        /// call PerformNextTask after mInfo.canceled is set.
        /// </summary>
        private bool mCancelHandled;

        public const string kLogCategory = "IBEMerge";
        public const string kIbeLogPath = "ibe_log.xml";

        // Events
        public event EventHandler<IBEMergeEventArgs> RaiseIBEEvent;

        //------------------------------------------------------------------
        public IBEMergeController(IIBEMergeUIController uiController, MergeSessionInfo info)
        {
            // Keeps the UI controller and session. No handler is removed anywhere in this class,
            // so the controller's events keep this instance reachable.
            mUIController = uiController;
            mInfo = info;

            mUIController.previewChanges += PreviewChanges;
            mUIController.cancelPreview += CancelPreview;
            // acceptChanges maps to the per-object CommitChanges, not to the CommitChanges state,
            // which runs CommitReviewChanges.
            mUIController.acceptChanges += CommitChanges;
            mUIController.rejectChanges += RejectChanges;
            mUIController.dismissChanges += DismissChanges;
        }

        //------------------------------------------------------------------
        public void Begin()
        {
            // Begin resets the state and the cancel latch, so a second call starts the machine
            // over with the same UI controller and session.
            mStatus = IBEMergeStatus.Begin;
            mCancelHandled = false;

            // A closing or closed site database ends the session at once with Canceled. The checks
            // below still run and may replace the result with NoSyncHistory, and the state stays
            // Log either way.
            if (mInfo.site.DB.isClosing || mInfo.site.DB.isClosed())
            {
                mResult = IBEMergeResultStatus.Canceled;
                mStatus = IBEMergeStatus.Log;
            }

            mInfo.host.Setup(mInfo);
            // NaN means no stored sync time. GotIbeLog later treats NaN as 0, so every logged edit
            // counts as new.
            mInfo.lastSyncTime = mInfo.host.GetMergeSyncTimestamp();

            // Only an Open merge stops for lack of history. Publish, FTP and Explicit continue and
            // consider every logged edit.
            if (double.IsNaN(mInfo.lastSyncTime) && mInfo.reason == IBEMergeReason.Open)
            {
                mResult = IBEMergeResultStatus.NoSyncHistory;
                mStatus = IBEMergeStatus.Log;
            }

            // Without a site file the session also ends with NoSyncHistory, whatever the reason.
            if (mInfo.site.file == null)
            {
                mResult = IBEMergeResultStatus.NoSyncHistory;
                mStatus = IBEMergeStatus.Log;
            }

            // With state Begin this starts the generic login. With Log it goes straight to logging
            // and End.
            PerformNextTask();
        }

        //------------------------------------------------------------------
        protected void PerformNextTask()
        {
            // Re-entered after every step and callback. The state it reads was set by the caller
            // just before.
            LogHelper("Calling task " + mStatus);

            // Cancellation is checked before dispatch, so a canceled session never runs its
            // pending state, not even Log. It logs once and passes End as the upload's completion,
            // so End still runs.
            if (mInfo.canceled)
            {
                // Further calls after the cancel was handled do nothing, which stops queued idle
                // tasks and late callbacks from repeating logging and End.
                if (mCancelHandled)
                {
                    return;
                }
                mCancelHandled = true;
                mResult = IBEMergeResultStatus.Canceled;
                LogToHeadlights();
                LogToAWS(End);
                return;
            }

            // Each branch either starts a host call whose callback sets the next state and
            // re-enters, or runs a local step that does the same.
            switch (mStatus)
            {
                case IBEMergeStatus.Begin:
                    mInfo.host.LoginGeneric(OnLogInGeneric);
                    break;
                case IBEMergeStatus.LoggedInGeneric:
                    mInfo.host.LoginSite(OnLogInSite);
                    break;
                case IBEMergeStatus.LoggedInSite:
                    mInfo.host.GetManifest(OnGotManifest);
                    break;
                case IBEMergeStatus.CannotLogin:
                    mUIController.ShowLoginDialog(mInfo.site, OnLoginUIComplete);
                    break;
                case IBEMergeStatus.GotManifest:
                    GetModifiedFiles();
                    break;
                case IBEMergeStatus.GotModifiedFiles:
                    PopChangedFilesDialog();
                    break;
                case IBEMergeStatus.ShowMergeProgress:
                    ShowMergeProgress();
                    break;
                case IBEMergeStatus.ShowProgressComplete:
                    ShowProgressComplete();
                    break;
                case IBEMergeStatus.GotMergeResponse:
                    BuildDataStructure();
                    break;
                case IBEMergeStatus.DoReview:
                    Review();
                    break;
                case IBEMergeStatus.DoMergeAll:
                    MergeAll();
                    break;
                case IBEMergeStatus.MergeRemainingItems:
                    MergeRemainingItems();
                    break;
                case IBEMergeStatus.DownloadingAssets:
                    DownloadAssets();
                    break;
                case IBEMergeStatus.CommitChanges:
                    CommitReviewChanges();
                    break;
                case IBEMergeStatus.Log:
                    DoLog();
                    break;
                case IBEMergeStatus.End:
                    End();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the generic login result to the next state. A connection error leaves mStatus at
        /// Begin, so the login is retried, unless the user picks Cancel in the alert, which sets
        /// canceled and ends through the cancel path.
        /// </summary>
        private void OnLogInGeneric(IBEMergeResult result)
        {
            // If the session was canceled meanwhile, the result is ignored and PerformNextTask
            // runs the cancel handling.
            if (!mInfo.canceled)
            {
                switch (result.code)
                {
                    case IBEMergeResult.IBEMergeStatusCode.OK:
                        LogHelper("Logged into site successfully");
                        mStatus = IBEMergeStatus.LoggedInGeneric;
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.ConnectionError:
                        LogHelper("Connection error during login");
                        mInfo.canceled = (mUIController.ShowConnectionErrorAlert() == Alert.ResultButtons.kCancel);
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.InvalidLogin:
                        LogHelper("Invalid Username or password");
                        // Leads to the login dialog, whose answer arrives in OnLoginUIComplete.
                        mStatus = IBEMergeStatus.CannotLogin;
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.Failure:
                        LogHelper("Log In generated error code " + result.specificCode);
                        mUIController.ShowError(StrIDS.IBE_SITE_ERROR, false);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    default:
                        break;
                }
            }
            PerformNextTask();
        }

        /// <summary>
        /// Same retry rule as the generic login: a connection error keeps LoggedInGeneric, so the
        /// site login is repeated unless the user cancels.
        /// </summary>
        private void OnLogInSite(IBEMergeResult result)
        {
            if (!mInfo.canceled)
            {
                switch (result.code)
                {
                    case IBEMergeResult.IBEMergeStatusCode.OK:
                        LogHelper("Logged into site successfully");
                        mStatus = IBEMergeStatus.LoggedInSite;
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.ConnectionError:
                        LogHelper("Connection error during site login");
                        mInfo.canceled = (mUIController.ShowConnectionErrorAlert() == Alert.ResultButtons.kCancel);
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.CannotParse:
                        LogHelper("Couldn't parse site login response");
                        mUIController.ShowError(StrIDS.IBE_SITE_ERROR, false);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    // A missing remote folder is not treated as an error. The session ends as Done
                    // with nothing merged.
                    case IBEMergeResult.IBEMergeStatusCode.FolderDoesNotExist:
                        LogHelper("Folder doesn't exist, so ending merge");
                        mResult = IBEMergeResultStatus.Done;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    // At this stage bad credentials are fatal, and no login dialog is shown.
                    case IBEMergeResult.IBEMergeStatusCode.InvalidLogin:
                        mUIController.ShowError(StrIDS.IDS__Dialogs__Merge__error_login, true);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.Failure:
                        mUIController.ShowError(StrIDS.IBE_SITE_ERROR, false);
                        LogHelper("Site login generated error code " + result.specificCode);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    default:
                        break;
                }
            }

            UpdateShareButton();

            PerformNextTask();
        }

        //------------------------------------------------------------------
        protected void OnLoginUIComplete(IBEMergeUIResponse result)
        {
            // CancelMerge and RetryInFullMode both end the session; any other answer retries the
            // login.
            if (result == IBEMergeUIResponse.CancelMerge)
            {
                mResult = IBEMergeResultStatus.Canceled;
                mStatus = IBEMergeStatus.Log;
            }
            else if (result == IBEMergeUIResponse.RetryInFullMode)
            {
                // no new credentials (silent, or the login was given up): end; the engine may run it again with UI
                mResult = IBEMergeResultStatus.ResumableError;
                mStatus = IBEMergeStatus.Log;
            }
            else
            {
                // Fields are reloaded and the host is set up again before restarting at Begin, so
                // both logins run with the new credentials.
                mInfo.PopulateFields();
                mInfo.host.Setup(mInfo);
                mStatus = IBEMergeStatus.Begin;
            }

            PerformNextTask();
        }

        // Check to see if the site is compatible with the app and read the feature flags
        // it supports into mInfo.siteFlags.
        //------------------------------------------------------------------
        public void OnGotManifest(IBEMergeResult result, XDocument manifest)
        {
            // Reads the manifest's dot-separated build attribute into mInfo.version, then derives
            // mInfo.siteFlags from it before moving to GotManifest.
            if (!mInfo.canceled)
            {
                switch (result.code)
                {
                    case (IBEMergeResult.IBEMergeStatusCode.OK):
                        // An OK result with no manifest counts as nothing to merge, not as an
                        // error.
                        if (manifest == null)
                        {
                            LogHelper("Manifest either didn't exist or was empty. End Merge");
                            mResult = IBEMergeResultStatus.NoChanges;
                            mStatus = IBEMergeStatus.Log;
                            break;
                        }

                        LogHelper("Successfully retrieved manifest");
                        mInfo.manifest = manifest;
                        string version = (string)manifest.Root.Attribute("build");
                        if (version == null)
                        {
                            LogHelper("manifest missing required version attribute");
                            mResult = IBEMergeResultStatus.FatalError;
                            mStatus = IBEMergeStatus.Log;
                            break;
                        }

                        // Each part is parsed as an integer, so a build of "2015.0.3" gives [2015,
                        // 0, 3].
                        string[] versionStrings = version.Split('.');
                        int[] versionNumbers = new int[versionStrings.Length];
                        for (int i = 0; i < versionStrings.Length; i++)
                        {
                            versionNumbers[i] = Int32.Parse(versionStrings[i]);
                        }

                        mInfo.version = versionNumbers;
                        // Text and Image are always enabled. The checks below can only add flags.
                        mInfo.siteFlags = IBEMergeTreeGenerator.IBEFeatureFlags.Text | IBEMergeTreeGenerator.IBEFeatureFlags.Image;
                        // A build starting 2015.0 adds Link alone, so 2015.0.3 yields Text, Image
                        // and Link.
                        if (mInfo.version.Length >= 2 && mInfo.version[0] == 2015 && mInfo.version[1] == 0)
                        {
                            mInfo.siteFlags |= IBEMergeTreeGenerator.IBEFeatureFlags.Link;
                        }
                        else if (mInfo.version.Length == 0 || mInfo.version[0] >= 2015)
                        {
                            mInfo.siteFlags |= IBEMergeTreeGenerator.ParseFlags((string)manifest.Root.Attribute("iceEnabledOptions"));
                        }

                        mStatus = IBEMergeStatus.GotManifest;
                        break;
                    // The state stays LoggedInSite, so the manifest is fetched again unless the
                    // user cancels.
                    case (IBEMergeResult.IBEMergeStatusCode.ConnectionError):
                        LogHelper("Connection error getting manifest");
                        mInfo.canceled = (mUIController.ShowConnectionErrorAlert() == Alert.ResultButtons.kCancel);
                        break;
                    case (IBEMergeResult.IBEMergeStatusCode.CannotParse):
                        LogHelper("Couldn't parse retrieved manifest");
                        mUIController.ShowError(StrIDS.IBE_GENERIC_CANNOT_RETRIEVE_FILE, false);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    case (IBEMergeResult.IBEMergeStatusCode.Failure):
                        LogHelper("Getting Manifest resulted in Error Code " + result.code);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    default:
                        break;
                }
            }
            PerformNextTask();
        }

        private void GetModifiedFiles()
        {
            // The edit log arrives in GotIbeLog, which turns it into the list of changed files.
            mInfo.host.GetIBELog(GotIbeLog);
        }

        /// <summary>
        /// Filters the edit log against the manifest and the last sync time. It moves to
        /// GotModifiedFiles only when at least one file qualifies and otherwise ends as NoChanges
        /// or FatalError.
        /// </summary>
        private void GotIbeLog(IBEMergeResult result, string ibeLogString)
        {
            if (!mInfo.canceled)
            {
                switch (result.code)
                {
                    case (IBEMergeResult.IBEMergeStatusCode.OK):
                        // With no stored sync time every edit is newer than 0, so all logged files
                        // qualify.
                        if (double.IsNaN(mInfo.lastSyncTime))
                        {
                            mInfo.lastSyncTime = 0;
                        }

                        IList<string> filenames = null;
                        double newTime = mInfo.lastSyncTime;
                        // An empty or blank log leaves filenames null, which ends below as
                        // NoChanges.
                        if (!string.IsNullOrWhiteSpace(ibeLogString))
                        {
                            XDocument ibeLog = null;
                            try
                            {
                                ibeLog = XDocument.Parse(ibeLogString);
                            }
                            catch (System.Xml.XmlException)
                            {
                                LogHelper("Couldn't parse ibe_log.xml");
                                mUIController.ShowError(StrIDS.IBE_GENERIC_CANNOT_RETRIEVE_FILE, false);
                                mResult = IBEMergeResultStatus.FatalError;
                                mStatus = IBEMergeStatus.Log;
                                // This break leaves the switch from inside the catch, so
                                // PerformNextTask then runs Log.
                                break;
                            }

                            if (ibeLog != null)
                            {
                                try
                                {
                                    // FilterFilenamesHelper throws InvalidOperationException for a
                                    // manifest entry without a name or with a duplicate path; the
                                    // message refers to the manifest, not the edit log.
                                    newTime = FilterFilenames(ibeLog, out filenames);
                                }
                                catch (InvalidOperationException e)
                                {
                                    LogHelper("Manifest had some illegal elements: " + e.Message);
                                    mUIController.ShowError(StrIDS.IBE_GENERIC_CANNOT_RETRIEVE_FILE, false);
                                    mResult = IBEMergeResultStatus.FatalError;
                                    mStatus = IBEMergeStatus.Log;
                                    break;
                                }
                            }
                        }

                        // Here the sync time is not advanced, so the same window is checked next
                        // time.
                        if (filenames == null || filenames.Count == 0)
                        {
                            LogHelper("No files have been modified");
                            mResult = IBEMergeResultStatus.NoChanges;
                            mStatus = IBEMergeStatus.Log;

                            // Only an explicit merge tells the user that nothing needs merging.
                            if (mInfo.reason == IBEMergeReason.Explicit)
                            {
                                mUIController.ShowAlert(StrIDS.NO_MERGE_NECESSARY, StrIDS.NO_MERGE_NECESSARY_EXPLANATION, Alert.Icon.kNote);
                            }
                            break;
                        }

                        LogHelper(filenames.Count.ToString() + " changed files have been found");
                        mInfo.modifiedFiles = filenames;
                        // lastSyncTime moves to the newest accepted edit time. It is stored on the
                        // host only later, when the user chooses Continue or the merge completes
                        // as Done.
                        mInfo.lastSyncTime = newTime;
                        mStatus = IBEMergeStatus.GotModifiedFiles;
                        break;
                    case (IBEMergeResult.IBEMergeStatusCode.ConnectionError):
                        LogHelper("Connection error getting ibe log");
                        // The state stays GotManifest, so the log is fetched again unless the user
                        // cancels.
                        mInfo.canceled = (mUIController.ShowConnectionErrorAlert() == Alert.ResultButtons.kCancel);
                        break;
                    case IBEMergeResult.IBEMergeStatusCode.Failure:
                        LogHelper("Getting modified files resulted in error code " + result.specificCode);
                        mResult = IBEMergeResultStatus.FatalError;
                        mStatus = IBEMergeStatus.Log;
                        break;
                    default:
                        break;
                }
            }
            PerformNextTask();
        }

        /// <summary>
        /// Returns the newest accepted edit time, starting from lastSyncTime. It fills filenames
        /// with paths whose et value parses as a number greater than lastSyncTime and that are in
        /// the manifest or accepted by the host. Example: lastSyncTime 100 and entries a (et 150,
        /// in the manifest), b (et 90) and c (et "x") keep only a and return 150.
        /// </summary>
        private double FilterFilenames(XDocument ibeLog, out IList<string> filenames)
        {
            var newTime = mInfo.lastSyncTime;
            filenames = new List<string>();

            var manifestDict = new Dictionary<string, bool>();
            // The manifest index is rebuilt on each call, and files under skipped folders are left
            // out of it, so they count only if the host accepts them.
            FilterFilenamesHelper(manifestDict, ICEUtils.manifestFoldersToSkip(), mInfo.manifest.Root, "");

            if (ibeLog != null)
            {
                foreach (var fileElem in ibeLog.Descendants("file"))
                {
                    double time;
                    // A missing or non-numeric et fails TryParse and skips the entry. An equal
                    // time is also skipped, since the edit was already covered.
                    if (double.TryParse((string)fileElem.Attribute("et"), out time) && mInfo.lastSyncTime < time)
                    {
                        string path = (string)fileElem.Attribute("path");
                        if (manifestDict.ContainsKey(path) || mInfo.host.includeFileNotInManifest(path))
                        {
                            // No deduplication: a path logged twice with new times is added twice.
                            filenames.Add(path);
                            newTime = Math.Max(newTime, time);
                        }
                    }
                }
            }

            return newTime;
        }

        /// <summary>
        /// Walks the manifest depth-first and records every file path, joining folder names with
        /// "/". A file named index.html in folder pages under the root becomes "pages/index.html".
        /// Elements other than file and folder are ignored.
        /// </summary>
        private void FilterFilenamesHelper(IDictionary<string, bool> manifestDict, string[] foldersToSkip, XElement folder, string folderPath)
        {
            foreach (var elem in folder.Elements())
            {
                var isFile = elem.Name == "file";
                var isFolder = elem.Name == "folder";
                if (isFolder || isFile)
                {
                    string name = (string)elem.Attribute("name");
                    // Throwing here aborts the whole walk; GotIbeLog turns it into a FatalError.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        throw new InvalidOperationException("Manifest files and folders must have a name attribute");
                    }

                    // A skipped folder is not entered, and as it is no file, nothing of it is
                    // recorded.
                    if (isFolder && !foldersToSkip.Contains(name))
                    {
                        FilterFilenamesHelper(manifestDict, foldersToSkip, elem, folderPath + name + "/");
                    }
                    else if (isFile)
                    {
                        string path = folderPath + name;
                        // Two manifest entries with the same joined path are rejected instead of
                        // being merged.
                        if (manifestDict.ContainsKey(path))
                        {
                            throw new InvalidOperationException("Each file path in the manifest should be unique");
                        }

                        manifestDict[path] = true;
                    }
                }
            }
        }

        private void PopChangedFilesDialog()
        {
            // The dialog returns the user's choice directly. The state it picks is run by the
            // PerformNextTask call at the end.
            switch (mUIController.ChangesDetected(mInfo.modifiedFilesCount))
            {
                case IBEMergeUIResponse.CancelMerge:
                    LogHelper("Cancel merge selected");
                    mStatus = IBEMergeStatus.Log;
                    mResult = IBEMergeResultStatus.Canceled;
                    break;
                case IBEMergeUIResponse.MergeAll:
                    LogHelper("Merge All selected");
                    mMergeType = IBEMergeUIResponse.MergeAll;
                    // MergeAll goes through the completion dialog only when that dialog is modal;
                    // otherwise it goes straight to building the tree.
                    if (mUIController.IsMergeProgressCompleteModal())
                    {
                        mStatus = IBEMergeStatus.ShowProgressComplete;
                    }
                    else
                    {
                        mStatus = IBEMergeStatus.GotMergeResponse;
                    }
                    break;
                case IBEMergeUIResponse.ReviewChanges:
                    LogHelper("Review changes selected");
                    mMergeType = IBEMergeUIResponse.ReviewChanges;
                    // Review goes through the progress dialog only when that dialog is modal.
                    if (mUIController.IsMergeProgressModal())
                    {
                        mStatus = IBEMergeStatus.ShowMergeProgress;
                    }
                    else
                    {
                        mStatus = IBEMergeStatus.GotMergeResponse;
                    }
                    break;
                // Continue skips merging but still stores the advanced sync time in its own user
                // action, so these edits are not offered again.
                case IBEMergeUIResponse.Continue:
                    LogHelper("Publish now selected");
                    mResult = IBEMergeResultStatus.Ignored;
                    mStatus = IBEMergeStatus.Log;
                    mUA = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__update_ibe_timestamp, false);
                    mInfo.host.SetMergeSyncTimestamp(mInfo.lastSyncTime);
                    mUA.End();
                    break;
            }
            PerformNextTask();
        }

        private void ShowMergeProgress(IBEMergeStatus nextState = IBEMergeStatus.GotMergeResponse)
        {
            // The next state is set and its step queued on the idle scheduler before the dialog
            // opens, so PerformNextTask is not called directly here.
            mStatus = nextState;
            Task.Factory.StartNew(PerformNextTask, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
            // The dialog's cancel callback sets canceled and re-enters, which takes the cancel
            // path and ends the session.
            mUIController.ShowMergeProgressDialog(mInfo, () =>
                {
                    mInfo.canceled = true;
                    PerformNextTask();
                });
        }

        private void ShowProgressComplete(IBEMergeStatus nextState = IBEMergeStatus.GotMergeResponse)
        {
            // Used three ways: after MergeAll is picked in the first dialog (next
            // GotMergeResponse), by MergeRemainingItems (next DoMergeAll), and by
            // CommitReviewChanges (next DownloadingAssets). The next step is queued before the
            // dialog opens.
            mStatus = nextState;
            Task.Factory.StartNew(PerformNextTask, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
            mResult = mUIController.ShowMergeProgressCompleteDialog(mInfo, () => CancelPreview());

            // A done merge stores the sync time unless a file application cleared
            // ShouldUpdateTimestamp, then ends mUA so the merged edits stay as one user action.
            if (mResult == IBEMergeResultStatus.Done || mResult == IBEMergeResultStatus.DoneStop)
            {
                if (mInfo.ShouldUpdateTimestamp)
                {
                    mInfo.host.SetMergeSyncTimestamp(mInfo.lastSyncTime);
                }

                mUA.End();
                // Clearing mUA keeps End from rolling back the committed changes.
                mUA = null;
            }
            else if (mResult == IBEMergeResultStatus.Canceled)
            {
                // A canceled dialog marks the session canceled and rolls back all merge changes
                // gathered in mUA.
                mInfo.canceled = true;

                if (mUA != null)
                {
                    mUA.Rollback();
                    mUA = null;
                }
            }

            // Whatever the dialog returned, the session then logs and ends. Any other result
            // leaves mUA open, so End rolls it back.
            mStatus = IBEMergeStatus.Log;
            PerformNextTask();
        }

        private void BuildDataStructure()
        {
            // The connection-error alert is passed so the generator can ask the user while it
            // works. The finished tree is read from mInfo.dataProvider.
            mGenerator = IBEMergeTreeGenerator.GetGenerator(mInfo, mUIController.ShowConnectionErrorAlert);
            mGenerator.Generate(() =>
                {
                    if (mInfo.canceled)
                    {
                        // A cancel during generation goes straight to the cancel handling.
                        PerformNextTask();
                        return;
                    }

                    mInfo.UpdateMergeProgressStatus(MergeSessionInfo.MergeProgressStatus.ParsingComplete);

                    // With the completion dialog up, an empty merge still runs to completion so that the dialog can close.
                    if (mInfo.dataProvider.Count == 0 && !(mMergeType == IBEMergeUIResponse.MergeAll && mUIController.RunningModal))
                    {
                        mResult = IBEMergeResultStatus.NoChanges;
                        mStatus = IBEMergeStatus.Log;
                    }
                    else if (mMergeType == IBEMergeUIResponse.ReviewChanges)
                    {
                        mStatus = IBEMergeStatus.DoReview;
                    }
                    else
                    {
                        mStatus = IBEMergeStatus.DoMergeAll;
                    }

                    // While a modal dialog runs, the next step is queued on the idle scheduler
                    // instead of called inline.
                    if (mUIController.RunningModal)
                    {
                        Task.Factory.StartNew(PerformNextTask, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
                    }
                    else
                    {
                        PerformNextTask();
                    }
                });
        }

        //------------------------------------------------------------------
        private void PreviewChanges(IIBEBaseMergeObj mergeObj)
        {
            // This also runs for the first preview, when mPreviewObj is null; CancelPreview then
            // does nothing.
            if (mPreviewObj != mergeObj)
            {
                // trying to preview something else, switch to that
                CancelPreview();
            }

            // If the same object is already previewed, mPreviewUA is set and nothing is applied
            // again.
            if (mPreviewUA == null && mGenerator != null)
            {
                mPreviewUA = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__preview_ibe_change, true);
                mPreviewObj = mergeObj;

                if (mergeObj is IIBEMergeFile)
                {
                    // Same call as in CommitChanges except for the third argument, false here. The
                    // changes sit in mPreviewUA until it is ended or rolled back.
                    mGenerator.ApplyChangesOnFile(mergeObj as IIBEMergeFile, mPreviewUA, false, true);
                }
                else if (mergeObj is IIBEMergeItem)
                {
                    mGenerator.ApplyChangesOnItem(mergeObj as IIBEMergeItem, mPreviewUA, false, true);
                }
            }
        }

        //------------------------------------------------------------------
        private void CancelPreview()
        {
            // Used both as the cancelPreview handler and as the cancel callback of the review and
            // completion dialogs. It does nothing when no preview is active.
            if (mPreviewUA != null)
            {
                mPreviewUA.Rollback();
                mPreviewUA = null;
                mPreviewObj = null;
            }
        }

        // NOTE: If we've already previewed this object, then the server data has already
        // been applied, so we can just accept it and end the preview user action.
        // If we haven't previewed it, then we need to apply those changes first.

        //------------------------------------------------------------------
        private void CommitChanges(IIBEBaseMergeObj mergeObj)
        {
            // Before the tree exists there is nothing to apply.
            if (mGenerator == null)
            {
                return;
            }

            if (mPreviewObj == mergeObj)
            {
                // previewing and committing same object - don't need to re-apply op
                if (mPreviewObj is IIBEMergeFile)
                {
                    mGenerator.AcceptChangesToFile(mPreviewObj as IIBEMergeFile, true);
                }
                else if (mPreviewObj is IIBEMergeItem)
                {
                    mGenerator.AcceptChangesToItem(mPreviewObj as IIBEMergeItem, true);
                }

                // Ending, rather than rolling back, the preview action keeps the previewed changes
                // as the accepted ones.
                mPreviewUA.End();
                mPreviewUA = null;
                mPreviewObj = null;
            }
            else // previewing another object, or not previewing anything
            {
                CancelPreview();

                // The using block disposes the action after the explicit End.
                using (UserAction action = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__apply_ibe_change, true))
                {
                    if (mergeObj is IIBEMergeFile)
                    {
                        mGenerator.ApplyChangesOnFile(mergeObj as IIBEMergeFile, action, true, true);
                    }
                    else if (mergeObj is IIBEMergeItem)
                    {
                        mGenerator.ApplyChangesOnItem(mergeObj as IIBEMergeItem, action, true, true);
                    }

                    action.End();
                }
            }
        }

        //------------------------------------------------------------------
        private void RejectChanges(IIBEBaseMergeObj mergeObj)
        {
            // Any active preview is dropped first, even one of a different object, so only the
            // rejection is left applied.
            if (mPreviewUA != null)
            {
                CancelPreview();
            }

            if (mGenerator != null)
            {
                // The rejection gets its own user action, separate from the merge action mUA.
                using (UserAction action = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__reject_ibe_change, true))
                {
                    if (mergeObj is IIBEMergeFile)
                    {
                        mGenerator.RejectChangesOnFile(mergeObj as IIBEMergeFile);
                    }
                    else if (mergeObj is IIBEMergeItem)
                    {
                        mGenerator.RejectChangesOnItem(mergeObj as IIBEMergeItem);
                    }

                    action.End();
                }
            }
        }

        /// <summary>
        /// Removes the object from the data provider without applying or rejecting its changes and
        /// without a user action. An active preview is left as it is.
        /// </summary>
        private void DismissChanges(IIBEBaseMergeObj mergeObj)
        {
            if (mGenerator != null)
            {
                if (mergeObj is IIBEMergeFile)
                {
                    mGenerator.RemoveFileFromDataProvider(mergeObj as IIBEMergeFile, true);
                }
                else if (mergeObj is IIBEMergeItem)
                {
                    mGenerator.RemoveItemFromDataProvider(mergeObj as IIBEMergeItem, true);
                }
            }
        }

        //------------------------------------------------------------------
        public void Review()
        {
            // Opens mUA before the dialog and leaves it open: a Done commit ends it later in
            // ShowProgressComplete, and a cancel rolls it back below.
            LogHelper("Reviewing merge changes");
            mUA = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__merge_ibe_change, true);
            OnRaiseIBEMergeEvent(new IBEMergeEventArgs(IBEMergeStatus.DoReview));

            // The dialog returns the user's final choice. Its cancel callback drops any active
            // preview.
            IBEMergeUIResponse result = mUIController.RunMergeDialog(mInfo.dataProvider, () => CancelPreview());

            switch (result)
            {
                // Continue goes to CommitChanges, which shows the completion dialog with asset
                // download queued.
                case IBEMergeUIResponse.Continue:
                    mResult = IBEMergeResultStatus.Done;
                    mStatus = IBEMergeStatus.CommitChanges;
                    break;
                case IBEMergeUIResponse.CancelMerge:
                    mInfo.canceled = true;
                    mResult = IBEMergeResultStatus.Canceled;
                    mStatus = IBEMergeStatus.Log;
                    break;
                // MergeAll goes to MergeRemainingItems and then MergeAll, which applies every
                // object still in the data provider into the same mUA.
                case IBEMergeUIResponse.MergeAll:
                    mStatus = IBEMergeStatus.MergeRemainingItems;
                    break;
            }

            // On cancel, any open preview is ended and then the whole mUA is rolled back, undoing
            // reviewed and previewed changes alike. Other results only drop the preview.
            if (result == IBEMergeUIResponse.CancelMerge)
            {
                if (mUA != null)
                {
                    if (mPreviewUA != null)
                    {
                        mPreviewUA.End();
                        mPreviewUA = null;
                    }

                    mUA.Rollback();
                    mUA = null;
                }
            }
            else if (mPreviewUA != null)
            {
                CancelPreview();
            }

            PerformNextTask();
        }

        public void MergeRemainingItems()
        {
            // Shows the completion dialog with DoMergeAll queued as the next step.
            ShowProgressComplete(IBEMergeStatus.DoMergeAll);
        }

        public void MergeAll()
        {
            LogHelper("Starting MergeAll");
            // Records only a MergeAll picked in the first dialog; the remaining-items path keeps
            // the earlier value.
            mInfo.UsedMergeAll |= (mMergeType == IBEMergeUIResponse.MergeAll);

            // An mUA left open by Review is reused, so reviewed and remaining items share one user
            // action.
            if (mUA == null)
            {
                mUA = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__merge_ibe_change, true);
            }
            OnRaiseIBEMergeEvent(new IBEMergeEventArgs(IBEMergeStatus.DoMergeAll));

            // Iterating a copy keeps the loop valid if the data provider changes while files are
            // applied.
            foreach (var file in mInfo.dataProvider.ToList())
            {
                if (mUIController.RunningModal)
                {
                    // While a modal dialog runs, the loop only queues one task per file. Each task
                    // checks for cancel first, and the DownloadingAssets step is queued after all
                    // of them.
                    Task.Factory.StartNew(() =>
                        {
                            if (mInfo.canceled)
                            {
                                PerformNextTask();
                                return;
                            }
                            // Once any file application returns true, the sync time is not stored:
                            // results false, true, false leave ShouldUpdateTimestamp false.
                            mInfo.ShouldUpdateTimestamp &= !mGenerator.ApplyChangesOnFile(file, mUA, true, false);
                        }, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
                }
                else
                {
                    mInfo.ShouldUpdateTimestamp &= !mGenerator.ApplyChangesOnFile(file, mUA, true, false);
                }
            }

            mStatus = IBEMergeStatus.DownloadingAssets;
            if (mUIController.RunningModal)
            {
                Task.Factory.StartNew(PerformNextTask, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
            }
            else
            {
                PerformNextTask();
            }
        }

        private void DownloadAssets()
        {
            // Marks merging complete, then waits for the merge queue to shut down before marking
            // the session Complete.
            mInfo.UpdateMergeProgressStatus(MergeSessionInfo.MergeProgressStatus.MergingComplete);
            mInfo.ShutdownMergeQueue(() =>
            {
                mInfo.UpdateMergeProgressStatus(MergeSessionInfo.MergeProgressStatus.Complete);
                if (!mUIController.RunningModal)
                {
                    // Without a modal dialog the session continues to CommitChanges; otherwise it
                    // waits for the dialog, as noted below.
                    mStatus = IBEMergeStatus.CommitChanges;
                    PerformNextTask();
                }
                // else we need to wait for the user to close the progress modal
            });
        }

        // Completes the publish merge - Gets called from both the Merge All path as well as the apply
        // selected changes path.
        private void CommitReviewChanges()
        {
            // Opens the completion dialog with asset download queued as the next step.
            ShowProgressComplete(IBEMergeStatus.DownloadingAssets);
        }

        private void DoLog()
        {
            LogToHeadlights();
            // End is reached only through the upload's completion callback, which the logger calls
            // on success and failure alike.
            LogToAWS(() =>
                {
                    mStatus = IBEMergeStatus.End;
                    PerformNextTask();
                });
        }

        private void LogToHeadlights()
        {
            String name = "ice";
            // Every event below is tagged with the site's GUID.
            string siteId = mInfo.site.siteGuid;

            // headlight for how the sync ended
            MuseHeadlightsManager.instance.LogEvent(name, "reason:status", mInfo.reason + ":" + mResult, siteId);

            // The file count is skipped for NoSyncHistory and whenever modifiedFilesCount is
            // negative.
            if (mResult != IBEMergeResultStatus.NoSyncHistory && mInfo.modifiedFilesCount >= 0)
            {
                // headlight for the number of modified files w.r.t. reason
                MuseHeadlightsManager.instance.LogEvent(name, "reason:numModifiedPages", mInfo.reason + ":" + mInfo.modifiedFilesCount, siteId);
            }

            // Detailed events are sent only for a done merge with at least one accepted or
            // rejected change.
            if (mResult == IBEMergeResultStatus.Done || mResult == IBEMergeResultStatus.DoneStop)
            {
                int numAccepted, numRejected;
                double mostRecentModDate, oldestModDate, newestModDate;
                mInfo.GetCurrentProgress(out numAccepted, out numRejected, out mostRecentModDate, out oldestModDate, out newestModDate);
                int numTotal = (numAccepted + numRejected);

                if (numTotal > 0)
                {
                    // headlight for % of mods accepted
                    MuseHeadlightsManager.instance.LogEvent(name, "acceptedChangePercent", (((double)numAccepted) * 100.0 / numTotal).ToString(), siteId);

                    // headlight on whether apply all was used
                    MuseHeadlightsManager.instance.LogEvent(name, "usedApplyAll", mInfo.UsedMergeAll.ToString(), siteId);

                    // headlight on whether Merge ignored something that isn't in our doc structure
                    MuseHeadlightsManager.instance.LogEvent(name, "hadMissingPageItemWarning", (mInfo.MissingItemCount > 0).ToString(), siteId);

                    // headlight on how many assigned block links were accepted
                    MuseHeadlightsManager.instance.LogEvent(name, "numAcceptedBlockLinkMods", mInfo.AcceptedBlockLinksCount.ToString(), siteId);

                    // headlight on how many assigned block links were rejected
                    MuseHeadlightsManager.instance.LogEvent(name, "numRejectedBlockLinkMods", mInfo.RejectedBlockLinksCount.ToString(), siteId);

                    // headlight on how many text link additions/URL modifications were accepted
                    MuseHeadlightsManager.instance.LogEvent(name, "numAcceptedTextLinkAddMods", mInfo.AcceptedTextLinkAddModCount.ToString(), siteId);

                    // headlight on how many text linkhighlights were removed in an accepted op
                    MuseHeadlightsManager.instance.LogEvent(name, "numAcceptedTextLinkDels", mInfo.AcceptedTextLinkRemoveCount.ToString(), siteId);

                    // headlight on how many text link additions/URL modifications were rejected
                    MuseHeadlightsManager.instance.LogEvent(name, "numRejectedTextLinkAddMods", mInfo.RejectedTextLinkAddModCount.ToString(), siteId);

                    // headlight on how many text linkhighlights were removed in a rejected op
                    MuseHeadlightsManager.instance.LogEvent(name, "numRejectedTextLinkDels", mInfo.RejectedTextLinkRemoveCount.ToString(), siteId);

                    // With no asset queue, both download counts are reported as 0.
                    MuseHeadlightsManager.instance.LogEvent(name, "successfulAssetDownloads", (mInfo.asQueue != null ? mInfo.asQueue.NumCompletedDownloads : 0).ToString(), siteId);

                    MuseHeadlightsManager.instance.LogEvent(name, "failedAssetDownloads", (mInfo.asQueue != null ? mInfo.asQueue.NumFailedDownloads : 0).ToString(), siteId);
                }
            }
        }

        /// <summary>
        /// Uploads a session summary only for Done, DoneStop, Canceled and Ignored. Any other
        /// outcome calls onComplete at once.
        /// </summary>
        private void LogToAWS(Action onComplete)
        {
            if (mResult == IBEMergeResultStatus.Done || mResult == IBEMergeResultStatus.DoneStop || mResult == IBEMergeResultStatus.Canceled || mResult == IBEMergeResultStatus.Ignored)
            {
                int numAccepted, numRejected;
                double mostRecentModDate, oldestModDate, newestModDate;
                mInfo.GetCurrentProgress(out numAccepted, out numRejected, out mostRecentModDate, out oldestModDate, out newestModDate);

                var logger = new AwsS3Logger(Common.Actionscript.Obj.Create(AwsS3Logger.GetASClass(), "MUSE_SYNC"));
                logger.AddParams("adobeid", IMSManager.instance.GetUserGUID());
                // A new GUID is generated for each upload.
                logger.AddParams("sessionID", AS.com.adobe.common.utils.Guid.Make().ToString());
                logger.AddParams("initiated", mInfo.reason.ToString());
                logger.AddParams("outcome", mResult.ToString());
                logger.AddParams("changesDetected", (numAccepted + numRejected).ToString());
                logger.AddParams("changesAccepted", numAccepted.ToString());
                // Each op list is sent as one comma-joined string.
                logger.AddParams("opOutcomes", string.Join(",", mInfo.AcceptedOpsLog));
                logger.AddParams("opContent", string.Join(",", mInfo.OpTypeLog));
                logger.AddParams("opSize", string.Join(",", mInfo.TextOpsLog));
                // The host adds its own parameters before the upload.
                mInfo.host.addLoggingInfo(logger);

                // Passing onComplete for both outcomes means a failed upload still lets the
                // session finish.
                logger.DoLog(onComplete, onComplete);
            }
            else
            {
                onComplete();
            }
        }

        // End the Merge
        public void End()
        {
            // Reached through DoLog or as the upload completion after a cancel.
            LogHelper("Ending merge");

            // A merge action still open here was never committed, so its changes are discarded. A
            // done merge has already cleared mUA.
            if (mUA != null)
            {
                mUA.Rollback();
                mUA = null;
            }

            mInfo.host.Cleanup();

            // Listeners get the End event after the host cleanup.
            OnRaiseIBEMergeEvent(new IBEMergeEventArgs(IBEMergeStatus.End));

            if (mInfo.onComplete != null)
            {
                // The callback is optional and receives the final outcome.
                mInfo.onComplete(mResult);
            }
        }

        //------------------------------------------------------------------
        protected void OnRaiseIBEMergeEvent(IBEMergeEventArgs args)
        {
            // Reading the delegate into a local first means a listener removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<IBEMergeEventArgs> handler = RaiseIBEEvent;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void LogHelper(string msg)
        {
            // Writes to the trace listeners under the IBEMerge category.
            Trace.WriteLine(msg, kLogCategory);
        }
    }
}
