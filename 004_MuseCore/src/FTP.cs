/*
 * Wraps a list of native-backed FTP proxies behind the IFTP calls and returns each outcome as an
 * FTPResult. An FTPResult holds the server reply code, the curl code, curl's error text and any
 * bytes that were read. SetServer must run first, because Login and every file and directory call
 * index mProxy[0], and an empty list makes that throw ArgumentOutOfRangeException. Those forwarded
 * calls run under lockObject, so callers on different threads are served one at a time. Close and
 * Dispose reach every proxy in the list.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Common;

namespace MuseCore
{
	// Custom FTPresult based on the Command/Response style soul FTP protocol
	public class FTPResult
	{
		private byte[] ftpData { get; set; }
		public FTPServerCode ftpResponse { get; private set; }
		public CURLErrorCode curlErrorCode { get; private set; }
		public string curlErrorMessage { get; private set; }
		/// <summary>
		/// Success is judged by the curl code alone; ftpResponse is carried for callers but never
		/// affects isOK.
		/// </summary>
		public bool isOK { get { return curlErrorCode == CURLErrorCode.CURLE_OK; } }

		public FTPResult() : this(FTPServerCode.Unset, CURLErrorCode.CURLE_OBSOLETE) { }

		// default errorMsg and data
		public FTPResult(FTPServerCode ftpCode, CURLErrorCode curlCode) : this(ftpCode, curlCode, null, null) { }
		/// <summary>
		/// The int overloads cast raw native codes straight to the enums with no range check, so an
		/// unknown code is kept as an unnamed enum value.
		/// </summary>
		public FTPResult(int ftpCode, int curlCode) : this(ftpCode, curlCode, null, null) { }

		// no data
		public FTPResult(int ftpCode, int curlCode, string errorMsg) : this(ftpCode, curlCode, errorMsg, null) { }

		// all case
		public FTPResult(int ftpCode, int curlCode, string errorMsg, byte[] data) : this((FTPServerCode)ftpCode, (CURLErrorCode)curlCode, errorMsg, data) { }

		public FTPResult(FTPServerCode ftpCode, CURLErrorCode curlCode, string errorMsg, byte[] data)
		{
			ftpResponse = ftpCode;
			curlErrorCode = curlCode;
			curlErrorMessage = errorMsg;
			ftpData = data;
		}

		/// <summary>
		/// Decodes the bytes as UTF-8 and strips trailing NUL characters, so "abc" followed by two
		/// zero bytes yields "abc"; with no data it returns an empty string.
		/// </summary>
		public string GetStringData()
		{
			string str = String.Empty;

			if(ftpData != null)
			{
				str = System.Text.Encoding.UTF8.GetString(ftpData);
			}

			str = str.TrimEnd('\0');

			return str;
		}

		public byte[] GetBinaryData()
		{
			// Returns the stored array itself, not a copy, and returns null when the operation
			// produced no content.
			return ftpData;
		}
	}

	// pool of native FTP proxies that share one server and one login
	public class FTP : IFTP, IDisposable
	{
		public enum FTPMode
		{
			EPSV,
			PASV,
		}

		/// <summary>
		/// This is a value type: foreach yields copies, so assigning inUse or loggedIn on a loop
		/// variable would not change the element in mProxy.
		/// </summary>
		private struct Proxy
		{
			public FTPDotnetProxy proxy;
			public bool inUse;
			public bool loggedIn;
		}

		private object lockObject;
		private int mConnection;
		private string mFTPServer;
		private FTPMode mMode;
		private string mUser;
		private string mPass;
		private List<Proxy> mProxy;
		private bool mDisposed;

		public bool isLoggedIn { get; private set; }

		/// <summary>
		/// concurrentConnection only sets how many proxies SetServer builds; zero or less builds
		/// none.
		/// </summary>
		public FTP(int concurrentConnection = 1)
		{
			lockObject = new object();
			isLoggedIn = false;
			mUser = null;
			mPass = null;
			mConnection = concurrentConnection;
			mProxy = new List<Proxy>();
		}

		/// <summary>
		/// The finalizer path only closes native sessions; proxy objects are disposed only through
		/// Dispose.
		/// </summary>
		~FTP()
		{
			DisposeHelper(false);
		}

		public void Dispose()
		{
			DisposeHelper(true);
			// The flag is set after cleanup, so a second Dispose, or the finalizer later, returns
			// at the top of DisposeHelper without closing again.
			mDisposed = true;
		}

		private void DisposeHelper(bool disposing)
		{
			if (mDisposed)
				return;

			Close();

			if (disposing)
			{
				lock (lockObject)
				{
					foreach (Proxy item in mProxy)
					{
						item.proxy.Dispose();
					}
				}
			}
		}

		// create one native proxy per concurrent connection
		public void SetServer(string server, FTPMode mode)
		{
			// Replaces the list: old entries are removed and mConnection new proxies are built,
			// with useEPSV true only when mode is EPSV, and each starts logged out, so Login must
			// run again afterwards.
			mFTPServer = server;
			mMode = mode;

			if (mProxy.Count > 0)
			{
				mProxy.RemoveRange(0, mProxy.Count);
			}

			for (int i = 0; i < mConnection; i++)
			{
				Proxy item = new Proxy();
				item.proxy = new FTPDotnetProxy(mFTPServer, mMode == FTPMode.EPSV);
				item.inUse = false;
				item.loggedIn = false;
				mProxy.Add(item);
			}
		}

		// should ALWAYS login before other actions
		public FTPResult Login(string user, string password)
		{
			// The credentials are stored on the object, but only the first proxy logs in;
			// isLoggedIn then mirrors that one result's isOK.
			mUser = user;
			mPass = password;

			lock (lockObject)
			{
				FTPResult result = mProxy[0].proxy.Login(mUser, mPass);
				isLoggedIn = result.isOK;
				return result;
			}
		}

		public FTPResult UploadData(string remotePath, byte[] data, bool isText)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.UploadData(remotePath, data, isText);
			}
		}

		public FTPResult DownloadData(string remotePath, out byte[] data)
		{
			lock (lockObject)
			{
				FTPResult result = mProxy[0].proxy.DownloadData(remotePath);
				// data is the result's own array, and it is null when there was no content or the
				// proxy skipped the call.
				data = result.GetBinaryData();
				return result;
			}
		}

		public FTPResult DownloadData(string remotePath)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.DownloadData(remotePath);
			}
		}

		public FTPResult RemoveFile(string remotePath)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.RemoveFile(remotePath);
			}
		}

		public FTPResult GetCurrentDirectory(out string dirPath)
		{
			dirPath = String.Empty;

			lock (lockObject)
			{
				return mProxy[0].proxy.GetCurrentDirectory(out dirPath);
			}
		}

		public FTPResult ChangeDirectory(string remotePath)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.ChangeDirectory(remotePath);
			}
		}

		public FTPResult MakeDirectory(string remotePath)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.MakeDirectory(remotePath);
			}
		}

		public FTPResult RemoveDirectory(string remotePath)
		{
			lock (lockObject)
			{
				return mProxy[0].proxy.RemoveDirectory(remotePath);
			}
		}

		public FTPResult DirectoryExists(string remotePath, out bool exists, bool getDirList = false)
		{
			lock (lockObject)
			{
				exists = false;
				// The native call sets exists; when the proxy skips the call, exists stays false.
				return mProxy[0].proxy.DirectoryExists(remotePath, out exists, getDirList);
			}
		}

		public FTPResult GetInitialDirectory(out string dirPath)
		{
			lock (lockObject)
			{
				dirPath = String.Empty;
				return mProxy[0].proxy.GetInitialDirectory(out dirPath);
			}
		}

		public FTPResult Close()
		{
			lock (lockObject)
			{
				if (mProxy.Count > 0)
				{
					foreach (Proxy item in mProxy)
					{
						item.proxy.Close();
					}
				}

				isLoggedIn = false;
				// This result is built here rather than taken from native close, so it reports
				// CommandOK and CURLE_OK whatever each proxy's close did.
				return new FTPResult(FTPServerCode.CommandOK, CURLErrorCode.CURLE_OK);
			}
		}
	}
}
