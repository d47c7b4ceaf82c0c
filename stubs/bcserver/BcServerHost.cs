// Stand-in for the absent site-hosting service used by the client in 002_BELRATO:
// the public face (start, stop, seeding accounts, sites and IMS tokens), the in-memory state and the HTTP loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BcServer
{
    internal class Account
    {
        public string user, password;
        public int failures;
    }

    internal class Token
    {
        public char kind;      // 'G' generic (account), 'S' site, 'O' one-time
        public string user, siteID;
        public DateTime created, deadline;   // deadline: created + the shortest lifetime set while it lived
    }

    internal class Workflow
    {
        public string id, name;
        public List<JObject> steps = new List<JObject>();
    }

    internal class Site
    {
        public string id, name, owner;
        public uint status;
        public SortedDictionary<string, (byte[] data, DateTime modified)> files =
            new SortedDictionary<string, (byte[] data, DateTime modified)>(StringComparer.Ordinal);
        public HashSet<string> folders = new HashSet<string>();   // folders made explicitly (PUT ?type=folder)
        public JArray redirects = new JArray(
            new JObject { ["device"] = "phone", ["path"] = "" },
            new JObject { ["device"] = "tablet", ["path"] = "" });
        public List<Workflow> workflows = new List<Workflow>();
        public List<JObject> forms = new List<JObject>();
        public Dictionary<string, List<JObject>> fields = new Dictionary<string, List<JObject>>();   // "formID/system|custom" -> fields
    }

    /// <summary>An error reply: HTTP status plus the service's {"code","message"} body.</summary>
    internal class ApiError : Exception
    {
        public int http, code;
        public ApiError(int http, int code, string message) : base(message) { this.http = http; this.code = code; }
    }

    internal class Reply
    {
        public const string JsonType = "application/json; charset=utf-8";
        public int status = 200;
        public string type = JsonType, location;
        public byte[] body;

        public static Reply Json(JToken json, int status = 200, string location = null)
        {
            return new Reply { status = status, location = location, body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };
        }
    }

    public static class BcServerHost
    {
        internal static readonly object Gate = new object();
        internal static Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        internal static List<Site> sites = new List<Site>();
        internal static Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        internal static Dictionary<string, string> imsTokens = new Dictionary<string, string>();   // IMS token -> user (null: none yet)
        internal static HashSet<string> unverifiedImsTokens = new HashSet<string>();
        // The client's code for "the IMS token's account needs verifying" (BCAPI.Status.BC_IMS_TOKEN_VERIFICATION_REQUIRED).
        internal const int kVerificationRequired = 90008;
        internal static int nextSiteID = 1001, nextItemID = 1;
        internal static string baseUrl;
        static HttpListener listener;
        static TimeSpan lifetime = TimeSpan.FromHours(8);

        public static TimeSpan tokenLifetime
        {
            get { lock (Gate) return lifetime; }
            set
            {
                lock (Gate)
                {
                    lifetime = value;
                    foreach (Token t in tokens.Values)   // shortening the lifetime expires older tokens; lengthening keeps their deadline
                        if (Deadline(t.created) < t.deadline) t.deadline = Deadline(t.created);
                }
            }
        }

        /// <summary>Starts serving on http://127.0.0.1:PORT/ (port 0: a free one); returns the base URL.</summary>
        public static string Start(int port = 0)
        {
            lock (Gate)
            {
                if (listener != null)
                    return baseUrl;
                if (port == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                l.Start();
                listener = l;
                baseUrl = "http://127.0.0.1:" + port;
                new Thread(() => Loop(l)) { IsBackground = true, Name = "BcServer" }.Start();
                return baseUrl;
            }
        }

        /// <summary>Stops serving and forgets all state (accounts, sites, tokens), so the next Start is fresh.</summary>
        public static void Stop()
        {
            HttpListener l;
            lock (Gate)
            {
                l = listener;
                listener = null;
                baseUrl = null;
                accounts.Clear(); sites.Clear(); tokens.Clear(); imsTokens.Clear(); unverifiedImsTokens.Clear();
                nextSiteID = 1001; nextItemID = 1;
                lifetime = TimeSpan.FromHours(8);
            }
            if (l != null)
            {
                try { l.Stop(); l.Close(); } catch (Exception) { }
            }
        }

        public static void AddAccount(string user, string password)
        {
            lock (Gate) accounts[user] = new Account { user = user, password = password };
        }

        public static string AddSite(string user, string name, uint status = 1)
        {
            lock (Gate) return NewSite(user, name, status).id;
        }

        public static void AddImsToken(string imsToken, string user)
        {
            lock (Gate) imsTokens[imsToken] = user;
        }

        /// <summary>An IMS token of an existing account that must be verified (merged with the account's password) before it signs in.</summary>
        public static void AddUnverifiedImsToken(string imsToken, string user)
        {
            lock (Gate) { imsTokens[imsToken] = user; unverifiedImsTokens.Add(imsToken); }
        }

        /// <summary>The site's device redirects as JSON text (null if no such site), for tests.</summary>
        public static string GetRedirects(string siteID)
        {
            lock (Gate) return sites.Find(s => s.id == siteID)?.redirects.ToString(Formatting.None);
        }

        public static byte[] GetStoredFile(string siteID, string path)
        {
            lock (Gate)
            {
                Site site = sites.Find(s => s.id == siteID);
                if (site == null || !site.files.TryGetValue(NormalizePath(path), out var f))
                    return null;
                return (byte[])f.data.Clone();
            }
        }

        // ---- helpers for Routes (all called under Gate) ----

        internal static Site NewSite(string user, string name, uint status)
        {
            var site = new Site { id = (nextSiteID++).ToString(), name = name, owner = user, status = status };
            sites.Add(site);
            return site;
        }

        internal static string NewID() => (nextItemID++).ToString();

        internal static string NewToken(char kind, string user, string siteID = null)
        {
            string t = Guid.NewGuid().ToString("N");
            DateTime now = DateTime.UtcNow;
            tokens[t] = new Token { kind = kind, user = user, siteID = siteID, created = now, deadline = Deadline(now) };
            return t;
        }

        static DateTime Deadline(DateTime created) => lifetime >= DateTime.MaxValue - created ? DateTime.MaxValue : created + lifetime;

        internal static string NormalizePath(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        // ---- HTTP ----

        static void Loop(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }   // stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        static void Serve(HttpListenerContext ctx)
        {
            try
            {
                var body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                var req = new Request(ctx.Request.HttpMethod, ctx.Request.RawUrl, ctx.Request.Headers["Authorization"], body.ToArray());
                Reply reply;
                lock (Gate)
                {
                    try { reply = Routes.Dispatch(req); }
                    catch (ApiError e) { reply = Reply.Json(new JObject { ["code"] = e.code, ["message"] = e.Message }, e.http); }
                    catch (JsonException e) { reply = Reply.Json(new JObject { ["code"] = 0, ["message"] = "bad JSON: " + e.Message }, 400); }
                    catch (Exception e) { reply = Reply.Json(new JObject { ["code"] = 0, ["message"] = e.ToString() }, 500); }
                }
                var resp = ctx.Response;
                resp.StatusCode = reply.status;
                resp.ContentType = reply.type;
                if (reply.location != null)
                    resp.AddHeader("Location", reply.location);
                resp.ContentLength64 = reply.body.Length;
                resp.OutputStream.Write(reply.body, 0, reply.body.Length);
                resp.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("BcServer: " + e.Message);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }
    }
}
