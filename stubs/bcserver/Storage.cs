// Stand-in for the absent site-hosting service used by the client in 002_BELRATO:
// a site's file storage (files keyed by "folder/name"; folders are implicit, or made by PUT ?type=folder).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BcServer
{
    internal static class Storage
    {
        public static Reply Handle(Request r, Site site, string path)
        {
            if (r.method == "PUT")
            {
                if (path == "")
                    throw new ApiError(400, 0, "a path is needed");
                if (r.query.TryGetValue("type", out string type) && type == "folder")
                    site.folders.Add(path);
                else
                    site.files[path] = (r.body, DateTime.UtcNow);
                return Reply.Json(new JObject());
            }
            if (r.method == "GET" && r.query.ContainsKey("meta"))
            {
                JObject meta = Entry(site, path, true);
                if (meta == null)
                    throw new ApiError(404, 104009, "no such file or folder");
                return Reply.Json(meta);
            }
            if (r.method == "GET")
            {
                if (!site.files.TryGetValue(path, out var f))
                    throw new ApiError(404, 104001, "no such file");
                return new Reply { body = f.data, type = "application/octet-stream" };
            }
            if (r.method == "DELETE")
            {
                if (site.files.Remove(path))
                    return Reply.Json(new JObject());
                if (!IsFolder(site, path))
                    throw new ApiError(404, 104001, "no such file or folder");
                if (Children(site, path).Count != 0)
                    throw new ApiError(400, 104024, "the folder is not empty");
                site.folders.Remove(path);
                return Reply.Json(new JObject());
            }
            throw Routes.NoEndpoint();
        }

        static bool IsFolder(Site site, string path)
        {
            string prefix = path + "/";
            return path == "" || site.folders.Contains(path)
                || site.files.Keys.Any(k => k.StartsWith(prefix, StringComparison.Ordinal))
                || site.folders.Any(k => k.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <summary>Direct children of a folder: name -> whether it is a folder.</summary>
        static SortedDictionary<string, bool> Children(Site site, string path)
        {
            string prefix = path == "" ? "" : path + "/";
            var children = new SortedDictionary<string, bool>(StringComparer.Ordinal);
            foreach (string key in site.files.Keys.Concat(site.folders))
            {
                if (!key.StartsWith(prefix, StringComparison.Ordinal) || key.Length == prefix.Length)
                    continue;
                string rest = key.Substring(prefix.Length);
                int slash = rest.IndexOf('/');
                string name = slash < 0 ? rest : rest.Substring(0, slash);
                children[name] = (children.TryGetValue(name, out bool wasFolder) && wasFolder) || slash >= 0 || !site.files.ContainsKey(key);
            }
            return children;
        }

        /// <summary>The ?meta JSON of a file or folder (with "contents" for a folder when asked), or null if absent.</summary>
        static JObject Entry(Site site, string path, bool withContents)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (site.files.TryGetValue(path, out var f))
                return new JObject { ["name"] = name, ["size"] = f.data.Length, ["lastModified"] = f.modified.ToString("r") };
            if (!IsFolder(site, path))
                return null;
            string prefix = path == "" ? "" : path + "/";
            DateTime modified = site.files.Where(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal))
                .Select(kv => kv.Value.modified).DefaultIfEmpty(DateTime.UtcNow).Max();
            var entry = new JObject { ["name"] = name, ["size"] = 0, ["lastModified"] = modified.ToString("r") };
            if (withContents)
                entry["contents"] = new JArray(Children(site, path).Keys.Select(child => Entry(site, prefix + child, false)));
            return entry;
        }
    }
}
