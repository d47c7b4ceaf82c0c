/*
 * Static helpers that sign the user in to the hosting service, open its management console for a
 * site and open links in the default handler. SignIn tries stored credentials first, then an
 * IMSManager token, on a worker task, and reports the status pair through a callback posted to
 * Player.scheduler. SignInAndCreatePartnerIfNecessary picks debug, stored, IMS or typed
 * credentials. It then routes the result through onSignIn, which turns failures into alerts and
 * may check whether the network is reachable. GoToBCManagementConsole fetches one-time tokens on a
 * worker task and builds the console link from them, and GetLocalizedURL adds the UI language to
 * any link.
 */
using System;
using System.Text;

using BCAPI;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.framework.pash;
using AS.com.adobe.muse.importExport.html.classes;
using AS.com.adobe.muse.site.model;
using MuseCore;
using Common.UI;
using Common;
using Common.Actionscript;
using System.Net.NetworkInformation;

namespace MuseUI
{
    public static class BCUtils
    {
        public const string FORGOT_PASSWORD_URL = "http://www.businesscatalyst.com/admin/Index.aspx?A=ResetPassword";
        /// <summary>
        /// {0} is the site's systemURL, with the path appended directly and no separator added; {1}
        /// is the generic one-time token and {2} the site one-time token.
        /// </summary>
        private const string MANAGE_URL = "{0}Admin/Index2.aspx?A=DW&genericAuthToken={1}&siteAuthToken={2}&URL=/AdminConsole/#!/Admin/Dashboard_Business.aspx";
        /// <summary>
        /// Opened only when the user answers OK on the generic error alert in
        /// SignInAndCreatePartnerIfNecessary.
        /// </summary>
        private const string STATUS_URL = "http://status.businesscatalyst.com";

        /// <summary>
        /// When the debug failure switch is on or the API is already signed in, callback runs at
        /// once on the caller's thread. Otherwise it runs later on Player.scheduler.
        /// </summary>
        public static void SignIn(BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn callback)
        {
            if (BCAPIDebug.instance.failSignIn)
            {
                callback(BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED, 0);
                return;
            }

            if (BCAPI.BCAPI.instance.isSignedIn)
            {
                callback(BCAPI.BCAPI.Status.STATUS_OK, 0);
                return;
            }

            System.Threading.Tasks.Task.Factory.StartNew<BCAPI.BCAPI.BCAPIStatus>(
               () => {

                   string storedUserName = null;
                   string storedUserPass = null;

                   // Stays at status 0, sub-status 0 when there is neither a stored name nor a
                   // usable IMS id, so callers see the same code as no server response.
                   BCAPI.BCAPI.BCAPIStatus status =  new BCAPI.BCAPI.BCAPIStatus(0, 0);
                   // Stored credentials are read only when the remember-alternate setting is on. A
                   // stored name takes priority over the IMS route.
                   if (ApplicationProperties.rememberAlternateBCCreds)
                   {
                        MuseApp.instance.host.keychain.GetBCCredentials(out storedUserName, out storedUserPass);
                   }

                   if (!string.IsNullOrEmpty(storedUserName))
                   {
                       status = BCAPI.BCAPI.instance.SignIn(storedUserName, storedUserPass);
                   }
                   else
                   {
                        string ID = string.Empty;

                        // GetAdobeID must both return non-zero and fill ID before a token is
                        // requested.
                        if(IMSManager.GetAdobeID(ref ID) != 0 && !string.IsNullOrEmpty(ID))
                        {
                            IMSManager.instance.GetIMSToken(delegate(IMS_STATUS imsStatus, string token, string guid)
                            {
                                // Token failures map to 401 codes: USER_RECOVERABLE adds
                                // BC_IMS_LOGIN_CANCELED, USER_FIXABLE keeps the sub-status at 0,
                                // and anything else adds BC_IMS_LOGIN_TOKEN_INVALID.
                                if (imsStatus == IMS_STATUS.IMS_SUCCESS)
                                {
                                    status = BCAPI.BCAPI.instance.SignInIMSToken(token, guid);
                                }
                                /* If IMS SignIn failed then don't show BC Sign in dialog and return status to show IMS SignIn failed */
                                   else if(imsStatus == IMS_STATUS.IMS_ERROR_CANCEL)
                                   {
                                       status.status = BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED;
                                       status.subStatus = BCAPI.BCAPI.Status.SUBSTATUS_IMS_TOKEN_NOT_AVAILABLE;
                                   }
                                   else if(imsStatus == IMS_STATUS.USER_FIXABLE)
                                   {
                                       status.status = BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED;
                                   }
                                   else
                                   {
                                       status.status = BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED;
                                       status.subStatus = BCAPI.BCAPI.Status.SUBSTATUS_INVALID_TOKEN;
                                   }
                               }, true, false);
                       }

                   }


                   return status;
               }
               ).ContinueWith(delegate(System.Threading.Tasks.Task<BCAPI.BCAPI.BCAPIStatus> asyncResult) { callback(asyncResult.Result.status, asyncResult.Result.subStatus); }
               , Common.Actionscript.Player.scheduler);


        }

