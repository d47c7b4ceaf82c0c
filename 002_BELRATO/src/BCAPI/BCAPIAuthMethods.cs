/*
 * Requests one-time tokens over REST through a singleton created on first use. A generic token
 * needs the shared BCAPI sign-in and is posted to a fixed admin path on the server. A site token
 * first signs in to the given site and is then posted to that site's own token URL. Both methods
 * return the request status and write the token into the ref argument only on STATUS_OK, leaving
 * the caller's string unchanged otherwise. Defining TRACE keeps the Trace.WriteLine calls compiled
 * in.
 */
#define TRACE

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace BCAPI
{
    internal class BCAPIAuthMethods
    {
        private const string GENERIC_ONE_TIME_TOKEN_URL_PATH = "/api/v1/admin/tokens/onetime" ;

        /// <summary>
        /// Stays null until the instance getter first runs, which then creates and keeps the single
        /// object.
        /// </summary>
        private static BCAPIAuthMethods sInstance = null;

        public static BCAPIAuthMethods instance {
            get {
                if (sInstance == null)
                {
                    sInstance = new BCAPIAuthMethods();
                }
                return sInstance;
            }
        }

        private BCAPIAuthMethods()
        {
        }

        public BCAPI.Status GetGenericOneTimeToken(ref string token)
        {
            // Returns without making any network call when there is no generic sign-in.
            if (!BCAPI.instance.isSignedIn)
            {
                return BCAPI.Status.STATUS_UNAUTHORIZED;
            }

            string url = BCAPI.instance.bcServer + GENERIC_ONE_TIME_TOKEN_URL_PATH;
            BCAPIREST getOneTimeTokenRest = new BCAPIREST(url, BCAPIREST.Method.POST, BCAPIREST.BCReqType.GENERIC);
            getOneTimeTokenRest.SetRetryOnAuthFailure();

            BCAPIREST.RequestResult requestResult = getOneTimeTokenRest.DoRequest();
            BCAPI.Status status = requestResult.status;

            if (status == BCAPI.Status.STATUS_OK)
            {
                // On success the response must be a JSON object with a string "token" field.
                token = requestResult.jsonObject.GetValue("token").Value<string>();
                Trace.WriteLine("One time generic token obtained", "BCAPI:REST");
            }

            return status;
        }

        public BCAPI.Status GetSiteOneTimeToken(string siteID, ref string token)
        {
            //specified site token requires site side auth sign in
            //so we make sure we are signed into the site before generation the token
            BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
            // The site sign-in status gates the request, so a failed sign-in status is returned
            // unchanged.
            BCAPI.Status status = BCAPI.instance.SignInToSite(site);

            if (status == BCAPI.Status.STATUS_OK)
            {
                // The site-based constructor ties the request to the site rather than to the
                // generic request type.
                BCAPIREST getOneTimeTokenRest = new BCAPIREST(site.oneTimeTokenURL, BCAPIREST.Method.POST, site);
                getOneTimeTokenRest.SetRetryOnAuthFailure();
                BCAPIREST.RequestResult requestResult = getOneTimeTokenRest.DoRequest();
                status = requestResult.status;

                if (status == BCAPI.Status.STATUS_OK)
                {
                    token = requestResult.jsonObject.GetValue("token").Value<string>();
                    Trace.WriteLine("One time site token obtained", "BCAPI:REST");
                }
            }

            return status;
        }
    }
}
