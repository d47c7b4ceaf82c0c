/*
 * Part of the stand-in for the absent native host: its I/O objects that managed proxies drive. The REST
 * proxy ("BCAPIRESTNativeProxy") sends its request with HttpWebRequest; the preference proxy
 * ("PreferenceProxy") keeps each store as a JSON file under the run directory (prefs/STORE.json).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		class RestRequest
		{
			public string url, method, contentType, token, error;
			public int timeoutSeconds;
			public byte[] payload, response;
			public string contentTypeLine, locationLine;
			public int status;
		}

		static void InstallServices()
		{
			On("BCAPIRESTNativeProxy.setUrlMethodCallback", (o, a) =>
			{
				o.values["Request"] = new RestRequest { url = (string)a[1], method = (string)a[2], contentType = (string)a[3] };
				return Uri.IsWellFormedUriString((string)a[1], UriKind.Absolute);
			});
			On("BCAPIRESTNativeProxy.setAuthorizationCallback", (o, a) => { Get<RestRequest>(o, "Request").token = (string)a[1]; return null; });
			On("BCAPIRESTNativeProxy.setTimeoutCallback", (o, a) => { Get<RestRequest>(o, "Request").timeoutSeconds = (int)a[1]; return null; });
			On("BCAPIRESTNativeProxy.setPayloadCallback", (o, a) =>
			{
				var data = (byte[])a[1] ?? new byte[0];
				Get<RestRequest>(o, "Request").payload = data.Take((int)a[2]).ToArray();
				return null;
			});
			On("BCAPIRESTNativeProxy.doRequestCallback", (o, a) =>
			{
				var r = Get<RestRequest>(o, "Request");
				var code = Send(r);
				a[1] = r.response != null ? r.response.Length : 0;
				a[2] = r.contentTypeLine != null ? Encoding.UTF8.GetByteCount(r.contentTypeLine) : 0;
				a[3] = r.locationLine != null ? Encoding.UTF8.GetByteCount(r.locationLine) : 0;
				return code;
			});
			On("BCAPIRESTNativeProxy.getRequestResultCallback", (o, a) =>
			{
				var r = Get<RestRequest>(o, "Request");
				Fill((byte[])a[1], r.response);
				Fill((byte[])a[2], r.contentTypeLine != null ? Encoding.UTF8.GetBytes(r.contentTypeLine) : null);
				Fill((byte[])a[3], r.locationLine != null ? Encoding.UTF8.GetBytes(r.locationLine) : null);
				return r.status;
			});
			On("BCAPIRESTNativeProxy.getRequestErrorCallback", (o, a) =>
			{
				var bytes = Encoding.UTF8.GetBytes(Get<RestRequest>(o, "Request").error ?? "");
				var buffer = (byte[])a[1];
				var n = Math.Min(bytes.Length, buffer.Length);
				Array.Copy(bytes, buffer, n);
				return n;
			});

			On("PreferenceProxy.getStringCallback", (o, a) =>
			{
				var value = Prefs.Get(o.constructorData, (string)a[1]);
				return Native.WriteUtf16(value != null ? (string)value : (string)a[2] ?? "", (IntPtr)a[3], (int)a[4]);
			});
			On("PreferenceProxy.setStringCallback", (o, a) => { Prefs.Set(o.constructorData, (string)a[1], a[2]); return null; });
			foreach (var kind in new[] { "Bool", "Int", "Number" })
			{
				On("PreferenceProxy.get" + kind + "Callback", (o, a) => Prefs.Get(o.constructorData, (string)a[1]) ?? a[2]);
				On("PreferenceProxy.set" + kind + "Callback", (o, a) => { Prefs.Set(o.constructorData, (string)a[1], a[2]); return null; });
			}
			On("PreferenceProxy.flushCallback", (o, a) => { Prefs.Save(o.constructorData); return null; });
		}

		static void Fill(byte[] target, byte[] source)
		{
			if (target != null && source != null) Array.Copy(source, target, Math.Min(source.Length, target.Length));
		}

		// Sends the request; answers a curl-style code (0 when the server answered, whatever its status).
		static int Send(RestRequest r)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(r.url);
				request.Method = r.method;
				request.Timeout = r.timeoutSeconds > 0 ? r.timeoutSeconds * 1000 : 100000;
				if (!string.IsNullOrEmpty(r.token)) request.Headers["Authorization"] = r.token;
				if (r.payload != null || r.method == "POST" || r.method == "PUT")
				{
					request.ContentType = r.contentType ?? "application/json; charset=UTF-8";
					var body = r.payload ?? new byte[0];
					request.ContentLength = body.Length;
					using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
				}
				HttpWebResponse response;
				try { response = (HttpWebResponse)request.GetResponse(); }
				catch (WebException e) when (e.Response is HttpWebResponse) { response = (HttpWebResponse)e.Response; }
				using (response)
				using (var s = response.GetResponseStream())
				using (var m = new MemoryStream())
				{
					s.CopyTo(m);
					r.response = m.ToArray();
					r.status = (int)response.StatusCode;
					r.contentTypeLine = response.ContentType != null ? "Content-Type: " + response.ContentType : null;
					var location = response.Headers["Location"];
					r.locationLine = location != null ? "Location: " + location : null;
				}
				return 0;
			}
			catch (WebException e)
			{
				r.error = e.Message;
				r.status = 0;
				return e.Status == WebExceptionStatus.Timeout ? 28 : 7;
			}
		}
	}

	// Preference stores, one JSON file each under the run directory.
	public static class Prefs
	{
		static readonly Dictionary<string, JObject> sStores = new Dictionary<string, JObject>();

		static string File(string store) { return Path.Combine(MuseExports.RunDirectory, "prefs", store + ".json"); }

		static JObject Store(string store)
		{
			lock (sStores)
			{
				JObject o;
				if (!sStores.TryGetValue(store, out o))
					sStores[store] = o = System.IO.File.Exists(File(store)) ? JObject.Parse(System.IO.File.ReadAllText(File(store))) : new JObject();
				return o;
			}
		}

		public static object Get(string store, string key)
		{
			lock (sStores)
			{
				JToken t;
				return Store(store).TryGetValue(key, out t) ? ((JValue)t).Value : null;
			}
		}

		public static void Set(string store, string key, object value)
		{
			lock (sStores)
			{
				Store(store)[key] = value == null ? JValue.CreateNull() : new JValue(value);
				Save(store);
			}
		}

		public static void Save(string store)
		{
			lock (sStores)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(File(store)));
				System.IO.File.WriteAllText(File(store), Store(store).ToString());
			}
		}
	}
}
