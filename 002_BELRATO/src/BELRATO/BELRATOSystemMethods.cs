using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;


namespace BELRATO
{
    //  BELRATOSystemMethods
    //  A singleton object for the public BELRATO to containg methods related to
    //  System management. One instance is maintained
    //
    //  BELRATOSystemMethods provides access to the System management features
    internal class BELRATOSystemMethods
    {
        //=====================================================================
        //                        Static factory for unity builds
        //=====================================================================
        private static readonly BELRATOSystemMethods sInstance = new BELRATOSystemMethods();
        public static BELRATOSystemMethods instance
        {
            get
            {
                return sInstance;
            }
        }

        //=====================================================================
        //                        Private constants
        //=====================================================================
        private List<BELRATODataCenter> mDataCenterList;
        private List<BELRATOTimeZone> mTimeZoneList;

        private const string GENERIC_URL_SYSTEM_PATH = "/api/v1/admin/system";


        //=====================================================================
        //                        Private member data
        //=====================================================================
        //  stored for thread safety
        private string mGenericUrlSystem;


        //=====================================================================
        //                        Public methods
        //=====================================================================
        public BELRATOSystemMethods()
        {
            mGenericUrlSystem = BELRATO.instance.bcServer + GENERIC_URL_SYSTEM_PATH; ;
        }

        //  Returns an auto-generated domain from the name of the site
        //      If you will call CreateSite with this domain, use GenerateUniqueSubdomain1
        public BELRATO.Status GenerateUniqueSubdomain(string siteName, out string uniqueDomain)
        {
            uniqueDomain = string.Empty;

            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            queryParams["name"] = siteName;

            BCAPIREST subdomain_t = new BCAPIREST(
                mGenericUrlSystem + "/subdomain",
                BCAPIREST.Method.GET,
                BCAPIREST.BCReqType.SYSTEM
            );
            subdomain_t.SetRetryOnAuthFailure();
            subdomain_t.SetQuery(queryParams);
            var result = subdomain_t.DoRequest();
            BELRATO.Status status = result.status;
            if (status == BELRATO.Status.STATUS_OK)
            {
                uniqueDomain = result.jsonObject.GetValue("Subdomain").Value<string>();
            }

            return status;
        }

        private void CopyTimeZoneList(List<BELRATOTimeZone> timeZones)
        {
            // return a copy of the local list
            foreach (var aZone in mTimeZoneList)
            {
                timeZones.Add(new BELRATOTimeZone(aZone.name, aZone.id));
            }
        }

        public BELRATO.Status GetTimeZoneList(List<BELRATOTimeZone> timeZones)
        {
           
            if (mTimeZoneList != null)
            {
                CopyTimeZoneList(timeZones);
                return BELRATO.Status.STATUS_OK;
            }

            BELRATO.Status status = BELRATO.Status.STATUS_UNAUTHORIZED;
            
            BCAPIREST timezone_t = new BCAPIREST(
                mGenericUrlSystem + "/timezones",
                BCAPIREST.Method.GET,
                BCAPIREST.BCReqType.SYSTEM
            );
            timezone_t.SetRetryOnAuthFailure();
            timezone_t.apiMethodName = "GetTimeZone";
            BCAPIREST.RequestResult result = timezone_t.DoRequest();
            status = result.status;
            /**
             * {'page':'0','limit':'50', 'hasMore':'False', 'total':'17', 'items:.....'}
             *      "items":{"items":[
                      {
                          "displayName": "(GMT+09:00) Osaka, Sapporo, Tokyo",
                          "fromUtctime": "+0540",
                          "id": "1111",
                          "toUtctime": "+0540"
                      },...
             */
            if (status == BELRATO.Status.STATUS_OK)
            {
                JArray items = result.jsonObject.GetValue("items").Value<JArray>();
                if (items.Count > 0)
                {
                    mTimeZoneList = new List<BELRATOTimeZone>();

                    foreach (JToken item in items)
                    {
                        JObject zoneObj = item.Value<JObject>();
                        string displayName = zoneObj.GetValue("displayName").Value<string>();
                        string zoneId = zoneObj.GetValue("id").Value<string>();
                        BELRATOTimeZone timezone = new BELRATOTimeZone(displayName, zoneId);
                        mTimeZoneList.Add(timezone);
                    }
                    CopyTimeZoneList(timeZones);
                }
            }

            return status;
           
        }

