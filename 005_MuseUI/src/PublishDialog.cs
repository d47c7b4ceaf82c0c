/*
 * Publishes the front site to the hosting service. DoPublishDialog, the host's doPublishDialog callback,
 * runs the dialog modally and, when it ends with OK, hands the publish to the engine through
 * PublishProgressCSDialogProxy.InvokePublishDialogProxy. Once the dialog runs it signs in through
 * BCUtils.SignInAndCreatePartnerIfNecessary, then asks the service on a worker task for the account's sites,
 * its data centers and time zones and a free subdomain for the site's name; the continuation fills the popups
 * on Player.scheduler. A failed sign-in or query is shown with a link that asks again, and OK stays off. A
 * subdomain typed for a new site is checked with the service and reported when taken; a host directory that
 * is no folder path is reported. OK runs ExportUtils.PrePublishCheck (a Cancel there ends the dialog without a
 * publish), creates the new site on the service when New Site is chosen (the dialog stays open meanwhile and
 * closes through SimulateCloseOnOk), then saves the site, host directory and redirect kind in the site's
 * export preferences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.importExport.html;
using AS.com.adobe.muse.importExport.html.classes;
using AS.com.adobe.muse.importExport.html.ui;
using AS.com.adobe.muse.site.model;
using BCAPI;
using Common;
using Common.UI;
using Status = BCAPI.BCAPI.Status;

namespace MuseUI
{
    public class PublishDialog : EveDialogController
    {
        const string kSiteName = "pub_siteName";
        const string kPublishTo = "pub_publishTo";
        const string kPublishToItems = "pub_publishToItems";
        const string kSubdomain = "pub_subdomain";
        const string kDataCenter = "pub_dataCenter";
        const string kDataCenterItems = "pub_dataCenterItems";
        const string kTimeZone = "pub_timeZone";
        const string kTimeZoneItems = "pub_timeZoneItems";
        const string kShowOptions = "pub_showOptions";
        const string kHostDir = "pub_hostDir";
        const string kUpload = "pub_upload";
        const string kRedirect = "pub_redirect";
        const string kStatusMessage = "pub_statusMessage";
        const string kRequeryLink = "pub_requery";
        const string kOKButton = "okButton";
        const string kCancelButton = "cancelButton";
        const string kRequeryAction = "requery";

        /// <summary>
        /// Item 0 of the publish-to popup is a new site, item i the account's site i-1. Item 0 of the data
        /// center popup is the automatic choice. The upload popup lists modified files, then all files; the
        /// redirect popup the hosting service's redirect, then the JavaScript one.
        /// </summary>
        const int kNewSiteItem = 0;
        const int kAutomaticDataCenterItem = 0;
        const int kUploadModifiedFilesItem = 0;
        const int kJSRedirectItem = 1;

        MuseSite mSite;
        MuseSiteExportPreferences mPrefs;
        List<BCAPISite> mSites = new List<BCAPISite>();
        List<BCAPIDataCenter> mDataCenters = new List<BCAPIDataCenter>();
        List<BCAPITimeZone> mTimeZones = new List<BCAPITimeZone>();

        StaticText mStatusMessage = null;
        TextButton mOKButton = null;
        TextButton mCancelButton = null;

        /// <summary>
        /// Set once the sign-in and the queries succeeded; OK does nothing before.
        /// </summary>
        bool mQueried = false;
        /// <summary>
        /// The subdomain being checked with the service (null when none is), and whether the last one checked
        /// was taken.
        /// </summary>
        string mCheckingSubdomain = null;
        bool mSubdomainTaken = false;
        /// <summary>
        /// Set when the dialog ends, so that replies arriving later leave it alone.
        /// </summary>
        bool mClosing = false;
        bool mSimulateOKClose = false;

        bool mResult = false;
        bool mRedirectChange = false;
        bool mUploadOnlyChangedContent = true;

        public PublishDialog(MuseSite site) : base("Publish", "Publish")
        {
            mSite = site;
            mPrefs = MuseSiteExportPreferences.FromDoc(site);
        }

        public static void DoPublishDialog()
        {
            MuseSite frontDoc = ActiveContext.frontDoc;
            if (frontDoc == null)
            {
                return;
            }

            bool redirectChange, uploadOnlyChangedContent;
            using (PublishDialog dialog = new PublishDialog(frontDoc))
            {
                if (!dialog.OpenDialog(out redirectChange, out uploadOnlyChangedContent))
                {
                    return;
                }
            }
            PublishProgressCSDialogProxy.InvokePublishDialogProxy(redirectChange, uploadOnlyChangedContent);
        }

        /// <summary>
        /// True when the dialog ended with OK and the export preferences were saved.
        /// </summary>
        public bool OpenDialog(out bool redirectChange, out bool uploadOnlyChangedContent)
        {
            CreateEveDialog();
            UpdatePropertyModel();
            RunModal();

            redirectChange = mRedirectChange;
            uploadOnlyChangedContent = mUploadOnlyChangedContent;
            return mResult;
        }

        public override void InitControls()
        {
            Trace.WriteLine("PublishDialog::InitControls");

            mStatusMessage = GetCellAsWidget<StaticText>(kStatusMessage);
            mOKButton = GetCellAsWidget<TextButton>(kOKButton);
            mCancelButton = GetCellAsWidget<TextButton>(kCancelButton);

            foreach (string cell in new string[] { kSiteName, kPublishTo, kPublishToItems, kSubdomain, kDataCenter, kDataCenterItems,
                kTimeZone, kTimeZoneItems, kShowOptions, kHostDir, kUpload, kRedirect })
            {
                AddAdamCell(cell, this);
            }

            string siteName = mSite.name;
            cells[kSiteName].stringValue = string.IsNullOrEmpty(siteName) ? LocStrings.Get(StrIDS.IDS__Dialogs__Publish__initialSiteNameText) : siteName;
            cells[kHostDir].stringValue = mPrefs.remoteDir ?? string.Empty;
            cells[kRedirect].intValue = mPrefs.useJSRedirect ? kJSRedirectItem : 0;
            set_cell_tip(kSubdomain, LocStrings.Get(StrIDS.IDS__Dialogs__Publish__changeDomainTip));

            UpdateControls();
        }

        /// <summary>
        /// The new site's subdomain, data center and time zone show only while New Site is chosen; the host
        /// directory, upload and redirect choices only with the options shown.
        /// </summary>
        public override void UpdateControls()
        {
            bool newSite = cells[kPublishTo].intValue == kNewSiteItem;
            hide_cell(kSubdomain, !newSite);
            hide_cell(kDataCenter, !newSite);
            hide_cell(kTimeZone, !newSite);

            bool showOptions = cells[kShowOptions].boolValue;
            hide_cell(kHostDir, !showOptions);
            hide_cell(kUpload, !showOptions);
            hide_cell(kRedirect, !showOptions);
        }

        public override void ConnectControls()
        {
            Trace.WriteLine("PublishDialog::ConnectControls");

            cells[kPublishTo].changed = delegate(string cellName, any_regular_t value) { UpdateControls(); };
            cells[kShowOptions].changed = delegate(string cellName, any_regular_t value) { UpdateControls(); };
            cells[kSubdomain].changed = delegate(string cellName, any_regular_t value) { CheckSubdomain(value.stringValue.Trim()); };
            cells[kHostDir].changed = delegate(string cellName, any_regular_t value)
            {
                ShowStatus(HostDirectoryIsValid(value.stringValue) ? string.Empty : LocStrings.Get(StrIDS.IDS__Dialogs__Publish__hostDirectoryNotValid));
            };
        }

        /// <summary>
        /// The sign-in starts from the idle queue, so that it runs once the dialog is up.
        /// </summary>
        public override void CreationComplete()
        {
            Trace.WriteLine("PublishDialog: CreationComplete");

            mOKButton.enabled = false;
            hide_cell(kRequeryLink, true);
            Task.Factory.StartNew(SignIn, CancellationToken.None, TaskCreationOptions.None, Common.Actionscript.Player.scheduler);
        }

        void SignIn()
        {
            if (mClosing)
            {
                return;
            }
            ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__signingInProgressText));
            BCUtils.SignInAndCreatePartnerIfNecessary(delegate(Status status, Status subStatus)
            {
                if (mClosing)
                {
                    return;
                }
                if (status == Status.STATUS_OK)
                {
                    Query();
                }
                else
                {
                    QueryFailed(status, subStatus);
                }
            });
        }

        /// <summary>
        /// Asks for the sites, data centers, time zones and a free subdomain for the site's name, in that order,
        /// stopping at the first failure.
        /// </summary>
        void Query()
        {
            ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__genericQueryingStatus));

            string siteName = cells[kSiteName].stringValue;
            List<BCAPISite> sites = new List<BCAPISite>();
            List<BCAPIDataCenter> dataCenters = new List<BCAPIDataCenter>();
            List<BCAPITimeZone> timeZones = new List<BCAPITimeZone>();
            string subdomain = null;

            Task.Factory.StartNew<Status>(() =>
            {
                BCAPI.BCAPI api = BCAPI.BCAPI.instance;
                Status status = api.GetSiteList(sites);
                if (status == Status.STATUS_OK)
                {
                    status = api.GetDatacenterList(dataCenters);
                }
                if (status == Status.STATUS_OK)
                {
                    status = api.GetTimeZoneList(timeZones);
                }
                if (status == Status.STATUS_OK)
                {
                    status = api.GenerateUniqueSubdomain(siteName, out subdomain);
                }
                return status;
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(delegate(Task<Status> asyncResult)
            {
                if (mClosing)
                {
                    return;
                }
                if (asyncResult.Result != Status.STATUS_OK)
                {
                    QueryFailed(asyncResult.Result, 0);
                    return;
                }

                mSites = sites;
                mDataCenters = dataCenters;
                mTimeZones = timeZones;

                any_regular_t siteItems = new any_regular_t();
                siteItems.AddArrayItem(Item(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__newSiteItem), kNewSiteItem, string.Empty));
                for (int i = 0; i < sites.Count; i++)
                {
                    siteItems.AddArrayItem(Item(sites[i].name, i + 1, sites[i].id));
                }
                cells[kPublishToItems].any_value = siteItems;
                // The site published to last is chosen again; without one, or when it is gone, New Site.
                cells[kPublishTo].intValue = sites.FindIndex(site => site.id == mPrefs.prefsBCSite.id) + 1;

                any_regular_t dataCenterItems = new any_regular_t();
                dataCenterItems.AddArrayItem(Item(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__automaticDataCenter), kAutomaticDataCenterItem, "-1"));
                for (int i = 0; i < dataCenters.Count; i++)
                {
                    dataCenterItems.AddArrayItem(Item(dataCenters[i].name, i + 1, dataCenters[i].id));
                }
                cells[kDataCenterItems].any_value = dataCenterItems;
                cells[kDataCenter].intValue = kAutomaticDataCenterItem;

                any_regular_t timeZoneItems = new any_regular_t();
                for (int i = 0; i < timeZones.Count; i++)
                {
                    timeZoneItems.AddArrayItem(Item(timeZones[i].name, i, timeZones[i].id));
                }
                cells[kTimeZoneItems].any_value = timeZoneItems;
                cells[kTimeZone].intValue = 0;

                cells[kSubdomain].stringValue = subdomain;
                mSubdomainTaken = false;
                mQueried = true;
                mOKButton.enabled = true;
                ShowStatus(string.Empty);
                UpdateControls();
                UpdatePropertyModel();
            }, Common.Actionscript.Player.scheduler);
        }

        void QueryFailed(Status status, Status subStatus)
        {
            mQueried = false;
            mOKButton.enabled = false;
            if (status == Status.STATUS_NO_RESPONSE)
            {
                ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__genericQueryNoResponseStatus));
            }
            else
            {
                ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__genericQueryFailedStatus,
                    new LocStrings.Substitution("status", status.ToString()), new LocStrings.Substitution("subStatus", ((int)subStatus).ToString())));
            }
            hide_cell(kRequeryLink, false);
        }

        /// <summary>
        /// The service answers the subdomain itself when it is free, else one made from it; a reply for a
        /// subdomain typed over since is dropped.
        /// </summary>
        void CheckSubdomain(string subdomain)
        {
            if (!mQueried)
            {
                return;
            }
            mCheckingSubdomain = subdomain;
            string uniqueSubdomain = null;
            Task.Factory.StartNew<Status>(() =>
            {
                return BCAPI.BCAPI.instance.GenerateUniqueSubdomain(subdomain, out uniqueSubdomain);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(delegate(Task<Status> asyncResult)
            {
                if (mClosing || mCheckingSubdomain != subdomain)
                {
                    return;
                }
                mCheckingSubdomain = null;
                if (asyncResult.Result != Status.STATUS_OK)
                {
                    mSubdomainTaken = true;
                    ShowStatus(asyncResult.Result == Status.STATUS_NO_RESPONSE ? LocStrings.Get(StrIDS.IDS__Dialogs__Publish__verifySubdomainFailedNoResponse)
                        : LocStrings.Get(StrIDS.IDS__Dialogs__Publish__genericQueryFailedStatus, new LocStrings.Substitution("status", asyncResult.Result.ToString()), new LocStrings.Substitution("subStatus", "0")));
                    return;
                }
                mSubdomainTaken = !string.Equals(uniqueSubdomain, subdomain, StringComparison.OrdinalIgnoreCase);
                ShowStatus(mSubdomainTaken ? LocStrings.Get(StrIDS.IDS__Dialogs__Publish__siteURLTaken) : string.Empty);
            }, Common.Actionscript.Player.scheduler);
        }

        /// <summary>
        /// Empty, or folder names that the export would write as they are, separated by slashes.
        /// </summary>
        static bool HostDirectoryIsValid(string hostDir)
        {
            foreach (string folder in hostDir.Trim().Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (HTMLUtils.CleanupDirectoryName(folder) != folder)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool CloseOnOk()
        {
            Trace.WriteLine("PublishDialog::CloseOnOk : OK clicked");

            // Second pass after the new site was made: let the dialog close.
            if (mSimulateOKClose)
            {
                return true;
            }
            if (!mQueried || mCheckingSubdomain != null)
            {
                return false;
            }
            string hostDir = cells[kHostDir].stringValue.Trim();
            if (!HostDirectoryIsValid(hostDir))
            {
                ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__hostDirectoryNotValid));
                return false;
            }
            int publishTo = cells[kPublishTo].intValue;
            if (publishTo == kNewSiteItem && mSubdomainTaken)
            {
                ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__Publish__siteURLTaken));
                return false;
            }

            if (!ExportUtils.instance.PrePublishCheck())
            {
                mClosing = true;
                return true;
            }

            if (publishTo != kNewSiteItem)
            {
                SavePreferences(mSites[publishTo - 1].id, hostDir);
                return true;
            }

            // The new site is made on a worker task; both buttons stay off until the service answers.
            mOKButton.enabled = false;
            mCancelButton.enabled = false;
            ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__PublishProgress__creatingSiteStatus));

            string subdomain = cells[kSubdomain].stringValue.Trim();
            string company = cells[kSiteName].stringValue.Trim();
            int dataCenter = cells[kDataCenter].intValue;
            int dataCenterId = dataCenter == kAutomaticDataCenterItem ? -1 : int.Parse(mDataCenters[dataCenter - 1].id);
            int timeZoneId = mTimeZones.Count > 0 ? int.Parse(mTimeZones[cells[kTimeZone].intValue].id) : 0;
            string siteID = null;

            Task.Factory.StartNew<BCAPI.BCAPI.BCAPIStatus>(() =>
            {
                return BCAPI.BCAPI.instance.CreateTrialSite(subdomain, company, null, timeZoneId, dataCenterId, out siteID);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(delegate(Task<BCAPI.BCAPI.BCAPIStatus> asyncResult)
            {
                if (mClosing)
                {
                    return;
                }
                mOKButton.enabled = true;
                mCancelButton.enabled = true;

                Status status = asyncResult.Result.status;
                Status subStatus = asyncResult.Result.subStatus;
                if (status == Status.STATUS_CREATED && !string.IsNullOrEmpty(siteID))
                {
                    SavePreferences(siteID, hostDir);
                    mSimulateOKClose = true;
                    SimulateCloseOnOk(true);
                    return;
                }

                if (status == Status.STATUS_NO_RESPONSE)
                {
                    ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__PublishProgress__noResponseStatus));
                }
                else if (subStatus == Status.SUBSTATUS_TRIAL_SITE_LIMIT_REACHED)
                {
                    ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__PublishProgress__trialSiteLimitReached));
                }
                else if (subStatus == Status.SUBSTATUS_USERACCOUNT_CANNOT_CREATE_SITE)
                {
                    ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__PublishProgress__createSiteUserCannotCreateSiteStatus));
                }
                else
                {
                    ShowStatus(LocStrings.Get(StrIDS.IDS__Dialogs__PublishProgress__createSiteFailedStatus,
                        new LocStrings.Substitution("status", status.ToString()), new LocStrings.Substitution("subStatus", ((int)subStatus).ToString())));
                }
            }, Common.Actionscript.Player.scheduler);

            // False keeps the dialog open while the site is made.
            return false;
        }

        /// <summary>
        /// The redirect changed when it differs from the one saved before; only modified files go up when that
        /// upload choice is made.
        /// </summary>
        void SavePreferences(string siteID, string hostDir)
        {
            bool useJSRedirect = cells[kRedirect].intValue == kJSRedirectItem;
            mRedirectChange = useJSRedirect != mPrefs.useJSRedirect;
            mUploadOnlyChangedContent = cells[kUpload].intValue == kUploadModifiedFilesItem;

            mPrefs.SetBCSiteID(siteID);
            mPrefs.remoteDir = hostDir;
            mPrefs.useJSRedirect = useJSRedirect;
            mPrefs.SaveToDoc();

            mResult = true;
            mClosing = true;
        }

        public override bool CloseOnCancel()
        {
            Trace.WriteLine("PublishDialog::CloseOnCancel : Cancel clicked");

            mClosing = true;
            mResult = false;
            return true;
        }

        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            Trace.WriteLine("PublishDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);

            if (actionName == kRequeryAction)
            {
                hide_cell(kRequeryLink, true);
                if (BCAPI.BCAPI.instance.isSignedIn)
                {
                    Query();
                }
                else
                {
                    SignIn();
                }
            }
        }

        void ShowStatus(string message)
        {
            mStatusMessage.text = message;
        }

        static any_regular_t Item(string name, int value, string id)
        {
            any_regular_t item = new any_regular_t();
            item.AddDictionaryValueForKey("name", new any_regular_t(name));
            item.AddDictionaryValueForKey("value", new any_regular_t((double)value));
            item.AddDictionaryValueForKey("id", new any_regular_t(id));
            return item;
        }
    }
}
