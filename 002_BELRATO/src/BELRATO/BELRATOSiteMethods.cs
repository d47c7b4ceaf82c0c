/*
 * Wraps the REST calls for sites under the admin sites endpoint: listing sites, fetching a site's
 * details and domains, looking a site up by id, and creating trial sites. A single instance is
 * created on first access and builds its base URL and filtered URL once from
 * BCAPI.instance.bcServer. Most calls check that the user is signed in, send a BCAPIREST request
 * that retries on auth failure, and turn the JSON "items" array into BCAPISite objects through
 * FromJSON. Results go either into a list the caller passes in or into BCAPISiteManager through
 * UpdateSite or AddSite. CreateTrialSite posts the new site, then runs GetSiteList and matches the
 * response Location header against each site's restURL to find the new site's id.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BCAPI
{
    //  BCAPISiteMethods
    //  A singleton object for the public BELRATO to containg methods related to
    //  Site management. One instance is maintained
    //
    //  BCAPISiteMethods provides access to the Site management features

    internal class BCAPISiteMethods
    {

        //=====================================================================
        //                        Private constants
        //=====================================================================
        private const string GENERIC_URL_SITES_PATH = "/api/v1/admin/sites";
        /// <summary>
        /// Format template with two placeholders: {0} takes the status flags as a decimal string
        /// and {1} the site id, so the filtered URL already carries its own query string.
        /// </summary>
        private const string URL_SITE_FILTER_PATH = "?status={0}&id={1}";

        /// <summary>
        /// 5 * 60 * 1000 = 300000, passed to SetTimeout for the create request only.
        /// </summary>
        private const int kCreateTrialSiteTimeout = 5 * 60 * 1000; // 5 minutes

        //=====================================================================
        //                        Private member data
        //=====================================================================
        //  stored for thread safety
        private string mGenericURLSites;
        /// <summary>
        /// Built once in the constructor; GetBasicSiteDetailsByID and GetBELRATOSiteByID fill it
        /// with String.Format on each call.
        /// </summary>
        private string mURLSiteFilter;

        //=====================================================================
        //                        Singleton
        //=====================================================================
        private static BCAPISiteMethods sInstance;

        public static BCAPISiteMethods instance
        {
            get
            {
                // Created lazily on first access, and every later access returns the same object,
                // so both URLs keep the bcServer value read at that first access.
                if (sInstance == null)
                {
                    sInstance = new BCAPISiteMethods();
                }
                return sInstance;
            }
        }

        private BCAPISiteMethods()
        {
            // bcServer is read here only, so a later change to it is not seen by this instance.
            mGenericURLSites = BCAPI.instance.bcServer + GENERIC_URL_SITES_PATH;
            mURLSiteFilter = mGenericURLSites + URL_SITE_FILTER_PATH;
        }


        //=====================================================================
        //                        Public interface
        //=====================================================================

        //  Get sitelist of all sites the current user is authorized to view
        //          SiteStatus.TRIALINPROGRESS | SiteStatus.TRIALEXPIRED | SiteStatus.PAID,
        public BCAPI.Status GetSiteList(List<BCAPISite> siteList)
        {
            //  Call 1 to retrieve unpaid sites
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            // The flags are combined with bitwise OR and formatted with "D", so the server
            // receives one decimal number for the combined value rather than the flag names.
            queryParams["status"] = ((BCAPISiteStatus)(BCAPISiteStatus.TRIAL_IN_PROGRESS |
                BCAPISiteStatus.TRIAL_EXPIRED |
                BCAPISiteStatus.GRACE_PERIOD)).ToString("D");
            // This first call excludes partner sites, while the paid call below passes "false" and
            // so includes them.
            queryParams["excludePartnerSite"] = "true";

            // Results are appended to the caller's list. On failure GetSiteListGeneric adds
            // nothing, so the list is left unchanged.
            BCAPI.Status status = GetSiteListGeneric(siteList, queryParams);
            // The paid sites are requested only when the first call succeeds; otherwise the first
            // call's status is returned.
            if (status == BCAPI.Status.STATUS_OK)
            {
                //  Call 2 to retrieve paid sites
                Dictionary<string, string> paidQueryParams = new Dictionary<string, string>();
                paidQueryParams["status"] = ((BCAPISiteStatus)(BCAPISiteStatus.PAID)).
                    ToString("D");
                paidQueryParams["excludePartnerSite"] = "false";

                List<BCAPISite> paidSiteList = new List<BCAPISite>();

                // From here the method returns this second call's status. If it fails, the unpaid
                // sites already added stay in siteList even though a failure is reported.
                status = GetSiteListGeneric(paidSiteList, paidQueryParams);
                if (status == BCAPI.Status.STATUS_OK && paidSiteList != null)
                {
                    //  Need a merge vs Union because of obj instances
                    //  Shouldnt be too many sites -- 
                    if (paidSiteList.Count > 0)
                    {
                        // Merges by id and keeps the first instance. Example: siteList holds [A,
                        // B] and the paid list holds [B, C]; B is skipped and C is added, giving
                        // [A, B, C]. Each paid site is checked against every entry in siteList,
                        // including any entries the caller put there beforehand.
                        foreach (var aSite in paidSiteList)
                        {
                            bool alreadyExists = false;
                            foreach (var bSite in siteList)
                            {
                                if (aSite.id == bSite.id)
                                {
                                    alreadyExists = true;
                                    break;
                                }
                            }
                            if (!alreadyExists)
                            {
                                siteList.Add(aSite);
                            }
                        }
                    }
                }
            }

            return status;
        }

        private BCAPI.Status GetSiteListGeneric(List<BCAPISite> siteList, Dictionary<string, string> queryParams)
        {
            // Returned without any request when the user is not signed in.
            BCAPI.Status status = BCAPI.Status.STATUS_UNAUTHORIZED;

            if (BCAPI.instance.isSignedIn)
            {
                // Uses the plain sites URL. The filters go through SetQuery, not through the
                // filter template.
                BCAPIREST sitesRequest = new BCAPIREST(
                    mGenericURLSites,
                    BCAPIREST.Method.GET,
                    BCAPIREST.BCReqType.GENERIC
                );
                sitesRequest.SetRetryOnAuthFailure();
                sitesRequest.SetQuery(queryParams);
                sitesRequest.apiMethodName = "ListSites";

                BCAPIREST.RequestResult result = sitesRequest.DoRequest();
                status = result.status;

                if (status == BCAPI.Status.STATUS_OK)
                {
                    //  Got the http body at least
                    JArray items = result.jsonObject.GetValue("items").Value<JArray>();
                    Trace.WriteLine("GetSiteListGeneric retrieve " + items.Count + " sites", "BELRATO:REST");

                    //  Convert the items into BCAPISites
                    foreach (JToken item in items)
                    {
                        JObject siteObj = item.Value<JObject>();
                        // Starts as an empty site and is filled from the item's JSON.
                        // kBCGenericList records that the data came from the list call.
                        BCAPISite site = new BCAPISite("", BCAPISite.DataSource.kUnknown);

                        site.FromJSON(siteObj, BCAPISite.DataSource.kBCGenericList);

                        // Appended without a duplicate check; GetSiteList handles duplicates when
                        // it merges.
                        siteList.Add(site);
                    }
                }
            }

            return status;
        }

        //  PopulateSiteDetails - use to fully populate a BCAPISite object
        //      It is broken out from get sitelists to avoid bandwidth constraints for larger login lists
        public BCAPI.Status PopulateSiteDetails(string siteID)
        {
            // The site must already be registered in BCAPISiteManager, because its IsLoggedIn and
            // restURL are used directly.
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);

            BCAPI.Status status;
            // Signs in only when the site is not already logged in. A failed sign-in status is
            // returned without requesting details.
            if (site.IsLoggedIn())
            {
                // Already logged into this site
                status = BCAPI.Status.STATUS_OK;
            }
            else
            {
                status = BCAPI.instance.SignInToSite(site);
            }

            if (status == BCAPI.Status.STATUS_OK)
            {
                // Built with the site id instead of a request type, and sent to the site's own
                // restURL.
                BCAPIREST details_t = new BCAPIREST(
                    site.restURL,
                    BCAPIREST.Method.GET,
                    siteID
                );
                details_t.SetRetryOnAuthFailure();
                BCAPIREST.RequestResult result = details_t.DoRequest();
                status = result.status;

                // if we got 200, the site list is a 
                if (status == BCAPI.Status.STATUS_OK && result.jsonObject != null)
                {
                    // The details are parsed into a new object and handed to UpdateSite, rather
                    // than written into the site fetched above.
                    BCAPISite sitelistObj = new BCAPISite("",
                        BCAPISite.DataSource.kUnknown);
                    sitelistObj.FromJSON(result.jsonObject,
                        BCAPISite.DataSource.kBCDetailAfterLogin);

                    BCAPISiteManager.instance.UpdateSite(sitelistObj);
                }
            }

            return status;
        }


        /// <summary>
        /// Unlike PopulateSiteDetails, this does not call SignInToSite. The site must already be
        /// registered in BCAPISiteManager, since its domainsURL is used directly.
        /// </summary>
        public BCAPI.Status PopulateSignedInSiteDomains(string siteID)
        {
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);

            BCAPIREST site_t = new BCAPIREST(
                site.domainsURL,
                BCAPIREST.Method.GET,
                siteID
            );
            site_t.SetRetryOnAuthFailure();
            var result = site_t.DoRequest();

            BCAPI.Status status = result.status;

            // if we got 200, the site list is a 
            if (status == BCAPI.Status.STATUS_OK)
            {
                JArray domains = result.jsonObject.GetValue("items").Value<JArray>();
                if (domains != null)
                {
                    // Replaces the site's domain list on each successful call, holding the
                    // domainName of every returned item.
                    site.domains = new List<string>();

                    foreach (JToken domItem in domains)
                    {
                        JObject domObj = domItem.Value<JObject>();
                        site.domains.Add(domObj.GetValue("domainName").Value<string>());
                    }
                }
                else
                {
                    // A response without an items array is reported as a bad request even though
                    // the HTTP call succeeded.
                    status = BCAPI.Status.STATUS_BAD_REQUEST;
                }
            }

            return status;
        }


        
        //  To be used only by Trial & Migration for now
        //  -- will request the Generic API (which both users with and without sites have access to)
        //  and bubble up the right site or 
        public BCAPI.Status GetBasicSiteDetailsByID(string siteID)
        {
            BCAPI.Status status = BCAPI.Status.STATUS_UNAUTHORIZED;

            if (BCAPI.instance.isSignedIn)
            {
                // All four statuses are included, so the lookup finds the site whatever its
                // status.
                BCAPISiteStatus filterSiteStatus = BCAPISiteStatus.TRIAL_IN_PROGRESS | BCAPISiteStatus.TRIAL_EXPIRED | BCAPISiteStatus.GRACE_PERIOD | BCAPISiteStatus.PAID;
                // For a combined flag value N and siteID "abc", the URL becomes the sites URL
                // followed by "?status=N&id=abc".
                BCAPIREST sitesRequest = new BCAPIREST(
                    String.Format(mURLSiteFilter,filterSiteStatus.ToString("D"), siteID),
                    BCAPIREST.Method.GET,
                    BCAPIREST.BCReqType.GENERIC
                );
                sitesRequest.SetRetryOnAuthFailure();
                BCAPIREST.RequestResult result = sitesRequest.DoRequest();
                status = result.status;

                if (status == BCAPI.Status.STATUS_OK)
                {
                    //  Got the http body at least
                    JArray items = result.jsonObject.GetValue("items").Value<JArray>();

                    // Only the first matching item is used. An empty result means the signed-in
                    // user cannot see that site, which is reported as a site-user mismatch.
                    if (items != null && items.Count > 0)
                    {
                        BCAPISite site = new BCAPISite("", BCAPISite.DataSource.kUnknown);
                        site.FromJSON(items[0].Value<JObject>(), BCAPISite.DataSource.kBCDetailByID);
                        BCAPISiteManager.instance.UpdateSite(site);
                    }
                    else
                    {
                        status = BCAPI.Status.STATUS_BC_SITE_USER_MISMATCH;
                    }
                }
            }

            return status;
        }

        //  Used by Migration site selection
        internal BCAPISite GetBELRATOSiteByID(string siteID)
        {
            // Stays null when the user is not signed in, the request fails or nothing matches.
            // Unlike GetBasicSiteDetailsByID, the found site is returned but not registered with
            // BCAPISiteManager.
            BCAPISite site = null;
        
            if (BCAPI.instance.isSignedIn)
            {
                BCAPISiteStatus filterSiteStatus = BCAPISiteStatus.TRIAL_IN_PROGRESS | 
                    BCAPISiteStatus.TRIAL_EXPIRED | BCAPISiteStatus.GRACE_PERIOD | BCAPISiteStatus.PAID;
                BCAPIREST sitesRequest = new BCAPIREST(
                    String.Format(mURLSiteFilter, filterSiteStatus.ToString("D"), siteID),
                    BCAPIREST.Method.GET,
                    BCAPIREST.BCReqType.GENERIC
                );

                sitesRequest.SetRetryOnAuthFailure();
                BCAPIREST.RequestResult result = sitesRequest.DoRequest();
                if (result.status == BCAPI.Status.STATUS_OK)
                {
                    //  Got the http body at least
                    JArray items = result.jsonObject.GetValue("items").Value<JArray>();

                    if (items != null && items.Count > 0)
                    {
                        site = new BCAPISite("", BCAPISite.DataSource.kUnknown);
                        site.FromJSON(items[0].Value<JObject>(), BCAPISite.DataSource.kBCDetailByID);
                    }
                }
            }

            return site;
        }

        //  Create a site in the background
        public BCAPI.BCAPIStatus CreateTrialSite(string subDomain, 
            string company, string countryCode, int timeZoneId, int dataCenterId, out string siteID)
        {
            // Set first, so every return path leaves it null unless the new site is found in the
            // list.
            siteID = null;
            BCAPI.Status status = BCAPI.Status.STATUS_UNAUTHORIZED;
            // Keeps STATUS_NO_RESPONSE when the user is not signed in, because no request is made.
            BCAPI.Status substatus = BCAPI.Status.STATUS_NO_RESPONSE;
            if (BCAPI.instance.isSignedIn)
            {
                dynamic payloadObject = new JObject();
                // Set agreed to TOS to true because we do not display TOS anywhere
                // We are however required to set this to true in the API

                payloadObject.subdomain = subDomain;
                // These values are sent as JSON strings, not as a boolean and a number.
                payloadObject.agreeToTermsOfUse = "true";
                payloadObject.creatorTypeId = "1"; // source may be 0 means "seeded" else 1 means AW, SDK, GA etc
                if (!string.IsNullOrEmpty(company))
                {
                    payloadObject.company = company;
                }
                if (!string.IsNullOrEmpty(countryCode))
                {
                    payloadObject.countryCode = countryCode;
                }
                // A timeZoneId of 0 and a dataCenterId of -1 mean the field is left out of the
                // payload.
                if (timeZoneId != 0)
                {
                    payloadObject.timezoneId = timeZoneId;
                }
                if (dataCenterId != -1)
                    payloadObject.dataCenterId = dataCenterId;
                // Serialized compactly, without indentation, for the request body.
                string payloadString = ((JObject)payloadObject).ToString(Newtonsoft.Json.Formatting.None);

                BCAPIREST sitecreateRequest = new BCAPIREST(
                    this.mGenericURLSites,
                    BCAPIREST.Method.POST,
                    BCAPIREST.BCReqType.GENERIC
                );

                // extend the timeout - we want to make sure a failure does not follow by a retry that results 
                // in a second site getting created
                sitecreateRequest.SetTimeout(kCreateTrialSiteTimeout);

                sitecreateRequest.SetPayload(payloadString);
                sitecreateRequest.SetRetryOnAuthFailure();
                sitecreateRequest.apiMethodName = "CreateTrialSite";
                BCAPIREST.RequestResult result = sitecreateRequest.DoRequest();
                status = result.status;
                substatus = result.subStatus;
                // Only STATUS_CREATED leads to the site lookup. Any other status is returned as
                // is, together with the substatus.
                if (status == BCAPI.Status.STATUS_CREATED)
                {
                    // then a site creation was successful
                    string strResponseLocationHeader = result.location;

                    // The Location header is the only link from the response to the new site.
                    // Without it the id cannot be found.
                    if (string.IsNullOrEmpty(strResponseLocationHeader))
                    {
                        status = BCAPI.Status.STATUS_BAD_REQUEST;
                    }
                    else
                    {
                        BCAPISite site = null;

                        // Determine what the site id is
                        BCAPI.Status ListSiteStatus = BCAPI.Status.STATUS_BC_SITE_UNDER_SPECD;

                        // Find the site list item that the redirect site is pointing at
                        if (!String.IsNullOrEmpty(strResponseLocationHeader))
                        {
                            List<BCAPISite> sitelist = new List<BCAPISite>();

                            // Reuses both GetSiteList calls, so the new site must appear in either
                            // the unpaid or the paid results.
                            ListSiteStatus = GetSiteList(sitelist);
                            if (ListSiteStatus == BCAPI.Status.STATUS_OK)
                            {
                                if (sitelist.Count > 0)
                                {
                                    // find the right site 
                                    bool foundSiteInSiteListAPI = false;
                                    foreach (BCAPISite _site in sitelist)
                                    {
                                        // Exact string comparison between the Location header and
                                        // restURL. Any difference in form means no match.
                                        if (strResponseLocationHeader == _site.restURL)
                                        {
                                            site = _site;
                                            siteID = site.id;
                                            foundSiteInSiteListAPI = true;
                                            break;
                                        }
                                    }

                                    // Reached only when the list is not empty. An empty list skips
                                    // this block, so the status stays STATUS_CREATED while siteID
                                    // stays null.
                                    if (!foundSiteInSiteListAPI)
                                    {
                                        status = BCAPI.Status.STATUS_BC_SITE_USER_MISMATCH;
                                    }

                                }

                            }
                        }

                        // Now that we have the site, update the DB
                        if (site != null)
                        {
                            // Registered with the manager only when a matching site was found.
                            BCAPISiteManager.instance.AddSite(site);
                        }
                        // A failed site listing replaces STATUS_CREATED in the returned status,
                        // even though the POST succeeded.
                        if (ListSiteStatus != BCAPI.Status.STATUS_OK)
                        {
                            status = ListSiteStatus;
                        }
                    }

                }
            }

            // Pairs the final status with the substatus taken from the create request.
            return new BCAPI.BCAPIStatus(status, substatus);

        }
    }

} // end of BELRATO
