/*
 * Provides one shared entry point that passes sign-in, site, file, redirect, workflow and web form
 * requests on to singleton helpers such as BCAPILogin, BCAPISiteMethods, BCAPIFileOverREST,
 * BCAPIWorkflows and BCAPIWebForms. Callback-style methods run the blocking helper call in a task
 * and hand its result to the callback through a continuation on Player.scheduler or on a scheduler
 * the caller passes in. Values the helper writes through out parameters go into local variables
 * that the continuation reads once the task has finished. Synchronous overloads return the
 * helper's status directly and block the caller. Sign-in state is read from BCAPILogin.instance on
 * every check, and site IDs are resolved through BCAPISiteManager.instance before any work starts.
 */
using System;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Security.Authentication;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml.Linq;
using Common.Utils;
using Newtonsoft.Json;
using Common.Actionscript;
using Environment = System.Environment;

namespace BCAPI
{
    /// <summary>
    /// Singleton facade reached through instance; the private constructor picks the server base
    /// once, and the protected one lets a subclass skip that step.
    /// </summary>
    public class BCAPI
    {
        /// <summary>
        /// Callback shapes used by the asynchronous methods below; each receives the status plus
        /// whatever payload the matching helper call produced.
        /// </summary>
        public delegate void BCAPIEMPTYCallbackFn ();
        public delegate void BCAPISTATUSSTRINGCallbackFn(Status status, string data);
        /// <summary>
        /// When a caller leaves subStatus out, it arrives as STATUS_NO_RESPONSE (value 0).
        /// </summary>
        public delegate void BCAPIStatusSubstatusCallbackFn ( Status status, Status subStatus = Status.STATUS_NO_RESPONSE );
        public delegate void BCAPIStatusCallbackFn ( Status status );
        public delegate void BCAPIStatusByteArrayCallbackFn ( Status status, byte[] data );
        public delegate void BCAPIStatusStringByteArrayCallbackFn ( Status status, string str, byte[] data );
        public delegate void BCAPIStatusSubstatusByteArrayCallbackFn ( Status status, Status substatus, byte[] data );
        public delegate void BCAPISiteCallbackFn ( Status status, BCAPISite site );
        public delegate void BCAPISiteListCallbackFn ( Status status, List<BCAPISite> siteList );
        /// <summary>
        /// Unlike the other delegates, this one receives the whole BCAPIStatus object, so the
        /// callback can read both status and subStatus.
        /// </summary>
        public delegate void BCAPIFileCallbackFn ( BCAPIStatus status, BCAPIFile site );

        /// <summary>
        /// Server base used unless the internal preference read in the private constructor holds a
        /// non-empty override.
        /// </summary>
        internal const string GENERIC_URL_BASE = "https://api.worldsecuresystems.com";
        /// <summary>
        /// First value of the service-specific codes in Status; the members that follow
        /// STATUS_BC_SITE_USER_MISMATCH count up from here.
        /// </summary>
        internal const int STATUS_BC_BASE = 90000;
        /// <summary>
        /// XML namespace constant; it is internal so other classes in this assembly can build names
        /// qualified with it.
        /// </summary>
        internal static readonly XNamespace RESTNS = "http://ns.adobe.com/bc/api/v1";
        private string _bcServer;

        /// <summary>
        /// Builds the object on first access through the private constructor, so the server
        /// preference is read only once; later accesses return that same object.
        /// </summary>
        public static BCAPI instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new BCAPI();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Asks BCAPILogin on every read rather than caching, so the answer follows sign-ins and
        /// sign-outs made through any path; it is virtual so a subclass can replace it.
        /// </summary>
        public virtual bool isSignedIn
        {
            get { return BCAPILogin.instance.isSignedIn; }
        }

        internal string bcServer
        {
            get { return _bcServer; }
        }

        /// <summary>
        /// Returns false when GetSite returns null for the ID, as well as when the site reports it
        /// is not logged in.
        /// </summary>
        public bool isSiteSignedIn(string siteID)
        {
            bool signedIn = false;
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            if (site != null)
            {
                signedIn = site.IsLoggedIn();
            }
            return signedIn;
        }

