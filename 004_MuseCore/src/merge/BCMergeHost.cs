/*
 * Connects a merge session to a remote web host through the BCAPI client and its site manager.
 * Setup must run first: it fixes the target site ID, the remote folder and the login options that
 * the other calls read from fields. Login runs in two stages: LoginGeneric signs the account in,
 * and LoginSite then opens the chosen site. After that, the manifest, the log and page files are
 * fetched by path, and each BCAPI status is mapped to an IBEMergeResult passed to a callback. URL
 * building, sync timestamps and logging parameters all use the site ID and folder kept by Setup.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.importExport.bcdotnet;
using AS.com.adobe.muse.importExport.html.site;
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.pash.ape;
using BCAPI;
using Common;
using MuseCore.utils;
using Status = BCAPI.BCAPI.Status;
using BCAPIStatus = BCAPI.BCAPI.BCAPIStatus;

namespace MuseCore.merge
{
    public class BCMergeHost : IMergeHost
    {
        /// <summary>
        /// The local site; only its asSite is used here, as the key for the sync timestamp.
        /// </summary>
        protected Site.Site mMuseSite;
        /// <summary>
        /// The ID of the target site chosen in Setup; every file, URL and login call goes through
        /// it.
        /// </summary>
        protected string mBCSiteID;
        protected string mRemoteDir;
        /// <summary>
        /// Set in Setup and exposed through targetChanged.
        /// </summary>
        protected bool mTargetChanged;
        protected string mAdobeID;
        protected bool mRememberAltBCCreds;
        protected BCAPI.BCAPI mBCAPI;
        protected IMSManager mIMS;
        protected BCAPISiteManager mSiteMgr;
        protected APEKeychain mKeychain;
        protected bool mIsSetup;

        /**
	     * Constructor.
	     */
        public BCMergeHost(Site.Site museSite, BCAPI.BCAPI bcapi,
            IMSManager ims, BCAPISiteManager siteMgr, APEKeychain keychain)
        {
            mMuseSite = museSite;
            mBCAPI = bcapi;
            mIMS = ims;
            mSiteMgr = siteMgr;
            mKeychain = keychain;
        }

        public void Setup(MergeSessionInfo info)
        {
            // The preferences may be missing, so site stays null and only info.bcSiteID can supply
            // the ID.
            var site = ((info.prefs != null) ? info.prefs.prefsBCSite : null);
            BCAPISite siteInfo = null;

            // Get the site ID
            if (!string.IsNullOrWhiteSpace(info.bcSiteID))
            {
                siteInfo = mSiteMgr.GetSite(info.bcSiteID);
            }
            // The ID passed in info wins; the site from the preferences is used only when that ID
            // is blank or the site manager finds no site for it.
            if ((siteInfo == null) && (site != null))
            {
                siteInfo = mSiteMgr.GetSite(site.id);
            }
            mBCSiteID = siteInfo.id;

            // True only when a non-blank ID was passed in, a site is stored in the preferences,
            // and the two IDs differ. For example, prefs "A" with info "B" gives true; prefs "A"
            // with a blank info ID gives false.
            mTargetChanged = (!string.IsNullOrWhiteSpace(info.bcSiteID)) && (site != null) && (site.id != info.bcSiteID);

            // info.folder wins unless it is null, so an empty folder is kept as it is; the folder
            // from the preferences is the fallback.
            mRemoteDir = ExportUtils.PostProcessRemoteDir(
                (info.folder == null && info.prefs != null) ?
                info.prefs.remoteDir : info.folder);

            mRememberAltBCCreds = info.rememberAltBCCreds;
            mAdobeID = info.adobeID;
            mIsSetup = true;
        }

        /// <summary>
        /// Tries in order: an existing session, then remembered keychain credentials, then the IMS
        /// token. An existing session and the final Failure call onComplete at once on the caller's
        /// thread; the two sign-in paths run on the thread pool and invoke onComplete on scheduler.
        /// </summary>
        public void LoginGeneric(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Native.idleScheduler;
            }

            if (mBCAPI.isSignedIn)
            {
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK));
                return;
            }

            string creds_name = null;
            string creds_pswd = null;
            // The keychain is read only when the user chose to remember credentials; otherwise
            // creds_name stays null and control falls through to the IMS branch.
            if (mRememberAltBCCreds)
            {
                mKeychain.GetBCCredentials(out creds_name, out creds_pswd);
            }
            if (!string.IsNullOrEmpty(creds_name))
            {
                Task.Factory
                    .StartNew(() => mBCAPI.SignIn(creds_name, creds_pswd), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                    .ContinueWith((asyncResult) =>
                    {
                        IBEMergeResult result;
                        var bcapiresult = asyncResult.Result;
                        if (bcapiresult.status == Status.STATUS_OK)
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK, bcapiresult.status, bcapiresult.subStatus);
                        }
                        else if ((int)bcapiresult.subStatus == 101004)
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.InvalidLogin, bcapiresult.status, bcapiresult.subStatus);
                        }
                        else if (bcapiresult.status == BCAPI.BCAPI.Status.STATUS_NO_RESPONSE)
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError);
                        }
                        else
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, bcapiresult.status, bcapiresult.subStatus);
                        }
                         
                        onComplete(result);
                    }, scheduler);
            }
            else if (!string.IsNullOrEmpty(mAdobeID))
            {
                Task.Factory
                    .StartNew(() => LogInViaIMS(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                    .ContinueWith((asyncResult) =>
                    {
                        IBEMergeResult result;
                        var bcapiresult = asyncResult.Result;
                        if (bcapiresult.status == Status.STATUS_OK)
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK, bcapiresult.status, bcapiresult.subStatus);
                        }
                        else if (bcapiresult.status == BCAPI.BCAPI.Status.STATUS_NO_RESPONSE)
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError);
                        }
                        else
                        {
                            result = new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, bcapiresult.status, bcapiresult.subStatus);
                        }

                        onComplete(result);
                    }, scheduler);
            }
            else
            {
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure));
            }
        }

        /// <summary>
        /// Turns the IMS token result into a BCAPIStatus so that LoginGeneric can map both sign-in
        /// paths the same way.
        /// </summary>
        private BCAPIStatus LogInViaIMS()
        {
            BCAPIStatus bcapiresult = null;

            // bcapiresult is read as soon as GetIMSToken returns, so the value returned is
            // whatever the delegate had set by then, or null if it had not yet run.
            mIMS.GetIMSToken(delegate(IMS_STATUS imsStatus, string token, string id)
            {
                if (imsStatus == IMS_STATUS.IMS_SUCCESS)
                {
                    bcapiresult = mBCAPI.SignInIMSToken(token, id);
                }
                else if (imsStatus == IMS_STATUS.IMS_ERROR_SUBS_NO_SUB)
                {
                    bcapiresult = new BCAPIStatus(Status.STATUS_UNAUTHORIZED, Status.SUBSTATUS_IMS_TOKEN_NOT_AVAILABLE);
                }
                else if (imsStatus == IMS_STATUS.IMS_ERROR_USER_DATA_NOT_PRESENT)
                {
                    bcapiresult = new BCAPIStatus(Status.STATUS_UNAUTHORIZED, Status.STATUS_NO_RESPONSE);
                }
                else if (imsStatus == IMS_STATUS.MUSE_IMS_NOACCT)
                {
                    // Reporting STATUS_NO_RESPONSE here makes LoginGeneric report a
                    // ConnectionError when there is no account.
                    bcapiresult = new BCAPIStatus(Status.STATUS_NO_RESPONSE, Status.STATUS_NO_RESPONSE);
                }
                else
                {
                    bcapiresult = new BCAPIStatus(Status.STATUS_UNAUTHORIZED, Status.SUBSTATUS_INVALID_TOKEN);
                }
            }, true, false);

            return bcapiresult;
        }

        /// <summary>
        /// Only the site chosen in Setup is opened; a site that is already logged in reports OK at
        /// once without going through scheduler.
        /// </summary>
        public void LoginSite(Action<IBEMergeResult> onComplete, TaskScheduler scheduler = null)
        {
            if (mSiteMgr.GetSite(mBCSiteID).IsLoggedIn())
            {
                onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK));
                return;
            }

            mBCAPI.SignInToSite(delegate(Status status)
            {
                if (status == Status.STATUS_OK)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK));
                }
                else if ((int)status == 90000)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.InvalidLogin, status));
                }
                else if (status == BCAPI.BCAPI.Status.STATUS_NO_RESPONSE)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError));
                }
                else
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, status));
                }
            }, mBCSiteID, scheduler);
        }

        public void GetManifest(Action<IBEMergeResult, XDocument> onComplete, TaskScheduler scheduler = null)
        {
            // The manifest is read from the root-anchored remote folder, unlike LoadPageContent,
            // which takes its path as given.
            string fileName = FileUtils.ConcatPaths("/", mRemoteDir);
            fileName = FileUtils.ConcatPaths(fileName, SiteManifestHelper.kManifestFileName);

            mBCAPI.GetFile(mBCSiteID, fileName, (Status status, Status substatus, byte[] bytes) =>
            {
                if (status == BCAPI.BCAPI.Status.STATUS_OK)
                {
                    string responseContent = null;
                    if (bytes != null)
                    {
                        responseContent = System.Text.Encoding.UTF8.GetString(bytes);
                    }

                    // Empty or missing content reports OK with a null document, so the caller
                    // cannot tell an empty manifest from a missing one.
                    if (string.IsNullOrWhiteSpace(responseContent))
                    {
                        LogHelper("Manifest empty");
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), (XDocument)null);
                    }
                    else
                    {
                        XDocument manifestXML = null;
                        var code = IBEMergeResult.IBEMergeStatusCode.OK;
                        // A manifest that is not valid XML yields CannotParse with a null document
                        // instead of throwing from the callback.
                        try
                        {
                            manifestXML = XDocument.Parse(responseContent);
                        }
                        catch (XmlException e)
                        {
                            LogHelper("Cannot parse manifest: " + e.Message);
                            code = IBEMergeResult.IBEMergeStatusCode.CannotParse;
                        }

                        onComplete(new IBEMergeResult(code), manifestXML);
                    }
                }
                else if (status == BCAPI.BCAPI.Status.STATUS_NOT_FOUND ||
                    (status == BCAPI.BCAPI.Status.STATUS_BAD_REQUEST && 
                        (substatus == Status.SUBSTATUS_CANT_FIND_FOLDER || 
                        substatus == Status.SUBSTATUS_FILE_NOT_FOUND ||
                        substatus == Status.SUBSTATUS_NOT_A_FILE ||
                        substatus == Status.SUBSTATUS_PATH_NOT_FOUND)))
                {
                    LogHelper("Manifest not found");
                    // A missing manifest is treated like an empty one
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK, status, substatus), (XDocument)null);
                }
                else if (status == BCAPI.BCAPI.Status.STATUS_NO_RESPONSE)
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError), (XDocument)null);
                }
                else
                {
                    onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure, status, substatus), (XDocument)null);
                }
            }, scheduler);
        }

        /// <summary>
        /// A log file that is not there is not an error: a Failure whose specificCode equals
        /// STATUS_NOT_FOUND becomes OK with empty text, and every other result is passed on
        /// unchanged.
        /// </summary>
        public void GetIBELog(Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null)
        {
            LoadPageContent("ibe_log.xml",
                (IBEMergeResult result, string fileContent) =>
                {
                    if (result.code == IBEMergeResult.IBEMergeStatusCode.Failure &&
                        result.specificCode == (int)Status.STATUS_NOT_FOUND)
                    {
                        // Missing log file, that's OK
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK), string.Empty);
                    }
                    else
                    {
                        onComplete(result, fileContent);
                    } 
                }, scheduler);
        }

        /// <summary>
        /// pageID is passed straight to GetFile as the path, without the remote folder. On success
        /// the bytes are read as UTF-8, and null bytes give an empty string; on any error the
        /// content is null.
        /// </summary>
        public void LoadPageContent(string pageID, Action<IBEMergeResult, string> onComplete, TaskScheduler scheduler = null)
        {
            mBCAPI.GetFile(mBCSiteID, pageID,
                (Status status, Status substatus, byte[] bytes) =>
                {
                    if (status == BCAPI.BCAPI.Status.STATUS_OK)
                    {
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.OK),
                                    (bytes != null) ? System.Text.Encoding.UTF8.GetString(bytes) : string.Empty);
                    }
                    else if (status == BCAPI.BCAPI.Status.STATUS_NO_RESPONSE)
                    {
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.ConnectionError), null);
                    }
                    else
                    {
                        onComplete(new IBEMergeResult(IBEMergeResult.IBEMergeStatusCode.Failure,
                            status, substatus), null);
                    }
                }, scheduler);
        }

        /// <summary>
        /// Every code is resumable except 90000, the status that LoginSite maps to InvalidLogin.
        /// </summary>
        public bool IsErrorResumable(int code)
        {
            return code != 90000;
        }

        public void Cleanup()
        {
            // nothing needed
            return;
        }

        public string GetBaseURL()
        {
            BCAPISite site = mSiteMgr.GetSite(mBCSiteID);
            return site.defaultURL;
        }

        /// <summary>
        /// With a page, the site's storageURL prefix and one leading slash are stripped before the
        /// rest is joined to defaultURL. For example, storageURL + "/x.html" becomes "x.html".
        /// Without a page, the remote folder is used instead.
        /// </summary>
        public string GetURLForBrowsing(string pageID = null)
        {
            BCAPISite site = mSiteMgr.GetSite(mBCSiteID);
            string relURL = "";
            if (!string.IsNullOrWhiteSpace(pageID))
            {
                if (!string.IsNullOrEmpty(site.storageURL) && pageID.StartsWith(site.storageURL))
                {
                    relURL = pageID.Substring(site.storageURL.Length);
                }
                else
                {
                    relURL = pageID;
                }
                if (relURL.StartsWith("/"))
                {
                    relURL = relURL.Substring(1);
                }
            }
            else
            {
                relURL = mRemoteDir;
            }

            // This check ignores case, so content holder paths give null in any casing;
            // includeFileNotInManifest below compares with case.
            if (relURL.StartsWith("_System/ContentHolders", true, null))
            {
                return null; // No point in opening this URL
            }
            return FileUtils.ConcatPaths(site.defaultURL, relURL);
        }

		/// <summary>
		/// Get and Set pass the same site, site ID and remote folder, so both depend on Setup
		/// having set those fields.
		/// </summary>
		public double GetMergeSyncTimestamp()
		{
			return ICESyncInfo.GetICESyncTimestamp(mMuseSite.asSite, mBCSiteID, mRemoteDir);
		}

		public void SetMergeSyncTimestamp(double timestamp)
		{
			ICESyncInfo.SetICESyncTimestamp(mMuseSite.asSite, timestamp, mBCSiteID, mRemoteDir);
		}

        public bool targetChanged
        {
            get { return mTargetChanged; }
        }

        /// <summary>
        /// Returns true for paths under _System/ContentHolders, so these files are handled even
        /// though they are not in the manifest; the match is case-sensitive.
        /// </summary>
        public bool includeFileNotInManifest(string fileName)
        {
            // Special case for content holders XML files; these are not part of the exported manifest.
            return fileName.StartsWith("_System/ContentHolders");
        }

        private void LogHelper(string msg)
        {
            Trace.WriteLine("BCMergeHost: " + msg, "IBEMerge");
        }

        /// <summary>
        /// Tags log entries with the host type, the site ID and the remote folder chosen in Setup.
        /// </summary>
        public void addLoggingInfo(AwsS3Logger logger)
        {
            logger.AddParams("exportTarget", "BC");
            logger.AddParams("webhost", mBCSiteID);
            logger.AddParams("remoteDir", mRemoteDir);
        }

    }
}
