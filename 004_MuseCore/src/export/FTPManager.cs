/*
 * Keeps one process-wide registry that maps integer IDs to FTP helpers. It also offers static
 * native calls for server fingerprints and protocol detection, whose results go back to
 * ActionScript as JSON text or booleans. Helpers register themselves when constructed, are looked
 * up by ID from the static ActionScript entry points, and are unregistered on Close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MuseCore.export {
	public class FTPManager {
		private static readonly object sInstanceLock = new object();
		private static FTPManager sInstance;
		/// <summary>
		/// Double-checked locking: the lock is taken only while no instance exists. The second null
		/// test stops two threads that both saw null from each creating one.
		/// </summary>
		public static FTPManager instance {
			get {
				if (sInstance == null) {
					lock(sInstanceLock) {
						if (sInstance == null) {
							sInstance = new FTPManager();
						}
					}
				}
				return sInstance;
			}
		}
		private FTPManager() {
			dict = new Dictionary<int, IFTPHelper>();
		}

		// Public members
		public int RegisterFTPHelper(IFTPHelper helper) {
			// IDs start at 0 and only increase, so an ID is never handed out twice.
			var id = mNextAvailableID++;
			dict[id] = helper;
			return id;
		}

		public void UnregisterFTPHelper(int id) {
			// The entry is set to null rather than removed, so a later lookup of a closed helper
			// returns null instead of throwing. Unknown IDs are ignored.
			if (dict.ContainsKey(id)) dict[id] = null;
		}

		public IFTPHelper GetFTPHelper(int id) {
			// Throws KeyNotFoundException for an ID that was never registered.
			return dict[id];
		}

		// Private members
		private Dictionary<int, IFTPHelper> dict;
		private int mNextAvailableID;

		// Static API for Actionscript to call
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetMD5Fingerprint([MarshalAs(UnmanagedType.LPWStr)]string serverURL,
													[MarshalAs(UnmanagedType.LPWStr)]StringBuilder md5, int md5Len, [MarshalAs(UnmanagedType.U1)]out bool trusted);

		[DllImport("Muse.exe", EntryPoint="TrustMD5Fingerprint", CallingConvention=CallingConvention.Cdecl)]
		private static extern void TrustMD5FingerprintHelper([MarshalAs(UnmanagedType.LPWStr)]string serverURL,
															[MarshalAs(UnmanagedType.LPWStr)]string md5);

		[DllImport("Muse.exe", EntryPoint="RemoveMD5Fingerprint", CallingConvention=CallingConvention.Cdecl)]
		private static extern void RemoveMD5FingerprintHelper([MarshalAs(UnmanagedType.LPWStr)]string serverURL);

		[DllImport("Muse.exe", EntryPoint="DetectServerProtocols", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool DetectServerProtocolsHelper([MarshalAs(UnmanagedType.LPWStr)]string serverURL);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GetServerProtocols([MarshalAs(UnmanagedType.LPWStr)]string serverURL, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)]Int32[] protocols, int protocolsLen);

		public static string GetMD5Fingerprint(string serverURL) {
			Trace.WriteLine("Getting MD5 fingerprint for server "+ serverURL, "FTPHelper");
			bool trusted;
			// A fixed 33-character buffer receives the fingerprint text, and trusted comes back
			// through the out flag.
			var sb = new StringBuilder(33);
			int code = GetMD5Fingerprint(serverURL, sb, sb.Capacity, out trusted);
			// The result is JSON text holding code, an always-empty msg, md5 and trusted.
			var obj = new JObject(
				new JProperty("code", code),
				new JProperty("msg", ""),
				new JProperty("md5", sb.ToString()),
				new JProperty("trusted", trusted)
			);
			return obj.ToString();
		}

		public static void TrustMD5Fingerprint(string serverURL, string fingerprint) {
			Trace.WriteLine("Trust MD5 fingerprint for server "+ serverURL, "FTPHelper");
			TrustMD5FingerprintHelper(serverURL, fingerprint);
		}

		public static void RemoveMD5Fingerprint(string serverURL) {
			Trace.WriteLine("Remove MD5 fingerprint for server "+ serverURL, "FTPHelper");
			RemoveMD5FingerprintHelper(serverURL);
		}

		public static bool DetectServerProtocols(string serverURL) {
			Trace.WriteLine("detect protocols for server "+ serverURL, "FTPHelper");
			return DetectServerProtocolsHelper(serverURL);
		}

		public static string GetServerProtocols(string serverURL) {
			Trace.WriteLine("Getting server protocols for server "+ serverURL, "FTPHelper");
			// The four pre-zeroed slots map by position to ftp, sftp, ftps and ftpes in the JSON,
			// and inProgress carries the native return value.
			var protocols = new Int32[4] {0,0,0,0};
			bool inProgress = GetServerProtocols(serverURL, protocols, protocols.Length);
			var result = new JObject(
				new JProperty("ftp", protocols[0]),
				new JProperty("sftp", protocols[1]),
				new JProperty("ftps", protocols[2]),
				new JProperty("ftpes", protocols[3]),
				new JProperty("inProgress", inProgress)
			);
			return result.ToString();
		}

	}

}
