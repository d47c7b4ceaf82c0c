/*
 * Sends one HTTP request through a pooled native proxy and wraps the reply for API callers. A
 * caller builds a BCAPIREST with a URL, a method and either a request type or a site, which picks
 * the auth token. It can then set the payload, query, timeout, retry count or content type before
 * calling DoRequest. DoRequest runs BuildRequestCurl, which borrows a proxy from RESTProxyManager
 * and loads these settings into it, then DoRequestCurl, which runs it, wraps the outputs in a
 * RequestResult and returns the proxy to the pool. On an unauthorized reply with retry enabled, a
 * shared lock and counter let one thread re-login per round before a single resend with a
 * refreshed token.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Status = BCAPI.BCAPI.Status;

namespace BCAPI
{
    /// <summary>
    /// 
    /// This wrapper class calls the REST API using CURL through the native REST proxy.
    /// 
    /// </summary>
    internal class BCAPIREST
    {
        /// <summary>
        /// Shared by all instances so that only one thread at a time does re-login and token
        /// refresh in DoRequest.
        /// </summary>
        private static readonly object mReloginLock = new object();
        /// <summary>
        /// Counts re-login rounds across all instances. DoRequest reads it before taking
        /// mReloginLock, and if it changed by the time the lock is held, another thread has already
        /// re-logged in, so this thread only refreshes its token.
        /// </summary>
        private static uint mRetryCount = 0;
        /*
         * The http response class
         */
        internal class RequestResult

        {
            /// <summary>
            /// Body bytes from the proxy; null when the proxy reported a zero-length body, since it
            /// only allocates the buffer when the size is above zero.
            /// </summary>
            byte[] response;
            /// <summary>
            /// Content-Type value with the header name stripped; only the five-argument constructor
            /// sets it.
            /// </summary>
            string contentType;
            private string _rawResponse = null;
            /// <summary>
            /// Parsed once by jsonToken and reused by jsonObject, jsonArray and subStatus.
            /// </summary>
            private JToken _jsonToken = null; // avoid re-parse

            /// <summary>
            /// Used when no HTTP exchange took place, e.g. BuildRequestCurl gives
            /// STATUS_NO_RESPONSE here when the proxy cannot build the request.
            /// </summary>
            public RequestResult(BCAPI.Status status)
            {
                this.status = status;
                this.location = null;
                this.responseURL = null;
                this.responseStatusDescription = null;
            }

            public RequestResult(BCAPI.Status status, byte[] respData, string type, string responseDescription, string loc)
            {
                this.status = status;
                this.location = loc;
                this.contentType = type;
                this.responseStatusDescription = responseDescription;
                this.response = respData;

                // Reading rawResponse decodes and caches the body now; the trace shows at most 64
                // characters, so a 200-character body logs "Response len=200" and its first 64
                // characters.
                int len = this.rawResponse.Length;
                System.Diagnostics.Trace.Write("Response len=" + len + " " + this.rawResponse.Substring(0, len > 64 ? 64 : len), "BELRATO:REST");
                this.responseURL = null;
            }
            public bool isJson
            {
                // Substring match, so "application/json; charset=UTF-8" also counts as JSON.
                get { return this.contentType.IndexOf("application/json", StringComparison.InvariantCultureIgnoreCase) >= 0; }
            }

            public bool isBinary
            {
                get { return this.contentType.IndexOf("application/octet-stream", StringComparison.InvariantCultureIgnoreCase) >= 0; }
            }

            public bool isUTF8
            {
                // Picks the decoding in rawResponse: UTF-8 when present, Encoding.Default
                // otherwise.
                get { return this.contentType.IndexOf("charset=utf-8", StringComparison.InvariantCultureIgnoreCase) >= 0; }
            }

            public JObject jsonObject
            {
                get
                {
                    // Null when the body is empty or could not be parsed.
                    if (this.jsonToken != null)
                        return this.jsonToken.Value<JObject>();
                    return null;
                }
            }

            public JArray jsonArray
            {
                get
                {
                    if (this.jsonToken != null)
                        return this.jsonToken.Value<JArray>();
                    return null;
                }
            }

            public BCAPI.Status status
            {
                get;
                private set;
            }

            public BCAPI.Status subStatus
            {
                get
                {
                    // Reads the "code" field of a JSON object body and casts it to Status, e.g.
                    // {"code": 5} gives (Status)5; without JSON or a code field the result is
                    // STATUS_NO_RESPONSE.
                    Status ret = BCAPI.Status.STATUS_NO_RESPONSE;
                    JToken tokenStatus;
                    if (this.isJson && this.jsonObject != null && this.jsonObject.TryGetValue("code", out tokenStatus))
                    {
                        ret = (BCAPI.Status)((int)tokenStatus);
                    }
                    return ret;
                }
            }

            private JToken jsonToken
            {
                get
                {
                    // A failed parse is logged and leaves _jsonToken null, so the next access
                    // tries to parse again.
                    if (_jsonToken == null && !string.IsNullOrEmpty(rawResponse))
                    {
                        try
                        {
                            _jsonToken = JToken.Parse(rawResponse);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.Write("Parse json exception=" + ex + " json=" + rawResponse, "BELRATO:REST");

                        }
                    }
                    return _jsonToken;
                }
            }

            // The binary response for a download binary operation
            public byte[] GetRequestDataBinary()
            {
                return response;
            }

            // The JSON response for an API operation
            public string GetRequestDataString()
            {
                return this.rawResponse;
            }

            /*
             * Common accessors for Request Results
             */
            public string location
            {
                get;
                private set;
            }

            internal string responseURL
            {
                get;
                private set;
            }

            public string responseStatusDescription
            {
                get;
                private set;
            }

            // Raw response as string, normally it's valid for JSON response
            public string rawResponse
            {
                get
                {
                    // Decoded and trimmed once; an absent body becomes an empty string, so callers
                    // can use Length and Substring without a null check.
                    if (_rawResponse == null)
                    {
                        if (response != null)
                        {
                            if (this.isUTF8)
                                _rawResponse = Encoding.UTF8.GetString(response).Trim();
                            else
                                _rawResponse = Encoding.Default.GetString(response).Trim();
                        }

                        if (_rawResponse == null)
                            _rawResponse = string.Empty;
                    }
                    
                    return _rawResponse;
                }
            }

            public String apiCallStack
            {
                get;
                set;
            }
            public string apiURL
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Mapped to the verb string in BuildRequestCurl.
        /// </summary>
        internal enum Method
        {
            GET, POST, PUT, DELETE
        }

        /// <summary>
        /// SYSTEM requests send no token, SITE requests use the site's token and GENERIC ones the
        /// generic login token.
        /// </summary>
        internal enum BCReqType
        {
            SITE, GENERIC, SYSTEM
        }

        /// <summary>
        /// Replaced on every build and send; DoRequest returns whatever is here at the end.
        /// </summary>
        RequestResult requestResult;

        // The native CURL proxy
        BCAPIRESTDotnetProxy belratoRESTNativeProxy;

        // url for REST operation
        string url;
        /// <summary>
        /// Null for non-site requests; DoRequest uses it to decide which token to refresh after
        /// re-login.
        /// </summary>
        string siteID;
        /// <summary>
        /// Left empty means BuildRequestCurl sets no authorization on the proxy.
        /// </summary>
        string token = String.Empty;
        /// <summary>
        /// Only passed to the proxy when SetContentType has set customContentType; otherwise the
        /// proxy keeps the null it got from Reset.
        /// </summary>
        string contentType = "application/json; charset=UTF-8"; // default Content-Type for REST API
        Method requestMethod;
        BCReqType bcReqType;
        Dictionary<string, string> query;
        byte[] payload;
        string payloadStr;
        /// <summary>
        /// Zero means unset; the proxy then gets no timeout.
        /// </summary>
        int timeout;
        int retryCount;
        /// <summary>
        /// Set by SetRetryOnAuthFailure; DoRequest clears it after a failed re-login or after its
        /// one retry.
        /// </summary>
        bool loginAndRetryOnAuthFailure = false;
        bool customContentType = false;
        /// <summary>
        /// When set, each BuildRequestCurl re-encodes payloadStr as UTF-8 into payload, replacing
        /// any byte payload.
        /// </summary>
        bool stringPayload = false;

        /// <summary>
        /// Non-SYSTEM requests take the generic token now; it is only refreshed later by the retry
        /// path in DoRequest.
        /// </summary>
        internal BCAPIREST(string reqUrl, Method method, BCReqType reqType)
        {
            this.url = reqUrl;
            this.requestMethod = method;
            this.bcReqType = reqType;
            this.siteID = null;

            if (this.bcReqType != BCReqType.SYSTEM)
            {
                this.token = BCAPILogin.instance.authTokenGeneric;
            }
        }

        internal BCAPIREST(string reqUrl, Method method, BCAPISite site)
        {
            url = reqUrl;
            requestMethod = method;
            bcReqType = BCReqType.SITE;
            siteID = site.id;
            // The site must already be registered with BCAPISiteManager, since its token is read
            // from there.
            this.token = BCAPISiteManager.instance.GetSite(site.id).token;
        }

        internal BCAPIREST(string reqUrl, Method method, string siteId)
        {
            url = reqUrl;
            requestMethod = method;
            bcReqType = BCReqType.SITE;
            siteID = siteId;
            this.token = BCAPISiteManager.instance.GetSite(siteID).token;
        }

        // Callers should use mthods below to fill the payload
        internal void SetPayload(string data)
        {
            // Null or empty strings are ignored, leaving any earlier payload in place.
            if (!string.IsNullOrEmpty(data))
            {
                stringPayload = true;
                this.payloadStr = data;
            }
        }

        internal void SetPayload(byte[] data)
        {
            if (data != null)
                this.payload = data;
        }

        /// <summary>
        /// Null or empty dictionaries are ignored; SetTimeout and SetRetryCount below likewise
        /// ignore values of zero or less.
        /// </summary>
        internal void SetQuery(Dictionary<string, string> data)
        {
            if (data != null && data.Count > 0)
                query = data;
        }

        internal void SetTimeout(int timeoutValue)
        {
            if (timeoutValue > 0)
                timeout = timeoutValue;
        }

        internal void SetRetryCount(int count)
        {
            if (count > 0)
                retryCount = count;
        }

        internal void SetContentType(string type)
        {
            if (!string.IsNullOrEmpty(type))
            {
                customContentType = true;
                contentType = type;
            }
        }

        internal void SetRetryOnAuthFailure()
        {
            loginAndRetryOnAuthFailure = true;
        }

        /// <summary>
        /// The result is never null on return: BuildRequestCurl either fails and stores
        /// STATUS_NO_RESPONSE or succeeds and DoRequestCurl stores the reply.
        /// </summary>
        internal RequestResult DoRequest()
        {
            long t0 = DateTime.Now.Ticks;

            Trace("\n\n-- Start request (" + apiMethodName + ")--", "BELRATO:REST");
            // HasDebugAPIResult returns false, so every call takes the else branch.
            if (HasDebugAPIResult())
            {
            }
            else
            {
                if (BuildRequestCurl())
                {
                    DoRequestCurl();
                }

                // The counter is read before the lock so that a re-login done by another thread
                // while this one waited is detected below.
                if (this.requestResult.status == Status.STATUS_UNAUTHORIZED && loginAndRetryOnAuthFailure)
                {
                    // Check before relogin, it may relogin by concurrent thread
                    uint rc = mRetryCount;
                    lock (mReloginLock)
                    {
                        // Unchanged counter means no one has re-logged in since this request
                        // failed, so this thread does it; a failed ReLogin cancels the retry.
                        if (rc == mRetryCount)
                        {
                            if (BCAPILogin.instance.ReLogin().status != Status.STATUS_OK)
                                this.loginAndRetryOnAuthFailure = false;
                        }
                        else if (!BCAPILogin.instance.isSignedIn)
                        {
                            // In case abnormal we have marked as logoff
                            this.loginAndRetryOnAuthFailure = false;
                        }

                        // Picks up the fresh token: generic for non-site requests (none for
                        // SYSTEM), or the site's token after logging in to that site if needed.
                        if (this.loginAndRetryOnAuthFailure)
                        {
                            if (String.IsNullOrEmpty(this.siteID))
                            {
                                if (this.bcReqType != BCReqType.SYSTEM)
                                {
                                    this.token = BCAPILogin.instance.authTokenGeneric;
                                }
                            }
                            else
                            {
                                BCAPISite site = BCAPISiteManager.instance.GetSite(this.siteID);
                                // A site missing from the manager is fetched by id and registered
                                // so the login and token lookups below can find it.
                                if (site == null)
                                {
                                    site = BCAPISiteMethods.instance.GetBELRATOSiteByID(this.siteID);
                                    if (site != null)
                                        BCAPISiteManager.instance.AddSite(site);
                                }

                                if (site != null)
                                {
                                    if (!site.IsLoggedIn())
                                        BCAPILogin.instance.LoginSite(this.siteID);

                                    if (site.IsLoggedIn())
                                    {
                                        this.token = BCAPISiteManager.instance.GetSite(this.siteID).token;
                                    }
                                    else
                                    {
                                        this.loginAndRetryOnAuthFailure = false; // Not able to ReLogin
                                    }
                                }
                                else
                                    this.loginAndRetryOnAuthFailure = false;
                            }
                        }

                        // Incremented whether or not re-login succeeded, so threads still holding
                        // the old value skip ReLogin.
                        mRetryCount++;
                    }

                    if (this.loginAndRetryOnAuthFailure)
                    {
                        if (BuildRequestCurl())
                            DoRequestCurl();
                        // Cleared even when the resend fails again, so neither this call nor a
                        // later DoRequest on this instance retries a second time.
                        this.loginAndRetryOnAuthFailure = false;  // no second retry
                    }
                }
            }
            
            Trace("Request status = " + requestResult.status, "BELRATO:REST");
            Trace("-- End request (" + apiMethodName + ")--\n\n\n", "BELRATO:REST");

            // Logs the elapsed time in ticks between the start of DoRequest and now.
            BCAPIDebug.instance.PerfLog("BCAPIRest", apiMethodName, t0, DateTime.Now.Ticks);

            return requestResult;
        }

        private bool BuildRequestCurl()
        {
            // A proxy still held from an earlier build is returned to the pool before borrowing a
            // new one.
            if (this.belratoRESTNativeProxy != null)
            {
                RESTProxyManager.instance.ReleaseProxy(this.belratoRESTNativeProxy);
                this.belratoRESTNativeProxy = null;
            }

            this.requestResult = null;

            UriBuilder uriBuilder = new UriBuilder(url);

            if (query != null)
            {
                // Query pairs are URL-encoded and joined with "&"; Substring(1) drops the "?" that
                // UriBuilder.Query returns. For url ".../x?a=1" and query {b: "c d"} the query
                // becomes "a=1&b=c+d".
                foreach (string key in query.Keys)
                {
                    if ((uriBuilder.Query != null) && (uriBuilder.Query.Length > 1))
                        uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(query[key]);
                    else
                        uriBuilder.Query = HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(query[key]);
                }
            }

            string methodString = string.Empty;

            switch (this.requestMethod)
            {
                case Method.GET:
                    {
                        methodString = "GET";
                    }
                    break;
                case Method.POST:
                    {
                        methodString = "POST";
                    }
                    break;
                case Method.PUT:
                    {
                        methodString = "PUT";
                    }
                    break;
                case Method.DELETE:
                    {
                        methodString = "DELETE";
                    }
                    break;
            }
               
            // Reset(url, method) clears the settings left by the previous user, so only values
            // configured on this request reach the proxy.
            this.belratoRESTNativeProxy = RESTProxyManager.instance.GetProxy();

            this.belratoRESTNativeProxy.Reset(uriBuilder.Uri.AbsoluteUri, methodString);
            if (customContentType)
                belratoRESTNativeProxy.contentType = this.contentType;

            if (timeout > 0)
                belratoRESTNativeProxy.timeout = this.timeout;

            if (!string.IsNullOrEmpty(token))
                belratoRESTNativeProxy.token = this.token;

            if (retryCount > 0)
                belratoRESTNativeProxy.retryCount = this.retryCount.ToString();

            if (stringPayload)
                payload = Encoding.UTF8.GetBytes(payloadStr);
            if (payload != null)
                belratoRESTNativeProxy.payload = this.payload;

            Trace("Sending " + methodString + " to " + uriBuilder.Uri.AbsoluteUri.ToString().Replace("%", "%%") + " using " + (bcReqType == BCReqType.SYSTEM ? "no" : bcReqType == BCReqType.SITE ? "site" : "generic") + " authentication.", "BELRATO:REST");

            if (payload != null && payload.Length > 0)
            {
                if (stringPayload)
                {
                    // UploadTextFile payloads log only their length; other strings longer than
                    // 1024 characters log their first 1023.
                    if (apiMethodName == "UploadTextFile")
                    {
                        Trace("-- with data: UploadTextFile length=" + payloadStr.Length, "BELRATO:RESTPayload");
                    }
                    else if (payloadStr.Length > 1024)
                    {
                        Trace("-- with data: " + payloadStr.Substring(0, 1023) + " ...", "BELRATO:RESTPayload");
                    }
                    else
                    {
                        Trace("-- with data: " + payloadStr, "BELRATO:RESTPayload");
                    }
                }
                else
                {
                    Trace("-- with data: length=" + payload.Length, "BELRATO:RESTPayload");
                }
            }

            Trace("-- retryOnAuthFailure: " + (this.loginAndRetryOnAuthFailure ? "true" : "false"), "BELRATO:Misc");

            // On failure the proxy goes back to the pool and a STATUS_NO_RESPONSE result is
            // stored, so DoRequest skips DoRequestCurl but still has a result to return.
            bool built = belratoRESTNativeProxy.BuildRequest();
            if (!built)
            {
                RESTProxyManager.instance.ReleaseProxy(this.belratoRESTNativeProxy);
                this.belratoRESTNativeProxy = null;
                this.requestResult = new RequestResult(Status.STATUS_NO_RESPONSE);
            }
            return built;
        }

        /// <summary>
        /// Needs a successful BuildRequestCurl first; after copying the outputs the proxy is
        /// returned to the pool and must not be used again here.
        /// </summary>
        private void DoRequestCurl()
        {
            BCAPI.Status httpResponseStatus;
            byte[] response;
            string respType;
            string respDes;
            string loc;

            this.belratoRESTNativeProxy.DoRequest(out httpResponseStatus, out response, out respType, out respDes, out loc);
            this.requestResult = new RequestResult(httpResponseStatus, response, respType, respDes, loc);

            RESTProxyManager.instance.ReleaseProxy(this.belratoRESTNativeProxy);
            this.belratoRESTNativeProxy = null;
        }

        private void Trace(String message, String category = "BELRATO:REST")
        {
            System.Diagnostics.Trace.Write(message, category);
        }

        private bool HasDebugAPIResult()
        {
            return false;
        }

        /// <summary>
        /// Appears in the start and end traces and the perf log, and selects the shortened payload
        /// logging for UploadTextFile.
        /// </summary>
        [DefaultValue(null)]
        internal String apiMethodName
        {
            get;
            set;
        }

    }
}
