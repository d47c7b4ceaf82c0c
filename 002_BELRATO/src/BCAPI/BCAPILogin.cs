using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Newtonsoft.Json.Linq;
using Status = BCAPI.BCAPI.Status;
using BCAPIStatus = BCAPI.BCAPI.BCAPIStatus;


namespace BCAPI
{
	internal class BCAPILogin
	{
		private const string GENERIC_URL_LOGIN_PATH = "/api/v1/admin/tokens";
		private const string URL_LOGIN_GENERIC_IMS_PATH = "/api/v1/admin/tokens/ims?createfreepartner";
		private const string URL_MERGE_IMS_PATH = "/api/v1/admin/merge/token";

		/// Is this object (and therefore BCAPI) logged in to the current web context?
		///
		[DefaultValue(false)]
		internal bool isSignedIn { get; private set; }
		[DefaultValue(false)]
		internal bool useToken { get; private set; }
		[DefaultValue(null)]
		internal string username { get; private set; }
		[DefaultValue(null)]
		private string password { get; set; }
		[DefaultValue(null)]
		internal string signInIMSToken { get; private set; }
		[DefaultValue(null)]
		internal string signInUserGUID { get; private set; }

		/// If we're logged in, we're using a generic API token to do it.
		///
		[DefaultValue(null)]
		internal string authTokenGeneric { get; private set; }

		/// URL to use for getting a generic login.
		///
		private string mGenericURLLogin;

		private string mURLLoginGenericIMS;
		private string mURLMergeIMS;

		private static readonly BCAPILogin sInstance = new BCAPILogin();

		/// Lock to ensure only one login or logout happens at a time.
		///
		private readonly object mLoginLogoutLock;

		private BCAPILogin()
		{
			authTokenGeneric = string.Empty;
			mGenericURLLogin = BCAPI.instance.bcServer + GENERIC_URL_LOGIN_PATH;
			mURLLoginGenericIMS = BCAPI.instance.bcServer + URL_LOGIN_GENERIC_IMS_PATH;
			mURLMergeIMS = BCAPI.instance.bcServer + URL_MERGE_IMS_PATH;
			mLoginLogoutLock = new object();
		}

		internal static BCAPILogin instance
		{
			get
			{
				return sInstance;
			}
		}

		internal BCAPIStatus LoginUser(string username, string password)
		{
			BCAPIStatus returnStatus = new BCAPIStatus(Status.STATUS_NO_RESPONSE, Status.STATUS_NO_RESPONSE);

			if (!isSignedIn)
			{
				lock (mLoginLogoutLock)
				{
					if (!isSignedIn)
					{
						Trace("Logging in generically as " + username);
						dynamic jsonLoginObject = new JObject();
						jsonLoginObject.password = password != null ? password : string.Empty;
						jsonLoginObject.username = username;
						var jsonString = ((JObject)jsonLoginObject).ToString(Newtonsoft.Json.Formatting.None);
						var webRequest = new BCAPIREST(mGenericURLLogin, BCAPIREST.Method.POST, BCAPIREST.BCReqType.SYSTEM);
						webRequest.SetPayload(jsonString);
						webRequest.apiMethodName = "LoginPassword";
						returnStatus = LoginInternal(webRequest);
						if (returnStatus.status == Status.STATUS_OK && !string.IsNullOrEmpty(authTokenGeneric))
						{
							isSignedIn = true;
							useToken = false;
							this.username = username;
							this.password = password;
						}
					}
				}
			}

			return returnStatus;
		}

		internal BCAPIStatus LoginToken(string imsToken, string guid)
		{
			BCAPIStatus returnStatus = new BCAPIStatus(Status.STATUS_NO_RESPONSE, Status.STATUS_NO_RESPONSE);

			if (!isSignedIn)
			{
				lock (mLoginLogoutLock)
				{
					if (!isSignedIn)
					{
						Trace("Logging in generically using IMS token");
						dynamic jsonLoginObject = new JObject();
						jsonLoginObject.creatorTypeId = "1" /*self registered*/;
						jsonLoginObject.accessToken = imsToken;
						var jsonString = ((JObject)jsonLoginObject).ToString(Newtonsoft.Json.Formatting.None);
						var webRequest = new BCAPIREST(mURLLoginGenericIMS, BCAPIREST.Method.POST, BCAPIREST.BCReqType.SYSTEM);
						webRequest.SetPayload(jsonString);
						webRequest.SetTimeout(300000); /* five minutes - we create BC partners during this request*/
						webRequest.apiMethodName = "LoginToken";
						returnStatus = LoginInternal(webRequest);

						if (returnStatus.status == Status.STATUS_OK && !string.IsNullOrEmpty(authTokenGeneric))
						{
							isSignedIn = true;
							useToken = true;
							this.signInIMSToken = imsToken;
							this.signInUserGUID = guid;
						}
					}
				}
			}

			return returnStatus;
		}

