/*
 * A site of the hosting service as the service describes it: its id and status, and the links ("siteLinks",
 * by rel: login, storage, forms, workflows, deviceRedirects, domains, oneTimeToken, system, default) to
 * everything that is done with it; the site token once signed in to it. The manager keeps one
 * entry per site id, made on first use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BCAPI
{
	public class BCAPISite : BCRESTObject
	{
		// Where the site's details came from: a site list, the site's own details after sign-in, or a look-up by id.
		public enum DataSource
		{
			kUnknown,
			kBCGenericList,
			kBCDetailAfterLogin,
			kBCDetailByID
		}

		public BCAPISite(string id, DataSource source) : base(string.Empty, id ?? string.Empty, string.Empty)
		{
			dataSource = source;
		}

		public DataSource dataSource { get; private set; }
		public BCAPISiteStatus status { get; private set; }
		public string server { get; private set; }
		public string token { get; set; }
		public List<string> domains { get; set; }

		public string loginURL { get { return Link("login"); } }
		public string storageURL { get { return Link("storage"); } }
		public string formsURL { get { return Link("forms"); } }
		public string workflowsURL { get { return Link("workflows"); } }
		public string deviceRedirectsURL { get { return Link("deviceRedirects"); } }
		public string domainsURL { get { return Link("domains"); } }
		public string oneTimeTokenURL { get { return Link("oneTimeToken"); } }
		public string systemURL { get { return Link("system"); } }
		public string defaultURL { get { return Link("default"); } }

		private string Link(string rel)
		{
			string uri;
			return links.TryGetValue(rel, out uri) ? uri : null;
		}

		public bool isIdentifiable { get { return !string.IsNullOrEmpty(id); } }
		public bool isLoginCapable { get { return !string.IsNullOrEmpty(loginURL); } }

		public bool IsLoggedIn()
		{
			return !string.IsNullOrEmpty(token);
		}

		// Its console can be opened: a site that is neither deleted nor disabled, whose details are known.
		public bool IsManageable()
		{
			return !string.IsNullOrEmpty(systemURL) && (status & (BCAPISiteStatus.DELETED | BCAPISiteStatus.DISABLED)) == 0;
		}

		public void FromJSON(JObject json, DataSource source)
		{
			InitializeFromJSON(json);
			dataSource = source;
		}

		protected override void InitializeFromJSON(JObject json)
		{
			base.InitializeFromJSON(json);
			JToken value;
			if (json.TryGetValue("status", out value)) status = (BCAPISiteStatus)value.Value<uint>();
			if (json.TryGetValue("server", out value)) server = value.Value<string>();
		}

		// Keeps the token of a site that is already signed in.
		public override void CopyFrom(BaseBCResponse other)
		{
			base.CopyFrom(other);
			var site = other as BCAPISite;
			if (site != null)
			{
				dataSource = site.dataSource;
				status = site.status;
				server = site.server;
				if (!string.IsNullOrEmpty(site.token)) token = site.token;
				if (site.domains != null) domains = site.domains;
			}
		}
	}

	public class BCAPISiteManager
	{
		public static BCAPISiteManager instance
		{
			get { return sInstance ?? (sInstance = new BCAPISiteManager()); }
		}

		// The site of that id; an unknown id gets an entry of its own, to be filled once the service is asked.
		public BCAPISite GetSite(string siteID)
		{
			lock (mSites)
			{
				BCAPISite site;
				if (!mSites.TryGetValue(siteID ?? string.Empty, out site))
				{
					site = new BCAPISite(siteID, BCAPISite.DataSource.kUnknown);
					mSites[siteID ?? string.Empty] = site;
				}
				return site;
			}
		}

		public IEnumerable<KeyValuePair<string, BCAPISite>> GetSites()
		{
			lock (mSites) return new List<KeyValuePair<string, BCAPISite>>(mSites);
		}

		public void AddSite(BCAPISite site)
		{
			lock (mSites) mSites[site.id] = site;
		}

		public void UpdateSite(BCAPISite site)
		{
			lock (mSites)
			{
				BCAPISite existing;
				if (mSites.TryGetValue(site.id, out existing)) existing.CopyFrom(site);
				else mSites[site.id] = site;
			}
		}

		public void ClearSites()
		{
			lock (mSites) mSites.Clear();
		}

		private readonly Dictionary<string, BCAPISite> mSites = new Dictionary<string, BCAPISite>();
		private static BCAPISiteManager sInstance;
	}
}