        /// <summary>
        /// Signs in if needed and reports one status pair to callback. Credentials come from a
        /// debug credential, else remembered keychain credentials, else the IMS id. The IMS id wins
        /// over a user name when both are set, and with neither the credential dialog is shown. An
        /// API that is already signed in reports BC_OK at once.
        /// </summary>
        public static void SignInAndCreatePartnerIfNecessary(BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn callback)
        {
            if (BCAPIDebug.instance.failSignIn)
            {
                callback(BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED, 0);
                return;
            }

            BCAPI.BCAPI api = BCAPI.BCAPI.instance;

            if (!api.isSignedIn)
            {
                string bcUserName = null;
                string ncUserPass = null;
                string adobeID = string.Empty;
                
                // When GetBCDebugCredential returns true it supplies the credentials, and the
                // keychain and IMS lookups are skipped.
                if (!BCAPIDebug.instance.GetBCDebugCredential(ref adobeID,ref bcUserName, ref ncUserPass))
                {
                    if (ApplicationProperties.rememberAlternateBCCreds)
                    {
                        MuseApp.instance.host.keychain.GetBCCredentials(out bcUserName, out ncUserPass);
                    }
                    // The IMS id is fetched only when the keychain gave no user name, so a
                    // remembered name keeps the flow on the user-name route.
                    if(string.IsNullOrEmpty(bcUserName))
                    {
                        IMSManager.GetAdobeID(ref adobeID);
                    }
                }

                // Final handler for the user-name and dialog routes. Success passes straight
                // through, a token-verification request opens the upgrade dialog, and other
                // failures may show an alert before callback runs.
                BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn onSignIn = delegate(BCAPI.BCAPI.Status bcCode, BCAPI.BCAPI.Status subStatus)
                {
                    if (bcCode == BCAPI.BCAPI.Status.STATUS_OK)
                    {
                        callback(bcCode, subStatus);
                        return;
                    }
                    else if( bcCode == BCAPI.BCAPI.Status.STATUS_BAD_REQUEST && subStatus == BCAPI.BCAPI.Status.BC_IMS_TOKEN_VERIFICATION_REQUIRED)
                    {
                        // Reached on BAD_REQUEST with BC_IMS_TOKEN_VERIFICATION_REQUIRED. The
                        // token is fetched synchronously for the upgrade dialog, whose answer
                        // becomes BC_OK or BC_INTERNAL_LOGIN_CANCELED with sub-status 0.
                        string token = string.Empty;
                        string id = string.Empty;
                        IMSManager.instance.GetIMSTokenSync(ref token, ref id);
                        using(UpgradeAdobeIDDialog upgradeDialog = new UpgradeAdobeIDDialog(adobeID, token, id))
                        {
                            if(upgradeDialog.OpenDialog())
                            {
                                bcCode= BCAPI.BCAPI.Status.STATUS_OK;
                            }
                            else
                            {
                                bcCode = BCAPI.BCAPI.Status.STATUS_REQUEST_CANCELLED;
                            }
                        }
                        callback(bcCode, 0);
                        return;
                    }
 

                    // displayErrorString holds a localized key and StatusMessage a ready string.
                    // Setting privDisplay to false suppresses the alert, but callback is still
                    // called.
                    LocalizableString displayErrorString = null;
                    string StatusMessage = null;
                    bool supportCase = false;
                    bool privDisplay = true;

                    // A cancel, including one returned by the credential dialog, is reported
                    // without an alert.
                    if (bcCode == BCAPI.BCAPI.Status.STATUS_REQUEST_CANCELLED)
                    {
                        privDisplay = false;
                    }
                    else if (bcCode == BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED)
                    {//401 
                        // IMS cancel and invalid-token sub-statuses stay silent; any other 401
                        // result shows imsInvalidError.
                        if((subStatus == BCAPI.BCAPI.Status.SUBSTATUS_IMS_TOKEN_NOT_AVAILABLE) || (subStatus == BCAPI.BCAPI.Status.SUBSTATUS_INVALID_TOKEN))
                        {
                            privDisplay = false;
                        }
                        else
                        {
                            displayErrorString = new LocalizableString("SiteSetup::imsInvalidError");
                        }
                    }
                    else if (bcCode == BCAPI.BCAPI.Status.STATUS_BAD_REQUEST)
                    {
                        //400
                        switch (subStatus)
                        // Bad Request 400, and following substatus
                            {
                                // A sub-status without a case here leaves both messages null and
                                // falls through to the generic alert.
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_ACTIVE_EMAIL_DUPLICATED:
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INACTIVE_EMAIL_DUPLICATED:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::alreadyAPartnerStatus");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INVALID_COMPANY:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::partnerInvalidCompany");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INVALID_EMAIL:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::partnerInvalidEmail");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INVALID_FIRSTNAME:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::partnerInvalidFirstName");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INVALID_LASTNAME:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::partnerInvalidLastName");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_PARTNER_INVALID_PASSWORD:
                                    {
                                        displayErrorString = new LocalizableString("SiteSetup::partnerInvalidPassword");
                                        break;
                                    }
                                case BCAPI.BCAPI.Status.SUBSTATUS_USER_ALREADY_REGISTERED:
                                    {
                                       displayErrorString=new LocalizableString("SiteSetup::imsValidationError");
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                    }
                    else if (bcCode == 0)
                    {
                        // Status 0 means no response. A ping to a fixed host with a 750 ms timeout
                        // tells a reachable network from a local outage, and any exception from
                        // Ping counts as not live.
                        bool connectionLive = false;
                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                            try
                            {
                                PingReply ret = ping.Send("www.adobe.com", 750);
                                if (ret.Status == IPStatus.Success)
                                {
                                    connectionLive = true;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                ping.Dispose();
                            }
                        }

                        if (connectionLive)
                        {
                            StatusMessage = LocStrings.Get(StrIDS.SC_INVALID_CONNECTION_SUPPORT);
                        }
                        else
                        {
                            StatusMessage = LocStrings.Get(StrIDS.SC_INVALID_CONNECTION_LOCAL);
                        }

                    }

                    if (privDisplay == true)
                    {
                        Alert.ResultButtons buttons = Alert.ResultButtons.kOk;
                        // Nothing matched, for example a 403 or an unlisted 400 sub-status. The
                        // alert shows bcLoginCreatePartnerError with both codes substituted and
                        // offers OK and Cancel.
                        if(displayErrorString == null && StatusMessage == null)
                        {
                             displayErrorString = LocalizeUtils.Substitute("SiteSetup::bcLoginCreatePartnerError", new Object[] { bcCode, subStatus });
                             buttons = Alert.ResultButtons.kOkCancel;
                             supportCase = true;
                        }
                        string message = StatusMessage;
                        if(displayErrorString!=null)
                        {
                            message = displayErrorString.text;
                        }
                        Alert.ResultButtons response = Alert.Message(new LocalizableString("SiteSetup::connectionErrorTitle").text,
                            message,
                             buttons, Alert.ResultButtons.kOk, Alert.Icon.kWarn);

                        // callback runs after the alert is dismissed and before the status page
                        // opens.
                        callback(bcCode, subStatus);

                        // Only the generic alert opens the status page, and only when the user
                        // answers OK.
                        if (supportCase && response == Alert.ResultButtons.kOk)
                        {
                            OpenURL(STATUS_URL);
                        }
                    }
                    else
                    {
                        callback(bcCode, subStatus);
                    }

                };

                // IMS route: token failures go straight to callback and bypass onSignIn, so they
                // raise no alert here. A successful token sign-in still reports through onSignIn.
                if (adobeID.Length > 0)
                {

                    IMSManager.instance.GetIMSToken(delegate(IMS_STATUS imsStatus, string token, string guid)
                    {
                        if (imsStatus == IMS_STATUS.IMS_SUCCESS)
                        {
                            api.SignInIMSToken(onSignIn, token, guid);
                        }
                       /*
                         If IMS SignIn failed then don't show BC Sign in dialog and return status to show IMS SignIn failed 
                        */
                        else if(imsStatus == IMS_STATUS.IMS_ERROR_CANCEL)
                        {
                            callback(BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED, BCAPI.BCAPI.Status.SUBSTATUS_IMS_TOKEN_NOT_AVAILABLE);
                        }
                        else if(imsStatus == IMS_STATUS.USER_FIXABLE)
                        {
                            callback(BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED, 0);
                        }
                        else
                        {
                            callback(BCAPI.BCAPI.Status.STATUS_UNAUTHORIZED, BCAPI.BCAPI.Status.SUBSTATUS_INVALID_TOKEN);
                        }
                    }, false, false); 
                
                }
                else if(!string.IsNullOrEmpty(bcUserName))
                {
                    // onSignIn receives the result of this user-name sign-in.
                    api.SignIn(onSignIn, bcUserName, ncUserPass);

                }else
                {
                    BCAPI.BCAPI.Status status;
                    BCAPI.BCAPI.Status subStatus;
                    // The dialog runs its own sign-in. The pair it returns, including a cancel,
                    // goes to onSignIn only for reporting.
                    using (UserCredentialDialog dialog = new UserCredentialDialog())
                    {
                        dialog.OpenDialog(out status, out subStatus);
                    }
                    onSignIn(status, subStatus);
                }

                
            }
            else
            {
                // Already signed in: report success without looking up any credentials.
                callback(BCAPI.BCAPI.Status.STATUS_OK, 0);
            }
        }

