/*
 * Fetches the partner entitlements JSON from the admin partners endpoint through a shared
 * singleton instance, returning the request status and handing back text through an out parameter.
 */
using System.Web.Security;
using Newtonsoft.Json.Linq;
using Status = BCAPI.BCAPI.Status;

namespace BCAPI
{
	internal class BCAPIPartnerMethods
	{
		public const int kSignupTimeout = 300000; /* five minutes - we create BC partners during this request*/
		/// <summary>
		/// In milliseconds, like the signup timeout; 5000 ms is five seconds.
		/// </summary>
		public const int kEntitlementsTimeout = 5000; /* five seconds */

		private const string URL_PARTNERS_PATH = "/api/v1/admin/partners";
		private const string URL_PARTNERS_IMS_PATH = "/api/v1/admin/partners/ims";

		private string mURLPartners;

		public BCAPIPartnerMethods()
		{
			mURLPartners = BCAPI.instance.bcServer + URL_PARTNERS_PATH;
		}

		private static readonly BCAPIPartnerMethods sInstance = new BCAPIPartnerMethods();
		public static BCAPIPartnerMethods instance
		{
			get
			{
				return sInstance;
			}
		}

		public Status GetPartnerEntitlements(out string json)
		{
			BCAPIREST webRequest = new BCAPIREST(mURLPartners, BCAPIREST.Method.GET, BCAPIREST.BCReqType.SYSTEM);
			webRequest.SetTimeout(kEntitlementsTimeout);
			BCAPIREST.RequestResult requestResult = webRequest.DoRequest();
			Status status = requestResult.status;
			if (status == Status.STATUS_OK)
			{
				json = requestResult.rawResponse;
				return status;
			} else
			{
				// On any non-OK status, json holds the response status description rather than a
				// response body, so callers must check the returned status before parsing it.
				json = requestResult.responseStatusDescription;
				return status;
			}
		}
	}
}
