/*
 * Debugging aids of the client: timings in the trace, a forced sign-in failure, credentials from the
 * internal prefs, and a canned API result loaded from a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace BCAPI
{
	public class BCAPIDebug
	{
		public static BCAPIDebug instance
		{
			get { return sInstance ?? (sInstance = new BCAPIDebug()); }
		}

		public bool failSignIn { get; set; }

		public XDocument debugApiResult { get; private set; }

		public void PerfLog(string category, string name, long startTicks, long endTicks)
		{
			Trace.WriteLine(string.Format("{0}: {1:0.0} ms", name, TimeSpan.FromTicks(endTicks - startTicks).TotalMilliseconds), category + ":Perf");
		}

		// The credentials in the internal prefs BCUSERNAME and BCPASSWORD, when both are set.
		public bool GetBCDebugCredential(ref string adobeID, ref string userName, ref string password)
		{
			var user = MuseInternalPrefs.GetString("BCUSERNAME");
			var pass = MuseInternalPrefs.GetString("BCPASSWORD");
			if (user.Length == 0 || pass.Length == 0)
				return false;
			userName = user;
			password = pass;
			return true;
		}

		// An empty file name resets the result.
		public void LoadDebugApiResult(string filename)
		{
			debugApiResult = string.IsNullOrEmpty(filename) || !File.Exists(filename) ? null : XDocument.Load(filename);
			Trace.WriteLine(debugApiResult != null ? "Loaded debug API result " + filename : "Debug API result reset", "BELRATO:Debug");
		}

		private static BCAPIDebug sInstance;
	}
}