        //
        // manage button on the BC control panel
        //
        public static void GoToBCManagementConsole(nint siteAtom)
        {
            BCAPISite site=null;

            bool siteDelete=false;
            string siteToken = null;
            string genericToken = null;
            DataError dataError = null;
            LocalizableString errorString = null;
            BCAPI.BCAPI.Status bcapiStatus = BCAPI.BCAPI.Status.STATUS_OK;

            // The site id comes from the document's export preferences and is read on the calling
            // thread before the task starts.
            MuseSiteExportPreferences prefs = MuseSiteExportPreferences.FromDoc((Obj)new MuseSite(new Atom(siteAtom)));
            string siteID = prefs.prefsBCSite.id;
                  
            System.Action task = delegate
            {
                site = BCAPISiteManager.instance.GetSite(siteID);

                // A missing or unidentifiable site goes straight to the error alert.
                if (site != null && site.isIdentifiable)
                {
                    bcapiStatus = BCAPI.BCAPI.instance.PopulateSiteDetails(siteID);
                    // Both tokens are requested only after the details populate successfully and
                    // the site reports it is manageable.
                    if (bcapiStatus == BCAPI.BCAPI.Status.STATUS_OK && site.IsManageable())
                    {
                        bcapiStatus = BCAPI.BCAPI.instance.GetGenericOneTimeToken(ref genericToken);
                        if (bcapiStatus == BCAPI.BCAPI.Status.STATUS_OK)
                        {
                            bcapiStatus = BCAPI.BCAPI.instance.GetSiteOneTimeToken(siteID, ref siteToken);
                            if (bcapiStatus != BCAPI.BCAPI.Status.STATUS_OK)
                            {
                                errorString = new LocalizableString("gotSiteToken failed", false);
                                dataError = new DataError((int)bcapiStatus, errorString);
                                return;
                            }
                            // A success status with an empty token is still treated as a failure.
                            if (string.IsNullOrEmpty(genericToken) || string.IsNullOrEmpty(siteToken))
                            {
                                errorString = new LocalizableString("a token is null. Site token: "+siteToken+" generic token: "+genericToken, false);
                                dataError = new DataError((int)BCAPI.BCAPI.Status.BC_OPENURL_TOKEN_NULL, errorString);
                                return;
                            }
                        }
                        else
                        {
                            errorString = new LocalizableString("gotToken failed", false);
                            dataError = new DataError((int)bcapiStatus, errorString);
                            return;
                        }
                    }
                    else if (site.status.HasFlag(BCAPISiteStatus.DELETED))
                    {
                        siteDelete = true;
                        errorString = new LocalizableString("Site was deleted", false);
                        dataError = new DataError((int)BCAPI.BCAPI.Status.STATUS_BAD_REQUEST, errorString);
                        return;
                    }
                    else
                    {
                        errorString = new LocalizableString("populating site failed", false);
                        dataError = new DataError((int)bcapiStatus, errorString);
                        return;
                    }
                }
                else
                {
                    errorString = new LocalizableString("unidentifiable site", false);
                    dataError = new DataError((int)BCAPI.BCAPI.Status.BC_OPENURL_OTHER_ERROR, errorString);
                }
            };

            // The worker writes site, the tokens and dataError through captured locals; the
            // continuation reads them only after the task has finished.
            System.Threading.Tasks.Task.Factory.StartNew(task).ContinueWith(delegate(System.Threading.Tasks.Task asyncResult)
            {
                // Only whether dataError is set matters here. Its detail text is not shown,
                // because the alert uses fixed keys.
                if (dataError != null)
                {
                    LocalizableString errorMessage, errorMessageHeading;
                    if(siteDelete)
                    {
                        errorMessageHeading = new LocalizableString("CommonUI::manage_site_error_title");
                        errorMessage = new LocalizableString("CommonUI::manage_site_deleted_error_message");
                    }
                    else
                    {
                        errorMessageHeading = new LocalizableString("CommonUI::manage_site_error_title");
                        errorMessage = new LocalizableString("CommonUI::manage_site_error_message");
                    }
                    Alert.Message(errorMessageHeading.text, errorMessage.text, Alert.ResultButtons.kOk, Alert.ResultButtons.kOk, Alert.Icon.kWarn);
                    return;
                }

                // Every failure path sets dataError, so site and both tokens are set when this
                // runs.
                StringBuilder urlBuilder = new StringBuilder();
                urlBuilder.AppendFormat(MANAGE_URL, site.systemURL, genericToken, siteToken, site.id);
                OpenURL(urlBuilder.ToString());
            }
            , Common.Actionscript.Player.scheduler);

            return;
        }

        /// <summary>
        /// Hands the URL to the shell so the default handler opens it. Any failure is written to
        /// the console and swallowed, so callers get no error.
        /// </summary>
        public static void OpenURL(string url)
        {
            System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
            try
            {

                myProcess.StartInfo.UseShellExecute = true;
                myProcess.StartInfo.FileName = url;
                myProcess.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                myProcess.Dispose();
            }
        }


        /// <summary>
        /// Appends LANG=&lt;uppercase language code&gt;, starting with ? when url has no query and
        /// &amp; otherwise. Example: "base" becomes "base?LANG=XX" and "base?A=1" becomes
        /// "base?A=1&amp;LANG=XX". With encode true the separator is written as %3F or %26, for use
        /// inside another URL's query.
        /// </summary>
        public static string GetLocalizedURL(string url, bool encode = false)
        {
            string languageCode;

            if (url.IndexOf("?") == -1)
            {
                languageCode = encode ? "%3F" : "?";
            }
            else
            {
                languageCode = encode ? "%26" : "&";
            }

            languageCode += "LANG=" + LocalizeUtils.GetLanguageCode().ToUpper();

            return url + languageCode;
        }
    }
}
