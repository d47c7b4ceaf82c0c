using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;


namespace BCAPI
{
    //  BCAPISystemMethods
    //  A singleton object for the public BELRATO to containg methods related to
    //  System management. One instance is maintained
    //
    //  BCAPISystemMethods provides access to the System management features
    internal class BCAPISystemMethods
    {
        //=====================================================================
        //                        Static factory for unity builds
        //=====================================================================
        private static readonly BCAPISystemMethods sInstance = new BCAPISystemMethods();
        public static BCAPISystemMethods instance
        {
            get
            {
                return sInstance;
            }
        }

        //=====================================================================
        //                        Private constants
        //=====================================================================
        private List<BCAPIDataCenter> mDataCenterList;
        private List<BCAPITimeZone> mTimeZoneList;

        private const string GENERIC_URL_SYSTEM_PATH = "/api/v1/admin/system";


        //=====================================================================
        //                        Private member data
        //=====================================================================
        //  stored for thread safety
        private string mGenericUrlSystem;


        //=====================================================================
        //                        Public methods
        //=====================================================================
        public BCAPISystemMethods()
        {
            mGenericUrlSystem = BCAPI.instance.bcServer + GENERIC_URL_SYSTEM_PATH; ;
        }

        //  Returns an auto-generated domain from the name of the site
        //      If you will call CreateSite with this domain, use GenerateUniqueSubdomain1
        public BCAPI.Status GenerateUniqueSubdomain(string siteName, out string uniqueDomain)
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
            BCAPI.Status status = result.status;
            if (status == BCAPI.Status.STATUS_OK)
            {
                uniqueDomain = result.jsonObject.GetValue("Subdomain").Value<string>();
            }

            return status;
        }

        private void CopyTimeZoneList(List<BCAPITimeZone> timeZones)
        {
            // return a copy of the local list
            foreach (var aZone in mTimeZoneList)
            {
                timeZones.Add(new BCAPITimeZone(aZone.name, aZone.id));
            }
        }

        public BCAPI.Status GetTimeZoneList(List<BCAPITimeZone> timeZones)
        {
           
            if (mTimeZoneList != null)
            {
                CopyTimeZoneList(timeZones);
                return BCAPI.Status.STATUS_OK;
            }

            BCAPI.Status status = BCAPI.Status.STATUS_UNAUTHORIZED;
            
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
            if (status == BCAPI.Status.STATUS_OK)
            {
                JArray items = result.jsonObject.GetValue("items").Value<JArray>();
                if (items.Count > 0)
                {
                    mTimeZoneList = new List<BCAPITimeZone>();

                    foreach (JToken item in items)
                    {
                        JObject zoneObj = item.Value<JObject>();
                        string displayName = zoneObj.GetValue("displayName").Value<string>();
                        string zoneId = zoneObj.GetValue("id").Value<string>();
                        BCAPITimeZone timezone = new BCAPITimeZone(displayName, zoneId);
                        mTimeZoneList.Add(timezone);
                    }
                    CopyTimeZoneList(timeZones);
                }
            }

            return status;
           
        }

        private void CopyDataCenterList(List<BCAPIDataCenter> dataCenters)
        {
            // return a copy of the local list
            foreach (var aZone in mDataCenterList)
            {
                dataCenters.Add(new BCAPIDataCenter(aZone.name, aZone.id));
            }
        }

        public BCAPI.Status GetDatacenterList(List<BCAPIDataCenter> dataCenters)
        {
            if (mDataCenterList != null)
            {
                CopyDataCenterList(dataCenters);
                return BCAPI.Status.STATUS_OK;
            }

            BCAPI.Status status = BCAPI.Status.STATUS_UNAUTHORIZED;

            if (BCAPI.instance.isSignedIn)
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

                if (status == BCAPI.Status.STATUS_OK)
                {
                    JArray items = result.jsonObject.GetValue("items").Value<JArray>();

                    if (items.Count > 0)
                    {
                        mDataCenterList = new List<BCAPIDataCenter>();

                        foreach (JToken item in items)
                        {
                            JObject centerObj = item.Value<JObject>();
                            string datacenterName = centerObj.GetValue("name").Value<string>();
                            string datacenterId = centerObj.GetValue("id").Value<string>();
                            BCAPIDataCenter datacenter = new BCAPIDataCenter(datacenterName, datacenterId);
                            mDataCenterList.Add(datacenter);
                        }
                        CopyDataCenterList(dataCenters);
                    }
                }


            }

            return status;
               
        }


    } // end of BCAPISystemMethods

} // end of BELRATO
