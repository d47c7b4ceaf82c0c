/*
 * Implements the merge host over FTP. Setup resolves the domain and credentials from the session
 * info or the prefs, LoginGeneric logs in, LoginSite checks for the remote folder and changes into
 * it, and GetManifest, GetIBELog and LoadPageContent then download files through GetFile. Every
 * network call runs on the default thread pool, and its continuation maps the FTPResult to an
 * IBEMergeResult on the caller's scheduler, or Native.idleScheduler when none is given. Setup has
 * to run before login because the login reads the fields it fills. Cleanup closes the connection
 * only when LoginGeneric started a login itself.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Diagnostics;
using Common;
using MuseCore.Site;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.importExport.html.site;
using AS.com.adobe.muse.pageitem.text.ICE;
using MuseCore.utils;

namespace MuseCore.merge
{
    public class FTPMergeHost : IMergeHost
    {
        /// <summary>
        /// GetFile reports this code in place of the server response whenever curl could not
        /// connect, so the callbacks check a single value for connection failure, and
        /// IsErrorResumable keys on it as well.
        /// </summary>
        private const int kConnectionFailedCode = 91016;
        private const int kFileNotFoundCode = 91023;
        /// <summary>
        /// 550 is the standard FTP reply for a file that is unavailable; together with
        /// kFileNotFoundCode it marks a missing file rather than a hard error.
        /// </summary>
        private const int kFileUnavailableCode = 550;
        private const string kIBELogFileName = "ibe_log.xml";

        protected Site.Site mSite;
        protected IFTP mFTP;
        protected string mServer;
        protected string mFolder;
        protected string mUserName;
        protected string mPassword;
        /// <summary>
        /// Returned as the base and browsing URL; the timestamp variant below is the key for the
        /// ICE sync timestamp.
        /// </summary>
        protected string mNormalizedDomain;
        protected string mNormalizedDomainForTimestamp;
        protected string mFTPMode;

        /// <summary>
        /// Set by LoginGeneric just before it attempts a login, and cleared by Cleanup after
        /// closing.
        /// </summary>
        protected bool mCloseFTP;
        protected bool mIsSetup;

		/// <summary>
		/// Only stores the references; the credentials, domain and mode stay unset until Setup
		/// runs.
		/// </summary>
		public FTPMergeHost(Site.Site site, IFTP ftp)
        {
            mSite = site;
            mFTP = ftp;
		}

		public void Setup(MergeSessionInfo info)
		{
            // An explicit info.domain wins, and prefs.domainName is used only when info.domain is
            // null or whitespace; for example, info.domain "" with prefs.domainName "x.com"
            // normalizes "x.com".
            mNormalizedDomain = info.domain;
            if (string.IsNullOrWhiteSpace(info.domain) && info.prefs != null)
            {
                mNormalizedDomain = info.prefs.domainName;
            }
            mNormalizedDomain = ExportUtils.NormalizeDomainName(mNormalizedDomain);
            mNormalizedDomainForTimestamp = ExportUtils.NormalizeDomainNameForTimestamp(mNormalizedDomain);
            // True only for a non-blank info.domain that differs from the prefs domain; for
            // example, "a.com" against "b.com" gives true, and a blank info.domain always gives
            // false.
            targetChanged = !string.IsNullOrWhiteSpace(info.domain) && info.prefs != null &&
                            info.prefs.domainName != info.domain;

            // A non-blank server in the session info wins, and all four values are then copied
            // from it, even if some are blank. Otherwise the prefs must load their credentials
            // through GetFTPCredentials before the other* fields are read. With neither source,
            // the fields keep their earlier values.
            if (!String.IsNullOrWhiteSpace(info.server))
            {
                mServer = info.server;
                mFolder = info.folder;
                mUserName = info.userName;
                mPassword = info.password;
            }
            else if (info.prefs != null) 
            {
                info.prefs.GetFTPCredentials();
                mServer = info.prefs.otherServer;
                mFolder = info.prefs.ftpRemoteDir;
                mUserName = info.prefs.otherUsername;
                mPassword = info.prefs.otherPassword;
            }
            if (info.prefs != null) 
            {
                // The mode comes only from the prefs; without prefs it stays as it was.
                mFTPMode = info.prefs.ftpMode;
            }

            mIsSetup = true;
		}

        public void LoginGeneric(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null)
		{
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            // Missing credentials fail at once with InvalidLogin, without a network round trip,
            // and onComplete runs synchronously before the method returns.
            if (!HasCredentials(mServer, mUserName, mPassword))
            {
                LogHelper("LoginGeneric failed - server, user, or password was null/whitespace");
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.InvalidLogin));
                return;
            }

            // An existing login is reported as OK and mCloseFTP is left untouched, so this path
            // does not make Cleanup close the connection.
            if (mFTP.isLoggedIn)
            {
                LogHelper("LoginGeneric: Already logged in");
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK));
                return;
            }

            // Set before the attempt, so Cleanup also closes a connection whose login fails.
            this.mCloseFTP = true;

            // Any mode other than exactly "EPSV", including null, selects PASV.
            mFTP.SetServer(mServer, (mFTPMode == "EPSV") ? FTP.FTPMode.EPSV : FTP.FTPMode.PASV);

            // Background task
            Task.Factory.StartNew(() => mFTP.Login(mUserName, mPassword), System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(asyncResult =>
            {
                // If Login threw, reading Result throws an AggregateException here. The order of
                // checks matters: success carries the server response, a curl connect failure is
                // checked before any response code, and 530 (the FTP reply for not logged in) or
                // 91017 become InvalidLogin.
                FTPResult ftpResult = asyncResult.Result;
                IBEMergeResult mergeResult;
                if (ftpResult.isOK)
				{
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK, (int)ftpResult.ftpResponse);
                }
                else if (ftpResult.curlErrorCode == CURLErrorCode.COULDNT_CONNECT)
                {
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError);
                }
                else if ((int)ftpResult.ftpResponse == 91017 || (int)ftpResult.ftpResponse == 530) 
                {
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.InvalidLogin, (int)ftpResult.ftpResponse);
                }
				else
				{
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)ftpResult.ftpResponse);
                }

                onComplete(mergeResult);
            }, scheduler);
		}

		public void LoginSite(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            // With no folder the session stays in the login directory, and OK is reported
            // synchronously without touching the server.
            if (string.IsNullOrWhiteSpace(mFolder))
            {
                LogHelper("Login site, no folder: " + mFolder);
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK));
                return;
            }

            // DirectoryExists writes its out argument into this captured local, and the
            // continuation reads it only after that call has returned.
            bool exists = false;
            Task.Factory.StartNew(() => mFTP.DirectoryExists(mFolder, out exists, false), System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(asyncResult =>
            {
                FTPResult ftpResult = asyncResult.Result;
                IBEMergeResult mergeResult;
                if (ftpResult.isOK)
				{
                    if (exists)
					{
                        // ChangeDirectory calls onComplete itself, so the return prevents a second
                        // callback.
                        ChangeDirectory(onComplete, scheduler);
                        return;
                    }
                    // The lookup succeeded but found no folder, which is reported apart from a
                    // failed request.
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.FolderDoesNotExist, (int)ftpResult.ftpResponse);
                }
                else if (ftpResult.curlErrorCode == CURLErrorCode.COULDNT_CONNECT)
                {
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError);
                }
				else
				{
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)ftpResult.ftpResponse);
                }

                onComplete(mergeResult);
            }, scheduler);
        }

        /// <summary>
        /// Maps results the way LoginSite does, but has no FolderDoesNotExist case; a
        /// change-directory error that is not a connect failure becomes Failure with the server
        /// code.
        /// </summary>
        private void ChangeDirectory(Action<IBEMergeResult> onComplete, TaskScheduler scheduler)
		{
            // Switch FTP into the correct directory if needed
            Task.Factory.StartNew(() => mFTP.ChangeDirectory(mFolder), System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(asyncResult =>
            {
                FTPResult ftpResult = asyncResult.Result;
                IBEMergeResult mergeResult;

                if (ftpResult.isOK)
				{
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK);
                }
                else if (ftpResult.curlErrorCode == CURLErrorCode.COULDNT_CONNECT)
                {
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError);
                }
                else
                {
                    mergeResult = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)ftpResult.ftpResponse);
                }

                onComplete(mergeResult);
            }, scheduler);
		}

		public void GetManifest(Action<IBEMergeResult, XDocument> onComplete, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            // Hard-coded file name, since both export / merge should always be using this file
            GetFile(SiteManifestHelper.kManifestFileName, (isOK, code, fileContent) =>
            {
                // On success the outcomes are: blank content gives OK with a null document (a
                // fresh site), invalid XML gives CannotParse with a null document, and anything
                // else gives OK with the parsed document.
                if (isOK)
                {
                    // If there is no content, treat this as a fresh site
                    if (string.IsNullOrWhiteSpace(fileContent))
                    {
						LogHelper("Manifest empty");
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), null);
                        return;
                    }

                    // Stays null when parsing throws, so the callback never receives a partial
                    // document.
                    XDocument document = null;
                    IBEMergeResult.IBEMergeStatusCode mergeStatus = IBEMergeResult.IBEMergeStatusCode.OK;
                    try
                    {
                        document = XDocument.Parse(fileContent);
                    }
                    catch (System.Xml.XmlException ex)
                    {
						LogHelper("Cannot parse manifest: " + ex.Message);
                        mergeStatus = IBEMergeResult.IBEMergeStatusCode.CannotParse;
                    }

                    onComplete(new IBEMergeResult(mergeStatus), document);
                }
                else if ((int)code == kFileNotFoundCode || (int)code == kFileUnavailableCode)
                {
                    LogHelper("Manifest not found");
                    // We can't find a manifest, so treat this as a fresh site
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), null);
                }
                else if ((int)code == kConnectionFailedCode)
                {
                    // The merge code has a special check for connection failures, so make sure we keep this result
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError), null);
                }
                else
                {
                    // Just report an error with the error code and be done
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)code), null);
                }
            }, scheduler);
        }

		public void GetIBELog(Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null)
		{
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            // Hard-coded file name, since both export / merge should always be using this file
            GetFile(kIBELogFileName, (isOK, code, fileContent) =>
            {
                if (isOK)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), fileContent);
                }
                else if ((int)code == kFileNotFoundCode || (int)code == kFileUnavailableCode)
                {
                    // Log file doesn't exist, but we can just treat it like an "empty" log
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), String.Empty);
                }
                else if ((int)code == kConnectionFailedCode)
                {
                    // The merge code has a special check for connection failures, so make sure we keep this result
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError), null);
                }
                else
                {
                    // Just report an error with the error code and be done
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)code), null);
                }
            }, scheduler);
        }

		public void LoadPageContent(string pageID, Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null)
		{
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            // pageID is used as the remote file name, relative to the directory set by LoginSite.
            // Unlike the manifest and the log, a missing page falls through to Failure with the
            // server code.
            GetFile(pageID, (isOK, code, pageContent) =>
            {
                // IsNullOrEmpty is used here, so content made only of whitespace is still returned
                // as OK.
                if (isOK && string.IsNullOrEmpty(pageContent))
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.EmptyFile), null);
                    return;
                }

                if (isOK)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), pageContent);
                }
                else if ((int)code == kConnectionFailedCode)
                {
                    // The merge code has a special check for connection failures, so make sure we keep this result
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError), null);
                }
                else
                {
                    // Just report an error with the error code and be done
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, (int)code), null);
                }

            }, scheduler);
        }

        public bool IsErrorResumable(int code)
        {
            // Only connection failures count, and only while server, user and password are all
            // non-blank; an invalid login or a missing file is never resumable.
            return code == kConnectionFailedCode && HasCredentials(mServer, mUserName, mPassword);
        }

        public void Cleanup()
		{
            // The FTP object is closed, disposed if it implements IDisposable, and dropped.
            // Clearing mCloseFTP makes any later call do nothing.
            if (mFTP != null && mCloseFTP)
            {
                mFTP.Close();
                if (mFTP is IDisposable)
                {
                    ((IDisposable)mFTP).Dispose();
                }
                mFTP = null;
                mCloseFTP = false;
            }
        }

		public string GetBaseURL()
		{
            return mNormalizedDomain;
		}

        public string GetURLForBrowsing(string pageID = null)
        {
            if (pageID != null)
            {
                // ConcatPaths joins the page path onto the normalized domain; with no pageID the
                // bare domain is returned.
                return FileUtils.ConcatPaths(mNormalizedDomain, pageID);
            }
            return mNormalizedDomain;
        }

		public double GetMergeSyncTimestamp()
		{
            // The timestamp is stored on the site and keyed by the domain normalized for
            // timestamps, so GetMergeSyncTimestamp and SetMergeSyncTimestamp must use the same key
            // to meet.
            return ICESyncInfo.GetICESyncTimestamp(mSite.asSite, mNormalizedDomainForTimestamp, "");
        }

		public void SetMergeSyncTimestamp(double timestamp)
		{
            ICESyncInfo.SetICESyncTimestamp(mSite.asSite, timestamp, mNormalizedDomainForTimestamp, "");
        }

		/// <summary>
		/// Set only in Setup and false until Setup runs.
		/// </summary>
		public bool targetChanged
		{
			get;
			private set;
		}

        public bool includeFileNotInManifest(string fileName)
		{
            // The FTP host never includes files that are absent from the manifest.
            return false;
		}

        private bool HasCredentials(string server, string user, string pass)
        {
            return !string.IsNullOrWhiteSpace(server) && !string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(pass);
        }

        /// <summary>
        /// The download runs on the thread pool and the callback on the given scheduler. A curl
        /// connect failure replaces the server response with kConnectionFailedCode, and the content
        /// is decoded only on success, with null otherwise.
        /// </summary>
        private void GetFile(string filename, Action<bool, FTPServerCode, string> onComplete, TaskScheduler scheduler)
		{
            // Get the topLevel document
            Task.Factory.StartNew(() => mFTP.DownloadData(filename), System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(asyncResult =>
            {
                FTPResult ftpResult = asyncResult.Result;
                onComplete(ftpResult.isOK,
                           ftpResult.curlErrorCode == CURLErrorCode.COULDNT_CONNECT ? (FTPServerCode)kConnectionFailedCode : ftpResult.ftpResponse,
                           ftpResult.isOK ? ftpResult.GetStringData() : null);
            }, scheduler);
        }

        private void LogHelper(string msg)
		{
            Trace.WriteLine("FTPMergeHost: " + msg, "IBEMerge");
        }

		public void addLoggingInfo(AwsS3Logger logger)
        {
            // Only a hash of the user name is logged, and no password field is added.
            logger.AddParams("exportTarget", "FTP");
            logger.AddParams("webhost", mNormalizedDomain);
            logger.AddParams("ftphost", mServer);
            logger.AddParams("ftp_rootfolder", mFolder);
            logger.AddParams("userid", logger.ComputeUsernameSHA(mUserName));
		}
    }
}
