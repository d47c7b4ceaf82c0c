/*
 * Reads and rewrites a site's device redirect list at its deviceRedirectsURL.
 * UpdateDeviceBCRedirects fetches the current list through GetDeviceRedirects as a device-to-path
 * dictionary. It changes the phone and tablet entries only where they already exist and differ. It
 * posts the whole list back through SetDeviceRedirects only when something changed. Every request
 * is marked to retry on auth failure.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BCAPI
{
	/**
	 * API for dealing with device redirects for a BC site
	 */
	internal class BCAPIDeviceRedirectsMethods
	{
		private static BCAPIDeviceRedirectsMethods sInstance = null;
		public static BCAPIDeviceRedirectsMethods instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new BCAPIDeviceRedirectsMethods();
				}
				return sInstance;
			}
		}

		/// <summary>
		/// Entries missing on the server are never added. For example, a fetched list {phone: "/m",
		/// tablet: "/t"} with phone "/m" and tablet "/tab" rewrites only tablet, then posts both
		/// entries back.
		/// </summary>
		public BCAPI.Status UpdateDeviceBCRedirects(
			BCAPISite site,
			string phoneRedirectFolder,
			string tabletRedirectFolder)
		{
			Dictionary<string, string> redirects;
			BCAPI.Status result = GetDeviceRedirects(site, out redirects);

			// An empty fetched list returns STATUS_OK without posting anything, and so does a list
			// that needs no change.
			if (result == BCAPI.Status.STATUS_OK && redirects.Count > 0)
			{
				bool needsUpdate = false;
				if (redirects.ContainsKey("phone") && redirects["phone"] != phoneRedirectFolder)
				{
					redirects["phone"] = phoneRedirectFolder;
					needsUpdate = true;
				}

				if (redirects.ContainsKey("tablet") && redirects["tablet"] != tabletRedirectFolder)
				{
					redirects["tablet"] = tabletRedirectFolder;
					needsUpdate = true;
				}

				if (needsUpdate)
				{
					result = SetDeviceRedirects(site, redirects);
				}
			}

			return result;
		}

		/**
		 * Gets all device redirects for the site
		 */
		internal BCAPI.Status GetDeviceRedirects(BCAPISite site, out Dictionary<string, string> redirects)
		{
            // Assigned before the request so the out dictionary is always set, and it stays empty
            // when the request fails.
            redirects = new Dictionary<string, string>();

            BCAPIREST getDeviceRestRedirects = new BCAPIREST(
				site.deviceRedirectsURL, 
				BCAPIREST.Method.GET, site);
            getDeviceRestRedirects.SetRetryOnAuthFailure();
            getDeviceRestRedirects.apiMethodName = "GetDeviceRedirects";

            BCAPIREST.RequestResult requestResult = getDeviceRestRedirects.DoRequest();

			BCAPI.Status status = requestResult.status;

			if (status == BCAPI.Status.STATUS_OK)
			{
				// Expects a JSON array of objects with "device" and "path" strings. A device that
				// appears twice makes Dictionary.Add throw.
				foreach (JToken token in requestResult.jsonArray)
				{
					JObject json = token.Value<JObject>();
					string deviceType = json.GetValue("device").Value<string>();
					string path = json.GetValue("path").Value<string>();
					redirects.Add(deviceType, path);
				}
			}

			return status;
		}

		/**
		 * Sets the device redirects for the site. The redirect array takes the form 
		 * [{device: device1Type, path: device1Path}, {device: device2Type, path: device2Path}]
		 */
		public BCAPI.Status SetDeviceRedirects(BCAPISite site, Dictionary<string, string> redirects)
		{
			// Builds the array form described above, one object per dictionary entry, in the
			// dictionary's enumeration order.
			JArray arrayRedirect = new JArray();

			foreach (KeyValuePair<string, string> entry in redirects)
			{
				// A dynamic JObject lets the "device" and "path" keys be set as properties.
				dynamic jsonRedirect = new JObject();
				jsonRedirect.device = entry.Key;
				jsonRedirect.path = entry.Value;
				arrayRedirect.Add(jsonRedirect);
			}

			BCAPI.Status status;
			BCAPIREST setDeviceRestRedirects = new BCAPIREST(
				site.deviceRedirectsURL, 
				BCAPIREST.Method.POST, site);
			setDeviceRestRedirects.SetRetryOnAuthFailure();
			// The payload is sent as compact JSON with no whitespace.
			setDeviceRestRedirects.SetPayload(arrayRedirect.ToString(Formatting.None));
			setDeviceRestRedirects.apiMethodName = "SetDeviceRedirects";

            BCAPIREST.RequestResult requestResult = setDeviceRestRedirects.DoRequest();
			status = requestResult.status;

			return status;
		}

		private BCAPIDeviceRedirectsMethods()
		{
		}
	}

}