        /// <summary>
        /// Signs out only when the current session is signed in, was opened with a token, and
        /// either the token or the ID differs from the ones used at sign-in. For example, a session
        /// opened with token A and GUID 1 that is now given token B and GUID 1 is signed out;
        /// anything else leaves the session as it is.
        /// </summary>
        public void imsTokenRetrieved(string token, string id)
        {
            if (isSignedIn)
            {
                if (BCAPILogin.instance.useToken)
                {
                    if (BCAPILogin.instance.signInIMSToken != token || BCAPILogin.instance.signInUserGUID != id)
                    {
                        // The sign-out result is ignored; the callback is empty.
                        SignOut(status =>
                                    {
                                        // no biggie either way
                                    });
                    }
                }
            }
        }

        /// <summary>
        /// Always true; nothing in this class changes it.
        /// </summary>
        public bool staySignedIn
        {
            get { return true; }
        }

        /// <summary>
        /// Asynchronous token sign-in. If a session is already open, the callback runs at once on
        /// the caller's thread with STATUS_BAD_REQUEST and no substatus, and no task is created.
        /// </summary>
        public void SignInIMSToken(BCAPIStatusSubstatusCallbackFn callback, string token, string guid)
        {
            if (isSignedIn)
            {
                callback(Status.STATUS_BAD_REQUEST, Status.STATUS_NO_RESPONSE);
                return;
            }
            // Start() with no argument queues the task to TaskScheduler.Current, so when this is
            // called from code already running on a task scheduler, the login call runs on that
            // scheduler.
            var t = new Task<BCAPIStatus>(() => { return BCAPILogin.instance.LoginToken(token, guid); });
            // The continuation passes both codes from the returned BCAPIStatus; if LoginToken
            // throws, reading Result here rethrows the exception inside the continuation as an
            // AggregateException.
            t.ContinueWith(asyncResult => { callback(asyncResult.Result.status, asyncResult.Result.subStatus); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// Blocking version of the token sign-in; it returns STATUS_BAD_REQUEST without a network
        /// call when a session is already open.
        /// </summary>
        public virtual BCAPIStatus SignInIMSToken(string token, string guid)
        {
            if (isSignedIn)
            {
                return new BCAPIStatus(Status.STATUS_BAD_REQUEST);
            }

            return BCAPILogin.instance.LoginToken(token, guid);
        }

        /// <summary>
        /// Asynchronous username and password sign-in with the same early exit and result
        /// forwarding as the token variant above.
        /// </summary>
        public void SignIn(BCAPIStatusSubstatusCallbackFn callback, string username, string password)
        {
            if (isSignedIn)
            {
                callback(Status.STATUS_BAD_REQUEST, Status.STATUS_NO_RESPONSE);
                return;
            }
            var t = new Task<BCAPIStatus>(() => { return BCAPILogin.instance.LoginUser(username, password); });
            t.ContinueWith(task => { callback(task.Result.status, task.Result.subStatus); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// Blocking credential sign-in; the caller's thread waits for LoginUser.
        /// </summary>
        public virtual BCAPIStatus SignIn(String username, String password)
        {
            if (isSignedIn)
            {
                return new BCAPIStatus(Status.STATUS_BAD_REQUEST);
            }            
            return BCAPILogin.instance.LoginUser(username, password);
        }

        /// <summary>
        /// Signs in to one site after the account session exists. The scheduler falls back to
        /// Player.scheduler, and a null callback is tolerated on both paths.
        /// </summary>
        public virtual void SignInToSite(BCAPIStatusCallbackFn callback, String siteID, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Player.scheduler;
            }
            // Used only on the not-signed-in path, where the callback gets STATUS_UNAUTHORIZED
            // synchronously and no task is started.
            Status retVal = Status.STATUS_UNAUTHORIZED;
            if (isSignedIn)
            {
                var t = new Task<BCAPIStatus>(() => { return BCAPILogin.instance.LoginSite(siteID); });
                t.ContinueWith(apiResult =>
                {
                    if (callback != null)
                    {
                        callback(apiResult.Result.status);
                    }
                }, scheduler);
                t.Start();
                return;
            }
            else if (callback != null)
            {
                callback(retVal);
            }
        }

        /// <summary>
        /// Blocking variant that takes a site object and uses its id; it returns
        /// STATUS_UNAUTHORIZED without calling LoginSite when there is no account session, and the
        /// login's subStatus is dropped.
        /// </summary>
        internal Status SignInToSite(BCAPISite site)
        {
            Status retVal = Status.STATUS_UNAUTHORIZED;
            if (isSignedIn)
            {
                retVal = BCAPILogin.instance.LoginSite(site.id).status;
            }
            return retVal;
        }

        /// <summary>
        /// Signing out while already signed out is treated as success: the callback gets STATUS_OK
        /// at once on the caller's thread.
        /// </summary>
        public void SignOut(BCAPIStatusCallbackFn callback)
        {
            if (!isSignedIn)
            {
                callback(Status.STATUS_OK);
                return;
            }
            var t = new Task<BCAPIStatus>(() => { return BCAPILogin.instance.Logout(); });
            t.ContinueWith(task => { callback(task.Result.status); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// Holds the primary code together with a detail code; the detail defaults to
        /// STATUS_NO_RESPONSE when the constructor is given only one value.
        /// </summary>
        public class BCAPIStatus
        {
            public BCAPIStatus ( Status status, Status subStatus = Status.STATUS_NO_RESPONSE)
            {
                this.status = status;
                this.subStatus = subStatus;
            }
            public Status status { get; set; }
            public Status subStatus { get; set; }
        }

        /// <summary>
        /// Result codes shared by every method here; the first group uses the same numbers as the
        /// matching HTTP status codes.
        /// </summary>
        public enum Status
        {
            STATUS_NO_RESPONSE = 0,
            STATUS_OK = 200,
            STATUS_CREATED = 201,
            STATUS_BAD_REQUEST = 400,
            STATUS_UNAUTHORIZED = 401,
            STATUS_FORBIDDEN = 403,
            STATUS_NOT_FOUND = 404,

            /// <summary>
            /// Implicit numbering continues from STATUS_BC_BASE: this member is 90000, then 90001,
            /// 90002, 90003 and 90004 for STATUS_REQUEST_CANCELLED.
            /// </summary>
            STATUS_BC_SITE_USER_MISMATCH = STATUS_BC_BASE,
            STATUS_BC_SITE_UNDER_SPECD,
            STATUS_BC_ALREADY_LOGGED_OUT,
            STATUS_SOAP_ERROR,
            STATUS_REQUEST_CANCELLED,
            /// <summary>
            /// Set explicitly to 90005, so the three members after it become 90006, 90007 and
            /// 90008.
            /// </summary>
            SUBSTATUS_IMS_TOKEN_NOT_AVAILABLE = 90005,
            BC_OPENURL_OTHER_ERROR,
            BC_OPENURL_TOKEN_NULL,
            BC_IMS_TOKEN_VERIFICATION_REQUIRED,

            /// <summary>
            /// Every value from here on is explicit, so the order of listing (for example 107003
            /// after 120013) has no effect on the numbers.
            /// </summary>
            SUBSTATUS_SHARED_VALIDATION_EXCEPTION = 100005,
            SUBSTATUS_INVALID_LOGIN = 101001,
            SUBSTATUS_INVALID_CREDENTIALS = 101004,
            SUBSTATUS_INVALID_TOKEN = 101005,
            SUBSTATUS_TOO_MANY_LOGIN_ATTEMPTS = 101007,
            SUBSTATUS_TRIAL_SITE_LIMIT_REACHED = 103022,
            SUBSTATUS_FILE_NOT_FOUND = 104001,
            SUBSTATUS_NOT_A_FILE = 104002,
            SUBSTATUS_NOT_ENOUGH_PRIVILEGES_FTP = 104003,
            SUBSTATUS_PATH_NOT_FOUND = 104009,
            SUBSTATUS_CANT_FIND_FOLDER =104019,
            SUBSTATUS_FOLDER_NOT_EMPTY = 104024,
            SUBSTATUS_FILE_OR_FOLDER_NAME_TOO_LONG = 104028,
            SUBSTATUS_USER_ALREADY_REGISTERED = 106102,
            SUBSTATUS_EMAIL_ALREADY_EXISTS = 106110,
            SUBSTATUS_USERACCOUNT_CANNOT_CREATE_SITE = 106120,
            SUBSTATUS_WORKFLOW_NOT_FOUND = 116001,

            SUBSTATUS_DOMAINS_SAVE_NO_PERMISSION = 120006,
            SUBSTATUS_DOMAINS_VALIDATION_FAILED_ZONEWWW = 120008,
            SUBSTATUS_DOMAINS_VALIDATION_FAILED_URLEXISTS = 120010,
            SUBSTATUS_DOMAINS_CANNOT_EDIT = 120013,
            SUBSTATUS_TOU_NOT_SIGNED = 107003,
            SUBSTATUS_PARTNER_GENERIC = 108000,
            SUBSTATUS_PARTNER_ACTIVE_EMAIL_DUPLICATED = 108001,
            SUBSTATUS_PARTNER_INACTIVE_EMAIL_DUPLICATED = 108012,
            SUBSTATUS_PARTNER_INVALID_COMPANY = 108003,
            SUBSTATUS_PARTNER_INVALID_COUNTRYCODE = 108004,
            SUBSTATUS_PARTNER_INVALID_CREATORTYPE = 108005,
            SUBSTATUS_PARTNER_INVALID_EMAIL = 108006,
            SUBSTATUS_PARTNER_INVALID_FIRSTNAME = 108007,
            SUBSTATUS_PARTNER_INVALID_LASTNAME = 108008,
            SUBSTATUS_PARTNER_INVALID_TIMEZONEID = 108009,
            SUBSTATUS_PARTNER_INVALID_PASSWORD = 108010,
        }

        /// <summary>
        /// Synchronous pass-through; the caller's thread waits for the helper.
        /// </summary>
        public BCAPIStatus MergePartnerUsingIMS(string token, string adobeID, string password, string guid)
        {
            return BCAPILogin.instance.MergePartnerUsingIMS(token, adobeID, password, guid);
        }

        /// <summary>
        /// The helper writes the token into the caller's variable through ref; the returned Status
        /// tells whether that value is usable.
        /// </summary>
        public Status GetGenericOneTimeToken(ref string token)
        {
            return BCAPIAuthMethods.instance.GetGenericOneTimeToken(ref token);
        }

        public Status GetSiteOneTimeToken(string siteID, ref string token)
        {
            return BCAPIAuthMethods.instance.GetSiteOneTimeToken(siteID, ref token);
        }

        /// <summary>
        /// Fills the list the caller supplies rather than returning a new one; runs synchronously.
        /// </summary>
        public Status GetSiteList (List<BCAPISite> siteList )
        {
            return BCAPISiteMethods.instance.GetSiteList(siteList);
        }

        public Status PopulateSiteDetails ( string siteID )
        {
            return BCAPISiteMethods.instance.PopulateSiteDetails(siteID);
        }

        public Status PopulateSignedInSiteDomains ( string siteID )
        {
            return BCAPISiteMethods.instance.PopulateSignedInSiteDomains(siteID);
        }

        /// <summary>
        /// Blocking call; the new site's ID comes back through siteID alongside the status pair.
        /// </summary>
        public BCAPIStatus CreateTrialSite(string subDomain, string company, string countryCode, int timeZoneId, int dataCenterId, out string siteID)
        {
            return BCAPISiteMethods.instance.CreateTrialSite(subDomain, company, countryCode, timeZoneId, dataCenterId, out siteID);
        }

        /// <summary>
        /// The site is looked up on the caller's thread before the task starts; an unknown ID
        /// yields null, which is passed on to the upload helper as is.
        /// </summary>
        public void UploadTextFile(string siteID, string path, string content, int timeout, int retryCount, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            // Must be initialised because the continuation reads it, and an out assignment inside
            // the task lambda does not count toward definite assignment there.
            var rawData = string.Empty;
            var t = new Task<Status>(() => { return BCAPIFileOverREST.instance.UploadTextFile(site, path, content, timeout, retryCount, out rawData); });
            t.ContinueWith(apiResult => {
                Status status = apiResult.Result;
                // Reads rawData only after the task has completed, so it sees the value the upload
                // helper wrote; an empty string gives an empty byte array.
                callback(status, Encoding.UTF8.GetBytes(rawData));
            }, Player.scheduler);
            t.Start();
        }

        public void UploadBinaryFile(string siteID, string path, byte[] content, int timeout, int retryCount, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            var rawData = string.Empty;
            var t = new Task<Status>(() => { return BCAPIFileOverREST.instance.UploadBinaryFile(site, path, content, timeout, retryCount, out rawData); });
            t.ContinueWith(apiResult =>
            {
                Status status = apiResult.Result;
                callback(status, Encoding.UTF8.GetBytes(rawData));
            }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// File download with an optional scheduler that falls back to Player.scheduler. The
        /// callback gets both codes and whatever bytes the helper wrote to data, which stays null
        /// if the helper leaves it so.
        /// </summary>
        public virtual void GetFile(string siteID, string path, BCAPIStatusSubstatusByteArrayCallbackFn callback, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Player.scheduler;
            }
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            byte[] data = null;
            var t = new Task<BCAPIStatus>(() => { return BCAPIFileOverREST.instance.GetFile(site, path, out data); });
            t.ContinueWith(apiResult =>
            {
                BCAPIStatus status = apiResult.Result;
                callback(status.status, status.subStatus, data);
            }, scheduler);
            t.Start();
        }

        /// <summary>
        /// Same pattern as GetFile, but keyed by storage path, and the callback gets only the
        /// primary status, with no subStatus.
        /// </summary>
        public void GetFileFromStoragePath(string siteID, string storagePath, BCAPIStatusByteArrayCallbackFn callback, TaskScheduler scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Player.scheduler;
            }
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            byte[] data = null;
            var t = new Task<BCAPIStatus>(() => { return BCAPIFileOverREST.instance.GetFileFromStoragePath(site, storagePath, out data); });
            t.ContinueWith(apiResult =>
            {
                BCAPIStatus status = apiResult.Result;
                callback(status.status, data);
            }, scheduler);
            t.Start();
        }

        /// <summary>
        /// Fetches a folder listing as JSON; it is virtual so a subclass can replace it.
        /// </summary>
        public virtual void GetFolderContents ( string siteID, string path, BCAPIFileCallbackFn callback, TaskScheduler scheduler = null )
        {
            if (scheduler == null)
            {
                scheduler = Player.scheduler;
            }
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            String resultJson = String.Empty;
            var t = new Task<BCAPIStatus>(() => { return BCAPIFileOverREST.instance.GetFolderContents( site, path, out resultJson ); } );
            // A BCAPIFile is parsed from the JSON only when the status is STATUS_OK; on any other
            // status the callback gets null alongside the full status object.
            t.ContinueWith ( apiResult => { callback ( apiResult.Result, apiResult.Result.status== Status.STATUS_OK ? new BCAPIFile ( resultJson ) : null ); }, scheduler );
            t.Start();
        }

        /// <summary>
        /// The raw info text is handed to the callback as UTF-8 bytes on Player.scheduler.
        /// </summary>
        public void GetFileInfo ( string siteID, string path, BCAPIStatusByteArrayCallbackFn callback )
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite( siteID );
            string rawData = string.Empty;
            var t = new Task<Status> ( () => { return BCAPIFileOverREST.instance.GetFileInfo ( site, path, out rawData ); } );
            t.ContinueWith ( apiResult => { Status status = apiResult.Result; callback ( status, Encoding.UTF8.GetBytes ( rawData ) ); }, Player.scheduler );
            t.Start();
        }

        /// <summary>
        /// Only the status is returned; no payload comes back from a delete.
        /// </summary>
        public void DeleteFileOrFolder(string siteID, string path, BCAPIStatusCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            var t = new Task<Status>(() => { return BCAPIFileOverREST.instance.DeleteFileOrFolder(site, path); });
            t.ContinueWith(apiResult => { Status status = apiResult.Result; callback(status); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// Passes both redirect folder values to the helper in one request and forwards just its
        /// status.
        /// </summary>
        public void UpdateDeviceBCRedirects(string siteID, string phoneRedirectFolder, string tabletRedirectFolder, BCAPIStatusCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            var t = new Task<Status>(() => { return BCAPIDeviceRedirectsMethods.instance.UpdateDeviceBCRedirects(site, phoneRedirectFolder, tabletRedirectFolder); });
            t.ContinueWith(apiResult => { callback(apiResult.Result); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// Blocking; the helper supplies the unique name through uniqueSubDomain.
        /// </summary>
        public Status GenerateUniqueSubdomain ( string suggestedName, out string uniqueSubDomain )
        {
            return BCAPISystemMethods.instance.GenerateUniqueSubdomain ( suggestedName, out uniqueSubDomain );
        }

        /// <summary>
        /// Fills the caller's list; the next method does the same for time zones.
        /// </summary>
        public Status GetDatacenterList ( List<BCAPIDataCenter> dataCenters )
        {
            return BCAPISystemMethods.instance.GetDatacenterList( dataCenters );
        }
        public Status GetTimeZoneList( List<BCAPITimeZone> timeZones )
        {
            return BCAPISystemMethods.instance.GetTimeZoneList ( timeZones );
        }

        /// <summary>
        /// Workflow and most form calls use Task.Factory.StartNew with TaskScheduler.Default, so
        /// the request always runs on the thread pool whatever scheduler is current, and only the
        /// callback is marshalled to Player.scheduler.
        /// </summary>
        public void GetWorkflow(string siteID, string workflowID, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.GetWorkflow(site, workflowID, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        /// <summary>
        /// The callback receives the URL of the created workflow along with the raw response bytes.
        /// </summary>
        public void CreateWorkflow(string siteID, string name, BCAPIStatusStringByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string url = string.Empty;
            string data = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.CreateWorkflow(site, name, out url, out data); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, url, Encoding.UTF8.GetBytes(data)); }, Player.scheduler);            
        }

        public void UpdateWorkflow(string siteID, string workflowID, string workflowURL, string name, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.UpdateWorkflow(site, workflowID, workflowURL, name, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);          
        }

        /// <summary>
        /// Returns the new step's URL as well as the raw response, as CreateWorkflow does.
        /// </summary>
        public void AddEmailStepToWorkflow(string siteID, string workflowURL, string stepName, string workflowEmail, BCAPIStatusStringByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string url = string.Empty;
            string data = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.AddEmailStepToWorkflow(site, workflowURL, stepName, workflowEmail, out url, out data); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, url, Encoding.UTF8.GetBytes(data)); }, Player.scheduler);
        }

        public void UpdateEmailStep(string siteID, string workflowID, string workflowURL, string stepName, string workflowEmail, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.UpdateEmailStep(site, workflowID, workflowURL, stepName, workflowEmail, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }
        public void ListSteps(string siteID, string workflowURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.ListSteps(site, workflowURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        public void DeleteWorkflow(string siteID, string workflowURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            // Unlike its neighbours, this passes rawData through GetByteArray, so an empty or null
            // response reaches the callback as null rather than as an empty array.
            Task.Factory.StartNew<Status>(() => { return BCAPIWorkflows.instance.DeleteWorkflow(site, workflowURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, GetByteArray(rawData)); }, Player.scheduler);
        }

        /// <summary>
        /// Uses the new Task plus Start() pattern rather than StartNew, so the request runs on
        /// TaskScheduler.Current at the time of the call.
        /// </summary>
        public void ListForms(string siteID, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            var t = new Task<Status>(() => { return BCAPIWebForms.instance.ListForms(site, out rawData); });
            t.ContinueWith(apiResult => { callback(apiResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
            t.Start();
        }

        /// <summary>
        /// The new form's URL is returned beside the raw response; workflowID and sendAutoResponse
        /// go to the helper unchanged.
        /// </summary>
        public void CreateForm(string siteID, string name, string workflowID, bool sendAutoResponse, BCAPIStatusStringByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string url = string.Empty;
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.CreateForm(site, name, workflowID, sendAutoResponse, out url, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, url, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        public void UpdateForm(string siteID, string restURL, string name, string workflowID, bool sendAutoResponse, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.UpdateForm(site, restURL, name, workflowID, sendAutoResponse, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        public void ListFields(string siteID, string formRestURL, bool isSystem, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.ListFields(site, formRestURL, isSystem, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        /// <summary>
        /// The callback gets the created field's URL and the raw response; order and optionJson are
        /// passed through unchecked.
        /// </summary>
        public void AddField(string siteID, string restURL, string fieldName, int order, string fieldType, string optionJson, string systemCMSID, BCAPIStatusStringByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string url = string.Empty;
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.AddField(site, restURL, fieldName, order, fieldType, optionJson, systemCMSID, out url, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, url, Encoding.UTF8.GetBytes(rawData)); },Player.scheduler);
        }

        public void UpdateField(string siteID, string restURL, string fieldId, string fieldName, bool required, int order, string fieldType, string optionJson, bool isSystem, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.UpdateField(site, restURL, fieldId, fieldName, required, order, fieldType, optionJson, isSystem, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        public void DeleteField(string siteID, string restURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.DeleteField(site, restURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);
        }

        public void GetFormInfo(string siteID, string restURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.GetFormInfo(site, restURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);            
        }

        public void DeleteForm(string siteID, string restURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.DeleteForm(site, restURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); },Player.scheduler);
        }

        public void GetCustomFormFieldInfo(string siteID, string restURL, BCAPIStatusByteArrayCallbackFn callback)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            string rawData = string.Empty;
            Task.Factory.StartNew<Status>(() => { return BCAPIWebForms.instance.GetCustomFormFieldInfo(site, restURL, out rawData); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(asyncResult => { callback(asyncResult.Result, Encoding.UTF8.GetBytes(rawData)); }, Player.scheduler);            
        }

        /// <summary>
        /// Converts response text to UTF-8 bytes, but maps null or empty text to null: "" gives
        /// null, while "abc" gives a 3-byte array.
        /// </summary>
        private byte[] GetByteArray(String rawJson)
        {
            byte[] data = null;
            if (!string.IsNullOrEmpty(rawJson))
            {
                data = Encoding.UTF8.GetBytes(rawJson);
            }
            return data;
        }

        /// <summary>
        /// Starts from GENERIC_URL_BASE and replaces it when the BC_DOMAIN internal preference
        /// holds a non-empty string; the server that was chosen is written to the trace output.
        /// </summary>
        private BCAPI()
        {
            _bcServer = GENERIC_URL_BASE;
            var devURLTemp = MuseInternalPrefs.GetString(AS.com.adobe.common.utils.InternalPrefKeys.BC_DOMAIN);
            if (devURLTemp.Length > 0)
            {
                _bcServer = devURLTemp.ToString();
            }
            
            Trace.Write("BCServer = " + _bcServer);
        }
        /// <summary>
        /// For subclasses that must not reach a real server: it sets the server to "mock", skips
        /// the preference read, and leaves sInstance untouched.
        /// </summary>
        protected BCAPI(bool isMocking)
        {
            _bcServer = "mock";
        }
        /// <summary>
        /// Backing field for instance; null until the first access.
        /// </summary>
        private static BCAPI sInstance;
    }
}
