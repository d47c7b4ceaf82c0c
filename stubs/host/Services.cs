/*
 * Part of the stand-in for the absent native host: its I/O objects that managed proxies drive. The REST
 * proxy ("BCAPIRESTNativeProxy") sends its request with HttpWebRequest; the preference proxy
 * ("PreferenceProxy") keeps each store as a JSON file under the run directory (prefs/STORE.json); the HTTP
 * session ("HTTPSessionObj") downloads with HttpWebRequest, queued downloads reporting to their progress
 * monitor ("ProgressMonitorProxy") on the main thread.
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
				return Native.WriteUtf16(value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : (string)a[2] ?? "", (IntPtr)a[3], (int)a[4]);
			});
			On("PreferenceProxy.setStringCallback", (o, a) => { Prefs.Set(o.constructorData, (string)a[1], a[2]); return null; });
			foreach (var kind in new[] { "Bool", "Int", "Number" })
			{
				// A stored value comes back as the JSON file keeps it (a long after a reload, text when set by --pref):
				// it is answered in the getter's own type, that of its default value.
				On("PreferenceProxy.get" + kind + "Callback", (o, a) =>
				{
					var value = Prefs.Get(o.constructorData, (string)a[1]);
					return value != null ? Convert.ChangeType(value, a[2].GetType(), System.Globalization.CultureInfo.InvariantCulture) : a[2];
				});
				On("PreferenceProxy.set" + kind + "Callback", (o, a) => { Prefs.Set(o.constructorData, (string)a[1], a[2]); return null; });
			}
			On("HTTPSessionObj.getContentLengthCallback", (o, a) =>
			{
				byte[] data; DateTime modified;
				var code = Download(o, (string)a[1], out data, out modified);
				a[2] = data != null ? (double)data.Length : 0.0;
				return code;
			});
			On("HTTPSessionObj.getFileTimestampCallback", (o, a) =>
			{
				byte[] data; DateTime modified;
				var code = Download(o, (string)a[1], out data, out modified);
				a[2] = (int)(modified.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
				return code;
			});
			On("HTTPSessionObj.downloadDataCallback", (o, a) =>
			{
				byte[] data; DateTime modified;
				var code = Download(o, (string)a[1], out data, out modified);
				if (data != null) System.Runtime.InteropServices.Marshal.Copy(data, 0, (IntPtr)a[2], Math.Min(data.Length, (int)a[3]));
				return code;
			});
			On("HTTPSessionObj.downloadToFileCallback", (o, a) =>
			{
				byte[] data; DateTime modified;
				var code = Download(o, (string)a[1], out data, out modified);
				if (data != null) File.WriteAllBytes((string)a[2], data);
				return code;
			});
			On("HTTPSessionObj.queueDownloadCallback", (o, a) => { Queue(o, (string)a[1], null, NativeObjects.Find(a[2])); return null; });
			On("HTTPSessionObj.queueDownloadToFileCallback", (o, a) => { Queue(o, (string)a[1], (string)a[2], NativeObjects.Find(a[3])); return null; });
			On("HTTPSessionObj.closeCallback", (o, a) => null);
			On("PreferenceProxy.flushCallback", (o, a) => { Prefs.Save(o.constructorData); return null; });
		}

		const int kNoConnection = 10001;

		// GETs the session's URL plus path: 0, or the HTTP status of a failure, or kNoConnection.
		static int Download(NativeObject session, string path, out byte[] data, out DateTime modified)
		{
			data = null;
			modified = DateTime.MinValue;
			try
			{
				var url = session.constructorData.TrimEnd('/') + "/" + path.TrimStart('/');
				using (var response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
				using (var s = response.GetResponseStream())
				using (var m = new MemoryStream())
				{
					s.CopyTo(m);
					data = m.ToArray();
					modified = response.LastModified;
					return 0;
				}
			}
			catch (WebException e) when (e.Response is HttpWebResponse) { return (int)((HttpWebResponse)e.Response).StatusCode; }
			catch (WebException) { return kNoConnection; }
		}

		// A queued download runs in the background; its monitor hears of it on the main thread, in order.
		static void Queue(NativeObject session, string path, string localPath, NativeObject monitor)
		{
			var file = localPath != null;
			Engine.Later.Run(() => Raise(monitor, file ? "FileDownloadStartedCallback" : "DataDownloadStartedCallback", file ? new object[] { path, localPath } : new object[] { path }));
			// One download after the other, in the order they were queued.
			var previous = Get<System.Threading.Tasks.Task>(session, "Queue") ?? System.Threading.Tasks.Task.FromResult(0);
			session.values["Queue"] = previous.ContinueWith(_ =>
			{
				byte[] data; DateTime modified;
				var code = Download(session, path, out data, out modified);
				Engine.Later.Run(() =>
				{
					if (code != 0)
						Raise(monitor, file ? "FileDownloadErrorCallback" : "DataDownloadErrorCallback", file ? new object[] { path, localPath, code } : new object[] { path, code });
					else if (file)
					{
						File.WriteAllBytes(localPath, data);
						Raise(monitor, "FileDownloadProgressCallback", path, localPath, (ulong)data.Length, (ulong)data.Length);
						Raise(monitor, "FileDownloadCompleteCallback", path, localPath);
					}
					else
					{
						Raise(monitor, "DataDownloadProgressCallback", path, (ulong)data.Length, (ulong)data.Length);
						var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(Math.Max(1, data.Length));
						try
						{
							System.Runtime.InteropServices.Marshal.Copy(data, 0, buffer, data.Length);
							Raise(monitor, "DataDownloadCompleteCallback", path, buffer, (ulong)data.Length);
						}
						finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer); }
					}
					var pending = Get<int>(monitor, "Pending") - 1;
					monitor.values["Pending"] = pending;
					if (pending == 0) Raise(monitor, "DownloadQueueEmptyCallback");
				});
			});
			monitor.values["Pending"] = Get<int>(monitor, "Pending") + 1;
		}

		static void Fill(byte[] target, byte[] source)
		{
			if (target != null && source != null) Array.Copy(source, target, Math.Min(source.Length, target.Length));
		}

		// Sends the request; answers a curl-style code (0 when the server answered, whatever its status).
		// The exchange runs on a pool thread, as the native one runs apart from the script engine: made on the main thread
		// (a request started from the idle queue), Mono's client would now and then wait for work it posts back to that thread.
		static int Send(RestRequest r) { return System.Threading.Tasks.Task.Run(() => SendNow(r)).Result; }

		static int SendNow(RestRequest r)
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
