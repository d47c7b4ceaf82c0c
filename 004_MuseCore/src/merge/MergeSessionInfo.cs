/*
 * Holds everything about one site merge session: the site, the reason, the host, the export
 * preferences, the FTP or Business Catalyst credentials and the completion callback. It also holds
 * state built during the merge, such as the manifest, the modified files and the file list. The
 * asset folders and the ActionScript download queue are created lazily on first access. The
 * queue's callbacks feed UpdateCounters, and ShutdownMergeQueue must run to close the queue and
 * dispose those callbacks. Progress counters, the status and the message are updated under one
 * lock, and each update raises RaiseMergeProgressEvent with percentages worked out from the
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using AS.com.adobe.muse.importExport.html.classes;
using AS.com.adobe.muse.pageitem.text.ICE;
using Common;
using Common.Actionscript;

namespace MuseCore.merge
{
    public class MergeSessionInfo
    {
        /// <summary>
        /// Leaves every member at its default, so the log lists are null and ShouldUpdateTimestamp
        /// is false, unlike the public constructors.
        /// </summary>
        protected MergeSessionInfo() { }

        /// <summary>
        /// This is the full constructor, and the two overloads below forward to it. Timestamp
        /// updating defaults to on. The tally counters start at zero and the three logs start as
        /// empty lists.
        /// </summary>
        public MergeSessionInfo(Site.Site museSite, IBEMergeController.IBEMergeReason reason, IMergeHost mergeHost, MuseSiteExportPreferences prefs, string domain, string folder, string server, string username, string password, string bcSiteID, bool rememberAltBCCreds, string adobeID, Action<IBEMergeController.IBEMergeResultStatus> onComplete)
        {
            this.site = museSite;
            this.reason = reason;
            this.host = mergeHost;
            this.prefs = prefs;
            this.domain = domain;
            this.folder = folder;
            this.server = server;
            this.userName = username;
            this.password = password;
            this.bcSiteID = bcSiteID;
            this.rememberAltBCCreds = rememberAltBCCreds;
            this.adobeID = adobeID;
            this.onComplete = onComplete;
            this.mShouldUpdateTimestamp = true;

            UsedMergeAll = false;
            MissingItemCount = AcceptedBlockLinksCount = RejectedBlockLinksCount = AcceptedTextLinkAddModCount =
                RejectedTextLinkAddModCount = AcceptedTextLinkRemoveCount = RejectedTextLinkRemoveCount = 0;
            AcceptedOpsLog = new List<string>();
            OpTypeLog = new List<string>();
            TextOpsLog = new List<string>();
        }

        /// <summary>
        /// This FTP-style overload supplies no Business Catalyst site ID or Adobe ID, and sets
        /// rememberAltBCCreds to false.
        /// </summary>
        public MergeSessionInfo(Site.Site museSite, IBEMergeController.IBEMergeReason reason, IMergeHost mergeHost, MuseSiteExportPreferences prefs, string domain, string folder, string server, string username, string password, Action<IBEMergeController.IBEMergeResultStatus> onComplete) :
            this(museSite, reason, mergeHost, prefs, domain, folder, server, username, password, null, false, null, onComplete) { }

        /// <summary>
        /// This Business Catalyst overload passes null for domain, server, user name and password.
        /// </summary>
        public MergeSessionInfo(Site.Site museSite, IBEMergeController.IBEMergeReason reason, IMergeHost mergeHost, MuseSiteExportPreferences prefs, string folder, string bcSiteID, bool rememberAltBCCreds, string adobeID, Action<IBEMergeController.IBEMergeResultStatus> onComplete) :
            this(museSite, reason, mergeHost, prefs, null, folder, null, null, null, bcSiteID, rememberAltBCCreds, adobeID, onComplete) { }

        /// <summary>
        /// Server, user name and password are always replaced with the site's FTP settings. Folder
        /// is filled from the preferences only when it is still null, so a folder given to the
        /// constructor is kept. This requires site and prefs to be non-null.
        /// </summary>
        public void PopulateFields()
        { 
            this.server = this.site.FTPServer;
    		this.userName = this.site.FTPUsername;
    		this.password = this.site.FTPPassword;
    		if (this.folder == null)
            {
                this.folder = this.prefs.ftpRemoteDir;
            }
        }

        public Site.Site site { get; private set; }
        public IBEMergeController.IBEMergeReason reason { get; private set; }

        public IMergeHost host { get; private set; }
        public virtual MuseSiteExportPreferences prefs { get; private set; }

        // Legacy FTP fields
        public virtual string domain { get; private set; }
        public virtual string server { get; private set; }
        public virtual string folder { get; private set; }
        public virtual string userName { get; private set; }
        public virtual string password { get; private set; }

        // Business Catalyst fields
        public virtual string bcSiteID{ get; private set; }
        public virtual bool rememberAltBCCreds { get; private set; }
        public virtual string adobeID { get; private set; }

        public Action<IBEMergeController.IBEMergeResultStatus> onComplete { get; private set; }

        public double lastSyncTime { get; set; }

        public int modifiedFilesCount { get; private set; }
        public IList<string> modifiedFiles 
        {
            get
            {
                return mModifiedFiles;
            }
            
            set
            {
                mModifiedFiles = value;
                // The count is taken when the list is assigned, so items added to the list later
                // do not change modifiedFilesCount; assigning null gives 0.
                modifiedFilesCount = (value != null) ? value.Count : 0;
            }
        }
        public XDocument manifest { get; set; }
        public int[] version { get; set; }

        public IBEMergeTreeGenerator.IBEFeatureFlags siteFlags { get; set; }
        public IList<IIBEMergeFile> dataProvider { get; set; }

        public Obj mergedAssetFolder 
        { 
            get 
            {
                // The folder is looked up once and cached. If the lookup returns null, it is tried
                // again on the next access.
                if (mMergedAssetFolder == null)
                {
                    mMergedAssetFolder = ICEUtils.getMergedAssetFolder(site.asSite);
                }

                return mMergedAssetFolder;
            }
        }

        public bool canceled { get; set; }

        public Obj backupMergedAssetFolder
        {
            get
            {
                if (mBackupMergedAssetFolder == null)
                {
                    // Reading this property also triggers the lazy lookup of mergedAssetFolder,
                    // because the backup folder is derived from it.
                    mBackupMergedAssetFolder = ICEUtils.getMergedAssetBackupFolder(mergedAssetFolder);
                }

                return mBackupMergedAssetFolder;
            }
        }

        private IList<string> mModifiedFiles;
        private Obj mMergedAssetFolder;
        private Obj mBackupMergedAssetFolder;

        public ICEMergeDownloadQueue asQueue
        {
            get
            {
                // The first access creates the error list, the three callbacks and the
                // ActionScript queue, which uses the host's base URL. Later accesses reuse them.
                if (mASQueue == null)
                {
                    mFileDownloadErrors = new List<string>();

                    // Each file added to the queue raises the download total, and each completed
                    // download raises the done count. For example, 4 queued and 3 completed gives
                    // 75% downloaded.
                    mFileAddedToQueueFn = new Callback((System.Action)(() => UpdateCounters(deltaTotalDownloads: 1)));
                    mFileDownloadCompleteFn = new Callback((System.Action)(() => UpdateCounters(deltaFilesDownloaded: 1)));
                    // A failed file is recorded and still counted as downloaded, so download
                    // progress can reach 100% even when some downloads fail.
                    mFileDownloadErrorFn = new Callback((System.Action<string>)((filename) => { mFileDownloadErrors.Add(filename); UpdateCounters(deltaFilesDownloaded: 1); }));                    

                    mASQueue = new ICEMergeDownloadQueue(Obj.Create(ICEMergeDownloadQueue.GetASClass(), host.GetBaseURL(), mFileAddedToQueueFn, mFileDownloadCompleteFn, mFileDownloadErrorFn));
                }

                return mASQueue;
            }
        }

        public void ShutdownMergeQueue(Action onComplete)
        {
            // If the queue was never created there are no callbacks to dispose, so completion is
            // reported at once.
            if (mASQueue == null)
            {
                onComplete();
                return;
            }

            // The shutdown action must dispose its own Callback wrapper, so the variable is
            // declared before the lambda that captures it and assigned afterwards.
            Callback onShutdown = null;

            Action shutdown = () =>
                              {
                                  mFileAddedToQueueFn.Dispose();
                                  mFileAddedToQueueFn = null;
                                  
                                  mFileDownloadCompleteFn.Dispose();
                                  mFileDownloadCompleteFn = null;

                                  mFileDownloadErrorFn.Dispose();
                                  mFileDownloadErrorFn = null;

                                  onShutdown.Dispose();

                                  onComplete();
                              };
            onShutdown = new Callback(shutdown);

            // The queue calls onShutdown only after it has finished its work. Only then are the
            // three queue callbacks disposed and the caller's onComplete run.
            mASQueue.CloseWhenComplete(onShutdown);
        }

        public bool ShouldUpdateTimestamp 
        { 
            get
            {
                // The flag is read and written under its own lock, separate from counterLock.
                lock (shouldUpdateTimestampLock)
                {
                    return mShouldUpdateTimestamp;
                }
            }

            set
            {
                lock (shouldUpdateTimestampLock)
                {
                    mShouldUpdateTimestamp = value;
                }
            }
        }

        /// <summary>
        /// These stages are reported in order in the Status of the progress event.
        /// </summary>
        public enum MergeProgressStatus
        {
            Begin = 0,
            ParsingComplete,
            MergingComplete,
            Complete
        }

        /// <summary>
        /// An immutable snapshot of progress, built inside DispatchMergeEvent while counterLock is
        /// held.
        /// </summary>
        public class MergeProgressEventArgs : EventArgs
        {
            public MergeProgressEventArgs(
                MergeProgressStatus status,
                int accepted, 
                int rejected, 
                double pctParseComplete,
                double pctMergeComplete,
                double pctDownloadComplete,
                string message)
            {
                Status = status;
                AcceptedCount = accepted;
                RejectedCount = rejected;
                PctParsingComplete = pctParseComplete;
                PctMergingComplete = pctMergeComplete;
                PctDownloadingComplete = pctDownloadComplete;
                Message = message;
            }

            public MergeProgressStatus Status { get; private set; }

            public int AcceptedCount { get; private set; }
            public int RejectedCount { get; private set; }

            public double PctParsingComplete { get; private set; }
            public double PctMergingComplete { get; private set; }
            public double PctDownloadingComplete { get; private set; }

            public string Message { get; private set; }
        }

        public event EventHandler<MergeProgressEventArgs> RaiseMergeProgressEvent;

        private ICEMergeDownloadQueue mASQueue;

        private Callback mFileAddedToQueueFn;
        private Callback mFileDownloadCompleteFn;
        private Callback mFileDownloadErrorFn;

        /// <summary>
        /// Filenames of failed downloads, filled by the error callback. The list exists only once
        /// asQueue has been accessed.
        /// </summary>
        private IList<string> mFileDownloadErrors;

        private bool mShouldUpdateTimestamp;

        private object shouldUpdateTimestampLock = new object();

        private int mAcceptedCount;
        private int mRejectedCount;
        private int mPagesParsedCount;
        private int mTotalPagesCount;
        private int mSyncStepsCompleted;
        private int mSyncStepsTotal;
        private int mFilesDownloaded;
        private int mTotalFiles;
        private MergeProgressStatus mMergeStatus;
        private string mMergeMessage;

        private object counterLock = new object();

        /// <summary>
        /// Every delta defaults to 0, so a caller names only the counters it changes, for example
        /// UpdateCounters(deltaAccepted: 1). Every call raises the progress event while still
        /// holding counterLock. Handlers therefore run synchronously on the calling thread with a
        /// consistent snapshot, and other counter updates wait until they return.
        /// </summary>
        public void UpdateCounters(int deltaAccepted = 0, int deltaRejected = 0, int deltaPagesParsed = 0, int deltaTotalPages = 0, 
            int deltaSyncStepsCompleted = 0, int deltaSyncStepsTotal = 0, int deltaFilesDownloaded = 0, int deltaTotalDownloads = 0)
        {
            lock (counterLock)
            {
                mAcceptedCount += deltaAccepted;
                mRejectedCount += deltaRejected;
                mPagesParsedCount += deltaPagesParsed;
                mTotalPagesCount += deltaTotalPages;
                mSyncStepsCompleted += deltaSyncStepsCompleted;
                mSyncStepsTotal += deltaSyncStepsTotal;
                mFilesDownloaded += deltaFilesDownloaded;
                mTotalFiles += deltaTotalDownloads;

                DispatchMergeEvent();
            }
        }

        public void UpdateMergeMessage(string newMergeMessage)
        {
            lock(counterLock)
            {
                mMergeMessage = newMergeMessage;

                DispatchMergeEvent();
            }
        }

        public void GetCurrentProgress(out int accepted, out int rejected, out double pctParseComplete, out double pctMergeComplete, out double pctDownloadComplete)
        {
            // This takes the same lock as the updates, so the five values all come from one
            // moment.
            lock (counterLock)
            {
                accepted = mAcceptedCount;
                rejected = mRejectedCount;
                pctParseComplete = CalculatePercentage(mPagesParsedCount, mTotalPagesCount);
                pctMergeComplete = CalculatePercentage(mSyncStepsCompleted, mSyncStepsTotal);
                pctDownloadComplete = CalculatePercentage(mFilesDownloaded, mTotalFiles);
            }
        }

        public void GetCurrentMessage(out string msg)
        {
            msg = mMergeMessage;
        }

        public void UpdateMergeProgressStatus(MergeProgressStatus newStatus)
        {
            lock(counterLock)
            {
                mMergeStatus = newStatus;

                DispatchMergeEvent();
            }
        }

        private void DispatchMergeEvent()
        {
            // The delegate is copied to a local variable so an unsubscribe between the null check
            // and the call cannot leave a null handler to invoke. Callers hold counterLock.
            EventHandler<MergeProgressEventArgs> handler = RaiseMergeProgressEvent;

            if (handler != null)
            {
                handler(this, new MergeProgressEventArgs(mMergeStatus, 
                    mAcceptedCount, 
                    mRejectedCount,
                    CalculatePercentage(mPagesParsedCount, mTotalPagesCount),
                    CalculatePercentage(mSyncStepsCompleted, mSyncStepsTotal),
                    CalculatePercentage(mFilesDownloaded, mTotalFiles),
                    mMergeMessage));
            }
        }

        private double CalculatePercentage(int count, int total)
        {
            // A total of zero, for example before any pages are counted, reports 0 instead of
            // dividing by zero.
            if (total == 0)
            {
                return 0.0;
            }

            // For example, 3 of 12 pages parsed gives 100.0 * 3 / 12 = 25.0.
            return 100.0 * (double)count / (double)total;
        }
        
        /// <summary>
        /// These tallies and logs are set directly by callers. They take no lock and are not part
        /// of the progress event.
        /// </summary>
        public bool UsedMergeAll
        {
            get;
            set;
        }
        public int MissingItemCount
        {
            get;
            set;
        }
        public int AcceptedBlockLinksCount
        {
            get;
            set;
        }
        public int RejectedBlockLinksCount
        {
            get;
            set;
        }
        public int AcceptedTextLinkAddModCount
        {
            get;
            set;
        }
        public int RejectedTextLinkAddModCount
        {
            get;
            set;
        }
        public int AcceptedTextLinkRemoveCount
        {
            get;
            set;
        }
        public int RejectedTextLinkRemoveCount
        {
            get;
            set;
        }
        /// <summary>
        /// Each log is created empty by the main constructor and cannot be replaced, so callers
        /// append to the existing list.
        /// </summary>
        public IList<string> AcceptedOpsLog 
        { 
            get; 
            private set; 
        }
        public IList<string> OpTypeLog 
        { 
            get; 
            private set; 
        }
        public IList<string> TextOpsLog
        {
            get;
            private set;
        }
    }
}