        private void CopyDataCenterList(List<BELRATODataCenter> dataCenters)
        {
            // return a copy of the local list
            foreach (var aZone in mDataCenterList)
            {
                dataCenters.Add(new BELRATODataCenter(aZone.name, aZone.id));
            }
        }

        public BELRATO.Status GetDatacenterList(List<BELRATODataCenter> dataCenters)
        {
            if (mDataCenterList != null)
            {
                CopyDataCenterList(dataCenters);
                return BELRATO.Status.STATUS_OK;
            }

            BELRATO.Status status = BELRATO.Status.STATUS_UNAUTHORIZED;

            if (BELRATO.instance.isSignedIn)
            {
                /**
                 * GET {{API_VERSION}}datacenters?active=true
(R) active bool If true, restricts list to active datacenters. Active indicates that the data center is available/enabled.
acceptNewSites bool If true, restricts list to datacenters accepting new sites. AcceptNewSites indicates that the data center is accepting new sites. Some data centers may not be accepting new sites, but remain available/enabled to support existing sites.
appliesToDefaultSite bool If true, restricts list to data centers that apply to a site created using the ZeroTouch mechanism.
name string Name of the data center.
type  string Type of data center. The zerotouch indicates that the data center applies to a site created using the ZeroTouch mechanism.


                 */
                Dictionary<string, string> queryParams = new Dictionary<string, string>();
                queryParams["active"] = "true";
                queryParams["acceptNewSites"] = "true";
                BCAPIREST datacenter_t = new BCAPIREST(
                    mGenericUrlSystem + "/datacenters",
                    BCAPIREST.Method.GET,
                    BCAPIREST.BCReqType.GENERIC
                );
                datacenter_t.SetQuery(queryParams);
                datacenter_t.SetRetryOnAuthFailure();
                datacenter_t.apiMethodName = "GetDatacenter";
                BCAPIREST.RequestResult result = datacenter_t.DoRequest();
                status = result.status;
                /**
                data center list e.g.
                 {
                    "items": [{
                        "id": "1",
                        "name": "Staging 63",
                        "type": "zerotouch",
                        "location": "USA: Sunnyvale, CA",
                        "displayLocation": "UNITED STATES: Sunnyvale,CA",
                        "previewDaysRemaining": "60",
                        "active": true,
                        "acceptNewSites": true,
                        "preview": true,
                        "available": false,
                        "appliesToDefaultSite": false,
                        "status": 1
                    },
                    {
                        "id": "101",
                        "name": "US - SUNNYVALE",
                        "type": "release",
                        "location": "USA: Sunnyvale, CA",
                        "displayLocation": "UNITED STATES: Sunnyvale,CA",
                        "active": true,
                        "acceptNewSites": true,
                        "preview": false,
                        "available": true,
                        "appliesToDefaultSite": true,
                        "status": 1
                    },
                */

                if (status == BELRATO.Status.STATUS_OK)
                {
                    JArray items = result.jsonObject.GetValue("items").Value<JArray>();

                    if (items.Count > 0)
                    {
                        mDataCenterList = new List<BELRATODataCenter>();

                        foreach (JToken item in items)
                        {
                            JObject centerObj = item.Value<JObject>();
                            string datacenterName = centerObj.GetValue("name").Value<string>();
                            string datacenterId = centerObj.GetValue("id").Value<string>();
                            BELRATODataCenter datacenter = new BELRATODataCenter(datacenterName, datacenterId);
                            mDataCenterList.Add(datacenter);
                        }
                        CopyDataCenterList(dataCenters);
                    }
                }


            }

            return status;
               
        }


    } // end of BELRATOSystemMethods

} // end of BELRATO
