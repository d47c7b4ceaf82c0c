/*
 * Part of the stand-in for the absent native host: its FTP work, done with FluentFTP (and SSH.NET for SFTP host
 * keys) against a real server. It replaces the host's FTP session exports that FTPHelper calls (a session per
 * CreateFTPSession; success answers 200, a failure the host's own code, the server's reply read back by the
 * two-call pattern), the native object "FTPNativeProxy" that FTPDotnetProxy drives (the server's reply code and
 * libcurl's result codes), and FTPManager's exports: an SSH server's host-key MD5 fingerprint, the trust store
 * of fingerprints (ftp/fingerprints.json under the run directory) and the detection of the protocols (FTP,
 * SFTP, FTPS, FTPES) that answer on a server, run in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;
using Newtonsoft.Json.Linq;

namespace MuseHost
{
	public static partial class Toolkit
	{
		class FtpSession
		{
			public string host, scheme;
			public int port, portGiven;
			public FtpClient client;
			public bool loggedIn;
			// The last operation: the server's reply (0 when none came), its text, libcurl's code, the data it brought.
			public int reply, curl;
			public string message = "", initialDirectory = "", cwd = "/";
			public FtpReply initialReply;
			public byte[] data;
		}

		// The host's own codes (MuseCore.export.FTPSupportCode) and libcurl's (CURLcode).
		const int kOK = 200, kNotLogged = 530, kUploadFailed = 91005, kHostNotFound = 91016, kInvalidLogin = 91017, kDeleteFailed = 91018,
			kMkdirFailed = 91019, kRmdirFailed = 91020, kChdirFailed = 91021, kFolderNotFound = 91022, kFileNotFound = 91023,
			kDownloadFailed = 91024, kMD5KeyFailed = 91025, kConnectTimeout = 91027, kServiceNotSupported = 91028;
		const int kCurlCouldntConnect = 7, kCurlAccessDenied = 9, kCurlQuoteError = 21, kCurlUploadFailed = 25, kCurlTimedOut = 28,
			kCurlLoginDenied = 67, kCurlFileNotFound = 78;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate IntPtr UrlHandler(IntPtr url);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int SessionHandler(IntPtr session);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int PathHandler(IntPtr session, IntPtr path);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int ChangeHandler(IntPtr session, IntPtr path, byte create);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int ReadBackHandler(IntPtr session, IntPtr buffer, int size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int LoginHandler(IntPtr session, IntPtr user, IntPtr password, IntPtr mode);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int UploadHandler(IntPtr session, IntPtr path, IntPtr buffer, int size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int UploadTextHandler(IntPtr session, IntPtr path, IntPtr text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int FingerprintHandler(IntPtr url, IntPtr md5, int md5Size, IntPtr trusted);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void UrlTextHandler(IntPtr url, IntPtr md5);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void UrlVoidHandler(IntPtr url);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate byte DetectHandler(IntPtr url);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate byte ProtocolsHandler(IntPtr url, IntPtr protocols, int count);

		static string Utf16(IntPtr p) { return p == IntPtr.Zero ? null : Marshal.PtrToStringUni(p); }

		static FtpSession Session(object pointer)
		{
			var o = NativeObjects.Find(pointer);
			return o != null ? Get<FtpSession>(o, "Session") : null;
		}

		// host[:port] or scheme://host[:port][/...]: ftp (21), ftps (implicit TLS, 990), ftpes (explicit TLS, 21), sftp (22).
		static FtpSession ParseServer(string url, string defaultScheme = "ftp")
		{
			Uri uri;
			var s = new FtpSession { scheme = defaultScheme, message = "no server in " + url };
			var at = (url ?? "").IndexOf("://", StringComparison.Ordinal);
			if (at > 0) s.scheme = url.Substring(0, at).ToLowerInvariant();
			if (!Uri.TryCreate("server://" + (url ?? "").Substring(at < 0 ? 0 : at + 3), UriKind.Absolute, out uri) || uri.Host.Length == 0)
				return s;
			s.host = uri.Host;
			s.portGiven = uri.Port;
			s.port = uri.Port > 0 ? uri.Port : DefaultPort(s.scheme);
			return s;
		}

		static int DefaultPort(string scheme) { return scheme == "sftp" ? 22 : scheme == "ftps" ? 990 : 21; }

		static FtpEncryptionMode Encryption(string scheme)
		{
			return scheme == "ftps" ? FtpEncryptionMode.Implicit : scheme == "ftpes" ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
		}

		// The credentials go to the server as given (an empty user name too: the server refuses it, as a wrong password).
		static FtpClient NewClient(string host, int port, string scheme, string user, string password)
		{
			var client = new FtpClient(host, port) { Credentials = new System.Net.NetworkCredential(user ?? "anonymous", password ?? "anonymous") };
			client.Config.EncryptionMode = Encryption(scheme);
			client.Config.ValidateAnyCertificate = true;
			client.Config.ConnectTimeout = client.Config.ReadTimeout = client.Config.DataConnectionConnectTimeout = 10000;
			return client;
		}

		static T Inner<T>(Exception e) where T : Exception
		{
			for (; e != null; e = e.InnerException) if (e is T) return (T)e;
			return null;
		}

		static void Keep(FtpSession s, FtpReply reply)
		{
			int code;
			s.reply = int.TryParse(reply.Code, out code) ? code : 0;
			s.message = (reply.Code + " " + reply.Message).Trim();
		}

		// One operation on the server. Its reply is kept; false when the server refused (libcurl's code failCurl) or did not answer.
		static bool Do(FtpSession s, int failCurl, Func<FtpReply> operation)
		{
			s.data = null;
			try
			{
				var reply = operation();
				Keep(s, reply);
				s.curl = reply.Success ? 0 : failCurl;
				return reply.Success;
			}
			catch (Exception e)
			{
				var refused = Inner<FtpCommandException>(e);
				if (refused != null) Keep(s, s.client.LastReply.Code == refused.CompletionCode ? s.client.LastReply : new FtpReply { Code = refused.CompletionCode, Message = refused.Message });
				else { s.reply = 0; s.message = (e.InnerException ?? e).Message; }
				s.curl = refused != null ? failCurl : Inner<TimeoutException>(e) != null ? kCurlTimedOut : kCurlCouldntConnect;
				return false;
			}
		}

		static bool Login(FtpSession s, string user, string password, bool epsv)
		{
			if (s.host == null) { s.curl = kCurlCouldntConnect; return false; }
			if (s.scheme == "sftp") { s.message = "sftp sessions are not in the host stand-in"; s.curl = kCurlCouldntConnect; return false; }
			var c = s.client = NewClient(s.host, s.port, s.scheme, user, password);
			s.client.Config.DataConnectionType = epsv ? FtpDataConnectionType.EPSV : FtpDataConnectionType.PASV;
			s.loggedIn = Do(s, kCurlLoginDenied, () =>
			{
				c.Connect();
				var login = c.LastReplies.FirstOrDefault(r => r.Command != null && r.Command.StartsWith("PASS"));
				var pwd = c.Execute("PWD");
				s.initialDirectory = pwd.Success ? QuotedPath(pwd.Message) : "";
				s.initialReply = pwd;
				s.cwd = s.initialDirectory;
				return login.Code != null ? login : c.LastReply;
			});
			return s.loggedIn;
		}

		// The path in a PWD reply: 257 "/path" is the current directory.
		static string QuotedPath(string reply)
		{
			int first = reply.IndexOf('"'), last = reply.LastIndexOf('"');
			return last > first ? reply.Substring(first + 1, last - first - 1).Replace("\"\"", "\"") : "";
		}

		#region Operations of a logged-in session
		// A path from the session's current directory as the server keeps it (FluentFTP's own idea of it is not used).
		static string Abs(FtpSession s, string path) { return path.StartsWith("/") ? path : s.cwd.TrimEnd('/') + "/" + path; }

		static FtpReply Command(FtpSession s, string verb, string path) { return s.client.Execute(verb + " " + Abs(s, path)); }

		static FtpReply Pwd(FtpSession s)
		{
			var reply = s.client.Execute("PWD");
			if (reply.Success) s.cwd = QuotedPath(reply.Message);
			return reply;
		}

		static FtpReply ChangeTo(FtpSession s, string path, bool create)
		{
			var target = Abs(s, path);
			// Each folder on the way is made; the server refuses the ones that are there.
			for (var i = create ? target.IndexOf('/', 1) : -2; create; i = target.IndexOf('/', i + 1))
			{
				s.client.Execute("MKD " + (i < 0 ? target : target.Substring(0, i)));
				if (i < 0) break;
			}
			var reply = s.client.Execute("CWD " + target);
			if (reply.Success) Pwd(s);
			return reply;
		}

		// There and back: a 550 reply is the answer that it is not there.
		static bool Exists(FtpSession s, string path)
		{
			var exists = false;
			var ok = Do(s, kCurlAccessDenied, () =>
			{
				var reply = Command(s, "CWD", path);
				if (exists = reply.Success) s.client.Execute("CWD " + s.cwd);
				return reply;
			});
			return ok && exists;
		}

		static FtpReply Upload(FtpSession s, string path, byte[] data, bool text)
		{
			s.client.Config.UploadDataType = text ? FtpDataType.ASCII : FtpDataType.Binary;
			s.client.UploadBytes(data, Abs(s, path), FtpRemoteExists.Overwrite, false, null);
			return s.client.LastReply;
		}

		static FtpReply Download(FtpSession s, string path)
		{
			byte[] data;
			s.client.DownloadBytes(out data, Abs(s, path), 0, null, 0);
			var reply = s.client.LastReply;
			s.data = data;
			return reply;
		}
		#endregion

		// A failed operation's code for FTPHelper: no answer, not found (a 550 reply), or the operation's own failure.
		static int Failure(FtpSession s, int failed, int notFound = 0)
		{
			if (s.reply == 0) return s.curl == kCurlTimedOut ? kConnectTimeout : kHostNotFound;
			return s.reply == 550 && notFound != 0 ? notFound : failed;
		}

		static int Op(IntPtr session, Func<FtpSession, bool> operation, int failed, int notFound = 0)
		{
			var s = Session(session);
			if (s == null) return kHostNotFound;
			if (!LoggedIn(s)) return kNotLogged;
			return operation(s) ? kOK : Failure(s, failed, notFound);
		}

		static bool LoggedIn(FtpSession s)
		{
			if (s.loggedIn) return true;
			s.data = null;
			s.reply = kNotLogged;
			s.message = "not logged in";
			s.curl = kCurlLoginDenied;
			return false;
		}

		static void InstallFtp()
		{
			// The merge's FTP access is a managed object that the parts' code makes: the typed commands create and method.
			ManagedCommands.Install();
			// FTPHelper's sessions.
			Native.Export("CreateFTPSession", new UrlHandler(url =>
			{
				var o = NativeObjects.Create("FTPSession", 0, Utf16(url));
				o.values["Session"] = ParseServer(o.constructorData);
				return o.handle;
			}));
			Native.Export("LoginFTPSession", new LoginHandler((session, user, password, mode) =>
			{
				var s = Session(session);
				if (s == null) return kHostNotFound;
				if (Login(s, Utf16(user), Utf16(password), Utf16(mode) == "EPSV")) return kOK;
				return s.scheme == "sftp" ? kServiceNotSupported : Failure(s, kInvalidLogin);
			}));
			Native.Export("CloseFTPSession", new SessionHandler(session =>
			{
				var s = Session(session);
				if (s == null) return kHostNotFound;
				Close(s);
				lock (NativeObjects.All) NativeObjects.All.Remove(session);
				return kOK;
			}));
			Native.Export("UploadData", new UploadHandler((session, path, buffer, size) =>
			{
				var data = new byte[size];
				if (size > 0) Marshal.Copy(buffer, data, 0, size);
				return Op(session, s => Do(s, kCurlUploadFailed, () => Upload(s, Utf16(path), data, false)), kUploadFailed);
			}));
			Native.Export("UploadText", new UploadTextHandler((session, path, text) =>
				Op(session, s => Do(s, kCurlUploadFailed, () => Upload(s, Utf16(path), Encoding.UTF8.GetBytes(Utf16(text) ?? ""), false)), kUploadFailed)));
			Native.Export("DownloadData", new PathHandler((session, path) => Op(session, s => Do(s, kCurlFileNotFound, () => Download(s, Utf16(path))), kDownloadFailed, kFileNotFound)));
			Native.Export("DownloadText", new PathHandler((session, path) => Op(session, s => Do(s, kCurlFileNotFound, () => Download(s, Utf16(path))), kDownloadFailed, kFileNotFound)));
			Native.Export("RemoveFile", new PathHandler((session, path) => Op(session, s => Do(s, kCurlQuoteError, () => Command(s, "DELE", Utf16(path))), kDeleteFailed)));
			Native.Export("MakeDirectory", new PathHandler((session, path) => Op(session, s => Do(s, kCurlQuoteError, () => Command(s, "MKD", Utf16(path))), kMkdirFailed)));
			Native.Export("DeleteDirectory", new PathHandler((session, path) => Op(session, s => Do(s, kCurlQuoteError, () => Command(s, "RMD", Utf16(path))), kRmdirFailed)));
			Native.Export("DirectoryExists", new PathHandler((session, path) => Op(session, s => Exists(s, Utf16(path)), kFolderNotFound, kFolderNotFound)));
			Native.Export("ChangeWorkingDirectory", new ChangeHandler((session, path, create) =>
			{
				var dir = Utf16(path);
				return Op(session, s => Do(s, kCurlAccessDenied, () => ChangeTo(s, dir, create != 0)), kChdirFailed, kFolderNotFound);
			}));
			// The working directory comes back as string data.
			Native.Export("GetWorkingDirectory", new SessionHandler(session => Op(session, s =>
			{
				var ok = Do(s, 0, () => Pwd(s));
				if (ok) s.data = Encoding.UTF8.GetBytes(QuotedPath(s.message));
				return ok;
			}, kChdirFailed)));
			Native.Export("GetInitialWorkingDirectory", new SessionHandler(session => Op(session, s =>
			{
				// What the server answered to PWD right after login.
				Keep(s, s.initialReply);
				s.data = Encoding.UTF8.GetBytes(s.initialDirectory);
				return true;
			}, kNotLogged)));
			Native.Export("GetFTPMessage", new ReadBackHandler((session, buffer, size) =>
			{
				var s = Session(session);
				return Native.WriteUtf16(s != null ? s.message : "", buffer, size);
			}));
			Native.Export("GetFTPStringData", new ReadBackHandler((session, buffer, size) =>
			{
				var s = Session(session);
				return Native.WriteUtf16(s != null && s.data != null ? Encoding.UTF8.GetString(s.data) : "", buffer, size);
			}));
			Native.Export("GetFTPData", new ReadBackHandler((session, buffer, size) =>
			{
				var s = Session(session);
				var data = s != null && s.data != null ? s.data : new byte[0];
				if (buffer != IntPtr.Zero) Marshal.Copy(data, 0, buffer, Math.Min(size, data.Length));
				return data.Length;
			}));

			// FTPDotnetProxy's native object: each call answers the server's reply code; getFTPResult the libcurl code and text.
			On("FTPNativeProxy.setUrlModeCallback", (o, a) =>
			{
				var s = ParseServer((string)a[1]);
				o.values["Session"] = s;
				o.values["EPSV"] = a[2];
				return s.host != null;
			});
			On("FTPNativeProxy.loginCallback", (o, a) =>
			{
				var s = Session(a[0]);
				Close(s);
				Login(s, (string)a[1], (string)a[2], (bool)o.values["EPSV"]);
				return s.reply;
			});
			On("FTPNativeProxy.uploadDataCallback", (o, a) => Reply(o, s => Do(s, kCurlUploadFailed, () => Upload(s, (string)a[1], ((byte[])a[2]).Take((int)a[3]).ToArray(), (bool)a[4]))));
			On("FTPNativeProxy.downloadDataCallback", (o, a) => Reply(o, s => Do(s, kCurlFileNotFound, () => Download(s, (string)a[1]))));
			On("FTPNativeProxy.removeFileCallback", (o, a) => Reply(o, s => Do(s, kCurlQuoteError, () => Command(s, "DELE", (string)a[1]))));
			On("FTPNativeProxy.changeDirectoryCallback", (o, a) => Reply(o, s => Do(s, kCurlAccessDenied, () => ChangeTo(s, (string)a[1], false))));
			On("FTPNativeProxy.makeDirectoryCallback", (o, a) => Reply(o, s => Do(s, kCurlQuoteError, () => Command(s, "MKD", (string)a[1]))));
			On("FTPNativeProxy.removeDirectoryCallback", (o, a) => Reply(o, s => Do(s, kCurlQuoteError, () => Command(s, "RMD", (string)a[1]))));
			On("FTPNativeProxy.getCurrentDirectoryCallback", (o, a) => Reply(o, s =>
			{
				var ok = Do(s, kCurlQuoteError, () => Pwd(s));
				Native.WriteUtf16(ok ? QuotedPath(s.message) : "", (IntPtr)a[1], 261);
				return ok;
			}));
			On("FTPNativeProxy.getInitialDirectoryCallback", (o, a) => Reply(o, s =>
			{
				Keep(s, s.initialReply);
				s.curl = 0;
				Native.WriteUtf16(s.initialDirectory, (IntPtr)a[1], 261);
				return true;
			}));
			On("FTPNativeProxy.directoryExistsCallback", (o, a) => Reply(o, s =>
			{
				var exists = Exists(s, (string)a[1]);
				// A missing folder is an answer, not a failure.
				if (s.reply == 550) s.curl = 0;
				a[2] = exists;
				if (exists && (bool)a[3]) s.data = Encoding.UTF8.GetBytes(string.Join("\n", s.client.GetNameListing(Abs(s, (string)a[1]))));
				return exists;
			}));
			On("FTPNativeProxy.closeCallback", (o, a) => { Close(Session(a[0])); return null; });
			On("FTPNativeProxy.getFTPResultCallback", (o, a) =>
			{
				var s = Session(a[0]);
				a[1] = s.curl;
				var text = Encoding.UTF8.GetBytes(s.curl != 0 ? s.message : "");
				var n = Math.Min(text.Length, 256);
				Marshal.Copy(text, 0, (IntPtr)a[2], n);
				Marshal.WriteByte((IntPtr)a[2], n, 0);
				return s.data != null ? s.data.Length : 0;
			});
			On("FTPNativeProxy.getFTPDataCallback", (o, a) =>
			{
				var data = Session(a[0]).data ?? new byte[0];
				var n = Math.Min((int)a[2], data.Length);
				Array.Copy(data, (byte[])a[1], n);
				return n;
			});

			// FTPManager: host-key fingerprints, their trust store, protocol detection.
			Native.Export("GetMD5Fingerprint", new FingerprintHandler((url, md5, size, trusted) =>
			{
				var s = ParseServer(Utf16(url), "sftp");
				var key = s.host != null ? HostKeyMD5(s.host, s.port) : null;
				Native.WriteUtf16(key ?? "", md5, size);
				Marshal.WriteByte(trusted, (byte)(key != null && (string)Trusted()[s.host + ":" + s.port] == key ? 1 : 0));
				return key != null ? kOK : kMD5KeyFailed;
			}));
			Native.Export("TrustMD5Fingerprint", new UrlTextHandler((url, md5) =>
			{
				var s = ParseServer(Utf16(url), "sftp");
				var store = Trusted();
				store[s.host + ":" + s.port] = Utf16(md5);
				SaveTrusted(store);
			}));
			Native.Export("RemoveMD5Fingerprint", new UrlVoidHandler(url =>
			{
				var s = ParseServer(Utf16(url), "sftp");
				var store = Trusted();
				store.Remove(s.host + ":" + s.port);
				SaveTrusted(store);
			}));
			Native.Export("DetectServerProtocols", new DetectHandler(url => (byte)(Detect(Utf16(url)) ? 1 : 0)));
			Native.Export("GetServerProtocols", new ProtocolsHandler((url, protocols, count) =>
			{
				Detection d;
				lock (sDetections) sDetections.TryGetValue(Utf16(url) ?? "", out d);
				for (int i = 0; i < count; i++) Marshal.WriteInt32(protocols, 4 * i, d != null && i < d.found.Length ? d.found[i] : 0);
				return (byte)(d != null && d.inProgress ? 1 : 0);
			}));
		}

		static int Reply(NativeObject o, Func<FtpSession, bool> operation)
		{
			var s = Get<FtpSession>(o, "Session");
			if (LoggedIn(s)) operation(s);
			return s.reply;
		}

		static void Close(FtpSession s)
		{
			if (s == null || s.client == null) return;
			if (s.loggedIn) Do(s, 0, () => { s.client.Disconnect(); return s.client.LastReply; });
			s.client.Dispose();
			s.client = null;
			s.loggedIn = false;
		}

		#region SSH host keys and their trust store
		// The MD5 fingerprint (hex) of an SSH server's host key, as heard in key exchange; null when none came.
		static string HostKeyMD5(string host, int port)
		{
			string md5 = null;
			var info = new Renci.SshNet.ConnectionInfo(host, port, "muse", new Renci.SshNet.NoneAuthenticationMethod("muse")) { Timeout = TimeSpan.FromSeconds(5) };
			using (var client = new Renci.SshNet.SshClient(info))
			{
				client.HostKeyReceived += (sender, e) =>
				{
					md5 = string.Concat(e.FingerPrint.Select(b => b.ToString("x2")));
					e.CanTrust = false;
				};
				// A server that never sends an SSH identification is given up on (a thread of its own, so that a busy pool
				// does not eat the wait).
				try { Task.Factory.StartNew(() => client.Connect(), TaskCreationOptions.LongRunning).Wait(info.Timeout); }
				catch (AggregateException) { }
			}
			return md5;
		}

		static string TrustFile { get { return Path.Combine(MuseExports.RunDirectory, "ftp", "fingerprints.json"); } }

		static JObject Trusted()
		{
			lock (sDetections) return File.Exists(TrustFile) ? JObject.Parse(File.ReadAllText(TrustFile)) : new JObject();
		}

		static void SaveTrusted(JObject store)
		{
			lock (sDetections)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(TrustFile));
				File.WriteAllText(TrustFile, store.ToString());
			}
		}
		#endregion

		#region Protocol detection
		class Detection
		{
			// ftp, sftp, ftps, ftpes: 1 when it answered.
			public readonly int[] found = new int[4];
			public volatile bool inProgress = true;
		}

		static readonly Dictionary<string, Detection> sDetections = new Dictionary<string, Detection>();

		// Each protocol is tried on the URL's port, or its own default port.
		static bool Detect(string url)
		{
			var s = ParseServer(url);
			if (s.host == null) return false;
			Func<string, int> port = scheme => s.portGiven > 0 ? s.portGiven : DefaultPort(scheme);
			var d = new Detection();
			lock (sDetections) sDetections[url] = d;
			var schemes = new[] { "ftp", "sftp", "ftps", "ftpes" };
			var checks = schemes.Select((scheme, i) => Task.Factory.StartNew(() =>
				d.found[i] = (scheme == "sftp" ? HostKeyMD5(s.host, port(scheme)) != null : Answers(s.host, port(scheme), scheme)) ? 1 : 0, TaskCreationOptions.LongRunning)).ToArray();
			Task.WhenAll(checks).ContinueWith(t => d.inProgress = false);
			return true;
		}

		// An FTP server answers when it greets (and, for FTPS and FTPES, completes TLS), whether or not it lets an anonymous user in.
		static bool Answers(string host, int port, string scheme)
		{
			using (var client = NewClient(host, port, scheme, null, null))
			{
				client.Config.ConnectTimeout = client.Config.ReadTimeout = 5000;
				try { client.Connect(); return true; }
				catch (Exception e) { return Inner<FtpAuthenticationException>(e) != null; }
			}
		}
		#endregion
	}
}