		internal BCAPIStatus ReLogin()
		{
			Logout();
			BCAPIStatus returnStatus;
			if (BCAPILogin.instance.useToken)
				returnStatus = LoginToken(signInIMSToken, signInUserGUID);
			else
				returnStatus = LoginUser(username, password);
			return returnStatus;
		}

		internal BCAPIStatus LoginSite(string siteID)
		{
			Status status = Status.STATUS_BC_SITE_UNDER_SPECD;
			Status subStatus = Status.STATUS_NO_RESPONSE;
			BCAPISite site = BCAPISiteManager.instance.GetSite(siteID);
			if (site != null && site.isIdentifiable && !site.isLoginCapable)
			{
				status = BCAPISiteMethods.instance.GetBasicSiteDetailsByID(siteID);
				if (status == Status.STATUS_OK)
				{
					site = BCAPISiteManager.instance.GetSite(siteID);
				}
			}

			if (site != null && site.isLoginCapable)
			{
				var ret = LoginSite(site);
				status = ret.status;
				subStatus = ret.subStatus;
			}
			return new BCAPIStatus(status, subStatus);
		}

		private BCAPIStatus LoginSite(BCAPISite site)
		{
			Trace("Logging into site (" + site.id + ") using generic token");
			BCAPIREST webRequest = new BCAPIREST(site.loginURL, BCAPIREST.Method.POST, BCAPIREST.BCReqType.GENERIC);
			webRequest.SetRetryOnAuthFailure();
			webRequest.apiMethodName = "LoginSite";
			BCAPIStatus loginResult = LoginInternal(webRequest, site);
			Status status = loginResult.status;
			if (status == Status.STATUS_OK && string.IsNullOrEmpty(site.server))
			{
				// There was no server provided when we were given site ID (maybe we were given a datacenter ID). Popluate site
				// details here.
				status = BCAPISiteMethods.instance.PopulateSiteDetails(site.id);
			}
			return new BCAPIStatus(status, loginResult.subStatus);
		}

		// site is non-null if we are logging into a site (non-null means we are logging into
		// that site), and null if we're requesting a generic login token.
		private BCAPIStatus LoginInternal(BCAPIREST webRequest, BCAPISite site = null)
		{
			BCAPIREST.RequestResult requestResult = webRequest.DoRequest();
			Status status = requestResult.status;
			Status subStatus = Status.STATUS_NO_RESPONSE;

			Trace("loginComplete status: " + status);

			if (status == Status.STATUS_OK)
			{
				string token = requestResult.jsonObject.GetValue("token").Value<string>();
				Trace("token received.");
				if (site != null)
				{
					Trace("Site login successful.");
					BCAPISiteManager.instance.GetSite(site.id).token = token;
				}
				else
				{
					Trace("Generic login successful.");
					authTokenGeneric = token;
				}
			}
			else
			{
				Trace((site != null ? "Site" : "Generic") + " login FAILED (status=" + status + ").");
				subStatus = requestResult.subStatus;
			}
			return new BCAPIStatus(status, subStatus);
		}

		/// Logs out from the "current" site or logs out generically if there is no
		/// current site.
		///
		internal BCAPIStatus Logout()
		{
			if (!isSignedIn)
			{
				Trace("Trying to log out when we're not logged in.");
				return new BCAPIStatus(Status.STATUS_BC_ALREADY_LOGGED_OUT, Status.STATUS_NO_RESPONSE);
			}

			BCAPIStatus bcapiStatus = new BCAPIStatus(Status.STATUS_OK, Status.STATUS_NO_RESPONSE);

			lock (mLoginLogoutLock)
			{
				if (isSignedIn)
				{
					foreach (KeyValuePair<string, BCAPISite> kvp in BCAPISiteManager.instance.GetSites())
					{
						Logout(kvp.Value);
					}

					// Clear the list of sites.
					BCAPISiteManager.instance.ClearSites();

					bcapiStatus = LogoutInternal(null);
					if (bcapiStatus.status == Status.STATUS_OK)
					{
						isSignedIn = false;
						authTokenGeneric = null;
					}
				}
			}

			return bcapiStatus;
		}

