// Stand-in for the absent site-hosting service used by the client in 002_BELRATO:
// the REST endpoints. Dispatch runs under BcServerHost.Gate, so the state needs no further locking here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using H = BcServer.BcServerHost;

namespace BcServer
{
    internal class Request
    {
        public string method, token;
        public string[] seg;                       // decoded path segments, empty ones dropped
        public Dictionary<string, string> query = new Dictionary<string, string>();
        public byte[] body;

        public Request(string method, string rawUrl, string token, byte[] body)
        {
            this.method = method;
            this.token = token;
            this.body = body;
            int q = rawUrl.IndexOf('?');
            string path = q < 0 ? rawUrl : rawUrl.Substring(0, q);
            seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (q >= 0)
                foreach (string part in rawUrl.Substring(q + 1).Split('&'))
                {
                    if (part.Length == 0) continue;
                    int eq = part.IndexOf('=');
                    query[HttpUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq))] = eq < 0 ? "" : HttpUtility.UrlDecode(part.Substring(eq + 1));
                }
        }

        public JToken Json() => body.Length == 0 ? new JObject() : JToken.Parse(Encoding.UTF8.GetString(body));

        public JObject Obj() => Json() as JObject ?? throw new ApiError(400, 0, "a JSON object is expected");

        public bool Is(string method, params string[] path) => this.method == method && seg.Length == path.Length && seg.SequenceEqual(path);
    }

    internal static class Routes
    {
        static readonly JObject Empty = new JObject();

        public static Reply Dispatch(Request r)
        {
            string[] s = r.seg;
            // ---- account level ----
            if (r.Is("POST", "api", "v1", "admin", "tokens"))
            {
                JObject b = r.Obj();
                string user = CheckPassword((string)b["username"], (string)b["password"]);
                return TokenReply(H.NewToken('G', user));
            }
            if (r.Is("POST", "api", "v1", "admin", "tokens", "ims"))
            {
                string ims = (string)r.Obj()["accessToken"];
                if (ims == null || !H.imsTokens.TryGetValue(ims, out string user))
                    throw new ApiError(401, 101005, "invalid IMS token");
                if (H.unverifiedImsTokens.Contains(ims))
                    throw new ApiError(400, H.kVerificationRequired, "the account of this IMS token must be verified");
                if (user == null)
                    H.imsTokens[ims] = user = ims;   // a free account named after the token
                if (!H.accounts.ContainsKey(user))
                    H.accounts[user] = new Account { user = user, password = Guid.NewGuid().ToString("N") };
                return TokenReply(H.NewToken('G', user));
            }
            if (r.Is("POST", "api", "v1", "admin", "merge", "token"))
            {
                JObject b = r.Obj();
                string ims = (string)b.SelectToken("imsAccessToken.token");
                string user = CheckPassword((string)b.SelectToken("credentials.username"), (string)b.SelectToken("credentials.password"));
                if (string.IsNullOrEmpty(ims))
                    throw new ApiError(400, 0, "imsAccessToken.token missing");
                H.imsTokens[ims] = user;
                H.unverifiedImsTokens.Remove(ims);
                return TokenReply(H.NewToken('G', user));
            }
            if (r.Is("DELETE", "api", "v1", "admin", "tokens"))
            {
                AuthG(r);
                H.tokens.Remove(r.token);
                return Reply.Json(Empty);
            }
            if (r.Is("POST", "api", "v1", "admin", "tokens", "onetime"))
                return TokenReply(H.NewToken('O', AuthG(r).user));
            if (r.Is("GET", "api", "v1", "admin", "sites"))
            {
                Token t = AuthG(r);
                uint mask = r.query.TryGetValue("status", out string st) && st != "" ? uint.Parse(st) : uint.MaxValue;
                r.query.TryGetValue("id", out string id);
                var items = H.sites.Where(x => x.owner == t.user && (x.status & mask) != 0 && (string.IsNullOrEmpty(id) || x.id == id));
                return Reply.Json(new JObject { ["items"] = new JArray(items.Select(SiteJson)) });
            }
            if (r.Is("POST", "api", "v1", "admin", "sites"))
            {
                Token t = AuthG(r);
                string name = (string)r.Obj()["subdomain"];
                if (string.IsNullOrEmpty(name))
                    throw new ApiError(400, 0, "subdomain missing");
                if (H.sites.Any(x => x.name == name))
                    throw new ApiError(400, 120010, "subdomain taken");
                Site site = H.NewSite(t.user, name, 1);
                return Reply.Json(SiteJson(site), 201, SelfUri(site));
            }
            if (r.Is("GET", "api", "v1", "admin", "system", "subdomain"))
            {
                r.query.TryGetValue("name", out string name);
                string clean = new string((name ?? "").ToLowerInvariant().Where(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-').ToArray());
                string result = clean;
                for (int n = 1; H.sites.Any(x => x.name == result); n++)
                    result = clean + n;
                return Reply.Json(new JObject { ["Subdomain"] = result });
            }
            if (r.Is("GET", "api", "v1", "admin", "system", "timezones"))
                return Reply.Json(JObject.Parse("{'items':[{'id':'1','displayName':'UTC'},{'id':'2','displayName':'Pacific Time'}]}"));
            if (r.Is("GET", "api", "v1", "admin", "system", "datacenters"))
                return Reply.Json(JObject.Parse("{'items':[{'id':'1','name':'US'},{'id':'2','name':'EU'}]}"));

            // ---- site level ----
            if (s.Length == 5 && r.Is("GET", "api", "v1", "admin", "sites", s[4]))
                return Reply.Json(SiteJson(AuthS(r, s[4])));
            if (s.Length == 6 && s[5] == "tokens" && s.Take(4).SequenceEqual(new[] { "api", "v1", "admin", "sites" }))
            {
                if (r.method == "POST")
                {
                    Token t = AuthG(r);
                    Site site = FindSite(s[4]);
                    if (site.owner != t.user)
                        throw new ApiError(403, 90000, "not your site");
                    return TokenReply(H.NewToken('S', t.user, site.id));
                }
                if (r.method == "DELETE")
                {
                    AuthS(r, s[4]);
                    H.tokens.Remove(r.token);
                    return Reply.Json(Empty);
                }
            }
            if (s.Length >= 5 && s[0] == "api" && s[1] == "v1" && s[2] == "sites")
            {
                Site site = AuthS(r, s[3]);
                string[] rest = s.Skip(5).ToArray();
                switch (s[4])
                {
                    case "tokens":
                        if (r.method == "POST" && rest.Length == 1 && rest[0] == "onetime")
                            return TokenReply(H.NewToken('O', site.owner, site.id));
                        break;
                    case "domains":
                        if (r.method == "GET" && rest.Length == 0)
                            return Reply.Json(new JObject { ["items"] = new JArray(new JObject { ["domainName"] = site.name + ".example.test" }) });
                        break;
                    case "redirects":
                        if (rest.Length != 0) break;
                        if (r.method == "GET")
                            return Reply.Json(site.redirects);
                        if (r.method == "POST")
                        {
                            site.redirects = r.Json() as JArray ?? throw new ApiError(400, 0, "a JSON array is expected");
                            return Reply.Json(Empty);
                        }
                        break;
                    case "storage":
                        return Storage.Handle(r, site, string.Join("/", rest));
                    case "workflows":
                        return Items.Workflows(r, site, rest, BaseUri(site) + "/workflows");
                    case "forms":
                        return Items.Forms(r, site, rest, BaseUri(site) + "/forms");
                }
            }

            // ---- browser pages ----
            if (s.Length >= 2 && s[0] == "public" && r.method == "GET")
            {
                Site site = FindSite(s[1]);
                string path = string.Join("/", s.Skip(2));
                if (!site.files.ContainsKey(path) && site.files.ContainsKey((path + "/index.html").TrimStart('/')))
                    path = (path + "/index.html").TrimStart('/');
                if (!site.files.TryGetValue(path, out var f))
                    throw new ApiError(404, 104001, "no such file");
                return new Reply { body = f.data, type = MimeMapping.GetMimeMapping(path == "" ? "x.bin" : path) };
            }
            if (s.Length == 2 && s[0] == "admin" && r.method == "GET")
            {
                Site site = FindSite(s[1]);
                return new Reply { type = "text/html; charset=utf-8", body = Encoding.UTF8.GetBytes("<html>site " + site.id + " console</html>") };
            }
            throw NoEndpoint();
        }

        // ---- shared pieces ----

        public static ApiError NoEndpoint() => new ApiError(404, 0, "no such endpoint");

        static Reply TokenReply(string token) => Reply.Json(new JObject { ["token"] = token });

        /// <summary>Checks a user's password, counting consecutive failures; returns the user.</summary>
        static string CheckPassword(string user, string password)
        {
            if (user == null || !H.accounts.TryGetValue(user, out Account a))
                throw new ApiError(401, 101004, "wrong user name or password");
            if (a.failures >= 5)
                throw new ApiError(403, 101007, "account locked after too many failed sign-ins");
            if (a.password != password)
            {
                a.failures++;
                throw new ApiError(401, 101004, "wrong user name or password");
            }
            a.failures = 0;
            return user;
        }

        static Token Auth(Request r)
        {
            if (string.IsNullOrEmpty(r.token) || !H.tokens.TryGetValue(r.token, out Token t))
                throw new ApiError(401, 101005, "missing or unknown token");
            if (DateTime.UtcNow > t.deadline)
            {
                H.tokens.Remove(r.token);
                throw new ApiError(401, 101005, "token expired");
            }
            return t;
        }

        static Token AuthG(Request r)
        {
            Token t = Auth(r);
            if (t.kind != 'G')
                throw new ApiError(401, 101005, "not an account token");
            return t;
        }

        static Site AuthS(Request r, string siteID)
        {
            Token t = Auth(r);
            Site site = FindSite(siteID);
            if (t.kind != 'S')
                throw new ApiError(401, 101005, "not a site token");
            if (t.siteID != site.id)
                throw new ApiError(403, 90000, "token is for another site");
            return site;
        }

        static Site FindSite(string id) => H.sites.Find(x => x.id == id) ?? throw new ApiError(404, 0, "no such site");

        static string SelfUri(Site site) => H.baseUrl + "/api/v1/admin/sites/" + site.id;

        static string BaseUri(Site site) => H.baseUrl + "/api/v1/sites/" + site.id;

        static JObject Link(string rel, string uri) => new JObject { ["rel"] = rel, ["uri"] = uri };

        static JObject SiteJson(Site site)
        {
            string self = SelfUri(site), b = BaseUri(site);
            return new JObject
            {
                ["id"] = site.id, ["name"] = site.name, ["status"] = site.status, ["server"] = "127.0.0.1",
                ["siteLinks"] = new JArray(
                    Link("self", self), Link("login", self + "/tokens"), Link("oneTimeToken", b + "/tokens/onetime"),
                    Link("storage", b + "/storage"), Link("forms", b + "/forms"), Link("workflows", b + "/workflows"),
                    Link("deviceRedirects", b + "/redirects"), Link("domains", b + "/domains"),
                    Link("system", H.baseUrl + "/admin/" + site.id + "/"), Link("default", H.baseUrl + "/public/" + site.id + "/"))
            };
        }
    }
}
