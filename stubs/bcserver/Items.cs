// Stand-in for the absent site-hosting service used by the client in 002_BELRATO:
// a site's workflows (with steps) and forms (with system and custom fields).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using H = BcServer.BcServerHost;

namespace BcServer
{
    internal static class Items
    {
        const int NoWorkflow = 116001, NoItem = 104001;

        public static Reply Workflows(Request r, Site site, string[] rest, string uri)
        {
            if (rest.Length == 0 && r.method == "POST")
            {
                var wf = new Workflow { id = H.NewID(), name = (string)r.Obj()["name"] };
                site.workflows.Add(wf);
                return Reply.Json(Json(wf), 201, uri + "/" + wf.id);
            }
            if (rest.Length == 0)
                throw Routes.NoEndpoint();
            Workflow w = site.workflows.Find(x => x.id == rest[0]) ?? throw new ApiError(404, NoWorkflow, "no such workflow");
            if (rest.Length == 1)
            {
                switch (r.method)
                {
                    case "GET": return Reply.Json(Json(w));
                    case "PUT":
                        JObject b = r.Obj();
                        if (b["name"] != null) w.name = (string)b["name"];
                        return Reply.Json(Json(w));
                    case "DELETE":
                        site.workflows.Remove(w);
                        return Reply.Json(new JObject());
                }
            }
            if (rest[1] == "steps")
                return Collection(r, w.steps, rest.Skip(2).ToArray(), uri + "/" + w.id + "/steps", NoWorkflow, "step");
            throw Routes.NoEndpoint();
        }

        public static Reply Forms(Request r, Site site, string[] rest, string uri)
        {
            if (rest.Length <= 1)
                return Collection(r, site.forms, rest, uri, NoItem, "form");
            if (!site.forms.Any(x => (string)x["id"] == rest[0]))
                throw new ApiError(404, NoItem, "no such form");
            if (rest[1] != "fields" || rest.Length < 3 || (rest[2] != "system" && rest[2] != "custom"))
                throw Routes.NoEndpoint();
            string key = rest[0] + "/" + rest[2];
            if (!site.fields.TryGetValue(key, out List<JObject> fields))
                site.fields[key] = fields = new List<JObject>();
            return Collection(r, fields, rest.Skip(3).ToArray(), uri + "/" + rest[0] + "/fields/" + rest[2], NoItem, "field");
        }

        static JObject Json(Workflow w) => new JObject { ["id"] = w.id, ["name"] = w.name, ["steps"] = new JArray(w.steps) };

        /// <summary>A list of JSON objects with an "id": GET/POST on the list, GET/PUT (merge)/DELETE on one.</summary>
        static Reply Collection(Request r, List<JObject> list, string[] rest, string uri, int missingCode, string what)
        {
            if (rest.Length == 0)
            {
                if (r.method == "GET")
                    return Reply.Json(new JObject { ["items"] = new JArray(list) });
                if (r.method == "POST")
                {
                    JObject item = r.Obj();
                    item["id"] = H.NewID();
                    list.Add(item);
                    return Reply.Json(item, 201, uri + "/" + (string)item["id"]);
                }
            }
            else if (rest.Length == 1)
            {
                JObject item = list.Find(x => (string)x["id"] == rest[0]) ?? throw new ApiError(404, missingCode, "no such " + what);
                switch (r.method)
                {
                    case "GET": return Reply.Json(item);
                    case "PUT":
                        foreach (JProperty p in r.Obj().Properties().Where(p => p.Name != "id"))
                            item[p.Name] = p.Value.DeepClone();
                        return Reply.Json(item);
                    case "DELETE":
                        list.Remove(item);
                        return Reply.Json(new JObject());
                }
            }
            throw Routes.NoEndpoint();
        }
    }
}