		/// Logs out of a specified site.
		///
		private BCAPIStatus Logout(BCAPISite site)
		{
			if (!site.IsLoggedIn())
			{
				Trace("Trying to log out when we're not logged in.");
				return new BCAPIStatus(Status.STATUS_BC_ALREADY_LOGGED_OUT, Status.STATUS_NO_RESPONSE);
			}

			BCAPIStatus bcapiStatus = LogoutInternal(site);
			site.token = null;

			return bcapiStatus;
		}

		private BCAPIStatus LogoutInternal(BCAPISite site)
		{
			bool loggingOutFromSite = (site != null);
			Trace(loggingOutFromSite ? "Logging out of current site (" + site.id + ")" : "Logging out generically.");
			BCAPIREST webRequest;
			if (loggingOutFromSite)
				webRequest = new BCAPIREST(site.loginURL, BCAPIREST.Method.DELETE, site);
			else
				webRequest = new BCAPIREST(mGenericURLLogin, BCAPIREST.Method.DELETE, BCAPIREST.BCReqType.GENERIC);

			Status status = webRequest.DoRequest().status;

			if (status == Status.STATUS_OK || status == Status.STATUS_UNAUTHORIZED)
			{
				Trace("Logout " + (loggingOutFromSite ? "site" : "generic") + " successful.");
				if (!loggingOutFromSite)
				{
					authTokenGeneric = null;
				}

				// If we're just logging out of a site, and that logout failed due to authorization from the web services server (one
				// reason given for that, is that we're tyring to log out of a site that we know nothing about yet -- if it's not in
				// our stored site list), then we want to log that and then continue, not log behave as if it were a success, because
				// it wasn't. We do, however, want to change the result from this method to STATUS_OK. The reason is that if we were
				// logging out of a site by sending an OpenSiteView event to client, then we need to press on with the new site (once
				// status is returned to client the UI will report, what was in the API error response).
				if (status == Status.STATUS_UNAUTHORIZED)
				{
					Trace("STATUS_UNAUTHORIZED. Site logout proceeded anyway, change status to OK");
					status = Status.STATUS_OK;
				}
			}
			else
			{
				Trace("Logout " + (loggingOutFromSite ? "site" : "generic") + " FAILED (status=" + status + ").");
			}
			return new BCAPIStatus(status, Status.STATUS_NO_RESPONSE);
		}

		internal BCAPIStatus MergePartnerUsingIMS(string imsToken, string bcUsername, string bcPassword, string guid)
		{
			dynamic jsonLoginObject = new JObject();
			jsonLoginObject.username = bcUsername;
			jsonLoginObject.password = bcPassword;
			dynamic token = new JObject();
			token.token = imsToken;
			dynamic model = new JObject();
			model.credentials = jsonLoginObject;
			model.imsAccessToken = token;
			string jsonString = model.ToString();
			var webRequest = new BCAPIREST(mURLMergeIMS, BCAPIREST.Method.POST, BCAPIREST.BCReqType.GENERIC);
			webRequest.SetPayload(jsonString);
			webRequest.apiMethodName = "MergePartner";
			BCAPIREST.RequestResult requestResult = webRequest.DoRequest();
			Status status = requestResult.status;
			Status subStatus = Status.STATUS_NO_RESPONSE;

			if (status == Status.STATUS_OK)
			{
				string mergeToken = requestResult.jsonObject.GetValue("token").Value<string>();
				Trace("token received.");
				useToken = true;
				signInIMSToken = imsToken;
				signInUserGUID = guid;
				authTokenGeneric = mergeToken;
				isSignedIn = true;
			} else
			{
				subStatus = requestResult.subStatus;
			}
			return new BCAPIStatus(status, subStatus);
		}

		private static void Trace(string message)
		{
			System.Diagnostics.Trace.Write("BCAPI:Login: " + message, "BCAPI:Login");
		}

	} // end BCAPILogin
}
